/*
 * Builds the full-screen unit training window, shown only while the train flag is set and the shop
 * window is not open. Show adds one large button per entry in order to the "main_grid" page and
 * puts a used/total capacity label into the bottom panel. Each button previews the unit at the
 * first workshop's tech level for that type, or level 1 without a workshop, and shows its price
 * and icon. A click runs a currency offer, and only its callback sends a "train" message for the
 * first selected structure, which must be a training camp. The camp is looked up from the
 * selection when the label is built, when each button's enabled state is set, and again at click
 * time.
 */
using Priralin;
using System;
using UnityEngine;

public class UIGroup_FullScreenWindow_Train : UIGroup_FullScreenWindow
{
	/// <summary>
	/// Unit type ids, in the order their buttons are added to the grid; if DEObjectFactory cannot
	/// create one, CreateTrainUnitButton logs an error and returns null for it.
	/// </summary>
	public static string[] order = new string[8]
	{
		"soldier",
		"warrior",
		"sniper",
		"wrecker",
		"thief",
		"demexp",
		"grenadier",
		"medic"
	};

	protected override void CloseButtonClicked()
	{
		base.CloseButtonClicked();
		// Clearing the flag makes ShouldBeVisible return false after the base close logic has run.
		UIGroupState.trainWindow = false;
	}

	public override bool ShouldBeVisible()
	{
		if (UIGroupState.trainWindow)
		{
			// The shop window takes priority: trainWindow true with shopWindow true gives false.
			return !UIGroupState.shopWindow;
		}
		return false;
	}

	public override void Show()
	{
		base.Show();
		// If base.Show left no window, nothing is added and the title is not set.
		if (window == null)
		{
			DEDebug.LogError.Invoke("Failed finding window");
			return;
		}
		foreach (string objectTypeId in order)
		{
			AddPageControl(CreateTrainUnitButton(objectTypeId), "main_grid");
		}
		// CreateQueueCapacityLabel returns null when the first selected structure is not a
		// training camp.
		window.FindControl<UIControl_Container>("bottom_panel", recursive: true).Add(CreateQueueCapacityLabel());
		SetWindowTitleId("train_units");
		// Realign runs after all buttons and the label are in place, so the layout includes them.
		window.Realign();
	}

	private UIControl_Label CreateQueueCapacityLabel()
	{
		// Only the first selected structure is considered, and it must be a DEObject_TrainingCamp.
		DEObject_TrainingCamp trainingCamp = ((Input_StructureMovement.GetSelectedStructures().Count <= 0) ? null : (Input_StructureMovement.GetSelectedStructures()[0] as DEObject_TrainingCamp));
		if (trainingCamp == null)
		{
			DEDebug.LogError.Invoke("Invalid training camp.");
			return null;
		}
		UIControl_Label label = UISystem.CreateControl<UIControl_Label>("mediumText");
		if (label == null)
		{
			DEDebug.LogError.Invoke("Unable to create mediumText");
			return null;
		}
		// Each control in these files calls MakeInfoUnique before its info fields are changed.
		label.MakeInfoUnique();
		label.info.align = "centre";
		// The handler rebuilds "used/capacity" on each call, for example 3 used of 10 gives
		// "3/10", and assigns text only when it differs. The camp is captured here, so the label
		// keeps showing this camp even if the selection later changes.
		label.AddHandler(new UIControlHandler_Delegate(delegate(UIControl control)
		{
			if (control is UIControl_Label updatedLabel)
			{
				string text = trainingCamp.capacityUsed + "/" + trainingCamp.spreadsheet.capacity;
				if (updatedLabel.text != text)
				{
					updatedLabel.text = text;
				}
			}
			return true;
		}));
		return label;
	}

