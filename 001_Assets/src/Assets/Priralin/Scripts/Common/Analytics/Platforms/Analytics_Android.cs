/*
 * Android backend that forwards calls to a Java Flurry plugin object, built with the current Unity
 * activity. LogEvent passes only the event name; the parameters and the timed flag are not sent.
 * EndTimedEvent does nothing.
 */
using UnityEngine;

public class Analytics_Android : AnalyticsInterface
{
	private AndroidJavaObject m_Plugin;

	public Analytics_Android()
	{
		Debug.Log("Creating Unity->Java Flurry interface");

		AndroidJavaClass unityActivityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		// The plugin's constructor takes the activity, which is read from UnityPlayer's static
		// currentActivity field.
		AndroidJavaObject unityActivity = unityActivityClass.GetStatic<AndroidJavaObject>("currentActivity");

		m_Plugin = new AndroidJavaObject("com.priralin.flurryintegration.FlurryPlugin", unityActivity);
		// Every method below checks m_Plugin, so calls are skipped when it is null.
		if (m_Plugin != null)
		{
			Debug.Log("Flurry plugin created successfully.");
		}
		else
		{
			Debug.LogError("Unable to create Flurry plugin");
		}
	}

	public void Init (string apiKey)
	{
		if (m_Plugin != null)
		{
			m_Plugin.Call("Init", apiKey);
		}
	}

	public void LogEvent(string eventName, string withParams, bool timed)
	{
		if (m_Plugin != null)
		{
			m_Plugin.Call("LogEvent", eventName);
		}
	}
	
	public void EndTimedEvent(string eventName, string withParams)
	{
	}

	public void SetUserId (string userId)
	{
		if (m_Plugin != null)
		{
			m_Plugin.Call ("SetUserId", userId);
		}
	}

	public void Shutdown()
	{
		if (m_Plugin != null)
		{
			m_Plugin.Call("Shutdown");
		}
	}
}
