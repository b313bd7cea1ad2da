/*
 * Builds and maintains the context menu of action buttons shown when one or more town structures
 * are selected. Each frame Update checks whether the first-selected structure has changed and, if
 * so, RepopulateMenu tears down the old panel and builds a new one. The Create*Button factories
 * each return a button control or null when the action does not apply, and AddToGrid turns each
 * result into a count. The panel, the structure it was built for and the button count published to
 * UIGroupState are shared state that every rebuild resets. Click handlers either open popups, set
 * UIGroupState window flags, or send messages through GameScreen_Town_Home.sendMessageFunc and
 * then call RepopulateMenu.
 */
using UnityEngine;
using Priralin;
using System;
using System.Collections.Generic;

public class UIGroup_StructureOptionsPanel : UIGroup 
{
	/// <summary>
	/// Extension hook that lets other code append buttons to the grid; it must return how many it
	/// added so the published button count stays correct.
	/// </summary>
	public delegate int PopulateMenuOptions(UIGroup_StructureOptionsPanel panel, UIControl_Grid grid, DEObject_Structure currentStructure);
	/// <summary>
	/// Invoked only on the home town screen, after all built-in buttons; null means no extra
	/// buttons.
	/// </summary>
	public static PopulateMenuOptions populateMenuOptions = null;
	
	/// <summary>
	/// The structure the current panel was built for, always the first entry of the selection at
	/// build time; Update compares against it to detect a selection change.
	/// </summary>
	DEObject_Structure currentStructure;
	/// <summary>
	/// Non-null exactly while a panel is on screen, which is what IsVisible reports.
	/// </summary>
	UIControl_Container currentPanel;

    public override void Shutdown() 
	{
		// Unlike Hide, the panel is detached at once rather than handed to a fade-out handler.
		if(currentPanel != null)
		{
			currentPanel.RemoveFromTree();
		}
		currentStructure = null;
	}
	
	public override bool ShouldBeVisible() 
	{
		// Any open popup, chat, full-screen UI or populate panel hides the menu, so setting
		// populateBuildingPanelOpen from the populate button also removes this panel.
		return !UIGroupState.popUpWindowOpen &&
					!UIGroupState.chatPanelOpen &&
					!UIGroupState.fullScreenUIOpen &&
					!UIGroupState.populateBuildingPanelOpen &&
					Input_StructureMovement.GetSelectedStructures().Count > 0;
	}

    public override bool IsVisible() 
	{
		// Show can leave this false when nothing is selected, because RepopulateMenu creates a
		// panel only for a non-null structure.
		return currentPanel != null;
	}

    public override void Update() 
	{
		base.Update();
		
		// A rebuild happens only when the structure the panel was built for leaves the selection;
		// adding or removing other selected structures while it stays selected does not trigger
		// one.
		if(ShouldBeVisible() == true && Input_StructureMovement.GetSelectedStructures().Contains(currentStructure) == false)
		{
			RepopulateMenu();
		}
	}

    public override void Show() 
	{
		base.Show();
		RepopulateMenu();
    }
	
    public override void Hide() 
	{
		if(currentPanel != null)
		{
			// Click handlers are stripped first so buttons on the departing panel no longer act
			// while it is being removed.
			currentPanel.RemoveHandlersOfTypeRecursively<UIButtonClickHandler>();
			currentPanel.AddHandler(new UIHandler_FadeOutSubtreeAndDie());
			currentPanel = null;
		}
		currentStructure = null;
		// Published so other UI can react to how many buttons the menu holds; zero while hidden.
		UIGroupState.structureOptionsPanelButtonCount = 0;
	
		base.Hide();
    }

