namespace BELTENIX.Items
{
    /// <summary>
    /// The item of a quest prefab: holding it in the hero profile means the quest is done.
    /// </summary>
    public class QuestItem : Item<QuestItemData>
    {
    }
}
