/*
 * Collects labels and buttons in a list, then Build places them in order inside the grid of a new
 * "popUpMenu" control, ends the list with a spacer, and sets the offset, priority and depth.
 * Display builds the menu at the mouse position and adds it to Game.uiDrawCall. The static
 * factories fill a builder with scout, attack, alliance and leader actions for another player.
 * Each button gets the caller's click handler plus a second handler that removes an enclosing draw
 * call.
 */
using UnityEngine;
using System.Collections.Generic;
using Priralin;

public class PopUpMenuBuilder
{
	/// <summary>
	/// Controls queued by the Add methods, in the order they will appear in the grid.
	/// </summary>
	List<UIControl> controlsToAdd = new List<UIControl>();

	public PopUpMenuBuilder()
	{

	}

	/// <summary>
	/// A null control is logged and dropped, so a failed CreateControl never reaches the grid.
	/// </summary>
	void AddControl(UIControl control)
	{
		if (control != null)	
		{
			controlsToAdd.Add(control);
		}
		else
		{
			DEDebug.LogError("control is null");
		}
	}

	public void AddLabel(string label)
	{
		AddLabel(label, true);
	}

	public void AddLabel(string label, bool centerText)
	{
		AddLabel(label, centerText, Color.white);
	}

	public void AddLabel(string label, bool centerText, Color color)
	{
		var newLabel = UISystem.CreateControl<UIControl_Label>("mediumText");
		newLabel.MakeInfoUnique();
		newLabel.info.text = label;
		// When centerText is false, the alignment from the "mediumText" template stays as it is.
		if (centerText)
		{
			newLabel.info.align = "center";
			newLabel.info.textAlign = "center";
		}
		newLabel.info.SetColor(color);
		newLabel.text = label;
		AddControl(newLabel);
	}

	public void AddButton(string label, UIControlHandler_Delegate.ClickDelegateFunc onClickFunc, Color color)
	{
		var control = UISystem.CreateControl<UIControl_Container>("textButton");
		control.SetTextInChildLabels(label);
        var button = control.FindControl<UIControl_Button>();

        button.AddHandler(new UIControlHandler_Delegate(null, onClickFunc));

        // This handler is added after the caller's. It climbs to the second UIControl_DrawCall
        // above the clicked control and removes that subtree from the tree.
        button.AddHandler(new UIControlHandler_Delegate(null, (UIControl c) =>
        {
            c.FindParent<UIControl_DrawCall>().FindParent<UIControl_DrawCall>().RemoveFromTree();
        }));
		control.FindControl<UIControl_Sprite>("button_background", true).MakeInfoUnique().SetColor(color);
		AddControl(control);
	}

	public void AddCurrencyButton(string label, string icon, int currencyAmount, UIControlHandler_Delegate.ClickDelegateFunc onClickFunc)
	{
		var control = UISystem.CreateControl<UIControl_Container>("textCurrencyButton");
		var mainLabel = control.FindControl<UIControl_Label>("mainText", true);
		mainLabel.text = label;
		control.FindControl<UIControl_Label>("currencyText", true).text = currencyAmount.ToString();
		control.FindControl<UIControl_Sprite>("currencyIcon", true).MakeInfoUnique().spriteId = icon;

		var button = control.FindControl<UIControl_Button>();
		
		button.AddHandler(new UIControlHandler_Delegate(null, onClickFunc));
			
        button.AddHandler(new UIControlHandler_Delegate(null, (UIControl c) => 
        {
            c.FindParent<UIControl_DrawCall>().FindParent<UIControl_DrawCall>().RemoveFromTree();
        }));

		AddControl(control);
	}

	/// <summary>
	/// Logs and returns null when the template or its grid cannot be made. Otherwise the queued
	/// controls are appended in order, then a spacer. The offset is stored as text, so (75, 355)
	/// becomes "75,355".
	/// </summary>
	public UIControl_Container Build(Vector2 position, int interactionPriority = 20, float zOffset = -85)
	{
		var container = UISystem.CreateControl<UIControl_Container>("popUpMenu");
		if (container == null)
		{
			DEDebug.LogError("Unable to create pop up menu");
			return null;
		}
		var grid = container.FindControl<UIControl_Grid>();
		if (grid == null)
		{
			DEDebug.LogError("Unable to find grid");
			return null;
		}
		for (var i = 0; i < controlsToAdd.Count; i++)
		{
			grid.Add(controlsToAdd[i]);
		}

		grid.Add(UISystem.CreateControl("popUpMenuSpacer"));

		container.MakeInfoUnique().offset = position.x + "," + position.y;
		container.info.interactionPriority = interactionPriority;
		container.info.zOffset = zOffset;

		return container;
	}

	public static PopUpMenuBuilder CreateBuilderWithScoutOption(int targetId)
	{
		var color = new Color(191.0f / 255.0f, 0, 1);

		var builder = new PopUpMenuBuilder();

		builder.AddButton(UIText.Get("scout"), (UIControl c1) => GameScreen_Town_Visit.GoTo(targetId), color);

		return builder;
	}