    public void RepopulateMenu()
	{
		// Reset up front so that an empty selection leaves the count at zero.
		UIGroupState.structureOptionsPanelButtonCount = 0;

		// Only the first selected structure decides which buttons appear; multi-selection actions
		// read the whole selection themselves when clicked.
		currentStructure = (Input_StructureMovement.GetSelectedStructures().Count > 0) ? Input_StructureMovement.GetSelectedStructures()[0]
																					   : null;
		if(currentPanel != null)
		{
			currentPanel.RemoveHandlersOfTypeRecursively<UIButtonClickHandler>();
			currentPanel.AddHandler(new UIHandler_FadeOutSubtreeAndDie());
			currentPanel = null;
		}

		if(currentStructure != null)
		{
			currentPanel = UISystem.CreateControl<UIControl_Container>("structureOptionsPanel");
			
			// The created control may itself be the grid; otherwise the grid found inside it is
			// used.
			UIControl_Grid grid = currentPanel as UIControl_Grid;
			if(grid == null)
			{
				grid = currentPanel.FindControl<UIControl_Grid>(true);
			}
			
			var structureName = currentPanel.FindControl<UIControl_Label>("structureName", true);
			if(structureName != null)
			{
				string name = (currentStructure.spreadsheet.niceName != null) ? currentStructure.spreadsheet.niceName : currentStructure.objectTypeId;
				// Level is appended only for structures that can level up, e.g. maxLevel 5 and
				// level 3 gives the name followed by " (" plus the localized level word plus "
				// 3)".
				structureName.text = name + ((currentStructure.spreadsheet.maxLevel > 1) ? " ("+UIText.Get("level")+" " + currentStructure.level + ")" : string.Empty);
			}
			
			int numButtons = 0;
			// Outside the home town screen only the info button is offered, and the extension hook
			// is not called.
			if(Game.currentScreen is GameScreen_Town_Home)
			{
				// Order of these calls is the order of buttons in the grid; each factory returns
				// null when its action does not apply, adding nothing.
				numButtons += AddToGrid(grid, CreateInfoButton(currentStructure));
				numButtons += AddToGrid(grid, CreateUpgradeButton(currentStructure));
				numButtons += AddToGrid(grid, CreateUpgradeManyButton(currentStructure));
				numButtons += AddToGrid(grid, CreateCollectButton(currentStructure));
				numButtons += AddToGrid(grid, CreateTrainButton(currentStructure));
				numButtons += AddToGrid(grid, CreateResearchButton(currentStructure));
				numButtons += AddToGrid(grid, CreateFinishUpgradeNowButton(currentStructure));
				numButtons += AddToGrid(grid, CreateFinishTrainingNowButton(currentStructure));
				numButtons += AddToGrid(grid, CreateFinishResearchNowButton(currentStructure));
				numButtons += AddToGrid(grid, CreateAlliancesButton(currentStructure));
				numButtons += AddToGrid(grid, CreateRemoveButton(currentStructure));
				numButtons += AddToGrid(grid, CreatePopulateMenu(currentStructure));
				numButtons += AddToGrid(grid, CreateEmptyMenu(currentStructure));
				numButtons += AddToGrid(grid, CreateRequestTroopsButton(currentStructure));
				numButtons += AddToGrid(grid, CreateRearmButton(currentStructure));
				numButtons += AddToGrid(grid, CreateRearmAllButton(currentStructure));
				numButtons += AddToGrid(grid, CreateSelectMultipleVerticalButton(currentStructure));
				numButtons += AddToGrid(grid, CreateSelectMultipleHorizontalButton(currentStructure));
				if(populateMenuOptions != null)
				{
					numButtons += populateMenuOptions(this, grid, currentStructure);
				}
			}
			else
			{
				numButtons += AddToGrid(grid, CreateInfoButton(currentStructure));
			}
			
			UIGroupState.structureOptionsPanelButtonCount = numButtons;
			
			// The panel is registered for drawing only after every button has been added.
			Game.uiDrawCall.Add<UIControl_Container>(currentPanel, true);
		}
	}
	
	public static int AddToGrid(UIControl_Grid grid, UIControl control)
	{
		// Null controls count as zero so callers can sum results without checking.
		if(control == null)
		{
			return 0;
		}
		
		// Padding goes before every control except the first, so three buttons yield button,
		// padding, button, padding, button.
		if(grid.ChildCount() > 0)
		{
			grid.Add<UIControl>(UISystem.CreateControl("smallPadding"), true);
		}
		
		grid.Add<UIControl>(control, true);
		return 1;
	}
	
