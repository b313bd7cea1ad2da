/*
 * Static analytics facade over a platform backend that is created lazily on first use. The backend
 * is native iOS calls, an Android Java plugin, or an editor logger. Init chooses the API key by
 * store and platform, assigns or clears a persistent A/B group, makes sure a user id exists, and
 * then initialises the backend. Every event name gets the group suffix appended, so the event
 * "Start" in group "_A" is sent as "Start_A". Setting disabled turns Init and logging into no-ops.
 */
using System;

using UnityEngine;

using Priralin;

/// Analytics code for registering events with a backend analytics system for data collection.
/// Currently uses Flurry Analytics
public static partial class Analytics
{
	private static AnalyticsInterface _analytics = null;
	
	public static bool disabled = false;
	
	private static AnalyticsInterface GetAnalytics()
	{
		if (_analytics == null)
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer )
			{
				_analytics = new Analytics_iOS();
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				_analytics = new Analytics_Android();
			}
			else
			{
				_analytics = new Analytics_Editor();
			}
			// This branch runs only on first creation, so each backend is added to allInterfaces
			// once.
			allInterfaces.Add(_analytics);
		}
		
		return _analytics;
	}

    public static void Init(ConfigFileContents config, AppStore store)
    {
		if (disabled) { return; }
		
		if (config == null) { Debug.LogError("config is null"); }
		
        AnalyticsInterface analytics = GetAnalytics();
        string key = null;
        
		if (store == AppStore.GooglePlay && Application.platform == RuntimePlatform.Android)
        {
			key = config.GetString("flurry_googleplay");
        }
		else if (store == AppStore.Amazon && Application.platform == RuntimePlatform.Android)
		{
			key = config.GetString ("flurry_amazon");
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
			// On other platforms the key stays null, and the warning below is given only on iOS
			// and Android.
			key = config.GetString("flurry_ios");
			
        }
		
		if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
		{
			if (key == null)
			{
				Debug.LogWarning("Analytics key not configured properly.");
			}
		}
		
		/// A/B Test
		if (config.ContainsKey("ab_test_enable") && config.GetString("ab_test_enable") == "true")
		{
			// A group is drawn only once and then kept across runs, giving roughly an even split.
			if (!PersistentData.HasKey ("FGC_Analytics_ABTestGroup"))
			{
				if (UnityEngine.Random.value > 0.5f)
				{
					PersistentData.SetString ("FGC_Analytics_ABTestGroup", "_A");	
				}
				else
				{
					PersistentData.SetString ("FGC_Analytics_ABTestGroup", "_B");
				}
			}
		}
		else
		{
			// Turning the test off removes the group. GetTestGroup then returns an empty string,
			// and event names get no suffix.
			PersistentData.DeleteKey ("FGC_Analytics_ABTestGroup");
		}
		/// End A/B Test
		
		/// User ID
		string userId = GetUserId ();
		if (userId == null)
		{
			string uniqueCharacteristics1 = System.DateTime.Now.ToLocalTime().ToString ();
			string uniqueCharacteristics2 = (UnityEngine.Random.Range (0, int.MaxValue)).ToString ();
			string uniqueCharacteristics3 = SystemInfo.deviceModel;
			
			// The time, a random integer and the device model are joined and hashed, producing an
			// id of the form user_ followed by digits.
			int idHashcode = Mathf.Abs ((uniqueCharacteristics1 + uniqueCharacteristics2 + uniqueCharacteristics3).GetHashCode ());
			
			string uniqueUserId = "user_" + idHashcode;
			Debug.Log (uniqueUserId);
			Analytics.SetUserId (uniqueUserId);
		}
		else
		{
			Analytics.SetUserId (userId);
		}
		/// End user ID
		
		analytics.Init(key);
		
    }

	public static string GetTestGroup()
	{
		return PersistentData.GetString ("FGC_Analytics_ABTestGroup", "");
	}
	public static void SwitchTestGroup()
	{
		string newGroup = "";
		// With no group stored, newGroup stays empty, so nothing changes.
		if (GetTestGroup () == "_A")
		{
			newGroup = "_B";
		}
		else if (GetTestGroup () == "_B")
		{
			newGroup = "_A";
		}

		PersistentData.SetString ("FGC_Analytics_ABTestGroup", newGroup);
	}

    public static void LogEvent(string eventName, string withParams = null, bool timed = false)
    {
		if (disabled) { return; }
		
        AnalyticsInterface analytics = GetAnalytics();
        if (analytics != null)
        {
            analytics.LogEvent(eventName + GetTestGroup(), withParams, timed);
        }
    }
	
	public static void EndTimedEvent(string eventName, string withParams)
	{
		if (disabled) { return; }
		
		AnalyticsInterface analytics = GetAnalytics();
		if (analytics != null)
		{
			analytics.EndTimedEvent(eventName + GetTestGroup(), withParams);
		}
	}
	
	public static string GetUserId()
	{
		// Returns null when no id is stored, which makes Init generate one.
		if (PersistentData.HasKey("AnalyticsUserId"))
		{
			return PersistentData.GetString("AnalyticsUserId");
		}
		else
		{
			return null;
		}
	}
}
