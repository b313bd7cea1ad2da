/*
 * Keeps an in-memory list of requested notifications; Schedule appends one entry and logs it, and
 * CancelAll empties the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// The notifications this app has asked the device to show later, while the game isn't running.
public static class LocalNotifications
{
	public class Notification
	{
		public DateTime fireAt;
		public string message;
		public string title;
		public string subtitle;
	}

	private static List<Notification> scheduled = new List<Notification>();

	/// <summary>
	/// Returns the live list, so callers see later scheduling and can change it.
	/// </summary>
	public static List<Notification> pending
	{
		get { return scheduled; }
	}

	public static void CancelAll()
	{
		scheduled.Clear();
	}

	/// <summary>
	/// Entries are appended as given, with no sorting by fireAt and no check for duplicates.
	/// </summary>
	public static void Schedule( DateTime fireAt, string message, string title, string subtitle )
	{
		Notification notification = new Notification();
		notification.fireAt = fireAt;
		notification.message = message;
		notification.title = title;
		notification.subtitle = subtitle;
		scheduled.Add( notification );
		Debug.Log( "Notification scheduled for " + fireAt + ": " + title + " - " + message );
	}
}
