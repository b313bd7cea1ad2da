/*
 * Builds and shows the game's modal pop-up windows: confirmations, text entry, object info and
 * upgrade panels, troop donation, settings and achievements. Each window comes from
 * CreatePopUpWindowWithContents, which instantiates the "popUpWindow" template, sizes its frame,
 * connects a close button to the window's UIHandler_PopUpCloser, inserts the caller's contents,
 * and starts closing the window held in activeWindow before replacing it. Display methods build
 * contents from a named template, attach click handlers (usually the caller's action first, then
 * one that starts the closing animation) and add the window to Game.uiDrawCall, while the public
 * Create methods return it without adding it. Info and upgrade pop-ups read obj.level and its
 * spreadsheet, raising the level for a moment to show next-level values and then restoring it.
 * Currency checks either run the action at once or offer a purchase sent through
 * GameScreen_Town_Home.sendMessageFunc.
 */
using ChartboostSDK;
using Priralin;
using System;
using System.Collections.Generic;
using UnityEngine;

public static class PopupWindows
{
    /// <summary>
    /// Receives the label text when the confirm button of a text entry pop-up is pressed.
    /// </summary>
    public delegate void TextEnteredDelegate(string text);
    /// <summary>
    /// Reads an outside flag; BindPopupToVariable polls it to decide when to close a window.
    /// </summary>
    public delegate bool GetBool();
    /// <summary>
    /// Writes the outside flag polled through GetBool; BindPopupToVariable sets it true on binding
    /// and false on cancel.
    /// </summary>
    public delegate void SetBool(bool b);
    /// <summary>
    /// Action run by DoActionWithCurrencyOffer once enough currency is held.
    /// </summary>
    public delegate void ActionDelegate();
    /// <summary>
    /// Most recent window built by CreatePopUpWindowWithContents; the next call starts this one's
    /// closing animation before taking its place.
    /// </summary>
    public static UIControl_Container activeWindow = null;

    /// <summary>
    /// Sets the text of the "popup_title" label found anywhere under popUp; a null popUp or a
    /// missing label leaves everything unchanged.
    /// </summary>
    public static void SetTitle(UIControl_Container popUp, string titleText)
    {
        if (popUp != null)
        {
            UIControl_Label popUpTitle = popUp.FindControl<UIControl_Label>("popup_title", recursive: true);

            if (popUpTitle != null)
            {
                // Both the info returned by MakeInfoUnique and the label's own text are set, the
                // same pairing used for labels throughout this class.
                popUpTitle.MakeInfoUnique().text = titleText;
                popUpTitle.text = titleText;
            }
        }
    }


    /// <summary>
    /// Sizes are in "%ss" units, and the frame is offset by minus half of each size so it sits
    /// centred. For example, 50 by 35 gives size "50%ss,35%ss" and offset "-25%ss,-17%ss", since C#
    /// integer division truncates -35/2 to -17. The window's own UIHandler_PopUpCloser must already
    /// be part of the "popUpWindow" template, because it is used below without a null check.
    /// </summary>
    public static UIControl_Container CreatePopUpWindowWithContents(string titleText, int widthPercentageSS, int heightPercentageSS, UIControl contents, UIButtonClickHandler_Delegate.OnClickHandlerDelegate onCancelDelegate, bool allowOtherWindows = false, 
        int interactionPriority = 30, float zOffset = -80f)
    {
        // When DE.isGC is set the width is forced to the height, making the frame square: 70 by 40
        // becomes 40 by 40.
        if (DE.isGC)
        {
            widthPercentageSS = heightPercentageSS;
        }

        UIControl_Container popUp = UISystem.CreateControl<UIControl_Container>("popUpWindow");
        SetTitle(popUp, titleText);

        popUp.FindControl<UIControl_Container>("popup_frame", recursive: true).MakeInfoUnique().size = widthPercentageSS + "%ss," + heightPercentageSS + "%ss";
        // info can be used directly here because the line above already made it unique.
        popUp.FindControl<UIControl_Container>("popup_frame", recursive: true).info.offset = "" + (-widthPercentageSS / 2) + "%ss," + (-heightPercentageSS / 2) + "%ss";

        // Defaults of 30 for interaction priority and -80 for zOffset; zOffsetId is cleared so
        // that only zOffset applies unless a caller sets an id again, as DisplayConfirmPopUp does.
        popUp.MakeInfoUnique().interactionPriority = interactionPriority;
        popUp.MakeInfoUnique().zOffset = zOffset;
        popUp.MakeInfoUnique().zOffsetId = null;

        // UIHandler_PopUpWindowState is added unless allowOtherWindows is true; within this class
        // only the donate pop-up passes true.
        if (!allowOtherWindows)
        {
            popUp.AddHandler(new UIHandler_PopUpWindowState());
        }


        UIControl_Container close = UIGroup_FullScreenWindow.CreateCloseButton();
        // Outside DE.isGC the close button is shrunk to a 7%ss square in the top right corner of
        // the frame.
        if (!DE.isGC)
        {
            close.MakeInfoUnique().size = "7%ss,7%ss";
            close.info.align = "top right";
            close.info.offset = "-1%ss, 1%ss";
        }

        // The close button passes true to StartClosingAnimation, as do the other dismissal paths
        // here (replacing activeWindow and BindPopupToVariable), while action buttons pass false.
        close.FindControl<UIControl_Button>(recursive: true).AddHandler(new UIButtonClickHandler_Delegate(delegate()
        {
            popUp.FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation(true);
        }));

        // May be null; BindPopupToVariable later chains its own callback onto this delegate.
        popUp.FindHandler<UIHandler_PopUpCloser>().onCancelDelegate = onCancelDelegate;
        popUp.FindControl<UIControl_Container>("popup_frame", recursive: true).Add(close, realign: true);

        // With null contents the window is only a titled frame with a close button.
        if (contents != null)
        {
            popUp.FindControl<UIControl_Container>("popup_contents", recursive: true).Add(contents, realign: true);
        }

        // The previous window is closed only after the new one is fully built, and only if it
        // still has a closer handler.
        if (activeWindow != null && activeWindow.FindHandler<UIHandler_PopUpCloser>() != null)
        {
            activeWindow.FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation(true);
        }
        activeWindow = popUp;

        // The "additional_stone" sprite is hidden by default; CreateInfoLayoutPopUp makes it
        // visible again for info layouts.
        UIControl_Sprite additionalStone = popUp.FindControl<UIControl_Sprite>("additional_stone", recursive: true);
        if (additionalStone != null)
        {
            additionalStone.visible = false;
        }
        return popUp;
    }

