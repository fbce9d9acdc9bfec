/*
 * Passes the inspector-configured inventory to Assign on the active quest runtime's objective
 * inventory, which the description says the HUD shows, then succeeds.
 */
namespace NodeCanvas.Actions {
    using BELTENIX;
    using BELTENIX.Items;
    using NodeCanvas.Framework;

    [Name("Set Objective Inventory")]
    [Category("BELTENIX - Quests")]
    [Description("Set objective inventory for the HUD.")]
    public class SetObjectiveInventory: ActionTask
    {
        public Inventory Inventory = new Inventory();

        protected override string info {
            get { return "Set Objective Inventory"; }
        }

        protected override void OnExecute()
        {
            BELTENIX.Quests.QuestController.ActiveQuestRuntime.ObjectiveInventory.Assign(Inventory);
            EndAction(true);
        }
    }
}
