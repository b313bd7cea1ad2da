/*
 * Prompts for a player name on the home town screen whenever DEGameState.IsValidName rejects the
 * world's current name. The continue button trims the input, requires 2 to 20 characters, asks the
 * server whether the name is free and stores it on the world. NameAvailableResponse then either
 * sends a setPlayerName message or clears the stored name.
 */
using UnityEngine;

public class UIGroup_FullScreenWindow_PlayerName : UIGroup_FullScreenWindow
{
	public override bool ShouldBeVisible()
	{
		GameScreen_Town_Home screen = Game.currentScreen as GameScreen_Town_Home;
		return screen != null && !DEGameState.IsValidName(screen.world.playerName);
	}

	public override void Show()
	{
		base.Show();

		if (window == null)
		{
			DEDebug.LogError("Failed finding window");
			return;
		}

		SetupDataEntryPage("welcome", "enter_name", "continue", new UIButtonClickHandler_Delegate(CreateButtonClickedHandler));

		if (window != null)
		{
			// Size and alignment are set after SetupDataEntryPage has built the page, then the
			// window is realigned.
			window.MakeInfoUnique().size = "70%,70%";
			window.MakeInfoUnique().align = "top";
			window.Realign();
		}
	}

	private void CreateButtonClickedHandler()
	{
		Priralin.UIControl_Label inputLabel = window.FindControl<Priralin.UIControl_Label>("input", true);

		if (inputLabel != null)
		{
			// Length is measured after trimming, so "  a  " becomes "a", one character, and is
			// rejected.
			if (inputLabel.text == null || inputLabel.text.Trim().Length < 2 || inputLabel.text.Trim().Length > 20)
			{
				UserMessages.ReportId("invalid_name");
				return;
			}
		}

		UIGroupState.allianceWindow = false;

		UserMessages.ReportId("checking_name_availability");

		// After the request is queued, the trimmed name is stored on the world so
		// NameAvailableResponse can read it back when the reply arrives.
		DEServerRequest request = new DEServerRequest();
		request.SetString("action", "player_name_available");
		request.SetString("playerName", inputLabel.text.Trim());
		request.SetResponseCallback(NameAvailableResponse);
		Game.serverConnection.Enqueue(request);

		(Game.currentScreen as GameScreen_Town_Home).world.playerName = inputLabel.text.Trim();
	}

	public void NameAvailableResponse(DEObjectData data)
	{
		// A reply that arrives after the player has left the home screen is ignored.
		if (!(Game.currentScreen is GameScreen_Town_Home))
		{
			return;
		}

		// A missing reply counts the same as an unavailable name.
		if (data == null || !data.GetBool("available", false))
		{
			UserMessages.ReportId("player_name_taken");
			(Game.currentScreen as GameScreen_Town_Home).world.playerName = string.Empty;
			return;
		}

		string name = (Game.currentScreen as GameScreen_Town_Home).world.playerName;
		SendSetPlayerNameMessage(name);

		AudioManager.Play("ui_created_alliance");
		UserMessages.Report(Priralin.UIText.Get("your_name_is_now", name));
	}

	private void SendSetPlayerNameMessage(string playerName)
	{
		if (playerName != null)
		{
			playerName = playerName.Trim();
			DEObjectData data = new DEObjectData();
			data.SetString("id", "setPlayerName");
			data.SetString("playerName", playerName);

			if (GameScreen_Town_Home.sendMessageFunc != null)
			{
				// The message goes out only when GameScreen_Town_Home.sendMessageFunc is set.
				GameScreen_Town_Home.sendMessageFunc(data, false);
			}
		}
	}
}