	private UIControl_Container CreateTrainUnitButton(string objectTypeId)
	{
		DECurrencyType currencyType;
		DEObject unit = DEObjectFactory.Create(objectTypeId);
		if (unit == null)
		{
			DEDebug.LogError.Invoke("Unable to create button for object with type id=" + objectTypeId);
			return null;
		}
		// The preview unit is what the name, level, price lookup, icon and info popup use, so its
		// level is set before any of them.
		unit.level = 1;
		// The cast assumes the current screen is a GameScreen_Town; on any other screen it throws.
		DEObject_Workshop workshop = ((GameScreen_Town)Game.currentScreen).world.RetrieveFirst<DEObject_Workshop>();
		if (workshop != null)
		{
			unit.level = workshop.GetCurrentTechLevelForObjectType(objectTypeId);
		}
		GetCurrencyAmountAndIcon(unit, out var amount, out var iconId, out currencyType);
		// The label falls back to the type id when the nice name is null or empty, then adds a
		// second line such as "Level 3".
		string text = unit.spreadsheet.niceName;
		if (text == null || text.Length == 0)
		{
			text = unit.objectTypeId;
		}
		text = text + "\nLevel " + unit.level;
		// The amount shown on the button and the amount offered are the same value;
		// TrainUnitButtonClickHandler runs only from the offer's callback.
		UIControl_Container button = CreateImageButton(ButtonType.Large, text, amount.ToString(), null, iconId, new UIControlHandler_Delegate(null, delegate
		{
			PopupWindows.DoActionWithCurrencyOffer(Game.lastKnownHomeTown, DECurrencyAmount.Create(currencyType, amount), delegate
			{
				TrainUnitButtonClickHandler(objectTypeId);
			});
		}), Color.white, true);
		button.MakeInfoUnique();
		button.info.align = "";
		button.info.size = "60%h, 100%h";
		button.info.zOffsetId = "";
		button.info.zOffset = -1f;
		button.RemoveHandlersOfTypeRecursively<UIHandler_AlphaFadeIn>();
		button.FindControl<UIControl_Button>(recursive: true).Add(CreateUnitIconDrawCall(unit));
		button.FindControl<UIControl_Button>(recursive: true).MakeInfoUnique();
		button.FindControl<UIControl_Button>(recursive: true).info.autoRepeat = true;
		// The scale values are changed only when the button already carries a scaler handler.
		UIHandler_ButtonScaler buttonScaler = button.FindControl<UIControl_Button>(recursive: true).FindHandler<UIHandler_ButtonScaler>();
		if (buttonScaler != null)
		{
			buttonScaler.smallScale = 0.95f;
			buttonScaler.largeScale = 1.025f;
		}
		// Decided once while the window is built: the button is disabled when no training camp is
		// selected or the camp cannot train this type.
		DisableButtonIfNecessary(button, objectTypeId);
		UIControl_Container infoButton = UISystem.CreateControl<UIControl_Container>("infoButton");
		if (infoButton != null)
		{
			// The info button sits at the top left of the first draw call in the button tree and
			// opens the info popup with level info for this same preview unit.
			infoButton.MakeInfoUnique().zOffset = -1f;
			infoButton.info.offset = "-80%,-80%";
			infoButton.info.align = "top left";
			button.FindControl<UIControl_DrawCall>(recursive: true).Add(infoButton, true, 0);
			infoButton.FindControl<UIControl_Button>(recursive: true).AddHandler(new UIButtonClickHandler_Delegate(delegate()
			{
				PopupWindows.DisplayInfoPopUp(unit, displayLevelInfo: true);
			}));
		}
		return button;
	}

	private void DisableButtonIfNecessary(UIControl_Container button, string objectTypeId)
	{
		DEObject_TrainingCamp trainingCamp = ((Input_StructureMovement.GetSelectedStructures().Count <= 0) ? null : (Input_StructureMovement.GetSelectedStructures()[0] as DEObject_TrainingCamp));
		if (trainingCamp == null || !trainingCamp.CanTrainUnit(objectTypeId))
		{
			DisableButton(button);
		}
	}

