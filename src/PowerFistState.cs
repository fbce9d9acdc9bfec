/*
 * A hero projectile attack that can only be entered while super mode is active and never takes
 * damage. When shooting begins it runs the base setup, shakes the camera with 1.0 as the second
 * value and drains the data's super tank cost.
 */
using BELTENIX;
using UnityEngine;

public class PowerFistState : HeroProjectileAttackState
{
    public PowerFistState(Hero hero, HeroProjectileAttackData attackData) : base(hero, attackData)
    {
    }

    public override bool CanEnter ()
    {
        return Owner.Super.IsSuperModeActive;
    }

    public override bool CanBeHurt(DamageType damageType)
    {
        return false;
    }

    protected override void BeginShooting()
    {
        base.BeginShooting();
        Gameplay.Instance.CameraController.Shake(CameraController.SHAKE_STRENGTH_DEFAULT, 1.0f);
        Owner.Super.DrainTanks (AttackData.SuperTankCost);
    }
}
