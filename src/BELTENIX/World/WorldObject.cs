using UnityEngine;

namespace BELTENIX.World
{
    /// <summary>
    /// A prefab standing for something placed in a room (an item, an NPC); scene objects point to
    /// it through IndexableBase.Node.
    /// </summary>
    public abstract class WorldObject : MonoBehaviour
    {
        public RoomNode Room;

        /// <summary>
        /// Editor folder the object's asset is kept in.
        /// </summary>
        public abstract string AssetDirectoryPath { get; }
    }
}