	public static UIControl CreateInfoButton(DEObject_Structure structure)
	{
		if(structure == null)
		{
			return null;
		}
		
		UIControlHandler handler = new UIButtonClickHandler_Delegate(delegate ()
		{
			PopupWindows.DisplayInfoPopUp(structure, true);
		});
		
		return CreateImageButton(ButtonType.Small, UIText.Get("info"), null, "icon_info", null, handler, Color.white);
	}
	
	public static UIControl CreateUpgradeButton(DEObject_Structure structure)
	{
		// Hidden when the structure is destroyed or more than one structure is selected; the
		// upgrade-all button covers the multi-selection case.
		if(structure == null || structure.hitPoints <= 0 || Input_StructureMovement.GetSelectedStructures().Count > 1)
		{
			return null;
		}

		int maxLevel = structure.spreadsheet.maxLevel;
		// A maxLevel of -1 is treated the same as being at the top level.
		if(maxLevel == -1 || structure.level >= maxLevel || structure.upgrading)
		{
			return null;
		}

		if(structure is DEObject_Workshop && (structure as DEObject_Workshop).researching)
		{
			return null;
		}
		
		// The level is raised by one only long enough to read the cost of the next level, then
		// restored before the button is built.
		int saveLevel = structure.level;
		structure.level = structure.level + 1;
		
		int currency;
		string currencyIcon;
		DECurrencyType type;
		UIGroup.GetCurrencyAmountAndIcon(structure, out currency, out currencyIcon, out type);
		
		structure.level = saveLevel;
		
		return CreateImageButton(ButtonType.Small, UIText.Get("upgrade"), currency.ToString(), "icon_upgrade", currencyIcon,
			new UIButtonClickHandler_Delegate(delegate ()
			{
				PopupWindows.DisplayStructureUpgradePopUp(structure);
			}));
	}
	
	public static UIControl CreateUpgradeManyButton(DEObject_Structure structure)
	{
		// Needs at least two selected structures, the exact complement of the single-structure
		// upgrade button.
		if(Input_StructureMovement.GetSelectedStructures().Count < 2)
		{
			return null;
		}

		return CreateImageButton(ButtonType.Small, UIText.Get("upgrade_all"), null, "icon_upgrade", null,
			new UIButtonClickHandler_Delegate(delegate ()
			{
				PopupWindows.DisplayConfirmPopUp(UIText.Get("confirm"), UIText.Get("upgrade_all_confirm"), delegate ()
				{
					// The selection is read again when the confirm popup is accepted, so it acts
					// on whatever is selected then rather than at build time.
					for(int i = 0; i < Input_StructureMovement.GetSelectedStructures().Count; ++i)
					{
						var s = Input_StructureMovement.GetSelectedStructures()[i];

						int maxLevel = s.spreadsheet.maxLevel;
						// Structures already at their top level or already upgrading are skipped
						// individually instead of cancelling the whole batch.
						if(maxLevel == -1 || s.level >= maxLevel || s.upgrading)
						{
							continue;
						}
						
						var message = new DEObjectData();
						message.SetString("id", "upgrade");
						message.SetInt("objectId", s.id);
						if(GameScreen_Town_Home.sendMessageFunc(message, false))
						{
							// Each successful send plays the upgrade sound of the first selected
							// structure, whichever structure was upgraded.
							AudioManager.Play(Input_StructureMovement.GetSelectedStructures()[0].spreadsheet.upgradeAudioId);
						}
					}
				});
			}));
	}
	
	public static UIControl CreateRemoveButton(DEObject_Structure structure)
	{
		if(!(structure is DEObject_Removable))
		{
			return null;
		}
		
		if(structure.upgrading)
		{
			return null;
		}

		string currencyIcon;
		int currency;
		DECurrencyType type;
		// The cost is read at the current level, unlike the upgrade button which reads it for the
		// next level.
		UIGroup.GetCurrencyAmountAndIcon(structure, out currency, out currencyIcon, out type);

		return CreateImageButton(ButtonType.Small, UIText.Get("remove"), currency.ToString(), "icon_remove", currencyIcon, new UIButtonClickHandler_Upgrade(true));
	}

