/*
 * iOS backend that calls native Flurry functions. Each call is guarded by a platform check, so no
 * native function is invoked on other platforms, and Shutdown does nothing.
 */
using System.Runtime.InteropServices;

using UnityEngine;

internal class Analytics_iOS : AnalyticsInterface
{
    /// <summary>
    /// "__Internal" binds these externs to functions that are statically linked into the iOS
    /// player, not to a separate library.
    /// </summary>
    [DllImport("__Internal")]
    public static extern void _FlurryInit(string apiKey);

    [DllImport("__Internal")]
    public static extern void _FlurryLogEvent(string eventName, string withParams, bool timed);

    [DllImport("__Internal")]
    public static extern void _FlurryEndTimedEvent(string eventName, string withParams);
	
    [DllImport("__Internal")]
    public static extern void _FlurrySetUserId(string userId);

	
	public void Init (string apiKey)
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			_FlurryInit (apiKey);
		}
	}

	public void LogEvent(string eventName, string withParams, bool timed)
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			_FlurryLogEvent(eventName, withParams, timed);
		}
	}
	
	public void EndTimedEvent(string eventName, string withParams)
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			_FlurryEndTimedEvent(eventName, withParams);
		}
	}

	public void SetUserId(string userId)
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
		     _FlurrySetUserId(userId);
		}
	}

	public void Shutdown()
	{
		
	}

}
