/// <summary>
/// A melee attack allowed only in super mode that damage cannot interrupt; its single damage step
/// heals the owner, drains super tanks and shakes the camera before running the base damage.
/// </summary>
public class BattleCryState : HeroMeleeAttackState
{
    public BattleCryState(Hero hero, HeroMeleeAttackData attackData)
        : base(hero, attackData)
    {

    }

    public override bool CanEnter()
    {
        return Owner.Super.IsSuperModeActive; // only allowed in super mode
    }

    // don't interrupt this attack
    public override bool CanBeHurt(DamageType damageType)
    {
        return false;
    }

    protected override int DamageOnce()
    {
        // heal a bit
        if (AttackData.ImpactSound == ImpactSound.BattleCry_Mk2)
        {
            Owner.Health.Heal(8);
        }
        else
        {
            Owner.Health.Heal(4);
        }
        Owner.Super.DrainTanks(AttackData.SuperTankCost);
        BELTENIX.Gameplay.Instance.CameraController.Shake(BELTENIX.CameraController.SHAKE_STRENGTH_DEFAULT, 0.5f);

        return base.DamageOnce();
    }
}
