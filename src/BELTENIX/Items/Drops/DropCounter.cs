/*
 * Counts the matching kills left before a drop-table row drops again. The constructor and each
 * drop draw a new count from the row's range, and PerformDrop spawns either every qualifying cell
 * or one weighted random cell. Only Counter goes into a save; Row is supplied by the caller.
 */
using UnityEngine;
using System.IO;
using BELTENIX.Saves;

namespace BELTENIX.Items.Drops
{
    public class DropCounter : ISaveData
    {
        public DropTableRow Row;
        public int Counter;
        public int LastDropIndex = -1;
        public DropCounter(DropTableRow row)
        {
            Row = row;
            Shuffle();
        }

        public void PerformDrop(Vector2 position)
        {
            // Instantiate pickups
            if (Row.DropAll)
            {
                Row.InstantiateAllCells(position, Gameplay.Instance.MergedInventory);
            }
            else
            {
                // Remembers the picked cell's index, or -1 when no cell qualified.
                LastDropIndex = Row.InstantiateRandomCell(position, Gameplay.Instance.MergedInventory);
            }

            // Fetch new default value
            Shuffle();
        }

        public void Shuffle()
        {
            // The integer Random.Range excludes its maximum, so the +1 makes MaxCounter reachable;
            // Min 2 and Max 4 give 2, 3 or 4.
            Counter = Random.Range(Row.MinCounter, Row.MaxCounter + 1);
        }

        /// <summary>
        /// Copies Row and Counter only; LastDropIndex keeps its own value.
        /// </summary>
        public void Assign(DropCounter other)
        {
            Row = other.Row;
            Counter = other.Counter;
        }

        public void WriteToSave(BinaryWriter writer)
        {
            writer.Write(Counter);
        }

        public void ReadFromSave(BinaryReader reader)
        {
            Counter = reader.ReadInt32();
        }
    }
}
