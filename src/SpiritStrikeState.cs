/*
 * A hero projectile attack that needs active super mode and ignores all damage. Starting to shoot
 * runs the base setup, shakes the camera at default strength with 0.5 as the second value and
 * drains the configured super tanks.
 */
using BELTENIX;
using UnityEngine;

public class SpiritStrikeState : HeroProjectileAttackState
{
    public SpiritStrikeState(Hero hero, HeroProjectileAttackData attackData) : base(hero, attackData)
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
        Gameplay.Instance.CameraController.Shake(CameraController.SHAKE_STRENGTH_DEFAULT, 0.5f);
        Owner.Super.DrainTanks (AttackData.SuperTankCost);
    }
}
