/*
 * Base for full-screen windows built from the "game_window" template, whose sections are looked up
 * by id. The window field doubles as visibility state. Show creates the window, adds the close
 * button, attaches it to Game.uiDrawCall and sets UIGroupState.fullScreenWindowOpen. Hide hands
 * the window to a scroll-out handler and clears the flag. The page helpers rebuild sections and
 * track per-page controls, so they only work between Show and Hide.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class UIGroup_FullScreenWindow : UIGroup
{
	protected Priralin.UIControl_Container window;
	/// <summary>
	/// Holds the controls added through AddPageControl, so RemoveCurrentPageControls can clear one
	/// page and leave the rest of the window intact; it is null after Hide.
	/// </summary>
	private List<Priralin.UIControl> currentPageControls = new List<Priralin.UIControl>();

	/// <summary>
	/// Removes the window at once with no animation, unlike Hide.
	/// </summary>
	public override void Shutdown()
	{
		if (window != null)
		{
			window.RemoveFromTree();
			window = null;
		}
	}

	public override bool IsVisible()
	{
		return window != null;
	}

	/// <summary>
	/// Empty here; the close button's delegate calls it, so subclasses override it to react.
	/// </summary>
	protected virtual void CloseButtonClicked()
	{
	}

	/// <summary>
	/// Assumes a window exists, which holds when UIGroup.Update calls it, since Update only hides
	/// while IsVisible. Setting the page list to null makes AddPageControl refuse until the next
	/// Show.
	/// </summary>
	public override void Hide()
	{
		this.window.AddHandler(new UIHandler_ScrollOutAndDie());
		this.window = null;
		this.currentPageControls = null;
		UIGroupState.fullScreenWindowOpen = false;
	}

	public override void Update()
	{
		base.Update();

		// Sets the shared flag again each frame while open, after base.Update may have hidden the
		// window.
		if (IsVisible())
		{
			UIGroupState.fullScreenWindowOpen = true;
		}
	}

	public override void Show()
	{
		// Prevents building a second window while one exists.
		if (window != null)
		{
			return;
		}

		window = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>("game_window");
		currentPageControls = new List<Priralin.UIControl>();

		AddCloseButton();

		Game.uiDrawCall.Add(window);

		UIGroupState.fullScreenWindowOpen = true;
	}

	protected void AddCloseButton()
	{
		Priralin.UIControl_Container closeButton = CreateCloseButton();
		closeButton.FindControl<Priralin.UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(delegate()
		{
			this.CloseButtonClicked();
		}));

		// Requires a "topsection" container in the window.
		this.window.FindControl<Priralin.UIControl_Container>("topsection", true).Add(closeButton);
	}

	/// <summary>
	/// Normally a small button. When DE.isGC is set, it uses the transparent None background, a 50%
	/// icon instead of 80%, and zOffset -4 instead of -1. Any UIHandler_AlphaFadeIn handlers are
	/// stripped from the whole button tree.
	/// </summary>
	public static Priralin.UIControl_Container CreateCloseButton()
	{
		UIGroup.ButtonType buttonType = UIGroup.ButtonType.Small;
		if (DE.isGC)
		{
			buttonType = UIGroup.ButtonType.None;
		}

		Priralin.UIControl_Container closeButton = UIGroup.CreateImageButton(buttonType, null, null, "icon_close", null, null, Color.white, false);
		closeButton.MakeInfoUnique();
		closeButton.info.align = "centre right";
		closeButton.info.size = "10%ss, 10%ss";
		closeButton.info.offset = "-1%ss,0";
		closeButton.info.zOffsetId = string.Empty;
		closeButton.info.zOffset = -1;

		if (DE.isGC)
		{
			closeButton.info.zOffset = -4;
		}

		closeButton.FindControl<Priralin.UIControl_Sprite>("icon", true).MakeInfoUnique();
		if (DE.isGC)
		{
			closeButton.FindControl<Priralin.UIControl_Sprite>("icon", true).info.size = "50%, 50%";
		}
		else
		{
			closeButton.FindControl<Priralin.UIControl_Sprite>("icon", true).info.size = "80%, 80%";
		}

		closeButton.RemoveHandlersOfTypeRecursively<UIHandler_AlphaFadeIn>();
		return closeButton;
	}

	/// <summary>
	/// Mirrors the close button on the left edge with a 1%ss offset, wraps the given delegate as
	/// its click handler, and has no platform variants.
	/// </summary>
	public static Priralin.UIControl_Container CreateBackButton(UIButtonClickHandler_Delegate.OnClickHandlerDelegate d)
	{
		Priralin.UIControl_Container closeButton = UIGroup.CreateImageButton(UIGroup.ButtonType.Small, null, null, "icon_back", null, new UIButtonClickHandler_Delegate(d), Color.white, false);
		closeButton.MakeInfoUnique();
		closeButton.info.align = "centre left";
		closeButton.info.size = "10%ss, 10%ss";
		closeButton.info.offset = "1%ss,0";
		closeButton.info.zOffsetId = string.Empty;
		closeButton.info.zOffset = -1;

		closeButton.FindControl<Priralin.UIControl_Sprite>("icon", true).MakeInfoUnique();
		closeButton.FindControl<Priralin.UIControl_Sprite>("icon", true).info.size = "80%, 80%";

		closeButton.RemoveHandlersOfTypeRecursively<UIHandler_AlphaFadeIn>();
		return closeButton;
	}

	protected void SetWindowTitleId(string textId)
	{
		SetWindowTitle(Priralin.UIText.Get(textId));
	}

	/// <summary>
	/// Reuses the "gameWindowTitle" label in the top section if one exists. Otherwise it creates a
	/// "mediumText" label, and giving it that id lets the next call find it.
	/// </summary>
	protected void SetWindowTitle(string title)
	{
		Priralin.UIControl_Label titleControl = window.FindControl<Priralin.UIControl_Container>("topsection", true).FindControl<Priralin.UIControl_Label>("gameWindowTitle", true);
		if (titleControl == null)
		{
			titleControl = Priralin.UISystem.CreateControl<Priralin.UIControl_Label>("mediumText");
			this.window.FindControl<Priralin.UIControl_Container>("topsection", true).Add(titleControl);
		}

		if (titleControl == null)
		{
			DEDebug.LogError("Unable to create mediumText");
			return;
		}

		titleControl.MakeInfoUnique();
		titleControl.info.id = "gameWindowTitle";
		titleControl.info.align = "centre";
		titleControl.text = title;
	}

	protected Priralin.UIControl_Container CreateBottomButton(string title, Color color, string align = "centre")
	{
		// Bottom buttons always get a fixed size of 20%ss by 8%ss.
		Priralin.UIControl_Container button = UIGroup.CreateTextButton(title, color, "20%ss, 8%ss");
		button.MakeInfoUnique();
		button.info.align = align;
		return button;
	}

	/// <summary>
	/// Empties all three sections. This also removes the close button and title from the top
	/// section, so the close button is rebuilt here and callers must set the title again, as
	/// SetupDataEntryPage does. Does nothing when there is no window.
	/// </summary>
	protected void ResetWindow()
	{
		if (window != null)
		{
			window.FindControl<Priralin.UIControl_Container>("middlesection", true).RemoveAll();
			window.FindControl<Priralin.UIControl_Container>("topsection", true).RemoveAll();
			window.FindControl<Priralin.UIControl_Container>("bottomsection", true).RemoveAll();
			AddCloseButton();
		}
	}

	/// <summary>
	/// Replaces the window contents with a "dataEntryPage". Its caption comes from captionId, del
	/// is attached to the create button, and that button's labels come from buttonTitleId. The
	/// keyboard is raised through the page's UIHandler_TextInput before the page is added and the
	/// window realigned.
	/// </summary>
	protected void SetupDataEntryPage(string titleId, string captionId, string buttonTitleId, UIButtonClickHandler_Delegate del)
	{
		ResetWindow();
		SetWindowTitleId(titleId);

		Priralin.UIControl_Container dataEntryContainer = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>("dataEntryPage");
		dataEntryContainer.FindControl<Priralin.UIControl_Label>("caption", true).text = Priralin.UIText.Get(captionId);

		dataEntryContainer.FindControl<Priralin.UIControl_Container>("createButton", true).FindControl<Priralin.UIControl_Button>(true).AddHandler(del);
		dataEntryContainer.FindControl<Priralin.UIControl_Container>("createButton", true).SetTextIdInChildLabels(buttonTitleId);

		dataEntryContainer.FindHandler<UIHandler_TextInput>().BringUpKeyboard();

		window.FindControl<Priralin.UIControl_Container>("middlesection", true).Add(dataEntryContainer);
		window.Realign();
	}

	/// <summary>
	/// Also restores an empty list after Hide has set it to null.
	/// </summary>
	protected void RemoveCurrentPageControls()
	{
		if (currentPageControls != null)
		{
			for (int i = 0; i < currentPageControls.Count; i++)
			{
				currentPageControls[i].RemoveFromTree();
			}
		}

		this.currentPageControls = new List<Priralin.UIControl>();
	}

	/// <summary>
	/// Logs and returns when the window, the control or the page list is null, as it is after Hide.
	/// </summary>
	public void AddPageControl(Priralin.UIControl_Container control, string parentId = "main_grid")
	{
		if (window == null || control == null || currentPageControls == null)
		{
			DEDebug.LogError("cannot add button");
			return;
		}

		window.FindControl<Priralin.UIControl_Container>(parentId, true).Add(control, false);
		currentPageControls.Add(control);
	}

	protected void CloseWindow()
	{
	}

}
