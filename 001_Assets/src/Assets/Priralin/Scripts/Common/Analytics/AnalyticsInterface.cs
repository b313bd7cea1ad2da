// An analytics back end (Flurry on iOS and Android, the log in the editor), as both parts of Analytics call it.
// The back ends implement the Flurry-style calls; the game's screen/event/timing calls are sent as Flurry events.
public interface AnalyticsInterface
{
	void Init(string apiKey);
	void LogEvent(string eventName, string withParams, bool timed);
	void EndTimedEvent(string eventName, string withParams);
	void SetUserId(string userId);
	void Shutdown();

	// The session is a timed event, so its length is recorded.
	void StartSession()
	{
		LogEvent("Session", null, true);
	}

	void StopSession()
	{
		EndTimedEvent("Session", null);
	}

	// Flurry sends its events by itself: nothing is held back here.
	void Flush()
	{
	}

	void LogScreen(string title)
	{
		LogEvent("Screen_" + title, null, false);
	}

	void LogEvent(string eventLabel, string eventCategory, string eventAction, long value)
	{
		LogEvent(eventCategory + "_" + eventAction, "label=\"" + eventLabel + "\",value=\"" + value + "\"", false);
	}

	void LogTiming(string timingCategory, long timingInterval, string timingName, string timingLabel)
	{
		LogEvent(timingCategory + "_" + timingName, "label=\"" + timingLabel + "\",interval=\"" + timingInterval + "\"", false);
	}
}
