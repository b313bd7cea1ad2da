/*
 * Backend used on platforms other than iOS and Android. It sends nothing and only writes each call
 * and its arguments to the Unity log.
 */
using UnityEngine;

public class Analytics_Editor : AnalyticsInterface
{
	public void Init (string apiKey)
	{
	}

	public void LogEvent(string eventName, string withParams, bool timed)
	{
		Debug.Log("Analytics.LogEvent(" + eventName + "," + withParams + ", " + timed + ")");
	}
	
	public void EndTimedEvent(string eventName, string withParams)
	{
		Debug.Log("Analytics.EndTimedEvent(" + eventName + "," + withParams + ")");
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
