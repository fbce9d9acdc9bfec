namespace BELTENIX.Quests
{
    /// <summary>
    /// Something the world customizer or a battle switches; initial is true when it is put
    /// straight into its resting state, without transition.
    /// </summary>
    public interface ICustomizable
    {
        void TurnOn(bool initial);
        void TurnOff(bool initial);
    }
}