	public UIControl CreatePopulateMenu(DEObject_Structure structure)
	{
		DEObject_PopulatableStructure populatableStructure = structure as DEObject_PopulatableStructure;
		// Offered only when at least one housing slot is free; embassies are excluded and, when
		// DE.isGC is set, the structure must be connected to the network.
		if(populatableStructure == null || 
			!populatableStructure.HasHousingSpace(1) ||
			populatableStructure is DEObject_Embassy ||
			(DE.isGC && !structure.IsConnectedToNetwork()))
		{
			return null;
		}

		if(populatableStructure.upgrading)
		{
			return null;
		}

		UIControlHandler handler = new UIButtonClickHandler_Delegate(delegate() 
		{ 
			// Show scroll panel containing population menu buttons.
			UIGroupState.populateBuildingPanelOpen = true;
		});

		return CreateImageButton(ButtonType.Small, UIText.Get("populate"), null, "icon_populate", null, handler);
	}

	public UIControl CreateEmptyMenu(DEObject_Structure structure)
	{
		DEObject_PopulatableStructure populatableStructure = structure as DEObject_PopulatableStructure;
		if(populatableStructure == null || populatableStructure.usedHousingSpace <= 0 || (DE.isGC && !structure.IsConnectedToNetwork()))
		{
			return null;
		}
		
		if(populatableStructure.upgrading)
		{
			return null;
		}
		
		// The instance is captured so the click handler can rebuild this same panel.
		UIGroup_StructureOptionsPanel panel = this;
		UIControlHandler handler = new UIButtonClickHandler_Delegate(delegate()
		{ 
			DEObjectData dataObj = new DEObjectData();
			dataObj.SetString("id", "empty");
			dataObj.SetInt("objectId", populatableStructure.id);
			// Recorded before sending, because the send changes housing state that decides whether
			// a rebuild is needed.
			bool hadHousingSpaceLeft = populatableStructure.GetHousingSpaceLeft() > 0;
			GameScreen_Town_Home.sendMessageFunc(dataObj, false);
			
			// Rebuilds when the structure is now empty, so this button disappears, or when it had
			// been full, since the populate button, shown only with free space, can now appear.
			if(populatableStructure.usedHousingSpace == 0 || hadHousingSpaceLeft == false)
			{
				panel.RepopulateMenu();
			}
		});

		return CreateImageButton(ButtonType.Small, UIText.Get("disperse"), null, "icon_empty", null, handler);
	}

	public static UIControl CreateFinishUpgradeNowButton(DEObject_Structure structure)
	{
		if(structure == null)
		{
			return null;
		}
		
		if(structure.upgrading == false)
		{
			return null;
		}
		
		// Cost is computed when the menu is built and is not refreshed while the panel stays open.
		return CreateImageButton(ButtonType.Small, UIText.Get("finish"), structure.ComputeRunesForFinishingUpgradeNow().ToString(), "icon_finish", "icon_crystals", 
						new UIButtonClickHandler_FinishNow(), Color.green);
	}

	public UIControl CreateFinishTrainingNowButton(DEObject_Structure structure)
	{
		var camp = structure as DEObject_TrainingCamp;
		if(camp == null || (DE.isGC && !structure.IsConnectedToNetwork()))
		{
			return null;
		}
		
		// A cost of zero or less hides the button; the cost shown is for the first selected camp
		// only.
		int cost = camp.CalcRunesToFinishTrainingNow();
		if(cost <= 0)
		{
			return null;
		}
		
		return CreateImageButton(ButtonType.Small, "Finish Training", cost.ToString(), "icon_finish", "icon_crystals", 
			new UIButtonClickHandler_Delegate(delegate()
			{
				// Sends finishTrainingNow for every selected structure, not only the camp the
				// button was built for, then rebuilds so the button can vanish.
				for(int i = 0; i < Input_StructureMovement.GetSelectedStructures().Count; ++i)
				{
					var message = new DEObjectData();
					message.SetString("id", "finishTrainingNow");
					message.SetInt("objectId", Input_StructureMovement.GetSelectedStructures()[i].id);
					if(GameScreen_Town_Home.sendMessageFunc(message, false))
					{
						AudioManager.Play("ui_spend_runes");
					}
				}
				RepopulateMenu();
			}), Color.green);
	}

