/*
 * Shows the research window for the selected workshop: a grid of upgrade buttons when idle, or a
 * live progress label while a research is running. Each button describes the next tech level of
 * one unit type from UIGroup_FullScreenWindow_Train.order, with its cost and research time. A
 * click opens an upgrade pop-up, then a currency offer, and only then sends a "researchTech"
 * message for the selected workshop. After a successful send the window flag is cleared and the
 * structure selection is dropped. Buttons whose next level needs a higher workshop level are
 * disabled with a red notice.
 */
using System;
using UnityEngine;

public class UIGroup_FullScreenWindow_Research : UIGroup_FullScreenWindow
{
	/// <summary>
	/// Read afresh on every access: the first selected structure as a workshop, or null when
	/// nothing is selected or the first selection is not a workshop.
	/// </summary>
	DEObject_Workshop workshop { get { return Input_StructureMovement.GetSelectedStructures().Count > 0 ? Input_StructureMovement.GetSelectedStructures()[0] as DEObject_Workshop : null; } }
	
	protected override void CloseButtonClicked()
	{
		base.CloseButtonClicked();
		UIGroupState.researchWindow = false;
	}
	
	public override bool ShouldBeVisible()
	{
		return UIGroupState.researchWindow && !UIGroupState.shopWindow;
	}
	
	public override void Show()
	{
		base.Show();
		
		if(window == null)
		{
			DEDebug.LogError("Failed finding window");
			return;
		}
		
		// The choice between buttons and the progress label is made once per Show; the label later
		// switches to its completed text, but the buttons do not appear until the window is shown
		// again.
		if (!workshop.researching)
		{
			for (int i = 0; i < UIGroup_FullScreenWindow_Train.order.Length; i++)
			{
				AddPageControl( CreateUpgradeButton(UIGroup_FullScreenWindow_Train.order[i]), "main_grid");
			}
		}
		else
		{
			window.FindControl<Priralin.UIControl_Container>("middlesection", true).Add(CreateUpgradeProgressLabel(), false);
		}
		
		SetWindowTitleId("r_and_d");
		
		window.Realign();
	}

    private Priralin.UIControl_Label CreateUpgradeProgressLabel()
    {
        Priralin.UIControl_Label label = Priralin.UISystem.CreateControl<Priralin.UIControl_Label>("mediumText");
        label.MakeInfoUnique();
        label.info.fitToParentWidth = true;
        label.info.align = "centre";
        label.info.textAlign = "centre";
        
        // The workshop is captured when the label is made, so later changes to the selection do
        // not change what the label tracks.
        DEObject_Workshop researchingWorkshop = workshop;
        
        label.AddHandler(new UIControlHandler_Delegate(control =>
        {
            string text = null;
            
            if (!researchingWorkshop.researching)
                text = Priralin.UIText.Get("research_complete");
            else
            {
                TimeSpan timeElapsed = researchingWorkshop.researchTimeLeft;
                
                string objectTypeName = DEObject.FindNiceName(researchingWorkshop.currentlyResearchingTech);
                // The level shown is the one being researched, one above the current tech level: a
                // type at level 2 reads as level 3.
                var level = researchingWorkshop.GetCurrentTechLevelForObjectType(researchingWorkshop.currentlyResearchingTech) + 1;

                text = Priralin.UIText.Get("research_in_progress") + "\n" + objectTypeName + " " + Priralin.UIText.Get("level_lower").Trim() + " " + level + "\n" + Priralin.UIText.Get("time_left") + ": " +
                       RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(timeElapsed, true);
            }
            
            
            Priralin.UIControl_Label panel = control as Priralin.UIControl_Label;
            // Text is assigned only when it differs, so an unchanged label is not reset on every
            // update.
            if (panel != null && panel.text != text)
                panel.text = text;

            return true;
        }));

        return label;
    }
	
