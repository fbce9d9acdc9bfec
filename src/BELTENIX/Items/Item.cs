/*
 * Base class for world items: each item exposes its ItemData, puts that data back to defaults when
 * the component is reset, and stores its assets in a folder for each room.
 */
using BELTENIX.World;
using UnityEngine;

namespace BELTENIX.Items
{
    public abstract class Item : WorldObject
    {
        public static string WORLD_ITEM_DIRECTORY = "Assets/BELTENIX/Resources/Prefabs/Items/WorldObjects/";

        public abstract ItemData Data { get; }

        protected Item()
        {
        }

        void Reset()
        {
            Data.Reset();
        }

        public override string AssetDirectoryPath
        {
            // For a room named Cave, this gives the world items folder followed by Cave/.
            get { return WORLD_ITEM_DIRECTORY + Room.name + "/"; }
        }
    }
}
