/*
 * Builds a unit-selection bar: a panel with a grid holding one button per unit type that has units
 * available. Subclasses supply the unit dictionary and decide what a click does. Show creates the
 * panel and records the quantities it placed. ShouldBeVisible later checks whether any of those
 * quantities still has current above zero. Hide hands the panel to a fade-out handler and forgets
 * it, while Shutdown removes it at once and also clears the quantities. Each button refreshes its
 * own "current/max" label and greys itself out when current reaches zero.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Priralin;

public abstract class UIGroup_UnitSelectionBar : UIGroup
{
	protected abstract Dictionary<String,UnitQuantity> GetAvailableUnitsList();
	protected abstract void ClickHandler(UnitQuantity unitQuantity, UIControl_Container button);
	
	List<UnitQuantity> quantities = null;
	
	protected UIControl_Container container = null;

	public override bool IsVisible()
	{
		return container != null;
	}

	public override bool ShouldBeVisible()
	{
		// Before the first Show there is nothing to check, so the bar asks to be shown.
		if (quantities == null) return true;

		bool result = false;
		for (int i=0; i<quantities.Count; ++i)
		{
			if (quantities[i].current > 0)
			{
				result = true;
				break;
			}
		}

		return result;
	}

    public override void Hide()
	{
		if (container != null)
		{
			container.AddHandler<UIHandler_FadeOutSubtreeAndDie>();
			// Clearing container makes IsVisible false straight away. The quantities are kept, so
			// ShouldBeVisible still judges the last shown set.
			container = null;
		}
	}
	
	public override void Shutdown()
	{
		if (container != null)
		{
			container.RemoveFromTree();
			container = null;
			quantities = null;
		}
	}
	
	public override void Show()
	{
		container = UISystem.CreateControl<UIControl_Container>("unit_selection_panel");
		Game.uiDrawCall.Add(container, true, -1);

		quantities = new List<UnitQuantity>();
		var dct = GetAvailableUnitsList();
		foreach (var p in dct)
		{
			// Entries with a null quantity, or with nothing to peek, get no button and are not
			// tracked by ShouldBeVisible.
			if (p.Value != null && p.Value.Peek() != null)
			{
				container.FindControl<UIControl_Grid>(true).Add(CreateUnitTypeButton(p.Value, ClickHandler), true, -1);

				quantities.Add(p.Value);
			}
		}

		container.Realign();
	}
	
	public delegate void CreateUnitTypeButton_ClickHandler(UnitQuantity unitQuantity, UIControl_Container button);
	public static UIControl_Container CreateUnitTypeButton(UnitQuantity unitQuantity, CreateUnitTypeButton_ClickHandler clickHandler)
	{
		// Returns null, after logging, when there is no unit to show or it cannot be instantiated.
		if (unitQuantity == null || unitQuantity.Peek() == null) { DEDebug.LogError("Invalid unitQuantity"); return null; }
		DEObject obj = unitQuantity.Peek().Instantiate();
		if (obj == null) { DEDebug.LogError("Unable to create button for object with type id="+unitQuantity.Peek().objectTypeId); return null; }
		
		var container = CreateImageButton(ButtonType.Small, string.Empty, "Lvl "+obj.level, null, string.Empty, null, Color.white, false);
		container.MakeInfoUnique();
		container.info.align = string.Empty;
		container.info.size = "75%h, 100%h";
		container.info.zOffsetId = string.Empty;
		container.info.zOffset = -1.0f;
		container.RemoveHandlersOfTypeRecursively<UIHandler_AlphaFadeIn>();
		container.FindControl<UIControl_Button>(true).Add(UIGroup_FullScreenWindow_Train.CreateUnitIconDrawCall(obj, false), true, -1);
		
		// Rebuilds the lower text, such as "3/5" for current 3 and max 5, and assigns it only when
		// it differs from the shown text.
		container.FindControl<UIControl_Label>("lowerText", true).AddHandler(new UIControlHandler_Delegate(delegate(UIControl owner) {
				string newText = unitQuantity.current + "/" + unitQuantity.max;
				UIControl_Label label = owner as UIControl_Label;
				if (label != null && label.text != newText)
					label.text = newText;
				
				return true;
			}, null));
		
		container.FindControl<UIControl_Button>(true).AddHandler(new UIControlHandler_Delegate(null, delegate(UIControl owner) {
				// Clicked.
				if (clickHandler != null) clickHandler(unitQuantity, container);
			}));

		// When current hits 0, the button is disabled and its draw calls are switched to a
		// black-and-white shader. This handler then returns false, unlike the label handler.
		// Nothing here re-enables the button.
		container.AddHandler(new UIControlHandler_Delegate(delegate(UIControl c) {
				if (unitQuantity.current == 0)
				{
					ForceDisableButton(container);
					return false;
				}
				else
				{
					return true;
				}
				
			}, null));


		return container;
	}
	
	/// <summary>
	/// Disables the first button found and forces the grey shader on every draw call in the
	/// container's subtree.
	/// </summary>
	public static void ForceDisableButton(UIControl_Container container)
	{
		container.FindControl<UIControl_Button>(true).enabled = false;
		var drawCalls = container.FindControls<UIControl_DrawCall>(null, true);
		for (int i=0; i<drawCalls.Count; ++i)
			drawCalls[i].ForceShader("UITransparentBW (AlphaClip)");
	}
}