	private Priralin.UIControl_Container CreateUpgradeButton(string objectTypeId)
	{
		int currencyCost;
		
		var obj = DEObjectFactory.Create( objectTypeId );
		
		if (obj == null)
		{
			DEDebug.LogError("Unable to create button for object with type id=" + objectTypeId);
			return null;
		}
		
		// The object exists only to describe the unit and draw its icon, so its level is set to
		// the workshop's current tech level for that type.
		obj.level = workshop.GetCurrentTechLevelForObjectType( objectTypeId );

        string levelString = String.Empty;
		
		TimeSpan researchTime = new TimeSpan(0);
		int nextLevel;
		bool maxLevelReached = workshop.MaxLevelReached(objectTypeId);
		DECurrencyType currencyType = DECurrencyType.INVALID;
		
		// At maximum level no research data is looked up, the cost stays 0 and the currency type
		// stays INVALID.
		if (maxLevelReached)
		{
			levelString = "\n" + Priralin.UIText.Get("max_level_reached_training");
			currencyCost = 0;
		}
		else if ( workshop.GetResearchData (objectTypeId, out nextLevel, out currencyType, out currencyCost, out researchTime) )
		{
			levelString = Priralin.UIText.Get("level") + " " + nextLevel;
		}
		else
		{
			// Research data that cannot be found reports a message and yields null instead of a
			// button.
			UserMessages.ReportId("upgrade_data_not_located");
			return null;
		}
		
		string unitName = obj.spreadsheet.niceName;
		// A missing or empty nice name falls back to the object type id.
		if (unitName == null || unitName.Length == 0)
			unitName = obj.objectTypeId;
		
		// A zero cost shows an empty cost text; otherwise the label reads name, "research" and the
		// next level on three lines.
		Priralin.UIControl_Container container = UIGroup.CreateImageButton(UIGroup.ButtonType.Large, unitName + (maxLevelReached ? levelString : ("\n" + Priralin.UIText.Get("research") + "\n" + levelString)), (currencyCost > 0 ? currencyCost.ToString() : String.Empty), null, DECurrencyTypeName.IconName(currencyType), new UIButtonClickHandler_Delegate(
			delegate()
			{
				PopupWindows.DisplayUnitUpgradePopUp(obj, researchTime, currencyType, currencyCost, 
				                                     new UIButtonClickHandler_Delegate(
					delegate()
					{
						PopupWindows.DoActionWithCurrencyOffer(Game.lastKnownHomeTown, DECurrencyAmount.Create(currencyType, currencyCost), 
						 () =>
						 {
							DEObjectData objectData = new DEObjectData();
							objectData.SetString("id", "researchTech");
							// The workshop property is read when the message is built, so the id
							// comes from the selection at confirmation time.
							objectData.SetInt("objectId", workshop.id);
							objectData.SetString("objectTypeId", objectTypeId);
							// The window closes and the selection is cleared only when sending
							// reports success.
							if (GameScreen_Town_Home.sendMessageFunc(objectData, false))
							{
								UIGroupState.researchWindow = false;
								Input_StructureMovement.SelectStructure(null, false);
							}
						});
					})
				);
			}
		)
		, Color.white, true);
		
		container.MakeInfoUnique();
		container.info.align = String.Empty;
		// The button is sized from the container height, 60% wide by 100% high, with z offset -1
		// and its fade-in handlers removed.
		container.info.size = "60%h, 100%h";
		container.info.zOffsetId = String.Empty;
		
		container.info.zOffset = -1f;
		
		container.RemoveHandlersOfTypeRecursively<UIHandler_AlphaFadeIn>();
		
		container.FindControl<Priralin.UIControl_Button>(true).Add(
            UIGroup_FullScreenWindow_Train.CreateUnitIconDrawCall(obj, true), true);

        UIHandler_ButtonScaler scaler = container.FindControl<Priralin.UIControl_Button>(true).FindHandler<UIHandler_ButtonScaler>();
		
		if (scaler != null)
		{
			// The press and hover scale is narrowed to 0.95 to 1.025 when the button has a scaler.
			scaler.smallScale = 0.95f;
			scaler.largeScale = 1.025f;
		}

        DisableButtonIfNecessary(container, objectTypeId);
            
		return container;
	}

    private void DisableButtonIfNecessary(Priralin.UIControl_Container button, string objectTypeId)
    {
        // The workshop level check uses the first workshop in the home world, not the selected
        // structure.
        DEObject_Workshop world = (Game.currentScreen as GameScreen_Town_Home).world.RetrieveFirst<DEObject_Workshop>();

        var requiredWorkshopLevel = world.GetRequiredWorkshopLevelForNextResearch(objectTypeId);
        // A required level of -1 disables the button without any notice text.
        if ( requiredWorkshopLevel == -1) 
            DisableButton(button);

        // A next level that needs workshop level 3 while the workshop is level 2 disables the
        // button and shows the required level in red.
        if (requiredWorkshopLevel > world.level)
        {
            DisableButton(button);
            SetButtonCenterLabel(button, Priralin.UIText.Get("workshop_level_n_required", requiredWorkshopLevel.ToString()), new Color(1f, 0.3f, 0.3f, 1f));
        }
    }
}