    /// <summary>
    /// Fills the "popup_contents_confirm" template: the first label gets bodyText and the first
    /// button gets confirmTextId plus two click handlers, the caller's callback added before the
    /// one that closes the window. The window is returned without being added to the draw call;
    /// DisplayConfirmPopUp does that.
    /// </summary>
    private static UIControl_Container CreateConfirmPopUp(string titleText, string bodyText, UIButtonClickHandler_Delegate.OnClickHandlerDelegate onYesButtonClicked, int widthPercentageSS = 50, int heightPercentageSS = 35, string confirmTextId = "okay_exclamation", 
        UIButtonClickHandler_Delegate.OnClickHandlerDelegate onCancelDelegate = null)
    {
        UIControl_Container confirmContents = UISystem.CreateControl<UIControl_Container>("popup_contents_confirm");
        confirmContents.FindControl<UIControl_Label>(recursive: true).MakeInfoUnique().text = bodyText;
        confirmContents.FindControl<UIControl_Label>(recursive: true).text = bodyText;

        confirmContents.FindControl<UIControl_Button>(recursive: true).MakeInfoUnique().textId = confirmTextId;
        confirmContents.FindControl<UIControl_Button>(recursive: true).SetTextIdInChildLabels(confirmTextId);

        confirmContents.FindControl<UIControl_Button>(recursive: true).AddHandler(new UIButtonClickHandler_Delegate(onYesButtonClicked));

        confirmContents.FindControl<UIControl_Button>(recursive: true).AddHandler(new UIButtonClickHandler_Delegate(delegate()
        {
            // The parent window is looked up at click time, because when this handler is attached
            // the contents have not yet been placed into a "popUpWindow".
            confirmContents.FindParent<UIControl_DrawCall>("popUpWindow").FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation(false);
        }));

        return CreatePopUpWindowWithContents(titleText, widthPercentageSS, heightPercentageSS, confirmContents, onCancelDelegate);
    }

    /// <summary>
    /// Fills the "popup_contents_text_entry" template. On a click the confirm button first passes
    /// the current text of the label in "textToSend" to textEnteredDelegate, or logs it when no
    /// delegate is given, and then starts closing the window. The result is whatever
    /// Game.uiDrawCall.Add returns for the new window.
    /// </summary>
    public static UIControl_Container DisplayTextEntryPopUp(string titleText, string caption, string defaultText, TextEnteredDelegate textEnteredDelegate, UIButtonClickHandler_Delegate.OnClickHandlerDelegate onCancelDelegate = null, int maxTextLength = 30, string buttonTextId = "okay_exclamation", int widthPercentageSS = 70, int heightPercentageSS = 40)
    {
        UIControl_Container contents = UISystem.CreateControl<UIControl_Container>("popup_contents_text_entry");
        contents.FindControl<UIControl_Label>("caption", recursive: true).text = caption;
        UIControl_Button button = contents.FindControl<UIControl_Container>("ok_button", recursive: true).FindControl<UIControl_Button>(recursive: true);
        button.MakeInfoUnique().textId = buttonTextId;
        button.SetTextIdInChildLabels(buttonTextId);
        button.AddHandler(new UIButtonClickHandler_Delegate(delegate()
        {
            // The text is read when the button is clicked, so it holds what the user typed and not
            // the default.
            string text = contents.FindControl<UIControl_Container>("textToSend", recursive: true).FindControl<UIControl_Label>(recursive: true).text;
            if (textEnteredDelegate != null)
            {
                textEnteredDelegate(text);
            }
            else
            {
                DEDebug.Log("Text entered (no delegate!):" + text);
            }
        }));

        button.AddHandler(new UIButtonClickHandler_Delegate(delegate()
        {
            contents.FindParent<UIControl_DrawCall>("popUpWindow").FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation(false);
        }));

        // The UIHandler_TextInput sits on the contents container itself, not on a child;
        // maxTextLength defaults to 30.
        contents.FindHandler<UIHandler_TextInput>().maxLength = maxTextLength;

        // With a null defaultText the label keeps whatever text the template gives it.
        if (defaultText != null)
        {
            contents.FindControl<UIControl_Container>("textToSend", recursive: true).FindControl<UIControl_Label>(recursive: true).text = defaultText;
        }

        return Game.uiDrawCall.Add(CreatePopUpWindowWithContents(titleText, widthPercentageSS, heightPercentageSS, contents, onCancelDelegate));
    }

