/*
 * Shows another player's town for viewing. GoTo requests the town through the loading screen, and
 * OnActivate builds the world from the response and adds the viewing UI and structure input. Each
 * frame the world updates and input goes to structure handling, with map navigation running only
 * when that handler returns true. The structure input is shut down when the screen is left.
 */
using System;
using UnityEngine;
using Debug = UnityEngine.Debug;
using PlayerPrefs = UnityEngine.PlayerPrefs;
using Random = System.Random;

public class GameScreen_Town_Visit : GameScreen_Town
{
	public static void GoTo(int townId)
	{
		GameScreen_Load.nextScreenId = GameScreenId.Town_Visit;
		GameScreen_Load.serverRequest = new DEServerRequest();
		GameScreen_Load.serverRequest.SetString("action", "retrieve");
		GameScreen_Load.serverRequest.SetInt("worldId_Visit", townId);
		Game.ActivateScreen(GameScreenId.Load);
	}

	public override void OnActivate()
	{
		world = DEGameState.FromData(GameScreen_Load.loadedData);

		base.OnActivate();

		Input_StructureMovement.Init(world, null);
		
		// buttons
		uiGroupManager.Add(new UIGroup_HomeButton(null));
		uiGroupManager.Add(new UIGroup_PlayerInfo());
		uiGroupManager.Add(new UIGroup_ResourceMeters_NoRunes());
		uiGroupManager.Add(new UIGroup_StructureOptionsPanel());
		uiGroupManager.Add(new UIGroup_ChatWindow());

		AudioManager.Play("music_home");

		Analytics.LogScreen("Visit town");
	}
	
	public override void Update()
	{
		base.Update();

		if (world != null)
		{
			world.Update();
		}

		UpdateInput();

		DEChatClientManager.Update();
	}
	
	/// <summary>
	/// Any UI interaction, an open full-screen UI or a positive interaction priority blocks all map
	/// input for the frame.
	/// </summary>
	void UpdateInput()
	{
		if (UIHandler_AnyInteraction.check
		    || UIGroupState.fullScreenUIOpen
		    || Game.uiCurrentInteractionPriority > 0)
		{
			return;
		}


		if (Input_StructureMovement.Update())
		{
			Input_MapNavigation.Update();
		}
	}

	public override void OnDeactivate()
	{
		Input_StructureMovement.Shutdown();

		base.OnDeactivate();
	}
}