	public UIControl CreateFinishResearchNowButton(DEObject_Structure structure)
	{
		if(structure == null || (DE.isGC && !structure.IsConnectedToNetwork()))
		{
			return null;
		}
		
		var workshop = structure as DEObject_Workshop;
		// Only a workshop that is currently researching gets this button; every other case falls
		// through to null.
		if(workshop != null && workshop.researching)
		{
			return CreateImageButton(ButtonType.Small, UIText.Get("finish"), workshop.ComputeRunesForFinishingResearchNow().ToString(), "icon_finish", "icon_crystals", 
				new UIButtonClickHandler_Delegate(delegate()
				{
					// Like finish-training, the request goes out for each selected structure and
					// the menu is rebuilt afterwards.
					for(int i = 0; i < Input_StructureMovement.GetSelectedStructures().Count; ++i)
					{
						var message = new DEObjectData();
						message.SetString("id", "finishResearch");
						message.SetInt("objectId", Input_StructureMovement.GetSelectedStructures()[i].id);
						if(GameScreen_Town_Home.sendMessageFunc(message, false))
						{
							AudioManager.Play("ui_spend_runes");
						}
					}
					RepopulateMenu();
				}), Color.green);
		}
		
		return null;
	}
	
	public static UIControl CreateAlliancesButton(DEObject_Structure structure)
	{
		// A level of zero hides the alliance button, and only embassies get one.
		if(structure == null || structure.level == 0 || (DE.isGC && !structure.IsConnectedToNetwork()))
		{
			return null;
		}

		DEObject_Embassy embassy = structure as DEObject_Embassy;
		if(embassy != null)
		{
			UIButtonClickHandler_Delegate handler = new UIButtonClickHandler_Delegate(delegate()
			{ 
				// Show alliance window.
				UIGroupState.allianceWindow = true;
			});
			return CreateImageButton(ButtonType.Small, UIText.Get("alliance"), null, "icon_alliance", null, handler);
		}
		
		return null;
	}
	
	public static UIControl CreateResearchButton(DEObject_Structure structure)
	{
		var workshop = structure as DEObject_Workshop;
		// The research button is hidden while the workshop is upgrading.
		if(workshop == null || workshop.upgrading || (DE.isGC && !structure.IsConnectedToNetwork()))
		{
			return null;
		}
		
		UIButtonClickHandler_Delegate handler = new UIButtonClickHandler_Delegate(delegate() 
		{ 
			// Show research window.
			UIGroupState.researchWindow = true;
		});
		return CreateImageButton(ButtonType.Small, UIText.Get("research"), string.Empty, "icon_research", null, handler, new Color(0.8f, 0.8f, 1.0f, 1f));
	}
	
	public static UIControl CreateCollectButton(DEObject_Structure structure)
	{
		var extractor = structure as DEObject_Extractor;
		if(extractor == null || extractor.upgrading || (DE.isGC && !structure.IsConnectedToNetwork()))
		{
			return null;
		}

		string iconForExtractor = "icon_lifeforce";
		Color iconColor = new Color(1.0f, 0.5f, 0.5f, 1f);
		// Silver extractors use the silver icon in yellow; any other extractor uses the lifeforce
		// icon in a light red tint.
		if(extractor is DEObject_ExtractorSilver)
		{
			iconForExtractor = "icon_silver";
			iconColor = Color.yellow;
		}
		
		UIButtonClickHandler_Delegate handler = new UIButtonClickHandler_Delegate(delegate()
		{ 
			SendCollectMessage(extractor);
		});

		var control = CreateImageButton(ButtonType.Small, UIText.Get("collect_currency"), extractor.GetCurrentStorage().ToString(), iconForExtractor, iconForExtractor, handler, iconColor);
			
		// The handler on the upper label keeps the displayed storage current, writing the text
		// only when the number has changed, and returns true each time.
		control.FindControl<UIControl_Label>("upperText", true).AddHandler(new UIControlHandler_Delegate(delegate(UIControl c)
		{
			var upperText = c as UIControl_Label;
			var extractorStorage = extractor.GetCurrentStorage().ToString();
			if(upperText.text != extractorStorage)
			{
				upperText.text = extractorStorage;
			}
			return true;
		}));

		// Button click sounds are stripped from this button.
		control.RemoveHandlersOfTypeRecursively<UIHandler_ButtonClickSound>();
		return control;
	}
	
