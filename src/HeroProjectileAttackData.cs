/// <summary>
/// Projectile data for a hero move, with its attack type, order and super tank cost.
/// </summary>
[System.Serializable]
public class HeroProjectileAttackData : ProjectileAttackData, IHeroAttackData {
    public Hero.AttackType HeroAttackType;
    public int Order;
    public int SuperTankCost;

    Hero.AttackType IHeroAttackData.HeroAttackType { get { return HeroAttackType; } }
}