    /// <summary>
    /// Places each non-null panel into the matching "left_panel", "right_panel" or "bottom_panel"
    /// of the layout template, fills "level_text" with the localized "level" word and obj.level
    /// when that label exists, and builds the window with no cancel callback.
    /// </summary>
    private static UIControl_Container CreateInfoLayoutPopUp(DEObject obj, string title, int width, int height, UIControl leftContents, UIControl rightContents, UIControl bottomContents, string layoutContainerId)
    {
        UIControl_Container contents = UISystem.CreateControl<UIControl_Container>(layoutContainerId);

        if (leftContents != null) contents.FindControl<UIControl_Container>("left_panel", recursive: true).Add(leftContents, realign: true);
        if (rightContents != null) contents.FindControl<UIControl_Container>("right_panel", recursive: true).Add(rightContents, realign: true);
        if (bottomContents != null) contents.FindControl<UIControl_Container>("bottom_panel", recursive: true).Add(bottomContents, realign: true);

        UIControl_Label levelText = contents.FindControl<UIControl_Label>("level_text", recursive: true);
        if (levelText != null)
        {
            DEDebug.Log("found level text! ");
            levelText.text = UIText.Get("level") + " " + obj.level;
        }

        UIControl_Container retVal = CreatePopUpWindowWithContents(title, width, height, contents, null);

        UIControl_Sprite additionalStone = retVal.FindControl<UIControl_Sprite>("additional_stone", recursive: true);
        if (additionalStone != null)
        {
            // Undoes the hiding done in CreatePopUpWindowWithContents, so the stone appears only
            // on info layouts.
            additionalStone.visible = true;
        }

        return retVal;
    }  

    /// <summary>
    /// The left panel lists the object's stats, and the right panel shows its shop icon at
    /// obj.level, or obj.level + 1 when forUpgrade is set. The default layout is 99 by 85, which
    /// under DE.isGC becomes 85 by 85 because CreatePopUpWindowWithContents squares the frame to
    /// its height.
    /// </summary>
    private static UIControl_Container CreateInfoPopUp(DEObject obj, string popUpTitle, UIControl_Container bottomContents, bool forUpgrade)
    {
        UIControl_Container leftContents = CreateInfoPopUpLeftPanelContents(obj, forUpgrade);
        UIControl rightContents = UIGroup_FullScreenWindow_Shop.CreateStructureIconDrawCall(obj, true, false, forUpgrade ? obj.level + 1 : obj.level);

        // These settings apply only to the shop icon; under DE.isGC units and structures get a
        // different right panel below, which keeps its own layout.
        rightContents.MakeInfoUnique().align = "center";
        rightContents.MakeInfoUnique().zOffset = 0f;

        string layoutId = "popup_contents_infolayout";
        int width = 99;
        int height = 85;

        // Units under DE.isGC use the character layout at 99 by 90, with concept art instead of
        // the shop icon.
        if (DE.isGC && obj is DEObject_Unit)
        {
            width = 99;
            height = 90;
            layoutId = "popup_contents_characterinfolayout";
            rightContents = CreateUnitLargeIconDrawCall(obj);
        }

        if (DE.isGC && obj is DEObject_Structure)
        {
            rightContents = CreateStructureLargeIconDrawCall(obj);
        }

        UIControl_Container retVal = CreateInfoLayoutPopUp(obj, popUpTitle, width, height, leftContents, rightContents, bottomContents, layoutId);

        // The unit layout's bottom panel is resized to 70% by 40% and anchored bottom right after
        // the window exists, because the panel is only reachable once the contents are inside it.
        if (DE.isGC && obj is DEObject_Unit)
        {
            UIControl_Container bottomPanel = retVal.FindControl<UIControl_Container>("bottom_panel", recursive: true);
            if (bottomPanel != null)
            {
                bottomPanel.MakeInfoUnique();
                bottomPanel.info.size = "70%,40%";
                bottomPanel.info.offset = "-5%,-5%";
                bottomPanel.info.align = "bottom right";
            }
        }

        return retVal;
    }

    /// <summary>
    /// Returns null with an error if the "structure_template" control cannot be created; otherwise
    /// returns the draw call built by RenderObject_Sprite_Structure for obj, scaled to a square
    /// 120% of the parent height and anchored bottom left.
    /// </summary>
    public static UIControl CreateStructureLargeIconDrawCall(DEObject obj)
    {
        UIControl_DrawCall retVal = UISystem.CreateControl<UIControl_DrawCall>("structure_template");
        if (retVal == null)
        {
            Debug.LogError("Unable to create drawcall");
            return null;
        }
        RenderObject_Sprite_Structure renderObject_Sprite_Structure = new RenderObject_Sprite_Structure(obj);
        UIControl_DrawCall drawCallControl = renderObject_Sprite_Structure.CreateDrawCallControl();

        drawCallControl.MakeInfoUnique();      
        drawCallControl.info.zOffset = -1f;
        drawCallControl.info.offset = "0,0";
        drawCallControl.info.align = "bottom left";
        drawCallControl.info.size = "120%h,120%h";
        // This later assignment wins, so the final offset is "-10%,10%".
        drawCallControl.info.offset = "-10%,10%";


        UIControl_Sprite sprite = drawCallControl.FindControl<UIControl_Sprite>(recursive: true);
        sprite.MakeInfoUnique();
        sprite.info.zOffsetId = string.Empty;
        sprite.info.offset = "0,0";
        sprite.info.align = "center";
        UISprite thespr = sprite.GetSprite();
        // Keeps the sprite's aspect by setting width to 100% and height to ratio times 100%: a
        // sprite 100 wide and 200 high gives ratio 2 and size "100%,200%".
        float ratio = (float)thespr.originalHeight / (float)thespr.originalWidth;
        sprite.info.size = "100%," + (ratio * 100f) + "%";

        return drawCallControl;
    }

