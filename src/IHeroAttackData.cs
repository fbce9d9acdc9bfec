/// <summary>
/// Attack data of a hero move: the hero attack type its hits carry, which damage boosts match.
/// </summary>
public interface IHeroAttackData
{
    Hero.AttackType HeroAttackType { get; }
}