	public static void SendCollectMessage(DEObject_Extractor extractor)
	{
		// With an empty store no message is sent, so clicking an empty extractor does nothing.
		if(extractor.GetCurrentStorage() == 0)
		{
			return;//nothing to collect
		}
		
		DEObjectData dataObj = new DEObjectData();
		dataObj.SetString("id", "collect");
		dataObj.SetInt("objectId", extractor.id);
		GameScreen_Town_Home.sendMessageFunc(dataObj, false);
	}
	
	public static UIControl CreateTrainButton(DEObject_Structure structure)
	{
		var trainingCamp = structure as DEObject_TrainingCamp;
		if(trainingCamp == null || trainingCamp.upgrading || (DE.isGC && !structure.IsConnectedToNetwork()))
		{
			return null;
		}
		
		UIButtonClickHandler_Delegate handler = new UIButtonClickHandler_Delegate(delegate() 
		{ 
			// Show train window.
			UIGroupState.trainWindow = true;
		});

		return CreateImageButton(ButtonType.Small, UIText.Get("train"), null, "icon_train", null, handler);
	}

	public UIControl CreateRearmButton(DEObject_Structure structure)
	{
		var trap = structure as DEObject_Trap;
		// A trap is offered rearming only when its hit points are zero or below and it is not
		// upgrading.
		if(trap == null || trap.upgrading || trap.hitPoints > 0)
		{
			return null;
		}
		
		UIButtonClickHandler_Delegate handler = new UIButtonClickHandler_Delegate(delegate()
		{
			// The click first goes through a currency offer priced in Currency0 at the rearm cost;
			// the rearm message is sent from the callback, and the menu is rebuilt only if sending
			// succeeded.
			PopupWindows.DoActionWithCurrencyOffer(structure.world, DECurrencyAmount.Create(DECurrencyType.Currency0, trap.CalcCostToRearm()),
				delegate()
				{
					if(SendRearmMessage(trap))
					{
						RepopulateMenu();
					}
				});
		});
		
		return CreateImageButton(ButtonType.Small, UIText.Get("rearm"), trap.CalcCostToRearm().ToString(), "icon_rearm", "icon_silver", handler);
	}
	
	public UIControl CreateRearmAllButton(DEObject_Structure structure)
	{
		if(!(structure is DEObject_Trap))
		{
			return null;
		}
		
		int totalCost = 0;
		// Totals the rearm cost over every trap in the world, not just the selection, e.g. traps
		// costing 0, 40 and 60 give 100.
		DEObject_Trap[] allTraps = structure.world.GetObjects<DEObject_Trap>(null);
		for(int i = 0; allTraps != null && i < allTraps.Length; ++i)
		{
			if(allTraps[i] != null)
			{
				totalCost += allTraps[i].CalcCostToRearm();
			}
		}
		
		// The button is hidden when no trap needs rearming, even though the selected structure is
		// a trap.
		if(totalCost <= 0)
		{
			return null;
		}
		
		UIButtonClickHandler_Delegate handler = new UIButtonClickHandler_Delegate(delegate()
		{
			PopupWindows.DoActionWithCurrencyOffer(structure.world, DECurrencyAmount.Create(DECurrencyType.Currency0, totalCost),
				delegate()
				{
					// The trap array captured at build time is reused when the offer completes;
					// traps whose cost is now zero are skipped.
					for(int i = 0; allTraps != null && i < allTraps.Length; ++i)
					{
						if(allTraps[i] != null && allTraps[i].CalcCostToRearm() > 0)
						{
							SendRearmMessage(allTraps[i]);
						}
					}
					RepopulateMenu();
				});
		});
		
		return CreateImageButton(ButtonType.Small, UIText.Get("rearm_all"), totalCost.ToString(), "icon_rearm_all", "icon_silver", handler);
	}

