using UnityEngine;

namespace BELTENIX.Saves
{
	/// <summary>
	/// A ready-made save profile asset under Resources/Prefabs/Items/SaveProfiles.
	/// </summary>
	public class SaveProfileContainer : ScriptableObject
	{
		public SaveProfile Data = new SaveProfile();
	}
}
