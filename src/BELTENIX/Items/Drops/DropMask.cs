/*
 * Holds a set of drop table row IDs as Guids, which can be queried and toggled per row. Unity
 * serializes the set through a list of UnityGuid, which OnBeforeSerialize fills and
 * OnAfterDeserialize reads back, skipping invalid entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BELTENIX.Items.Drops
{
	[Serializable]
	public class DropMask : ISerializationCallbackReceiver
	{
		[SerializeField] private List<UnityGuid> guids;

		private HashSet<Guid> maskedRowIds = new HashSet<Guid>();

		public bool IsRowInMask(DropTableRow row)
		{
			return maskedRowIds.Contains(new Guid(row.ID));
		}

		public void SetRowInMask(DropTableRow row, bool value)
		{
			if (value)
			{
				maskedRowIds.Add(new Guid(row.ID));
			}
			else
			{
				maskedRowIds.Remove(new Guid(row.ID));
			}
		}

		public void Assign(DropMask other)
		{
			maskedRowIds.Clear();
			maskedRowIds.UnionWith(other.maskedRowIds);
		}

		public void OnAfterDeserialize()
		{
			maskedRowIds.Clear();
			foreach (var guid in guids)
			{
				if (guid.IsValid())
				{
					maskedRowIds.Add(guid.ToGuid());
				}
			}
			// After loading, the set is the only copy of the IDs; OnBeforeSerialize rebuilds the
			// list from it.
			guids = null;
		}

		public void OnBeforeSerialize()
		{
			guids = maskedRowIds.Select(guid => UnityGuid.FromGuid(guid)).ToList();
		}
	}
}
