namespace BELTENIX.Quests
{
    /// <summary>
    /// What a quest progress event reports; QuestEventListener matches it together with a key.
    /// </summary>
    public enum QuestEventType
    {
        SlamGate,
        Super,
        SuccessfulMove,
        Destroy,
        FillCharge,
    }
}
