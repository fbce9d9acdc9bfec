namespace BELTENIX.Items
{
    /// <summary>
    /// A move item's attack. Moves sharing a Key compete and the highest Order gets the state.
    /// </summary>
    public interface IHeroAttackMove
    {
        string Key { get; }

        int Order { get; }

        IEntityState CreateState(Hero hero);
    }
}
