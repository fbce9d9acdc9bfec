/*
 * Keeps one DropCounter per drop-table row, keyed by the row's ID bytes as a Guid and created on
 * first request. DropFromMask counts down each matching row in table order and drops from rows
 * that reach zero. A save writes the row count and then each row's ID and counter. A load matches
 * IDs back to rows and still reads entries whose row is gone.
 */
using System.Linq;
using UnityEngine;
using System.IO;
using System;
using System.Collections.Generic;
using BELTENIX.Saves;

namespace BELTENIX.Items.Drops
{
	public class DropManager : ISaveData
	{
		Dictionary<Guid, DropCounter> dropCountersByID = new Dictionary<Guid, DropCounter>();
		static readonly DropCounter NULL_COUNTER = new DropCounter(new DropTableRow()); // Garbage collection will sweep whatever this writes to reader, so it shouldn't mess up values

		public DropCounter GetCounter(DropTableRow row)
		{
			DropCounter res;
			// The ID bytes come from Guid.ToByteArray, so there are the 16 that the Guid
			// constructor needs.
			Guid rowId = new Guid(row.ID);
			if (dropCountersByID.TryGetValue(rowId, out res))
			{
				return res;
			}
			else
			{
				res = new DropCounter(row);
				dropCountersByID.Add(rowId, res);
				return res;
			}
		}

		public void Shuffle()
		{
			foreach (DropCounter counter in dropCountersByID.Values)
			{
				counter.Shuffle();
			}
		}

		public void DropFromEntity(Entity entity)
		{
			DropFromMask (entity.DropMask, entity.transform.position);
		}
		
		public void DropFromMask(DropMask mask, Vector2 position)
		{
		    bool bClonedItem = false;
			foreach (DropTableRow row in DropTable.Instance.Rows)
			{
				if (mask.IsRowInMask (row))
				{
					DropCounter counter = GetCounter(row);
					counter.Counter--; // Since we have found one

					// After a row without PassThrough drops, later rows still count down but
					// cannot drop. Example: rows A and B both at 1; if A is PassThrough, both
					// drop, otherwise B reaches 0, skips, and drops on its next matching kill.
					if (!bClonedItem && counter.Counter <= 0)
					{
						counter.PerformDrop(position);
						
						if (!row.PassThrough) {
                            bClonedItem = true;
						}
					}
				}
			}
		}

		public void Assign(DropManager other)
		{
			foreach (DropTableRow row in DropTable.Instance.Rows)
			{
				// GetCounter adds missing counters, so both managers end up with a counter for
				// every table row.
				DropCounter myCounter = GetCounter(row);
				DropCounter otherCounter = other.GetCounter(row);
				myCounter.Assign(otherCounter);
			}
		}

		public void WriteToSave(BinaryWriter writer)
		{
			writer.Write(DropTable.Instance.Rows.Count);
			foreach (DropTableRow row in DropTable.Instance.Rows)
			{
				DropCounter counter = GetCounter(row);
				// BinaryWriter writes a byte array with no length prefix, so exactly 16 ID bytes
				// precede each counter.
				writer.Write(counter.Row.ID);
				AdvancedPlayerPrefs.WriteSaveData<DropCounter>(writer, counter);
			}
		}

		public void ReadFromSave(BinaryReader reader)
		{
			int count = reader.ReadInt32();

			for (int i = 0; i < count; i++)
			{
				// Reads back the 16 raw ID bytes written for each entry.
				Guid rowId = new Guid(reader.ReadBytes(16));
				
				DropTableRow row = DropTable.Instance.Rows.Find((r) =>{
					return new Guid(r.ID) == rowId;
				});
				if (row != null)
				{
					DropCounter counter = GetCounter(row);
					counter.ReadFromSave(reader);
				}
				else
				{
					// An unknown ID still reads a counter the same way a known row does, into the
					// shared throwaway counter, so the next entry is read from the right place.
					NULL_COUNTER.ReadFromSave(reader);
				}
			}
		}
	}
}