    /// <summary>
    /// Retargets the "structure_template" draw call to the unit concepts atlas and material, with
    /// its id set to obj.objectTypeId. The sprite is looked up by the spreadsheet's niceNameTextId,
    /// shown at 150% height with aspect preserved, and shifted by that sprite's own xOffset and
    /// yOffset in percent. Returns null with an error if the template cannot be created.
    /// </summary>
    public static UIControl CreateUnitLargeIconDrawCall(DEObject obj)
    {
        UIControl_DrawCall retVal = UISystem.CreateControl<UIControl_DrawCall>("structure_template");
        if (retVal == null)
        {
            Debug.LogError("Unable to create drawcall");
            return null;
        }

        retVal.MakeInfoUnique();       
        retVal.info.id = obj.objectTypeId;
        retVal.info.atlasId = "unitConceptsAtlas";
        retVal.info.materialPath = "_GC/Atlases/Units/unitConceptsMaterial";

        retVal.info.zOffset = -0.5f;
        retVal.info.zOffsetId = string.Empty;
        retVal.info.offset = "0," + 40 + "%";
        retVal.info.align = "centre";
        retVal.info.size = "100%,100%";

        UITextureAtlas atlas = retVal.atlas;
        UISprite unitSprite = atlas.FindSprite(obj.spreadsheet.niceNameTextId);

        UIControl_Sprite sprite = retVal.FindControl<UIControl_Sprite>(recursive: true);
        sprite.MakeInfoUnique();

        sprite.info.spriteId = unitSprite.id;

        sprite.info.zOffsetId = string.Empty;
        sprite.info.offset = "0,0";
        sprite.info.align = "centre";

        sprite.info.height = "150%";
        sprite.info.preserveAspect = true;

        // Replaces the "0,0" offset set above with the per-sprite offset from the atlas.
        sprite.info.offset = "" + unitSprite.xOffset + "%," + unitSprite.yOffset + "%";

        return retVal;
    }

    /// <summary>
    /// Builds a three-column grid from the rows obj.PopulateInfoGrid reports. A vertical-space row
    /// adds a spacer row only under DE.isGC and is dropped otherwise; every other row becomes a
    /// caption, spacer and value triple. forUpgrade is passed through so the object can report
    /// next-level values.
    /// </summary>
    private static UIControl_Container CreateInfoPopUpLeftPanelContents(DEObject obj, bool forUpgrade)
    {
        UIControl_Grid contents = UISystem.CreateControl<UIControl_Grid>("double_column_grid");

        if (DE.isGC)
        {
            contents.MakeInfoUnique().align = "top left";
        }

        obj.PopulateInfoGrid(delegate(string text, UIHandler_SetLabelFunc.GetTextDelegate getTextFunc, bool addVerticalSpace)
        {
            if (addVerticalSpace)
            {
                if (DE.isGC)
                {
                    AddVerticalSpace(contents);
                }
            }
            else
            {
                AddContentLine(contents, text, getTextFunc);
            }
        }, forUpgrade);

        return contents;
    }

    /// <summary>
    /// Adds three spacers to fill one whole row of the three-column grid, keeping later rows
    /// aligned. Only the first is given a size, 5% of the height, which sets the row's height; the
    /// other two are identical, so their order does not matter.
    /// </summary>
    private static void AddVerticalSpace(UIControl_Grid contents)
    {
        UIControl_Container spacerLeft = UISystem.CreateControl<UIControl_Container>("double_column_grid_spacer");
        spacerLeft.MakeInfoUnique().size = "1, 5%h";

        UIControl_Container spacerMid = UISystem.CreateControl<UIControl_Container>("double_column_grid_spacer");
        UIControl_Container spacerRight = UISystem.CreateControl<UIControl_Container>("double_column_grid_spacer");

        contents.Add(spacerLeft);
        contents.Add(spacerRight);
        contents.Add(spacerMid);
    }