	public static PopUpMenuBuilder CreateBuilderWithPlayerOptions(string targetName, int targetId, int targetGroupId, int targetTotalPoints)
	{

		// There is no menu for the player's own town, so callers get null instead of a builder.
		if(Game.lastKnownHomeTown.worldId == targetId)
		{
			return null;
		}

		var builder = CreateBuilderWithScoutOption(targetId);

		builder.AddAttackPlayerMenuOption(targetId,targetName, targetGroupId, targetTotalPoints);

		// View-alliance appears only when the target is in an alliance and the alliance window is
		// closed. On DE.isGC it opens PopupWindow_GroupView; otherwise it sets the flags that show
		// that alliance in the window.
		if (targetGroupId >= 0 && !UIGroupState.allianceWindow)
		{
			builder.AddButton(UIText.Get("view_alliance"), (UIControl c1) => 
			{
				UIGroupState.Reset();
				if (DE.isGC)
				{
					PopupWindow_GroupView.Display(targetGroupId);
				}
				else
				{
					UIGroupState.allianceWindow = true;
					UIGroupState.allianceWindowShowSpecificAlliance = targetGroupId;
				}
			}, Color.yellow);
		}

		// Promote, demote and kick appear only inside the alliance window, for a target in the
		// viewer's own group, when the viewer is its leader.
		if (UIGroupState.allianceWindow && targetGroupId >= 0 && targetGroupId == Game.lastKnownHomeTown.groupId && Game.lastKnownHomeTown.groupStatus == PlayerSummary.GroupStatus.Leader)
		{
			builder.AddGroupMemberOption("group_promote", "promote", targetId);
			builder.AddGroupMemberOption("group_demote", "demote", targetId);
			builder.AddGroupMemberOption("group_kick", "kick", targetId);
		}

		return builder;
	}

	// the leader's option for a member of the group: the server tells the member as a world message (group_*)
	void AddGroupMemberOption(string action, string textId, int targetId)
	{
		AddButton(UIText.Get(textId), (UIControl c) =>
		{
			var request = new DEServerRequest();
			request.SetString("action", action);
			request.SetInt("playerId", targetId);
			Game.serverConnection.Enqueue(request);
		}, Color.yellow);
	}

	public static void DisplayPlayerOptionsPopUp(string targetName, int targetId, int targetGroupId, int targetTotalPoints)
	{
		var builder = CreateBuilderWithPlayerOptions(targetName, targetId, targetGroupId, targetTotalPoints);

		if (builder != null)
		{
			builder.Display();
		}
	}


	/// <summary>
	/// Adds nothing for the own town, for a target in the player's own group, or when individual
	/// raids are disabled.
	/// </summary>
	public void AddAttackPlayerMenuOption(int targetPlayerId, string targetPlayersName, int targetPlayerGroupId, int targetPlayersTotalPoints)
	{
		if (targetPlayerId == Game.lastKnownHomeTown.worldId)
		{
			return;
		}

		if (Game.lastKnownHomeTown.groupId == -1 || Game.lastKnownHomeTown.groupId != targetPlayerGroupId)
		{
			if (DE.settings.enableIndividualRaids)
			{
				// The cost and the points at stake are computed when the menu is built and
				// captured by the click handler, so the confirm text repeats the button's numbers.
				var cost = Game.lastKnownHomeTown.ComputeCostToAttackPlayerWithPoints(targetPlayersTotalPoints);

				int lossPoints;
				int victoryPoints;
				DEGameState.CalcAvailablePointsForAttack(Game.lastKnownHomeTown.totalPoints, 
					targetPlayersTotalPoints,out lossPoints, out victoryPoints);

				// Each #-prefixed eight-digit hex code sets the colour of the text that follows
				// it.
				var mainText = UIText.Get("attack") + " " + UIText.Get("victory_initial") + ":#00FF00FF" + victoryPoints +
					" #FFFFFFFF" + UIText.Get("loss_initial") + ":#FF0000FF" + lossPoints;

				AddCurrencyButton(mainText, "icon_crystals", cost, 
					(UIControl c) => 
					{
						var text = "#FFFFFFFF" + UIText.Get("attack") + " #FFFF00FF" + targetPlayersName + "#FFFFFFFF?\n"
							+ UIText.Get("cost") + ": #AAAAFFFF" + cost + "#FFFFFFFF " + UIText.Get("crystals") + "\n"
							+ UIText.Get("max_honor_gain") + ": #00FF00FF" + victoryPoints + "\n"
							+ "#FFFFFFFF" + UIText.Get("max_honor_loss") + ": #FF0000FF" + (-lossPoints);

						PopupWindows.DisplayConfirmPopUp(UIText.Get("attack"), text, 
							() => 
							{
								GameScreen_Town_Battle_Attack.GoTo_DirectAttack(Game.lastKnownHomeTown, targetPlayerId, targetPlayersTotalPoints, targetPlayersName);
							}, 60, DE.isGC ? 55 : 50, "okay_exclamation");
					});
			}
		}
	}

	public void Display(int interactionPriority = 20, float zOffset = -85)
	{
		// Input.mousePosition counts y from the bottom, so y is flipped against Screen.height,
		// then 25 is taken off both axes. For example, mouse (100, 700) on a 1080-high screen
		// gives (75, 355).
		var position = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y) - Vector2.one * 25;
		Game.uiDrawCall.Add(Build(position, interactionPriority, zOffset));
	}
}
