using System.Collections.Generic;
using BELTENIX.Sound;
using UnityEngine;

namespace BELTENIX
{
	/// <summary>
	/// A group of rooms sharing sound banks, music, map tint and default footsteps.
	/// </summary>
	public class Zone : ScriptableObject
	{
		public string AudioKey;
		public List<string> SoundBanks = new List<string>();
		public Color TintColor = Color.white;
		public FloorSurface.FloorType FloorSurface;
	}
}
