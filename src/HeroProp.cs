/// <summary>
/// Takes damage only from hero attacks, on top of Prop's own checks.
/// </summary>
public class HeroProp : Prop
{
    public override bool CanBeHurt(DamageType damageType, Hero.AttackType heroAttackType)
    {
        return base.CanBeHurt(damageType, heroAttackType) && heroAttackType != Hero.AttackType.None;
    }
}
