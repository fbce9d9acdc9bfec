/*
 * Defines the drop table asset: rows of weighted cells, where each cell lists prefabs and the
 * inventory rules that allow them. Instance loads the asset from Resources on first use and again
 * after Flush. A row either spawns every qualifying cell or picks one cell by weight, and each
 * spawned object with a Bouncer gets its cell's spread direction.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using System;
using BELTENIX.Items;

namespace BELTENIX.Items.Drops
{
	public class DropTable : ScriptableObject
	{
		public static string DROP_TABLE_PATH = "Assets/BELTENIX/Resources/Data/DropTable.asset";
		public static string DROP_TABLE_RESOURCE_PATH = "Data/DropTable";

		private static DropTable instance;
		public static DropTable Instance
		{
			get
			{
				// Resources.Load returns null when the asset is absent, and then each access tries
				// to load again.
				if (instance == null)
				{
					Load();
				}
				return instance;
			}
		}
		public static void Flush()
		{
			// Will most likely cause issues if it is changed in a scene,
			// the one impact scene (AnimationScene 1) is okay though.
			instance = null;
		}

		public static void Load()
		{
			instance = Resources.Load<DropTable>(DROP_TABLE_RESOURCE_PATH);
		}

		public List<DropTableRow> Rows = new List<DropTableRow>();
	}

	[Serializable]
	public class DropTableCell
	{
		public Inventory RequiredInventory = new Inventory();
		public Inventory ExcludeInventory = new Inventory();
		public List<GameObject> Prefabs = new List<GameObject>();
		public int Weight = 1;
		public Vector2 BouncerOverride = Vector2.zero;

		public void Instantiate(Vector2 position)
		{
			foreach (GameObject prefab in Prefabs)
			{
				// Empty prefab slots are skipped, and only the spawned root object is checked for
				// a Bouncer.
				if (prefab != null)
				{
					GameObject inst = GameObject.Instantiate(prefab, position, Quaternion.identity) as GameObject;
					
					BELTENIX.Items.Pickups.Bouncer bouncer = inst.GetComponent<BELTENIX.Items.Pickups.Bouncer>();
					if (bouncer != null)
					{
						bouncer.SpreadDirection = BouncerOverride;
					}
				}
			}
		}

		public bool IsRequirementMet(IReadOnlyInventory inventory)
		{
			// The inventory must contain RequiredInventory, and if ExcludeInventory lists items,
			// it must not contain them; an empty exclude list is not checked.
			return inventory.Contains(RequiredInventory) && (ExcludeInventory.ItemCount == 0 || !inventory.Contains(ExcludeInventory));
		}

		public void OnAfterDeserialize()
		{
			RequiredInventory.OnAfterDeserialize();
		}
	}

	[Serializable]
	public class DropTableRow
	{
		public string Name;
		public List<DropTableCell> Cells = new List<DropTableCell>();
		public int MinCounter;
		public int MaxCounter;

		public bool PassThrough;
		public bool DropAll;

		/// <summary>
		/// Each new row gets fresh ID bytes; a row loaded from the asset keeps its saved bytes, and
		/// DropManager keys counters and saves on them.
		/// </summary>
		public byte[] ID = Guid.NewGuid().ToByteArray();

		public void InstantiateAllCells(Vector2 position, IReadOnlyInventory inventory)
		{
			foreach (DropTableCell cell in Cells)
			{
				if (cell.IsRequirementMet(inventory))
				{
					cell.Instantiate(position);
				}
			}
		}

		public int InstantiateRandomCell(Vector2 position, IReadOnlyInventory inventory)
		{
			int totalWeight = 0;
			foreach (DropTableCell cell in Cells)
			{
				if (cell.IsRequirementMet(inventory))
				{
					// Weights below zero count as zero.
					totalWeight += Mathf.Max(0, cell.Weight);
				}
			}

			if (totalWeight != 0)
			{
				// Weights 3 and 1 give a total of 4 and a draw from 1 to 4: draws 1 to 3 hit zero
				// at the first cell, and 4 falls through to the second cell.
				int random = UnityEngine.Random.Range(1, totalWeight + 1);

				for (int i = 0; i < Cells.Count; i++)
				{
					DropTableCell cell = Cells[i];
					if (cell.Weight > 0 && cell.IsRequirementMet(inventory))
					{
						random -= cell.Weight;
						if (random <= 0)
						{
							cell.Instantiate(position);
							// The index counts every cell, including ones that did not qualify.
							return i;
						}
					}
				}
			}
			
			// Reached when no cell qualifies or all qualifying weights are zero.
			return -1;
		}
	}
}
