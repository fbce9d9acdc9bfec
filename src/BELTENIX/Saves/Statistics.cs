/*
 * Keeps one integer counter per Statistic value, stored in a list indexed by the value's integer
 * cast and zero-filled on construction. Copying, saving and loading all walk the values in the
 * order Enum.GetValues returns them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace BELTENIX.Saves
{
	[System.Serializable]
	public class Statistics : ISaveData
	{
		List<int>		items = new List<int>();

		public Statistics()
		{
			for (int i = 0; i < Enum.GetValues(typeof(Statistic)).Length; i++)
			{
				items.Add(0);
			}
		}

		/// <summary>
		/// The enum value is cast directly to a list index, so Statistic values must run
		/// contiguously from 0 to count-1, or access throws ArgumentOutOfRangeException.
		/// </summary>
		public int this[Statistic statistic]
		{
			get
			{
				return items[(int)statistic];
			}
			set
			{
				items[(int)statistic] = value;
			}
		}

		public void Assign(Statistics other)
		{
			foreach (Statistic statistic in Enum.GetValues(typeof(Statistic)))
			{
				this[statistic] = other[statistic];
			}
		}

		public void WriteToSave(BinaryWriter writer)
		{
			foreach (Statistic statistic in Enum.GetValues(typeof(Statistic)))
			{
				writer.Write(this[statistic]);
			}
		}
		/// <summary>
		/// Reads exactly as many Int32 values as WriteToSave wrote, in the same order, so changing
		/// the enum misaligns older saves.
		/// </summary>
		public void ReadFromSave(BinaryReader reader)
		{
			foreach (Statistic statistic in Enum.GetValues(typeof(Statistic)))
			{
				this[statistic] = reader.ReadInt32();
			}
		}
	};

}