	/// <summary>
	/// The selection is read again when the offer completes; with no training camp selected, an
	/// error is logged and no message is sent.
	/// </summary>
	private void TrainUnitButtonClickHandler(string objectTypeId)
	{
		DEObject_TrainingCamp trainingCamp = ((Input_StructureMovement.GetSelectedStructures().Count <= 0) ? null : (Input_StructureMovement.GetSelectedStructures()[0] as DEObject_TrainingCamp));
		if (trainingCamp == null)
		{
			DEDebug.LogError.Invoke("A training camp is not selected.");
			return;
		}
		DEObjectData message = new DEObjectData();
		message.SetString("id", "train");
		message.SetInt("objectId", trainingCamp.id);
		message.SetString("objectTypeId", objectTypeId);
		GameScreen_Town_Home.sendMessageFunc.Invoke(message, flushQueue: false);
	}

	/// <summary>
	/// Builds a sized container holding the unit's icon sprite from the atlas, material and icon
	/// named in its spreadsheet. It returns null if the template, atlas, sprite or sprite control
	/// is missing.
	/// </summary>
	public static UIControl CreateUnitIconDrawCall(DEObject obj, bool useClippingMaterial = true)
	{
		UIControl_DrawCall drawCall = UISystem.CreateControl<UIControl_DrawCall>("structure_template");
		if (drawCall == null)
		{
			Debug.LogError("Unable to create drawcall");
			return null;
		}
		drawCall.MakeInfoUnique();
		drawCall.info.id = obj.objectTypeId;
		drawCall.info.atlasId = UISystem.MakeIdFromResourcePath(obj.spreadsheet.atlasPath);
		drawCall.info.materialPath = obj.spreadsheet.materialPath;
		drawCall.info.zOffset = -0.5f;
		drawCall.info.zOffsetId = "";
		drawCall.info.offset = "0,0";
		drawCall.info.align = "top left";
		drawCall.info.size = "100%,100%";
		// The atlas is read only after atlasId is set, so it comes from this unit's atlas path.
		UITextureAtlas atlas = drawCall.atlas;
		if (atlas == null)
		{
			DEDebug.LogError.Invoke("Unable to retrieve atlas");
			return null;
		}
		UISprite sprite = atlas.FindSprite(obj.spreadsheet.icon);
		if (sprite == null)
		{
			DEDebug.LogWarning.Invoke("Unable to retrieve sprite: " + obj.spreadsheet.icon);
			return null;
		}
		UIControl_Sprite spriteControl = drawCall.FindControl<UIControl_Sprite>(recursive: true);
		if (spriteControl == null)
		{
			Debug.Log("Unable to find sprite control");
			return null;
		}
		spriteControl.MakeInfoUnique();
		spriteControl.info.spriteId = sprite.id;
		spriteControl.info.zOffsetId = "";
		spriteControl.info.offset = "0,0";
		spriteControl.info.align = "top left";
		spriteControl.info.size = "100%,100%";
		UIControl_Container container = new UIControl_Container();
		container.SetInfo(new UIControlInfo());
		container.info.align = "centre";
		container.Add(drawCall);
		// The target width is 0.288 of the screen height, and the height follows the sprite's
		// aspect; the sprite's own size is used when it is narrower. For a screen height of 1000
		// the target is 288: a 200x100 sprite keeps 200x100, and a 400x200 sprite becomes 288x144.
		float aspect = (float)sprite.originalHeight / (float)sprite.originalWidth;
		float maxWidth = 0.36f * (float)Screen.height * 0.8f;
		float width = maxWidth;
		float height = width * aspect;
		if (width > (float)sprite.originalWidth)
		{
			width = sprite.originalWidth;
			height = sprite.originalHeight;
		}
		container.info.size = width + "," + height;
		// These maximums and preserveAspect further limit the size computed above.
		container.info.maxHeight = "50%";
		container.info.maxWidth = "80%";
		container.info.preserveAspect = true;
		// The default true replaces the shaders of the whole container with the alpha-clip shader.
		if (useClippingMaterial)
		{
			UIGroup.OverrideShaders(container, "UITransparent (AlphaClip)");
		}
		return container;
	}
}