    /// <summary>
    /// Adds one row of caption, spacer and value. Under DE.isGC the caption is white and
    /// left-aligned; otherwise it is right-aligned so it sits against the value column.
    /// </summary>
    private static void AddContentLine(UIControl_Grid contents, string captionText, UIHandler_SetLabelFunc.GetTextDelegate getTextFunc)
    {
        UIControl_Label caption = UISystem.CreateControl<UIControl_Label>("smallCleanText");
        caption.MakeInfoUnique().align = DE.isGC ? "left" : "right";
        caption.info.color = DE.isGC ? "255,255,255,255" : "236,230,193,255";
        caption.info.text = captionText;
        caption.text = captionText;
        

        UIControl_Label value = UISystem.CreateControl<UIControl_Label>("smallCleanText");
        value.MakeInfoUnique().align = "left";
        value.info.color = "255,255,255,255";
        // The same prefix is put before the value text in all three places, so the refreshed text
        // below matches the first text.
        value.info.text = "#0099FFFF" + getTextFunc();
        value.text = "#0099FFFF" + getTextFunc();

        // UIHandler_SetLabelFunc calls getTextFunc again later, so the value can change while the
        // pop-up stays open.
        value.AddHandler(new UIHandler_SetLabelFunc(delegate()
        {
            return "#0099FFFF" + getTextFunc();
        }));

        UIControl_Container spacer = UISystem.CreateControl<UIControl_Container>("double_column_grid_spacer");

        contents.Add(caption);
        contents.Add(spacer);
        contents.Add(value);
    }


    /// <summary>
    /// Its defaults of 60 by 60 differ from CreateConfirmPopUp's 50 by 35. Sets zOffsetId to
    /// "CONFIRM_POP_UPS" after CreatePopUpWindowWithContents cleared it, then adds the window to
    /// Game.uiDrawCall without returning it.
    /// </summary>
    public static void DisplayConfirmPopUp(string titleText, string bodyText, UIButtonClickHandler_Delegate.OnClickHandlerDelegate onYesButtonClicked, int widthPercentageSS = 60, int heightPercentageSS = 60, string confirmTextId = "okay_exclamation", UIButtonClickHandler_Delegate.OnClickHandlerDelegate onCancelDelegate = null)
    {
        UIControl_Container retVal = CreateConfirmPopUp(titleText, bodyText, onYesButtonClicked, widthPercentageSS, heightPercentageSS, confirmTextId, onCancelDelegate);
        retVal.MakeInfoUnique().zOffsetId = "CONFIRM_POP_UPS";

        Game.uiDrawCall.Add(retVal);
    }

    /// <summary>
    /// Confirming sets UIGroupState.shopWindow and shopWindowGoToRunes; amountNeeded only fills the
    /// message text.
    /// </summary>
    public static void DisplayNeedMoreCrystalsPopUp(int amountNeeded)
    {
        DisplayConfirmPopUp(UIText.Get("info"), UIText.Get("you_need_n_additional_crystals_get_more", amountNeeded.ToString()),
            () => { UIGroupState.shopWindow = true; UIGroupState.shopWindowGoToRunes = true; }, 50, 40, "okay", null);
    }

    /// <summary>
    /// Runs action at once when stored currency covers cost.amount. Otherwise it offers a purchase
    /// of the shortfall. For example, with cost 500, 300 stored and 1000 storage, the difference is
    /// 200, converted to a premium price by DECurrencyCalculator. On confirm it checks runes, then
    /// that 300 + 200 fits in 1000, sends "buySoftCurrency" for 200, recomputes the totals and runs
    /// action only if they now reach 500.
    /// </summary>
    public static void DoActionWithCurrencyOffer(DEGameState world, DECurrencyAmount cost, ActionDelegate action)
    {
        int totalStored = 0;
        int totalStorage = 0;

        world.CalcTotalCurrency(cost.currencyType, out totalStored, out totalStorage);

        if (totalStored >= cost.amount)
        {
            //Have the required currency. 
            action();
        }
        else
        {           
            // For premium currency the shortfall is measured against world.runes rather than
            // totalStored, and no purchase is offered.
            if (cost.currencyType == DECurrencyType.CurrencyP)
            {
                //We didn't have enough crystals - sell them some!      
                DisplayNeedMoreCrystalsPopUp(cost.amount - world.runes);                
            }
            else
            {
                int difference = cost.amount - totalStored;
                int specialCurrencyCost = DECurrencyCalculator.CurrencyToPremiumCurrency(difference, cost.currencyType);
                string currencyName = DECurrencyTypeName.Name(cost.currencyType);
                DisplayConfirmPopUp(UIText.Get("info"), UIText.Get("you_need_soft_currency_offer", difference.ToString(), currencyName.ToString(), specialCurrencyCost.ToString()), delegate
                { 
                    // difference, totalStored and totalStorage are the values captured when the
                    // offer was shown, not re-read when the user confirms.
                    if (world.runes < specialCurrencyCost)
                    {
                        DisplayNeedMoreCrystalsPopUp(specialCurrencyCost - world.runes);                        
                    }
                    else if (difference + totalStored > totalStorage)
                    {
                        // Refuses when the purchased amount would overflow storage: 300 stored
                        // plus 200 bought against 400 storage is reported, not bought.
                        UserMessages.Report(UIText.Get("not_enough_space_for_currency", (difference + totalStored).ToString(), currencyName));                    
                    }
                    else
                    {
                        DEObjectData parameters = new DEObjectData();
                        parameters.SetString("id", "buySoftCurrency");
                        parameters.SetCurrencyType("currencyType", cost.currencyType);
                        parameters.SetInt("amount", difference);
                        // If the message is not accepted, nothing further happens and action does
                        // not run.
                        if (GameScreen_Town_Home.sendMessageFunc(parameters, false))
                        {
                            // Totals are read again after the purchase so action runs only when
                            // the currency actually arrived.
                            world.CalcTotalCurrency(cost.currencyType, out totalStored, out totalStorage);
                            if (totalStored < cost.amount)
                            {
                                DEDebug.LogError("Purchase currency function didn't work as intended.");
                            }
                            else
                            {
                                action();
                            }
                        }
                    }                   
                }, 60, 40, "okay_exclamation", null);
            }                
        }
    }

