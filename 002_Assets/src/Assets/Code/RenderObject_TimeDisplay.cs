/*
 * Formats a time span as a short countdown and writes it into the inherited label. Subclasses
 * decide when the label is shown and which time span it shows.
 */
using System;
using UnityEngine;
using Priralin;


public class RenderObject_TimeDisplay : RenderObject_Text
{
	public RenderObject_TimeDisplay(DEObject obj) : base(obj) { }

	/// <summary>
	/// All parts are floored. Seven days or more shows "9d"; 1–7 days "1d 5h"; 20–24 h "21h"; 1–20
	/// h "3h 15m"; 30–60 min "45m"; 1–30 min "12m 5s", or "12m " without seconds; under a minute
	/// "45s".
	/// </summary>
	public static string TimeSpanToUserFriendlyString(TimeSpan timeSpan, bool includeSeconds = true)
	{
		if (timeSpan.TotalDays >= 7.0)
		{
			return Mathf.FloorToInt((float) timeSpan.TotalDays) + "d";
		}
		else if (timeSpan.TotalDays >= 1.0)
		{
			return Mathf.FloorToInt((float) timeSpan.TotalDays) + "d " + Mathf.FloorToInt((float) timeSpan.TotalHours % 24) + "h";
		}
		else if (timeSpan.TotalHours >= 20.0)
		{
			return Mathf.FloorToInt((float) timeSpan.TotalHours) + "h";
		}
		else if (timeSpan.TotalHours >= 1.0)
		{
			return Mathf.FloorToInt((float) timeSpan.TotalHours) + "h " + Mathf.FloorToInt((float) timeSpan.TotalMinutes % 60) + "m";
		}
		else if (timeSpan.TotalMinutes >= 30.0)
		{
			return Mathf.FloorToInt((float) timeSpan.TotalMinutes) + "m";
		}
		else if (timeSpan.TotalMinutes >= 10.0)
		{
			return Mathf.FloorToInt((float) timeSpan.TotalMinutes) + "m " + (includeSeconds ? Mathf.FloorToInt((float) timeSpan.TotalSeconds % 60) + "s" : String.Empty);
		}
		else if (timeSpan.TotalMinutes >= 1.0)
		{
			return Mathf.FloorToInt((float) timeSpan.TotalMinutes) + "m " + (includeSeconds ? Mathf.FloorToInt((float) timeSpan.TotalSeconds % 60) + "s" : String.Empty);
		}
		else
		{
			return Mathf.FloorToInt((float) timeSpan.TotalSeconds) + "s";
		}
	}

	/// <summary>
	/// Does nothing without a draw call. When given, the prefix goes straight before the formatted
	/// time, which includes seconds.
	/// </summary>
	protected void SetTimeLeft(TimeSpan timeSpan, string prefix = null)
	{
		if (drawCall != null)
		{
			if (prefix == null)
			{
				SetText(TimeSpanToUserFriendlyString(timeSpan));
			}
			else
			{
				SetText(prefix + TimeSpanToUserFriendlyString(timeSpan));
			}
		}
	}
}
