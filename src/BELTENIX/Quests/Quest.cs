/*
 * Holds one quest's editor settings: title and goal text keys, the respawn door, abort and
 * teleport switches, start and end UI toggles, and a rewards inventory. The required components
 * put a QuestItem and a behaviour tree on the same object.
 */
using BELTENIX.Items;
using NodeCanvas.BehaviourTrees;

using UnityEngine;
using UnityEngine.Serialization;

#pragma warning disable 0108
namespace BELTENIX.Quests
{
    [RequireComponent(typeof(QuestItem))]
    [RequireComponent(typeof(BehaviourTree))]
    public class Quest : MonoBehaviour
    {
        public string TitleKey;
        public string GoalKey;

        public DoorNode RespawnDoor;
        public bool TeleportOnAbort;

        /// <summary>
        /// Values stored under the lowercase field names still load into these fields.
        /// </summary>
        [FormerlySerializedAs("showStartPromptUI")]
        public bool ShowStartPromptUI = true;
        [FormerlySerializedAs("showEndUI")]
        public bool ShowEndUI = true;
        public bool TeleportOnObjectiveFailure = true;
        public bool AllowAbort = true;

		public Inventory PromisedRewardsInventory = new Inventory();
    }
}
#pragma warning restore 0108