    /// <summary>
    /// Lists one button per unit type in the home town, for donating into requestData. With no
    /// available units it reports "request_troops_train" and opens no window. The window is 100 by
    /// 50 and passes allowOtherWindows as true.
    /// </summary>
    public static void DisplayDonateTroopsPopUp(string user, DETroopRequestData requestData)
    {
        UIControl_Container entryContents = UISystem.CreateControl<UIControl_Container>("popup_contents_donate");

        entryContents.FindControl<UIControl_Label>("donate_text", recursive: true).text = UIText.Get("request_troops_dispatch_select", user);
        UI_ChatPanel.AddUpdateScrollbarHandlers(entryContents, requestData);

        UIControl_Grid grid = entryContents.FindControl<UIControl_Grid>(recursive: true);

        Dictionary<string, UnitQuantity> availableUnits = UnitQuantity.MakeAvailableUnitsList(Game.lastKnownHomeTown);

        if (availableUnits.Count == 0)
        {
            UserMessages.ReportId("request_troops_train");
            return;
        }

        foreach (KeyValuePair<string, UnitQuantity> kvp in availableUnits)
        {
            // The instance made from the first queued unit is used only to read housingSpace for
            // the fit checks.
            DEObject_Unit unit = kvp.Value.Peek().Instantiate();
            // Declared before assignment so the click handler can reach the button;
            // CreateUnitTypeButton returns it before any click can happen.
            UIControl_Container container = null;
            container = UIGroup_UnitSelectionBar.CreateUnitTypeButton(kvp.Value, delegate(UnitQuantity unitQuantity, UIControl_Container button)
            {
                // A unit is sent only if its housing space fits in what the request has left; the
                // flash and sound below play whether or not it fitted.
                if (unit != null && unit.spreadsheet.housingSpace <= requestData.housingSpaceLeft)
                {
                    requestData.totalTroopsDonated += unit.spreadsheet.housingSpace;
                    SendDispatchUnitMessage(unitQuantity, button, requestData);
                }
                UIControl_DrawCall dc = container.FindControl<UIControl_DrawCall>(recursive: true);
                if (dc != null)
                {
                    dc.RemoveHandlersOfType<UIHandler_ColorFlashEffect>();
                    UIHandler_ColorFlashEffect colorHandler = new UIHandler_ColorFlashEffect();
                    colorHandler.flashColor = new Color(0.8f, 0.8f, 1f, 1f);
                    colorHandler.timer = 0.25f;
                    dc.AddHandler(colorHandler);
                    AudioManager.Play("ui_unit_donate");
                }
            });

            // On each check the button is force-disabled, returning false, once the request is
            // full or this unit's housing space exceeds what is left; otherwise it returns true.
            container.AddHandler(new UIControlHandler_Delegate(delegate
            {
                if (requestData.housingSpaceLeft <= 0 || unit.spreadsheet.housingSpace > requestData.housingSpaceLeft)
                {
                    UIGroup_UnitSelectionBar.ForceDisableButton(container);
                    return false;
                }

                return true;
            }, null));

            grid.Add(container);
        }

        // Realigned and given the alpha-clip shader before being wrapped in the window.
        entryContents.Realign();
        UIGroup.OverrideShaders(entryContents, "UITransparent (AlphaClip)");
        
        Game.uiDrawCall.Add(CreatePopUpWindowWithContents(UIText.Get("request_troops_dispatch_troops"), 100, 50, entryContents, null, true));
    }

    /// <summary>
    /// Takes the next unit descriptor off unitQuantity, removing it, and sends "dispatch_units"
    /// with the home town's first embassy id, the troop request id and the descriptor's data under
    /// key "0". A null descriptor or a rejected message is only logged.
    /// </summary>
    private static void SendDispatchUnitMessage(UnitQuantity unitQuantity, UIControl_Container button, DETroopRequestData requestData)
    {
        UnitDescriptor unitDescriptor = unitQuantity.GetAndRemoveNext();

        if (unitDescriptor == null)
        {
            DEDebug.LogError("unitDescriptor is null!");
            return;
        }

        DEObjectData parameters = new DEObjectData();
        parameters.SetInt("objectId", Game.lastKnownHomeTown.RetrieveFirst<DEObject_Embassy>().id);
        parameters.SetString("id", "dispatch_units");
        parameters.SetInt("troopRequestId", requestData.troopRequestId);
        parameters.SetData("0", unitDescriptor.ToData());

        if (!GameScreen_Town_Home.sendMessageFunc(parameters, false))
        {
            DEDebug.LogError("Unable to dispatch troops: " + parameters);
        }
    }


