/*
 * Thin wrapper over Unity PlayerPrefs. Every write or delete is followed by PlayerPrefs.Save, so
 * each change is written out at once rather than waiting for quit. Reads go straight through.
 */
using UnityEngine;

// Data kept between runs of the app, in the player preferences.
public static class PersistentData
{
	public static bool HasKey(string key)
	{
		return PlayerPrefs.HasKey(key);
	}

	public static void DeleteKey(string key)
	{
		PlayerPrefs.DeleteKey(key);
		PlayerPrefs.Save();
	}

	public static int GetInt(string key)
	{
		// With no default given, PlayerPrefs returns 0 for a missing key.
		return PlayerPrefs.GetInt(key);
	}

	public static int GetInt(string key, int defaultValue)
	{
		return PlayerPrefs.GetInt(key, defaultValue);
	}

	public static void SetInt(string key, int value)
	{
		PlayerPrefs.SetInt(key, value);
		PlayerPrefs.Save();
	}

	public static string GetString(string key)
	{
		// With no default given, PlayerPrefs returns an empty string for a missing key.
		return PlayerPrefs.GetString(key);
	}

	public static string GetString(string key, string defaultValue)
	{
		return PlayerPrefs.GetString(key, defaultValue);
	}

	public static void SetString(string key, string value)
	{
		PlayerPrefs.SetString(key, value);
		PlayerPrefs.Save();
	}
}
