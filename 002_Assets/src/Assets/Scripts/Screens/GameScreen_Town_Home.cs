/*
 * Screen of the player's own town. GoTo reaches it either through the load screen, which fetches
 * the town for editing, or, offline, through a default town built locally. OnActivate builds the
 * world from the loaded data and opens a DECommandQueue tagged with the world id. It also exposes
 * SendMessage through the static sendMessageFunc, so input handlers and UI windows can apply
 * commands. Commands are applied locally first and queued for the server only when they succeed.
 * The queue is flushed when the app pauses and when the screen closes.
 */
using UnityEngine;

// The player's own town: edits are applied to the town at once and sent to the server in batches.
public class GameScreen_Town_Home : GameScreen_Town
{
	/// <summary>
	/// Null whenever this screen is not active. Callers such as the alliance window check for null
	/// before sending.
	/// </summary>
	public static GameScreen.SendMessageFunc sendMessageFunc = null;

	/// <summary>
	/// Batches commands for the server; each batch carries the action and worldId fields set in
	/// OnActivate.
	/// </summary>
	public static DECommandQueue messageQueue;

	public static void GoTo()
	{
		if (Game.offlineMode)
		{
			GameScreen_Load.loadedData = DEDefaultGameState.Create().ToData();
			Game.ActivateScreen(GameScreenId.Town_Home);
			return;
		}

		GameScreen_Load.nextScreenId = GameScreenId.Town_Home;
		GameScreen_Load.serverRequest = new DEServerRequest();
		GameScreen_Load.serverRequest.SetString("action", "retrieve_for_editing");
		// -1 is sent when no home town id has been stored.
		GameScreen_Load.serverRequest.SetInt("worldId", PlayerPrefs.GetInt("HomeTownID", -1));
		Game.ActivateScreen(GameScreenId.Load);
	}

	public override void OnActivate()
	{
		world = DEGameState.FromData(GameScreen_Load.loadedData);

		base.OnActivate();

		Game.SetLastKnownHomeTown(world);

		// A new queue per activation; OnDeactivate flushes and drops the previous one.
		messageQueue = new DECommandQueue();
		messageQueue.SetField("action", "edit_action");
		messageQueue.SetField("worldId", world.worldId.ToString());
		sendMessageFunc = SendMessage;

		// Structure moves go through the same path but are batched rather than flushed at once.
		Input_StructureMovement.Init(world, message => sendMessageFunc(message, false));

		uiGroupManager.Add(new UIGroup_Home_Left());
		uiGroupManager.Add(new UIGroup_Home_Right());
		uiGroupManager.Add(new UIGroup_PlayerInfo());
		uiGroupManager.Add(new UIGroup_ResourceMeters());
		uiGroupManager.Add(new UIGroup_StructureOptionsPanel());
		uiGroupManager.Add(new UIGroup_BuildPanel());
		uiGroupManager.Add(new UIGroup_PopulateBuildingPanel());
		uiGroupManager.Add(new UIGroup_ChatWindow());
		uiGroupManager.Add(new UIGroup_UserMessages());
		uiGroupManager.Add(new UIGroup_FullScreenWindow_Shop());
		uiGroupManager.Add(new UIGroup_FullScreenWindow_Train());
		uiGroupManager.Add(new UIGroup_FullScreenWindow_Research());
		uiGroupManager.Add(new UIGroup_FullScreenWindow_BattleLog());
		uiGroupManager.Add(new UIGroup_FullScreenWindow_Leaderboard());
		uiGroupManager.Add(new UIGroup_FullScreenWindow_PlayerName());
		uiGroupManager.Add(new UIGroup_FullScreenWindow_Alliance());

		AudioManager.Play("music_home");

		Analytics.LogScreen("Home town");
	}

	// Applies the command to the town; when it succeeds, queues it for the server.
	bool SendMessage(DEObjectData message, bool flushQueue)
	{
		// A command the local town rejects is never sent, so the server only receives commands
		// that have already been applied locally.
		if (!world.ProcessMessage(message))
		{
			return false;
		}

		// Offline, the local town is the only state, so nothing is queued.
		if (!Game.offlineMode)
		{
			messageQueue.Add(message);
			if (flushQueue)
			{
				messageQueue.Flush();
			}
		}
		return true;
	}

	public override void Update()
	{
		base.Update();

		world.Update();

		UpdateInput();

		messageQueue.Update();

		DEMessageClient.Update();
		DEChatClientManager.Update();
	}

	void UpdateInput()
	{
		// Town input is skipped while a collect bubble, any UI interaction or a full-screen window
		// has taken the touch.
		if (collectBubbleInputConsumed
		    || UIHandler_AnyInteraction.check
		    || UIGroupState.fullScreenUIOpen
		    || Game.uiCurrentInteractionPriority > 0)
		{
			return;
		}

		// Map navigation runs only when Input_StructureMovement.Update returns true.
		if (Input_StructureMovement.Update())
		{
			Input_MapNavigation.Update();
		}
	}

	public override void OnApplicationPause(bool start)
	{
		// Going to the background sends the pending commands and reschedules local notifications.
		// Coming back is handled by the base class, which may reload the town.
		if (start && messageQueue != null)
		{
			messageQueue.Flush();
		}
		if (start)
		{
			DELocalNotificationScheduler.RescheduleNotifications(world);
		}

		base.OnApplicationPause(start);
	}

	public override void OnDeactivate()
	{
		// Pending commands are sent before the queue is dropped, so no edit is lost when the
		// screen changes.
		if (messageQueue != null)
		{
			messageQueue.Flush();
			messageQueue = null;
		}
		sendMessageFunc = null;
		DELocalNotificationScheduler.RescheduleNotifications(world);

		Input_StructureMovement.Shutdown();

		base.OnDeactivate();
	}
}
