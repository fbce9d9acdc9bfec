using System.IO;

namespace BELTENIX.Saves
{
	public interface ISaveData
	{
		void WriteToSave(BinaryWriter writer);
		void ReadFromSave(BinaryReader reader);
	}

	/// <summary>
	/// Save data is kept as binary blobs in the player preferences, one per key, in base 64.
	/// </summary>
	public static class AdvancedPlayerPrefs
	{
		/// <summary>
		/// Writes the data's own bytes with no prefix, so it can sit inside another record.
		/// </summary>
		public static void WriteSaveData<T>(BinaryWriter writer, T data) where T : ISaveData
		{
			data.WriteToSave(writer);
		}

		public static void SetSaveData(string key, ISaveData data)
		{
			using (var stream = new System.IO.MemoryStream())
			{
				using (var writer = new BinaryWriter(stream))
				{
					data.WriteToSave(writer);
				}
				UnityEngine.PlayerPrefs.SetString(key, System.Convert.ToBase64String(stream.ToArray()));
			}
		}

		/// <summary>
		/// Returns false, leaving the data untouched, when nothing is stored under the key.
		/// </summary>
		public static bool GetSaveData(string key, ISaveData data)
		{
			if (!UnityEngine.PlayerPrefs.HasKey(key))
				return false;

			byte[] bytes = System.Convert.FromBase64String(UnityEngine.PlayerPrefs.GetString(key));
			using (var reader = new BinaryReader(new System.IO.MemoryStream(bytes)))
			{
				data.ReadFromSave(reader);
			}
			return true;
		}
	}
}