    //All popup possibilites 
    public static void DisplaySettingsPopUp()
    {
        // Attaches its own handler to each of the five settings buttons; "btn_more_apps" calls
        // Chartboost.showMoreApps at the default location. The window is 90 by 90 in both
        // branches.
        UIControl_Container contents = UISystem.CreateControl<UIControl_Container>("settingsContents");

        contents.FindControl<UIControl_Container>("btn_music", recursive: true).FindControl<UIControl_Button>(recursive: true).AddHandler(new UIHandler_SettingsButton_Audio_MusicOnOff());
        contents.FindControl<UIControl_Container>("btn_sfx", recursive: true).FindControl<UIControl_Button>(recursive: true).AddHandler(new UIHandler_SettingsButton_Audio_SfxOnOff());
        contents.FindControl<UIControl_Container>("btn_language", recursive: true).FindControl<UIControl_Button>(recursive: true).AddHandler(new UIHandler_SettingsButton_Language());
        contents.FindControl<UIControl_Container>("btn_facebook", recursive: true).FindControl<UIControl_Button>(recursive: true).AddHandler(new UIHandler_SettingsButton_FacebookLogin());
        contents.FindControl<UIControl_Container>("btn_more_apps", recursive: true).FindControl<UIControl_Button>(recursive: true).AddHandler(new UIControlHandler_Delegate(null, (UIControl dc) => { ChartboostSDK.Chartboost.showMoreApps(CBLocation.Default); }));

        int width = 90;
        int height = 90;
        if (DE.isGC)
        {
            width = 90;
            height = 90;
        }
        Game.uiDrawCall.Add(CreatePopUpWindowWithContents(UIText.Get("settings"), width, height, contents, null));
    }

    /// <summary>
    /// Adds one "achievement_item" per achievement to the grid in "central_scrolling_panel",
    /// skipping any item that fails to be created. Game.currentScreen must be a GameScreen_Town, as
    /// the cast is not checked.
    /// </summary>
    public static void DisplayAchievementsPopUp()
    {
        UIControl_Container achievementsContents = UISystem.CreateControl<UIControl_Container>("central_scrolling_panel");

        DEAchievements achievements = (Game.currentScreen as GameScreen_Town).world.achievements;

        for (int i = 0; i < achievements.count; i++)
        {
            UIControl_Container item = UISystem.CreateControl<UIControl_Container>("achievement_item");
            if (item != null)
            {
                item.AddHandler(new UIHandler_AchievementItem(achievements.GetByIndex(i)));
                achievementsContents.FindControl<UIControl_Grid>(recursive: true).Add(item);
            }
        }

        Game.uiDrawCall.Add(CreatePopUpWindowWithContents(UIText.Get("achievements"), 100, 100, achievementsContents, null)); ;
    }


    /// <summary>
    /// Shows the localized attack message naming attackerName; battleId is not used by this method.
    /// </summary>
    public static UIControl_Container DisplayBeingAttackedPopUp(string attackerName, int battleId, UIButtonClickHandler_Delegate.OnClickHandlerDelegate onCancelDelegate)
    {
        UIControl_Container contents = UISystem.CreateControl<UIControl_Container>("popup_being_attacked");
        contents.FindControl<UIControl_Label>(recursive: true).MakeInfoUnique().text = UIText.Get("you_are_being_attacked_by", attackerName);
        contents.FindControl<UIControl_Label>(recursive: true).text = UIText.Get("you_are_being_attacked_by", attackerName);

        return Game.uiDrawCall.Add(CreatePopUpWindowWithContents(UIText.Get("attack!"), 50, 35, contents, onCancelDelegate));
    }

    /// <summary>
    /// Uses the object's description text. Outside DE.isGC, when displayLevelInfo and the
    /// spreadsheet's displayLevelInInfo are both set, the title gets a level suffix: niceName, a
    /// space, the localized "level", a space, and then obj.level.
    /// </summary>
    public static UIControl_Container DisplayInfoPopUp(DEObject obj, bool displayLevelInfo)
    {
        UIControl_Container contents = UISystem.CreateControl<UIControl_Container>("info_bottom_text");

        contents.SetTextIdInChildLabels(obj.spreadsheet.descriptionTextId);
        string levelIndicator = DE.isGC ? "" : (displayLevelInfo && obj.spreadsheet.displayLevelInInfo ? " " + UIText.Get("level") + " " + obj.level : "");
        string title = obj.spreadsheet.niceName + levelIndicator;

        return Game.uiDrawCall.Add(CreateInfoPopUp(obj, title, contents, false));
    }


    /// <summary>
    /// A non-null customBottomContents replaces the default upgrade panel entirely, so
    /// onUpgradeHandler, upgradeTime, currencyType and cost then go unused. In the default panel,
    /// the button runs onUpgradeHandler before the handler that closes the window.
    /// </summary>
    public static UIControl_Container CreateUpgradePopUp(DEObject obj, UIControl_Container customBottomContents, UIControlHandler onUpgradeHandler, TimeSpan upgradeTime, DECurrencyType currencyType, int cost)
    {
        UIControl_Container bottomContents = customBottomContents;

        if (bottomContents == null)
        {
            bottomContents = UISystem.CreateControl<UIControl_Container>("upgrade_panel_bottom");
            bottomContents.FindControl<UIControl_Button>(recursive: true).AddHandler(onUpgradeHandler);

            bottomContents.FindControl<UIControl_Button>(recursive: true).AddHandler(new UIButtonClickHandler_Delegate(delegate()
            {
                bottomContents.FindParent<UIControl_DrawCall>("popUpWindow").FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation(false);
            }));

            bottomContents.FindControl<UIControl_Label>("time", recursive: true).text = UIText.Get("upgrade_time", RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(upgradeTime, true));


            bottomContents.FindControl<UIControl_Sprite>("currency", recursive: true).MakeInfoUnique().spriteId = DECurrencyTypeName.IconName(currencyType);

            bottomContents.FindControl<UIControl_Label>("cost", recursive: true).text = cost.ToString();
        }

        string title = DE.isGC ? UIText.Get("upgrade") : UIText.Get("upgrade_to_level", obj.spreadsheet.niceName, (obj.level + 1).ToString());

        int oldLevel = obj.level;
        // Under DE.isGC obj.level is raised only while the info pop-up is built, so it shows
        // next-level values; it is restored right after so callers see the original level.
        if (DE.isGC)
        {
            obj.level++;
        }
        UIControl_Container retVal = CreateInfoPopUp(obj, title, bottomContents, true);
        obj.level = oldLevel;
        return retVal;
    }
    

