/*
 * Base for UI groups that are updated each frame: Update compares ShouldBeVisible with IsVisible
 * and calls Show or Hide only when the two disagree, so subclasses override those members and keep
 * their own record of what is on screen. The static helpers build controls from named templates
 * through Priralin.UISystem, make each control's info unique before editing it, and restyle whole
 * subtrees by overriding draw-call shaders. GetCurrencyAmountAndIcon maps an object's spreadsheet
 * costs to an icon and currency type, and the protected helpers label, grey out or lay out bottom
 * buttons.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class UIGroup
{
	public virtual bool ShouldBeVisible()
	{
		return true;
	}

	/// <summary>
	/// Returns the current screen cast to T; when the current screen is another type it logs an
	/// error and returns null, so callers must check the result.
	/// </summary>
	public static T GetScreen<T>() where T: GameScreen
	{
		T screen = Game.currentScreen as T;
		if (screen == null)
		{
			DEDebug.LogError("Unable to retrieve screen '" + typeof(T).Name + "'");
			return default(T);
		}

		return screen;
	}

	public static void TintButton(Priralin.UIControl_Container button, Color color)
	{
		// A button without a "button_background" child is left unchanged.
		if (button.FindControl<Priralin.UIControl_Sprite>("button_background", true) != null)
		{
			button.FindControl<Priralin.UIControl_Sprite>("button_background", true).MakeInfoUnique();
		}
		if (button.FindControl<Priralin.UIControl_Sprite>("button_background", true) != null)
		{
			button.FindControl<Priralin.UIControl_Sprite>("button_background", true).info.SetColor(color);
		}
	}

	/// <summary>
	/// Picks the background sprite and border size in CreateImageButton; None gives a fully
	/// transparent background.
	/// </summary>
	public enum ButtonType
	{
		Small,
		Medium,
		Large,
		None,
	}

	public virtual bool IsVisible()
	{
		return true;
	}

	public virtual void Show()
	{
	}

	public virtual void Hide()
	{
	}

	/// <summary>
	/// Acts only on a change. If ShouldBeVisible is true and IsVisible is false, Show is called
	/// once; IsVisible then turns true and later frames do nothing until the answer changes again.
	/// </summary>
	public virtual void Update()
	{
		bool shouldShow = ShouldBeVisible();
		bool isShowing = IsVisible();

		if (shouldShow && !isShowing)
		{
			Show();
		}
		else if (!shouldShow && isShowing)
		{
			Hide();
		}
	}

	public abstract void Shutdown();

	/// <summary>
	/// Does nothing for a null container. Otherwise it removes the UIButtonClickHandler handlers
	/// before attaching the fade-out handler, and leaves the container to that handler.
	/// </summary>
	public static void FadeOutAndDie(Priralin.UIControl_Container container)
	{
		if (container == null)
		{
			return;
		}

		container.RemoveHandlersOfType<UIButtonClickHandler>();
		container.AddHandler(new UIHandler_FadeOutSubtreeAndDie());
	}

	// helper for creating image button
	public static Priralin.UIControl_Container CreateImageButton(UIGroup.ButtonType buttonType, string lowerText, string upperText, string icon, string currencyIcon, Priralin.UIControlHandler handlerToAdd = null)
	{
		// Both shorter overloads end in the full overload, passing a white tint and no clipping
		// shader.
		return CreateImageButton(buttonType, lowerText, upperText, icon, currencyIcon, handlerToAdd, Color.white, false);
	}

	public static Priralin.UIControl_Container CreateImageButton(UIGroup.ButtonType buttonType, string lowerText, string upperText, string icon, string currencyIcon, Priralin.UIControlHandler handlerToAdd, Color tintColor)
	{
		return CreateImageButton(buttonType, lowerText, upperText, icon, currencyIcon, handlerToAdd, tintColor, false);
	}

	public static Priralin.UIControl_Container CreateImageButton(UIGroup.ButtonType buttonType, string lowerText, string upperText, string icon, string currencyIcon, Priralin.UIControlHandler handlerToAdd, Color tintColor, bool useClippingMaterial)
	{
		// The "imageButton" template must contain the lowerText and upperText labels, the
		// currencyIcon and icon sprites, a button control and a "background" nine-slice, because
		// each lookup is used directly.
		Priralin.UIControl_Container button = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>("imageButton");

		// texts
		button.FindControl<Priralin.UIControl_Label>("lowerText", true).MakeInfoUnique();
		button.FindControl<Priralin.UIControl_Label>("lowerText", true).text = lowerText;

		button.FindControl<Priralin.UIControl_Label>("upperText", true).MakeInfoUnique();
		button.FindControl<Priralin.UIControl_Label>("upperText", true).text = upperText;

		// currency icon
		if (currencyIcon == null || currencyIcon.Length == 0)
		{
			// A null or empty icon name hides the sprite instead of assigning a sprite id.
			button.FindControl<Priralin.UIControl_Sprite>("currencyIcon", true).visible = false;
		}
		else
		{
			button.FindControl<Priralin.UIControl_Sprite>("currencyIcon", true).MakeInfoUnique();
			button.FindControl<Priralin.UIControl_Sprite>("currencyIcon", true).info.spriteId = currencyIcon;
		}

		// main icon
		if (icon == null || icon.Length == 0)
		{
			button.FindControl<Priralin.UIControl_Sprite>("icon", true).visible = false;
		}
		else
		{
			button.FindControl<Priralin.UIControl_Sprite>("icon", true).MakeInfoUnique();
			button.FindControl<Priralin.UIControl_Sprite>("icon", true).info.spriteId = icon;
		}

		// click handler
		if (handlerToAdd != null)
		{
			button.FindControl<Priralin.UIControl_Button>(true).AddHandler(handlerToAdd);
		}

		// style
		button.FindControl<Priralin.UIControl_NineSlice>("background", true).MakeInfoUnique();
		// The tint is set before the switch so the None case can replace it with a transparent
		// colour; the other cases keep it.
		button.FindControl<Priralin.UIControl_NineSlice>("background", true).info.SetColor(tintColor);

		switch (buttonType)
		{
			case UIGroup.ButtonType.Small:
				{
					button.FindControl<Priralin.UIControl_NineSlice>("background", true).info.spriteId = "button_small";
					button.FindControl<Priralin.UIControl_NineSlice>("background", true).info.borderSize = "2%ss";
					break;
				}
			case UIGroup.ButtonType.Medium:
				{
					button.FindControl<Priralin.UIControl_NineSlice>("background", true).info.spriteId = "button_medium";
					button.FindControl<Priralin.UIControl_NineSlice>("background", true).info.borderSize = "10%ss";
					break;
				}
			case UIGroup.ButtonType.Large:
				{
					button.FindControl<Priralin.UIControl_NineSlice>("background", true).info.spriteId = "button_large";
					button.FindControl<Priralin.UIControl_NineSlice>("background", true).info.borderSize = "10%ss";
					break;
				}
			case UIGroup.ButtonType.None:
				{
					button.FindControl<Priralin.UIControl_NineSlice>("background", true).info.spriteId = "flat_white";
					button.FindControl<Priralin.UIControl_NineSlice>("background", true).info.SetColor(new Color(0, 0, 0, 0));
					break;
				}
		}

		if (useClippingMaterial)
		{
			OverrideShaders(button, "UITransparent (AlphaClip)", true);
		}

		return button;
	}

	public static void OverrideShaders(Priralin.UIControl_Container container, string shaderName, bool enableClipping = false)
	{
		if (container == null)
		{
			DEDebug.LogError("UIGroup.OverrideShaders - container is null");
			return;
		}

		if (shaderName == null || shaderName.Length == 0)
		{
			DEDebug.LogError("UIGroup.OverrideShaders - shaderName is invalid");
			return;
		}

		// A null id with a recursive search collects every draw call in the subtree, so one call
		// restyles a whole button or window.
		List<Priralin.UIControl_DrawCall> drawCalls = container.FindControls<Priralin.UIControl_DrawCall>(null, true);
		if (drawCalls != null)
		{
			for (int i = 0; i < drawCalls.Count; i++)
			{
				drawCalls[i].MakeInfoUnique();
				drawCalls[i].info.forceShader = shaderName;
				drawCalls[i].info.enableClipping = enableClipping;

				// Draw calls that already have a GameObject also get their material's shader
				// replaced now through Shader.Find; the others only carry the shader name in their
				// info.
				if (drawCalls[i].hasGameObject)
				{
					drawCalls[i].uniqueMaterial.shader = Shader.Find(shaderName);
				}
			}
		}
	}

	/// <summary>
	/// Writes the label into every child label, keeps the template size when sizeString is null,
	/// and tints the "button_background" sprite.
	/// </summary>
	public static Priralin.UIControl_Container CreateTextButton(string label, Color color, string sizeString)
	{
		Priralin.UIControl_Container button = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>("textButton");
		button.MakeInfoUnique();

		button.SetTextInChildLabels(label);

		if (sizeString != null)
		{
			button.info.size = sizeString;
		}

		button.FindControl<Priralin.UIControl_Sprite>("button_background", true).MakeInfoUnique();
		button.FindControl<Priralin.UIControl_Sprite>("button_background", true).info.SetColor(color);
		return button;
	}

	/// <summary>
	/// Checks costs in a fixed order and uses the first match. Life force wins when currencyBCost
	/// is above 0. Silver is chosen whenever a currencyACost row exists, even at 0, so B = 0 with
	/// an A row of 0 gives silver with amount 0. Crystals need currencyPCost above 0. If nothing
	/// matches, it logs, sets amount 0, icon null and INVALID, and returns false.
	/// </summary>
	public static bool GetCurrencyAmountAndIcon(DEObject obj, out int amount, out string icon, out DECurrencyType currencyType)
	{
		if (obj.spreadsheet.currencyBCost > 0)
		{
			icon = "icon_lifeforce";
			amount = obj.spreadsheet.currencyBCost;
			currencyType = DECurrencyType.LifeForce;
		}
		else if (obj.spreadsheet.HasRow(obj, "currencyACost"))
		{
			icon = "icon_silver";
			amount = obj.spreadsheet.currencyACost;
			currencyType = DECurrencyType.Currency0;
		}
		else if (obj.spreadsheet.currencyPCost > 0)
		{
			icon = "icon_crystals";
			amount = obj.spreadsheet.currencyPCost;
			currencyType = DECurrencyType.CurrencyP;
		}
		else
		{
			DEDebug.LogError("Couldn't determine cost for obj " + obj);
			amount = 0;
			icon = null;
			currencyType = DECurrencyType.INVALID;
			return false;
		}

		return true;
	}

	/// <summary>
	/// Places a centred text draw call inside the "background" container. If the background, the
	/// "textDrawcall" template or its label is missing, nothing is added and nothing is logged.
	/// </summary>
	protected void SetButtonCenterLabel(Priralin.UIControl_Container c, string text, Color color)
	{
		Priralin.UIControl_Container background = c.FindControl<Priralin.UIControl_Container>("background", true);
		if (background != null)
		{
			Priralin.UIControl_DrawCall cost = Priralin.UISystem.CreateControl<Priralin.UIControl_DrawCall>("textDrawcall");
			if (cost != null)
			{
				cost.MakeInfoUnique();
				cost.info.zOffset = -6;

				Priralin.UIControl_Label label = cost.FindControl<Priralin.UIControl_Label>(true);
				if (label != null)
				{
					label.MakeInfoUnique();
					label.info.SetColor(color);
					label.info.text = text;
					label.info.textAlign = "center";
					label.info.align = "center";
					label.info.fitToParentWidth = true;
					label.info.zOffset = -2;
					label.SetTextInChildLabels(text);
					OverrideShaders(cost, "UITransparent (AlphaClip)", true);
					background.Add(cost);
				}
			}
		}
	}

	/// <summary>
	/// Greys the button with the black-and-white alpha-clip shader and disables its button control;
	/// the button stays in the tree.
	/// </summary>
	protected void DisableButton(Priralin.UIControl_Container button)
	{
		OverrideShaders(button, "UITransparentBW (AlphaClip)", true);
		button.FindControl<Priralin.UIControl_Button>(true).enabled = false;
	}

	/// <summary>
	/// Returns false in three cases: portrait (height greater than width) with 3 or more structure
	/// option buttons, 5 or more buttons in any orientation, or the populate building panel open.
	/// So landscape with 4 buttons gives true, and portrait with 3 gives false.
	/// </summary>
	protected bool ShouldLeftAndRightBottomButtonsBeVisible()
	{
		if ((Screen.height > Screen.width && UIGroupState.structureOptionsPanelButtonCount >= 3) ||
			UIGroupState.structureOptionsPanelButtonCount >= 5 ||
			UIGroupState.populateBuildingPanelOpen
			)
		{
			return false;
		}

		return true;
	}

}
