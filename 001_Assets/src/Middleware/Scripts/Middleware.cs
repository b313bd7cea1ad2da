using UnityEngine;
using Priralin;

// The services the framework's middleware shares: the log, the app store of this build, and the spreadsheet system.
public static class Middleware
{
	public static AppStore GetAppStore()
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			return AppStore.iTunes;
		}
		return AppStore.GooglePlay;
	}

	public static void Log(string message)
	{
		Debug.Log(message);
	}

	public static void LogWarning(string message)
	{
		Debug.LogWarning(message);
	}

	public static void LogError(string message)
	{
		Debug.LogError(message);
	}

	public static void InitSpreadsheetSystem()
	{
		SpreadsheetCache.Init(Spreadsheet.FromResourceName(SpreadsheetCache.indexResourceName));
	}
}