	/// <summary>
	/// Returns the result of sending, or false for a null trap, so callers can tell whether to
	/// rebuild the menu.
	/// </summary>
	static bool SendRearmMessage(DEObject_Trap trap)
	{
		if(trap != null)
		{
			var message = new DEObjectData();
			message.SetString("id", "rearm");
			message.SetInt("objectId", trap.id);
			return GameScreen_Town_Home.sendMessageFunc(message, false);
		}
		return false;
	}

	public static UIControl CreateRequestTroopsButton(DEObject_Structure structure)
	{
		var embassy = structure as DEObject_Embassy;
		// Requires an embassy above level zero with free housing space that is not upgrading and,
		// when DE.isGC is set, connected to the network.
		if(embassy == null || embassy.upgrading || embassy.GetHousingSpaceLeft() == 0 || embassy.upgrading || embassy.level == 0 || (DE.isGC && !structure.IsConnectedToNetwork()))
		{
			return null;
		}
		
		UIButtonClickHandler_Delegate handler = new UIButtonClickHandler_Delegate(delegate()
		{
			// A negative group id is treated as not belonging to a group, and only a message is
			// reported.
			if(Game.lastKnownHomeTown.groupId < 0)
			{
				UserMessages.ReportId("request_troops_needtobelong");
				return;
			}
			
			// A non-zero cost routes through a confirmation popup whose accept action is
			// DoTroopRequest; a free request goes straight there.
			if(embassy.totalCostToRequestNow > 0)
			{
				PopupWindows.DisplayConfirmPopUp(UIText.Get("request_troops_nobreak"), UIText.Get("request_troops_confirmnow", embassy.totalCostToRequestNow.ToString()), DoTroopRequest, 60, 60, "okay_exclamation");
			}
			else
			{
				DoTroopRequest();
			}
		});
		
		// With no cost the button shows neither an amount nor the crystal icon.
		string currency = (embassy.totalCostToRequestNow == 0) ? null : embassy.totalCostToRequestNow.ToString();
		string icon = (currency != null) ? "icon_crystals" : null;
		return CreateImageButton(ButtonType.Small, UIText.Get("request_troops"), currency, "icon_trooprequest", icon, handler);
	}

	static void DoTroopRequest()
	{
		// The embassy is looked up again from the home town rather than captured from the button,
		// because this method is static and also used as a popup callback.
		var embassy = Game.lastKnownHomeTown.RetrieveFirst<DEObject_Embassy>();
		
		// The last text the player sent is offered as the default; an empty stored value falls
		// back to the localized default text.
		string previousTextEntry = PlayerPrefs.GetString("request_troops_default_text", null);
		if(previousTextEntry == null || previousTextEntry.Length == 0)
		{
			previousTextEntry = UIText.Get("request_troops_default_text");
		}
		
		PopupWindows.DisplayTextEntryPopUp(UIText.Get("request_troops_nobreak"), UIText.Get("request_troops_text"), previousTextEntry, 
			delegate(string requestText)
			{
				// Submitting empty text sends the localized default instead.
				if(requestText == null || requestText.Length == 0)
				{
					requestText = UIText.Get("request_troops_default_text");
				}

				// If runes fall short, the popup for the shortfall is shown and nothing is sent or
				// saved, e.g. cost 30 with 10 runes asks for 20 more.
				if(embassy.totalCostToRequestNow > Game.lastKnownHomeTown.runes)
				{
					PopupWindows.DisplayNeedMoreCrystalsPopUp(embassy.totalCostToRequestNow - Game.lastKnownHomeTown.runes);
				}
				else
				{
					var message = new DEObjectData();
					message.SetString("id", "request_troops");
					message.SetInt("objectId", embassy.id);
					message.SetString("requestText", requestText);
					if(GameScreen_Town_Home.sendMessageFunc(message, false))
					{
						AudioManager.Play(embassy.spreadsheet.upgradeAudioId);
					}
					
					// The text is saved after every affordable request, whether or not the send
					// succeeded.
					PlayerPrefs.SetString("request_troops_default_text", requestText);
				}
			}, null, 30, "okay_exclamation", 70, 40);
	}

