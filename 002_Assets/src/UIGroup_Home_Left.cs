/*
 * Shows three buttons stacked in the bottom-left corner of the home screen: achievements, battle
 * and battle log. Whether container is non-null is the visibility state. Show builds it and adds
 * it to Game.uiDrawCall only when none exists, Hide fades it out and drops the reference, and
 * Shutdown removes it at once. The group is shown only while no full-screen UI, alliance window,
 * leaderboard or chat panel is open and the shared bottom-button check passes.
 */
using Priralin;
using UnityEngine;

public class UIGroup_Home_Left : UIGroup
{
	/// <summary>
	/// Root of all three buttons; it is null while hidden, and IsVisible reports exactly that.
	/// </summary>
	private UIControl_Container container;

	public override void Shutdown()
	{
		if (container != null)
		{
			// Removed at once rather than faded, then cleared so a later Show builds a new tree.
			container.RemoveFromTree();
			container = null;
		}
	}

	public override bool IsVisible()
	{
		return container != null;
	}

	public override bool ShouldBeVisible()
	{
		if (!UIGroupState.fullScreenUIOpen && !UIGroupState.allianceWindow && !UIGroupState.leaderboardWindow && !UIGroupState.chatPanelOpen)
		{
			return ShouldLeftAndRightBottomButtonsBeVisible();
		}
		return false;
	}

	public override void Hide()
	{
		if (container != null)
		{
			// The reference is cleared while the fade runs, so a Show during the fade builds a new
			// container and does not reuse the dying one.
			FadeOutAndDie(container);
			container = null;
		}
	}

	public override void Show()
	{
		if (container == null)
		{
			// The null check makes repeated Show calls do nothing while the buttons are up.
			container = new UIControl_Container();
			container.SetInfo(new UIControlInfo());
			container.Add(CreateAchievementsButton());
			container.Add(CreateBattleButton());
			container.Add(CreateBattleLogButton());
			Game.uiDrawCall.Add(container);
		}
	}

	private UIControl_Container CreateAchievementsButton()
	{
		UIControl_Container button = CreateImageButton(ButtonType.Medium, "", "", "icon_achievements", "");
		button.MakeInfoUnique();
		button.info.align = "bottom left";
		// All three buttons are bottom-left aligned and stack upward by vertical offset: battle at
		// -0.5%ss with size 25%ss, battle log at -24%ss and achievements at -40.5%ss, each 18%ss.
		button.info.offset = "0.5%ss, -40.5%ss";
		button.info.size = "18%ss,18%ss";
		button.FindControl<UIControl_Sprite>("icon", recursive: true).MakeInfoUnique();
		button.FindControl<UIControl_Sprite>("icon", recursive: true).info.size = "50%h,50%h";
		button.FindControl<UIControl_Sprite>("icon", recursive: true).info.offset = "0,-4%h";
		button.FindControl<UIControl_NineSlice>("background", recursive: true).MakeInfoUnique();
		button.FindControl<UIControl_NineSlice>("background", recursive: true).info.borderSize = "8%ss";
		// Only this button gets the "achievementsTagExclamation" control, placed on its
		// background.
		button.FindControl<UIControl_NineSlice>("background", recursive: true).Add(UISystem.CreateControl("achievementsTagExclamation"));
		button.FindControl<UIControl_Button>(recursive: true).AddHandler(new UIButtonClickHandler_Delegate(delegate()
		{
			PopupWindows.DisplayAchievementsPopUp();
		}));
		return button;
	}

	private UIControl_Container CreateBattleLogButton()
	{
		UIControl_Container button = CreateImageButton(ButtonType.Medium, "", "", "icon_battle_log", "");
		button.MakeInfoUnique();
		button.info.align = "bottom left";
		button.info.offset = "0.5%ss, -24%ss";
		button.info.size = "18%ss,18%ss";
		button.FindControl<UIControl_Sprite>("icon", recursive: true).MakeInfoUnique();
		button.FindControl<UIControl_Sprite>("icon", recursive: true).info.size = "50%h,50%h";
		button.FindControl<UIControl_Sprite>("icon", recursive: true).info.offset = "0,-4%h";
		button.FindControl<UIControl_NineSlice>("background", recursive: true).MakeInfoUnique();
		button.FindControl<UIControl_NineSlice>("background", recursive: true).info.borderSize = "8%ss";
		button.FindControl<UIControl_Button>(recursive: true).AddHandler(new UIButtonClickHandler_Delegate(delegate()
		{
			// The click only sets the battleLog flag; opening the log is left to whatever reads
			// that flag.
			UIGroupState.battleLog = true;
		}));
		return button;
	}

	private UIControl_Container CreateBattleButton()
	{
		// Only the battle button has a text label, taken from UIText "battle", and its icon is
		// larger, at 180%h.
		UIControl_Container button = CreateImageButton(ButtonType.Medium, UIText.Get("battle"), "", "icon_battle", "");
		button.MakeInfoUnique();
		button.info.align = "bottom left";
		button.info.offset = "0.5%ss, -0.5%ss";
		button.info.size = "25%ss, 25%ss";
		button.FindControl<UIControl_Sprite>("icon", recursive: true).MakeInfoUnique();
		button.FindControl<UIControl_Sprite>("icon", recursive: true).info.size = "180%h,180%h";
		button.FindControl<UIControl_Sprite>("icon", recursive: true).info.offset = "0,-4%h";
		button.FindControl<UIControl>("lowerText", recursive: true).MakeInfoUnique();
		button.FindControl<UIControl>("lowerText", recursive: true).info.fontSize = "7%ss";
		button.FindControl<UIControl>("lowerText", recursive: true).info.color = "255,255,180,255";
		button.FindControl<UIControl_Button>(recursive: true).AddHandler(new UIButtonClickHandler_Delegate(delegate()
		{
			// The attack screen opens only if validation of the current town world passes; the
			// cast assumes the current screen is a GameScreen_Town.
			if (GameScreen_Town_Battle_Attack.AttackValidationWithMessages(((GameScreen_Town)Game.currentScreen).world))
			{
				GameScreen_Town_Battle_Attack.GoTo();
			}
		}));
		return button;
	}
}
