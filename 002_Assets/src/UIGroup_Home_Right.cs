/*
 * Shows the bottom-right home buttons, which are settings, market and top players, using the same
 * lifecycle as the left group. Show builds the container once and adds it to Game.uiDrawCall, Hide
 * fades it out, and Shutdown removes it. Each button only opens a popup or sets a UIGroupState
 * flag.
 */
using Priralin;
using UnityEngine;

public class UIGroup_Home_Right : UIGroup
{
	/// <summary>
	/// Root of the three buttons; null while hidden, and IsVisible reports exactly that.
	/// </summary>
	private UIControl_Container container;

	public override void Shutdown()
	{
		if (container != null)
		{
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
		// Unlike the left group, this ignores the alliance, leaderboard and chat flags, so these
		// buttons stay up while the leaderboard is open.
		if (!UIGroupState.fullScreenUIOpen)
		{
			return ShouldLeftAndRightBottomButtonsBeVisible();
		}
		return false;
	}

	public override void Hide()
	{
		if (container != null)
		{
			// Cleared during the fade, so a later Show builds a fresh container.
			FadeOutAndDie(container);
			container = null;
		}
	}

	public override void Show()
	{
		if (container == null)
		{
			container = new UIControl_Container();
			container.SetInfo(new UIControlInfo());
			container.Add(CreateSettingsButton());
			container.Add(CreateShopButton());
			container.Add(CreateTopPlayersButton());
			Game.uiDrawCall.Add(container);
		}
	}

	private UIControl_Container CreateSettingsButton()
	{
		UIControl_Container button = CreateImageButton(ButtonType.Medium, "", "", "icon_settings", "");
		button.MakeInfoUnique();
		button.info.align = "bottom right";
		// The buttons mirror the left stack: market at -0.5%ss with size 25%ss, top players at
		// -24%ss and settings at -40.5%ss, each 18%ss.
		button.info.offset = "-0.5%ss, -40.5%ss";
		button.info.size = "18%ss,18%ss";
		button.FindControl<UIControl_Sprite>("icon", recursive: true).MakeInfoUnique();
		button.FindControl<UIControl_Sprite>("icon", recursive: true).info.size = "50%h,50%h";
		button.FindControl<UIControl_Sprite>("icon", recursive: true).info.offset = "0,-4%h";
		button.FindControl<UIControl_NineSlice>("background", recursive: true).MakeInfoUnique();
		button.FindControl<UIControl_NineSlice>("background", recursive: true).info.borderSize = "8%ss";
		button.FindControl<UIControl_Button>(recursive: true).AddHandler(new UIButtonClickHandler_Delegate(delegate()
		{
			PopupWindows.DisplaySettingsPopUp();
		}));
		return button;
	}

	private UIControl_Container CreateTopPlayersButton()
	{
		UIControl_Container button = CreateImageButton(ButtonType.Medium, "", "", "icon_medal", "");
		button.MakeInfoUnique();
		button.info.align = "bottom right";
		button.info.offset = "-0.5%ss, -24%ss";
		button.info.size = "18%ss,18%ss";
		button.FindControl<UIControl_Sprite>("icon", recursive: true).MakeInfoUnique();
		button.FindControl<UIControl_Sprite>("icon", recursive: true).info.size = "50%h,50%h";
		button.FindControl<UIControl_Sprite>("icon", recursive: true).info.offset = "0,-4%h";
		button.FindControl<UIControl_NineSlice>("background", recursive: true).MakeInfoUnique();
		button.FindControl<UIControl_NineSlice>("background", recursive: true).info.borderSize = "8%ss";
		button.FindControl<UIControl_Button>(recursive: true).AddHandler(new UIButtonClickHandler_Delegate(delegate()
		{
			// Setting this flag also hides the left group through its ShouldBeVisible.
			UIGroupState.leaderboardWindow = true;
		}));
		return button;
	}

	private UIControl_Container CreateShopButton()
	{
		UIControl_Container button = CreateImageButton(ButtonType.Medium, UIText.Get("market"), "", "icon_shop", "");
		button.MakeInfoUnique();
		button.info.align = "bottom right";
		button.info.offset = "-0.5%ss, -0.5%ss";
		button.info.size = "25%ss, 25%ss";
		button.FindControl<UIControl_Sprite>("icon", recursive: true).MakeInfoUnique();
		// The market icon is 95%h high, capped by maxSize at 250%h.
		button.FindControl<UIControl_Sprite>("icon", recursive: true).info.maxSize = "250%h,250%h";
		button.FindControl<UIControl_Sprite>("icon", recursive: true).info.size = "95%h,95%h";
		button.FindControl<UIControl_Sprite>("icon", recursive: true).info.offset = "0,-4%h";
		button.FindControl<UIControl>("lowerText", recursive: true).MakeInfoUnique();
		button.FindControl<UIControl>("lowerText", recursive: true).info.fontSize = "7%ss";
		button.FindControl<UIControl>("lowerText", recursive: true).info.color = "255,255,180,255";
		button.FindControl<UIControl_Button>(recursive: true).AddHandler(new UIButtonClickHandler_Delegate(delegate()
		{
			// Pending structure actions are cancelled before the shop flag is set, and that flag
			// also hides the training window.
			Input_StructureMovement.CancelStructureActions();
			UIGroupState.shopWindow = true;
		}));
		return button;
	}
}
