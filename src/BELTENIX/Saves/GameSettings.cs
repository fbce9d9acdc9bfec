using System;
using System.IO;

namespace BELTENIX.Saves
{
	/// <summary>
	/// Settings shared by every save slot. An empty LanguageCode means none was chosen yet.
	/// </summary>
	[Serializable]
	public class GameSettings : ISaveData
	{
		public bool PlayMusic = true;
		public bool PlaySound = true;
		public bool PlayVoices = true;
		public bool Vibrate = true;
		public string LanguageCode;

		public void WriteToSave(BinaryWriter writer)
		{
			writer.Write(PlayMusic);
			writer.Write(PlaySound);
			writer.Write(PlayVoices);
			writer.Write(Vibrate);
			writer.Write(LanguageCode ?? string.Empty);
		}

		public void ReadFromSave(BinaryReader reader)
		{
			PlayMusic = reader.ReadBoolean();
			PlaySound = reader.ReadBoolean();
			PlayVoices = reader.ReadBoolean();
			Vibrate = reader.ReadBoolean();
			LanguageCode = reader.ReadString();
		}
	}
}
