/*
 * Holds the build number and formats it after a localized build label.
 */
using UnityEngine;

public static class Version
{
	public const int Number = 83;

	public static string GetString()
	{
		return Language.GetString("UI.Build") + " " + Version.Number;
	}
}
