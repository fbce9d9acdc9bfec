namespace BELTENIX.Battles
{
    public enum DefeatableState
    {
        NotActivated,
        Activated,
        Defeated,
    }

    public delegate void DefeatableEvent(DefeatableState oldState, DefeatableState newState);

    /// <summary>
    /// Something that is started and then beaten, such as a battle.
    /// </summary>
    public interface IDefeatable
    {
        DefeatableState State { get; }
        event DefeatableEvent OnStateChanged;
    }
}
