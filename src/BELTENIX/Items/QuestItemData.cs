using System;
using System.IO;
using BELTENIX.World;
using UnityEngine;

namespace BELTENIX.Items
{
    /// <summary>
    /// A quest, offered by StartNpc while the hero holds RequiredItems and not yet the quest itself.
    /// </summary>
    [Serializable]
    public class QuestItemData : SimpleItemData
    {
        public Inventory RequiredItems = new Inventory();

        /// <summary>
        /// Resource path of the start NPC's world object; the database stores this in place of the
        /// reference.
        /// </summary>
        public string StartNpcPath = string.Empty;

        [NonSerialized]
        private WorldNpc startNpc;

        public WorldNpc StartNpc
        {
            get
            {
                if (startNpc == null && !string.IsNullOrEmpty(StartNpcPath))
                {
                    var npcObject = Resources.Load<GameObject>(StartNpcPath);
                    startNpc = npcObject != null ? npcObject.GetComponent<WorldNpc>() : null;
                }
                return startNpc;
            }
            set { startNpc = value; }
        }

        public bool IsAvailable(Hero hero)
        {
            return !hero.HeroProfile.Inventory.IsAtMax(this) && hero.HeroProfile.Inventory.Contains(RequiredItems);
        }

        /// <summary>
        /// Layout after the simple item fields: the required inventory, then the start NPC path.
        /// </summary>
        public override void ReadFromDatabase(BinaryReader reader)
        {
            base.ReadFromDatabase(reader);

            RequiredItems = new Inventory();
            RequiredItems.ReadFromDatabase(reader);
            StartNpcPath = reader.ReadString();
        }

        public override void OnAfterDatabaseRead(ItemDatabase itemDatabase)
        {
            base.OnAfterDatabaseRead(itemDatabase);

            RequiredItems.OnAfterDatabaseRead(itemDatabase);
        }

        public override void WriteToDatabase(BinaryWriter writer)
        {
            base.WriteToDatabase(writer);

            RequiredItems.WriteToDatabase(writer);
            writer.Write(StartNpcPath ?? string.Empty);
        }
    }
}