	public UIControl CreateSelectMultipleVerticalButton(DEObject_Structure structure)
	{
		// Structures whose spreadsheet disallows multiple selection get no select buttons.
		if(!structure.spreadsheet.allowMultipleSelection)
		{
			return null;
		}

		List<DEObject_Structure> structuresToSelect = new List<DEObject_Structure>();
		// Walks down and up the tile index in steps of 50 from the structure, collecting matching
		// neighbours in both directions.
		SelectMultipleContiguous(structuresToSelect, structure, delegate(int step)
		{
			return step * 50;
		});
		SelectMultipleContiguous(structuresToSelect, structure, delegate(int step)
		{
			return -step * 50;
		});

		// A list holding only the structure itself means no neighbour matched, so the button is
		// hidden.
		if(structuresToSelect.Count <= 1)
		{
			return null;
		}

		UIButtonClickHandler_Delegate handler = new UIButtonClickHandler_Delegate(delegate()
		{ 
			// The list captured at build time is selected, and the rebuild then shows buttons for
			// the new selection.
			Input_StructureMovement.SelectMany(structuresToSelect);
			RepopulateMenu();
		});
		return CreateImageButton(ButtonType.Small, UIText.Get("select_multiple"), null, "icon_multipleselect_vertical", null, handler);
	}

	public UIControl CreateSelectMultipleHorizontalButton(DEObject_Structure structure)
	{
		if(!structure.spreadsheet.allowMultipleSelection)
		{
			return null;
		}

		List<DEObject_Structure> structuresToSelect = new List<DEObject_Structure>();
		// Walks the tile index one step at a time in each direction from the structure.
		SelectMultipleContiguous(structuresToSelect, structure, delegate(int step)
		{
			return step;
		});
		SelectMultipleContiguous(structuresToSelect, structure, delegate(int step)
		{
			return -step;
		});

		if(structuresToSelect.Count <= 1)
		{
			return null;
		}

		UIButtonClickHandler_Delegate handler = new UIButtonClickHandler_Delegate(delegate()
		{ 
			Input_StructureMovement.SelectMany(structuresToSelect);
			RepopulateMenu();
		});
		return CreateImageButton(ButtonType.Small, UIText.Get("select_multiple"), null, "icon_multipleselect_horizontal", null, handler);
	}

	/// <summary>
	/// Maps a step count of 1, 2, 3 and so on to an offset from the starting tile index.
	/// </summary>
	delegate int SelectMultipleContiguousIndex(int step);
	
	void SelectMultipleContiguous(List<DEObject_Structure> list, DEObject_Structure s, SelectMultipleContiguousIndex selectIndex)
	{
		var grid = s.world.navigationGrid;
		if(!list.Contains(s))
		{
			// The starting structure is added once, so calling this twice with the same list does
			// not duplicate it.
			list.Add(s);
		}

		// With indices bounded by 2500 and the vertical walk using steps of 50, the grid is
		// indexed as rows of 50 tiles; e.g. from tile 120 the vertical walks check 170, 220 and so
		// on, then 70, 20.
		int curIndex = Map.PositionToTileIndex(s.position2D);

		for(int step = 1 ;; ++step)
		{
			int index = curIndex + selectIndex(step);
			// The walk stops at the first tile that is out of range, empty, occupied by s itself,
			// or holding a structure of a different type, so only an unbroken run is collected.
			if(0 <= index && index < 2500 && grid[index] != null && grid[index] != s && grid[index].GetType() == s.GetType())
			{
				// Duplicates are skipped because both directions and both callers share one list.
				if(!list.Contains(grid[index]))
				{
					list.Add(grid[index]);
				}
			}
			else
			{
				break;
			}
		}
	}
}