    /// <summary>
    /// Returns null with an error if the home town has no high command. If the high command does
    /// not allow obj.level + 1, the bottom panel becomes a message and has no upgrade button. The
    /// level is raised for a moment so the spreadsheet yields next-level time and cost. A positive
    /// currencyBCost means LifeForce; otherwise currencyACost in Currency0 is used, so B 0 and A
    /// 1200 gives Currency0 1200.
    /// </summary>
    public static UIControl_Container DisplayStructureUpgradePopUp(DEObject obj)
    {
        DEObject_HighCommand highCommand = Game.lastKnownHomeTown.RetrieveFirst<DEObject_HighCommand>();

        if (highCommand == null)
        {
            DEDebug.LogError("High command not found!");
            return null;
        }

        UIControl_Container upgradingBottomContents = null;
        if (!highCommand.CanUpgrade(obj.objectTypeId, obj.level + 1))
        {
            upgradingBottomContents = UISystem.CreateControl<UIControl_Container>("info_bottom_text");
            upgradingBottomContents.FindControl<UIControl_Label>(recursive: true).SetTextInChildLabels(UIText.Get("requires_high_command_upgrade"));
        }

        obj.level++;
        TimeSpan upgradeTime = obj.spreadsheet.timeToBuildOrUpgrade;
        DECurrencyType currencyType = 0;
        int cost = 0;

        if (obj.spreadsheet.currencyBCost > 0)
        {
            currencyType = DECurrencyType.LifeForce;
            cost = obj.spreadsheet.currencyBCost;
        }
        else
        {
            currencyType = DECurrencyType.Currency0;
            cost = obj.spreadsheet.currencyACost;
        }
        obj.level--;

        return Game.uiDrawCall.Add(CreateUpgradePopUp(obj, upgradingBottomContents, new UIButtonClickHandler_Upgrade(false), upgradeTime, currencyType, cost));
    }

    /// <summary>
    /// Returns null with an error when the home town has no workshop or the workshop disallows
    /// upgrading this type; otherwise it shows the default upgrade panel with the caller's handler
    /// and values.
    /// </summary>
    public static UIControl_Container DisplayUnitUpgradePopUp(DEObject obj, TimeSpan upgradeTime, DECurrencyType currencyType, int cost, UIControlHandler upgradeDelegate)
    {
        DEObject_Workshop workshop = Game.lastKnownHomeTown.RetrieveFirst<DEObject_Workshop>();

        if (workshop == null)
        {
            DEDebug.LogError("High command not found!");
            return null;
        }

        UIControl_Container upgradingBottomContents = null;
        if (!workshop.IsUpgradeAllowed(obj.objectTypeId))
        {
            DEDebug.LogError("This pop up shouldn't be displayed.");
            return null;
        }

        return Game.uiDrawCall.Add(CreateUpgradePopUp(obj, upgradingBottomContents, upgradeDelegate, upgradeTime, currencyType, cost));
    }

    /// <summary>
    /// Ties the window's life to an outside flag. The flag is set true at once and set false when
    /// the window is cancelled, and a per-update handler starts closing the window once getValue
    /// returns false. That lets outside code close the window by clearing the flag.
    /// </summary>
    public static void BindPopupToVariable(UIControl_Container popUp, GetBool getValue, SetBool setValue)
    {
        setValue(true);

        UIHandler_PopUpCloser closer = popUp.FindHandler<UIHandler_PopUpCloser>();

        // Chained onto any cancel callback given when the window was created, so both run.
        closer.onCancelDelegate += delegate () { setValue(false); };

        popUp.AddHandler(new UIControlHandler_Delegate(delegate (UIControl owner)
            {
                // isClosing keeps the closing animation from being restarted on every update after
                // it has begun.
                if (!getValue() && !closer.isClosing)
                {
                    closer.StartClosingAnimation(true);
                }
                return true;
            }, null));
    }

    /// <summary>
    /// Builds a centred "mediumText" label at zOffset -1 holding message; the caller must add it to
    /// a container.
    /// </summary>
    public static UIControl CreateMessageControl(string message)
    {
        UIControl_Label messageControl = UISystem.CreateControl<UIControl_Label>("mediumText");
        messageControl.MakeInfoUnique().text = message;
        messageControl.text = message;
        messageControl.info.zOffset = -1f;
        messageControl.info.align = "centre";
        return messageControl;
    }
    

}
