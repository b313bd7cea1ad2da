using UnityEngine;

public class Analytics_Editor : AnalyticsInterface
{
	public void Init (string apiKey)
	{
	}

	public void LogEvent(string eventName, string withParams, bool timed)
	{
		string msg = "Analytics.LogEvent(" + eventName + "," + withParams + ", " + timed + ")";
		Debug.Log(msg);
	}
	
	public void EndTimedEvent(string eventName, string withParams)
	{
		string msg = "Analytics.EndTimedEvent(" + eventName + "," + withParams + ")";
		Debug.Log(msg);
	}

	public void SetUserId(string userId)
	{
		Debug.Log("Analytics.SetUserId(" + userId + ")");	
	}
	
	public void Shutdown()
	{
		Debug.Log("Analytics.Shutdown()");
	}
}
