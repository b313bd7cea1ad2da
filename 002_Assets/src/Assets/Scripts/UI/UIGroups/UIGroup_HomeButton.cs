/*
 * Shows a home button at the top centre, inside its own container on Game.uiDrawCall, while the
 * optional constructor delegate allows it. The button returns to GameScreen_Town_Home, and hiding
 * it lets it fade out.
 */
using UnityEngine;

public class UIGroup_HomeButton : UIGroup
{
	public delegate bool ShouldBeVisibleFunc();
	private Priralin.UIControl_Container container;

	/// <summary>
	/// Null means the button is always visible.
	/// </summary>
	private ShouldBeVisibleFunc shouldBeVisible = null;

	public UIGroup_HomeButton(ShouldBeVisibleFunc shouldBeVisible = null)
	{
		this.shouldBeVisible = shouldBeVisible;
	}

	public override void Shutdown()
	{
		if (container != null)
		{
			this.container.RemoveFromTree();
			this.container = null;
		}
	}

	public override bool IsVisible()
	{
		return this.container != null;
	}

	public override bool ShouldBeVisible()
	{
		if (this.shouldBeVisible != null)
		{
			return this.shouldBeVisible();
		}

		return true;
	}

	public override void Hide()
	{
		if (this.container != null)
		{
			UIGroup.FadeOutAndDie(this.container);
			this.container = null;
		}
	}

	public override void Show()
	{
		if (this.container != null)
		{
			return;
		}

		this.container = new Priralin.UIControl_Container();
		this.container.SetInfo(new Priralin.UIControlInfo());

		this.container.Add(CreateHomeButton());
		Game.uiDrawCall.Add(this.container);
	}

	public static Priralin.UIControl_Container CreateHomeButton()
	{
		// A grey small button labelled with the "home" text, with no upper text and no currency
		// icon.
		Priralin.UIControl_Container container = UIGroup.CreateImageButton(UIGroup.ButtonType.Small, Priralin.UIText.Get("home"), string.Empty, "icon_home", string.Empty, null, Color.gray, false);
		container.MakeInfoUnique();
		container.info.align = "top center";
		container.info.offset = "0, 3%ss";
		container.info.size = "20%ss,10%ss";

		// The first delegate goes home when Escape is pressed that frame and always returns true;
		// the second goes home unconditionally.
		container.FindControl<Priralin.UIControl_Button>(true).AddHandler(new UIControlHandler_Delegate(delegate(Priralin.UIControl c)
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				GameScreen_Town_Home.GoTo();
			}
			return true;
		}
		,
		delegate(Priralin.UIControl c)
		{
			GameScreen_Town_Home.GoTo();
		}));

		return container;
	}
}
