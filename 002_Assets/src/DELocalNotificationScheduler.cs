/*
 * Rebuilds the device's pending local notifications from a game state. RescheduleNotifications
 * cancels what is already scheduled, then walks every object, adding one notification for each
 * structure still upgrading and each workshop still researching, and finally adds three fixed
 * return reminders. ScheduleTrainingCompleteNotifications finds when training will finish by
 * simulating copies of the state at trial times and bisecting between 0 and 48 hours. It uses
 * IsTrainingComplete as the test on each simulated state.
 */
using System;
using UnityEngine;

public static class DELocalNotificationScheduler
{
	public static void RescheduleNotifications( DEGameState gameState )
	{
		int objectsCount;

		if ( gameState == null )
		{
			return;
		}
		// When DE.isGC is true, scheduling also needs the allowNotificationScheduling preference
		// to be non-zero. A missing preference counts as 0 and skips everything, including the
		// cancel.
		if ( DE.isGC )
		{
			if ( UnityEngine.PlayerPrefs.GetInt( "allowNotificationScheduling", 0) == 0 )
			{
				return;
			}
		}

		DEDebug.Log( "Scheduling notifications" );

		// Cancelling first means repeated calls replace the completion notifications instead of
		// adding more copies of them.
		LocalNotifications.CancelAll();
		objectsCount = gameState.ObjectCount();
		for ( int i = 0; i < objectsCount; ++i )
		{
			DEObjectBase objectBase;

			objectBase = gameState.GetObjectByIndex( i );
			// Removable structures get no notification. The two type checks are independent, so an
			// object matching both would get both notifications.
			if ( objectBase is DEObject_Structure && !( objectBase is DEObject_Removable ) )
			{
				Do_Structure( objectBase as DEObject_Structure );
			}
			if ( objectBase is DEObject_Workshop )
			{
				Do_Workshop( objectBase as DEObject_Workshop );
			}
		}
		ScheduleReturnNotifications( gameState );
	}

	private static void Do_Structure( DEObject_Structure structure )
	{
		if ( structure.upgrading )
		{
			string message;
			DateTime completionDate;

			// Level 0 means first construction. Otherwise the message names the level being
			// reached, so level 2 reports 3.
			if ( structure.level == 0 )
			{
				message = Priralin.UIText.Get( "construction_complete", structure.spreadsheet.niceName );

			}
			else
			{
				message = Priralin.UIText.Get( "upgrade_complete", structure.spreadsheet.niceName, ( structure.level + 1 ).ToString() );
			}
			completionDate = DateTime.Now.Add( structure.timeLeftToUpgrade );
			LocalNotifications.Schedule( completionDate, message, Game.gameName, Game.gameName + " update" );
		}
	}

	private static void Do_Workshop( DEObject_Workshop workshop )
	{
		if ( workshop.researching )
		{
			string message;
			DateTime completionDate;

			message = Priralin.UIText.Get( "research_complete" );
			completionDate = DateTime.Now.Add( workshop.researchTimeLeft );
			LocalNotifications.Schedule( completionDate, message, Game.gameName, Game.gameName + " update" );
		}
	}

	private static void ScheduleTrainingCompleteNotifications( DEGameState gameState )
	{
		if ( IsTrainingComplete( gameState ) )
		{
			return;
		}

		bool renderEnabled;
		bool audioEnabled;
		bool messagingEnabled;
		DateTime startTime;

		startTime = DateTime.Now;
		renderEnabled = RenderObjectManager.enabled;
		audioEnabled = AudioManager.enabled;
		messagingEnabled = UserMessages.enabled;
		RenderObjectManager.enabled = false;
		AudioManager.enabled = false;
		UserMessages.enabled = false;

		TimeSpan durationMax;
		TimeSpan durationMin;

		durationMax = new TimeSpan( 48, 0,	0 );
		durationMin = new TimeSpan( 0, 0, 0 );
		// The bisection keeps durationMin not complete and durationMax complete (or at the 48-hour
		// cap), which relies on training staying complete at any later time. The gap halves each
		// pass until it is at most 15 seconds: 172800 s takes 14 passes and ends near 10.5 s.
		while ( true )
		{
			TimeSpan duration;
			DEGameState gameState2;

			duration = new TimeSpan( durationMin.Ticks + ( ( durationMax.Ticks - durationMin.Ticks ) / 2 ) );
			// Each probe builds a new state from gameState.ToData() and updates that one at
			// serverNow plus the trial duration, so Update is never called on the passed-in state.
			gameState2 = DEGameState.FromData( gameState.ToData() );
			gameState2.forceTime = true;
			gameState2.forcedTime = DE.serverNow.Add( duration );
			gameState2.Update();
			if ( IsTrainingComplete( gameState2 ) )
			{
				durationMax = duration;
			}
			else
			{
				durationMin = duration;
			}

			TimeSpan dif;
			dif = durationMax.Subtract( durationMin );
			if ( dif.TotalSeconds <= 15.0 )
			{
				break;
			}
		}

		// durationMax is the earliest probed time found complete. If no probe was complete, the
		// notification falls at 48 hours.
		LocalNotifications.Schedule( DateTime.Now.Add( durationMax ), Priralin.UIText.Get( "units_ready" ), Game.gameName, Game.gameName + " update" );

		DEDebug.Log( "Simulation time " + DateTime.Now.Subtract( startTime ) );

		UserMessages.enabled = messagingEnabled;
		RenderObjectManager.enabled = renderEnabled;
		AudioManager.enabled = audioEnabled;
	}

	static bool IsTrainingComplete( DEGameState gameState )
	{
		DEObject_TrainingCamp[] trainingCamps;

		trainingCamps = gameState.GetObjects< DEObject_TrainingCamp >( null );
		if ( trainingCamps == null || trainingCamps.Length == 0 )
		{
			// A null array or no camps counts as complete, and null entries are skipped.
			return true;
		}
		for ( int i = 0; i < trainingCamps.Length; ++i )
		{
			if ( trainingCamps[ i ] != null )
			{
				if ( !trainingCamps[ i ].IsTrainingComplete() )
				{
					return false;
				}
			}
		}
		return true;
	}

	static void ScheduleReturnNotifications( DEGameState gameState )
	{
		// Reminders fall 24 hours, 48 hours and 7 days (168 hours) from now.
		LocalNotifications.Schedule( DateTime.Now.Add( new TimeSpan( 24, 00, 00 ) ), Priralin.UIText.Get( "notification_return_day1", gameState.playerName ), Game.gameName, Game.gameName + " update" );
		LocalNotifications.Schedule( DateTime.Now.Add( new TimeSpan( 48, 00, 00 ) ), Priralin.UIText.Get( "notification_return_day2", gameState.playerName ), Game.gameName, Game.gameName + " update" );
		LocalNotifications.Schedule( DateTime.Now.Add( new TimeSpan( 168, 00, 00 ) ), Priralin.UIText.Get( "notification_return_day7", gameState.playerName ), Game.gameName, Game.gameName + " update" );
	}

}
