/*
 * Builds and drives the town shop window, which has a main menu of four categories and sub-pages
 * for structures, resources and purchases, extras and protection shields. Each Setup_ page first
 * clears the current page controls, then adds its buttons to the "main_grid" area, adds a back
 * button, and realigns the window. Purchase buttons open a currency offer and, for shields, a
 * confirm popup. Confirmed actions go to the server as DEObjectData messages through
 * GameScreen_Town_Home.sendMessageFunc. Visibility and the opening page come from UIGroupState
 * flags. Update keeps checking for in-app purchases to deliver, every frame while the shop is open
 * and every five seconds while it is closed.
 */
using Priralin;

public class UIGroup_FullScreenWindow_Shop : UIGroup_FullScreenWindow 
{   
    public delegate void FinaliseStructureSetupFunc(UIGroup_FullScreenWindow_Shop shopWindow);
    /// <summary>
    /// Static hook run by Setup_BuyStructuresPage after the built-in structure buttons and before
    /// the back button. It gets this window, so it can add more controls to the structures page. If
    /// it is null, the hook is skipped.
    /// </summary>
    public static FinaliseStructureSetupFunc finaliseStructureSetup = null;

    /// <summary>
    /// Seconds since the last purchase check while the shop is closed. It only counts while
    /// UIGroupState.shopWindow is false and is not reset when the shop opens.
    /// </summary>
    private float    timer = 0;
    
    protected override void CloseButtonClicked()
    {
        // Clearing the flag makes ShouldBeVisible return false, so the window stays closed after
        // the base close logic runs.
        base.CloseButtonClicked();
        UIGroupState.shopWindow = false;
    }
    
    public override bool ShouldBeVisible()
    {
        // An open leaderboard hides the shop even while shopWindow is still set.
        return UIGroupState.shopWindow && !UIGroupState.leaderboardWindow;
    }

    public override void     Show()
    {
        base.Show();
        
        if (window == null)
        {
            DEDebug.LogError("Failed finding window");
            return;
        }
        
        SetWindowTitleId("market");
        
        // The jump flags act once: each is cleared before its page is built, so the next Show
        // falls back to the main page. Runes take priority if both flags are set.
        if (UIGroupState.shopWindowGoToRunes)
        {
            UIGroupState.shopWindowGoToRunes = false;
            Setup_ResourcesPage();
        }
        else
        if (UIGroupState.shopWindowGoToProtection)
        {
            UIGroupState.shopWindowGoToProtection = false;
            Setup_ProtectionPage();
        }
        else
        {
            Setup_MainPage();
        }

        window.Realign();
    }

    public override void Update()
    {
        base.Update();
        
        // While the shop is shown, purchase delivery is checked every frame. Otherwise the timer
        // limits it: at a deltaTime of 0.016 s, about 313 frames pass before the 5-second mark
        // resets the timer and runs a check.
        if (UIGroupState.shopWindow)
        {
            VerifyIAPs();
        }
        else
        {
            timer += UnityEngine.Time.deltaTime;
            if (timer > 5)
            {
                timer = 0;
                VerifyIAPs();
            }
        }
    }

    void VerifyIAPs()
    {
        // The check only runs when the current screen is the home town, because it needs that
        // screen's world. On any other screen the call does nothing.
        GameScreen_Town_Home currentScreen = Game.currentScreen as GameScreen_Town_Home;
        
        if (currentScreen != null)
        {
            GameInAppPurchaseManager.UpdateDeliverItems(currentScreen.world, GameScreen_Town_Home.sendMessageFunc);
        }
  
    }

    void Setup_MainPage()
    {
        RemoveCurrentPageControls();
        
        // Each category button swaps the page in place. Its delegate calls the matching Setup_
        // method, which removes these four buttons first.
        AddPageControl(CreateIconButton(UIText.Get("structures"), "icon_structures", new UIButtonClickHandler_Delegate.OnClickHandlerDelegate( () => {
            Setup_BuyStructuresPage();
        } )), "main_grid");

        AddPageControl(CreateIconButton(UIText.Get("resources"), "icon_resources", new UIButtonClickHandler_Delegate.OnClickHandlerDelegate( () => {
            Setup_ResourcesPage();
        } )), "main_grid");

        AddPageControl(CreateIconButton(UIText.Get("extras"), "icon_extras", new UIButtonClickHandler_Delegate.OnClickHandlerDelegate( () => {
            Setup_ExtrasPage();
        } )), "main_grid");
        
        AddPageControl(CreateIconButton(UIText.Get("protection_menu"), "icon_shield", new UIButtonClickHandler_Delegate.OnClickHandlerDelegate( () => {
            Setup_ProtectionPage();
        } )), "main_grid");

        window.Realign();
    }

    void AddBackButton()
    {
        // The back button is parented to "popup_frame" when DE.isGC is set and to "topsection"
        // otherwise. It always returns to the main page.
        AddPageControl(
            CreateBackButton(new UIButtonClickHandler_Delegate.OnClickHandlerDelegate( () => { Setup_MainPage(); } )),
            DE.isGC? "popup_frame" : "topsection"
            );
    }

    void Setup_ProtectionPage()
    {
        RemoveCurrentPageControls();

        // One purchase button per protection type, indexed from 0 to DEProtectionTypes.count - 1.
        for (int i = 0; i < DEProtectionTypes.count; ++i)
        {
            AddPageControl(CreatePurchaseShieldButton( DEProtectionTypes.Get(i) ), "main_grid");
        }

        AddBackButton();

        window.Realign();
    }

    public UIControl_Container CreatePurchaseShieldButton(DEProtectionType protectionType)
    {
        string currencyIcon =  "icon_crystals";

        string text = null;
        // If a shield can be bought, the label shows its full cooldown length. For example,
        // coolDownDays 3 gives "...: 3d". Otherwise the label shows the time still left, from
        // GetShieldCoolDown, formatted by RenderObject_TimeDisplay.
        if (Game.lastKnownHomeTown.CanPurchaseShield(protectionType))
        {
            text = UIText.Get(protectionType.textId) + "\n" + "#FFFF00FF" + UIText.Get("cooldown_time")+ ": " + protectionType.coolDownDays + "d";
        }
        else
        {
            // show cool down time remaining
            System.TimeSpan remainingTime = Game.lastKnownHomeTown.GetShieldCoolDown(protectionType);
            text = UIText.Get(protectionType.textId) + "\n" + "#FFFF00FF" + UIText.Get("cooldown_time_left") + "\n" + RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(remainingTime, true);
        }

        // The cost label always shows protectionType.cost in crystals, whether or not the button
        // is later disabled.
        UIControl_Container button =
            CreateImageButton
            (
                ButtonType.Large,
                text, 
                protectionType.cost.ToString (),
                "icon_shield",
                currencyIcon,
                null,
                UnityEngine.Color.white
            );
        

        button.FindControl<UIControl_Button>(true).AddHandler
        (
            new UIButtonClickHandler_Delegate
            (
                () =>
                {
                    // Purchase flow: the currency offer runs first, then the confirm popup on
                    // success, then the server message on confirm. The button is only greyed-out
                    // after the message call returns true.
                    PopupWindows.DoActionWithCurrencyOffer
                    (
                        Game.lastKnownHomeTown
                        ,DECurrencyAmount.Create(DECurrencyType.CurrencyP, protectionType.cost)
                        ,() =>
                        {
                            PopupWindows.DisplayConfirmPopUp
                            (
                                UIText.Get("confirm")
                                ,UIText.Get("protection_buy_confirm", UIText.Get(protectionType.textId), protectionType.cost.ToString())
                                ,() =>
                                {
                                    DEObjectData data = new DEObjectData();
                                    data.SetString("id", "purchase_shield");
                                    data.SetInt("shieldId", protectionType.id);
                                    if (GameScreen_Town_Home.sendMessageFunc(data, false))
                                    {
                                        // After a successful send, the draw call's shader is
                                        // swapped for the one named "UITransparentBW (AlphaClip)"
                                        // and the inner button is disabled, so the same shield
                                        // cannot be clicked again from this page.
                                        button.FindControl<UIControl_DrawCall>().uniqueMaterial.shader = UnityEngine.Shader.Find("UITransparentBW (AlphaClip)");
                                        button.FindControl<UIControl_Button>("inner_button").enabled = false;

                                        AudioManager.Play("ui_spend_runes");
                                    }
                                }
                                ,60
                                ,60
                                ,"okay_exclamation"
                                ,null
                            );
                        }
                    );
                }
            )
        );

        SetupButtonDimensions(button);
        SetupButtonScaler(button);

        // Buttons for shields still on cooldown are disabled after their click handler is
        // attached. The info button added below is attached either way.
        if (!Game.lastKnownHomeTown.CanPurchaseShield(protectionType))
            DisableButton(button);

        AddLittleInfoButton
        (
            button,
            () =>
            {
                PopupWindows.DisplayConfirmPopUp
                (
                    UIText.Get("protection_menu")
                    ,UIText.Get("protection_description")
                    ,null
                    ,80
                    ,65
                    ,"okay_exclamation"
                    ,null
                );
            }
        );

        return button;
    }

    void Setup_ExtrasPage()
    {
        RemoveCurrentPageControls();

        // The extras page holds only these two statue structures, built through the same purchase
        // path as the structures page.
        AddPageControl(CreatePurchaseStructureButton("leaderboardStatue"), "main_grid");
        AddPageControl(CreatePurchaseStructureButton("topPlayerStatue"), "main_grid");

        AddBackButton();

        window.Realign();
    }

    void Setup_ResourcesPage()
    {
        RemoveCurrentPageControls();

        // On this page the back button is added before the grid items, while the other pages add
        // it last.
        AddBackButton();
        
        // One button per in-app purchase entry, followed by six fill buttons: 10%, 50% and 100% of
        // storage for each of the two currencies.
        for (int i = 0; i < DEInAppPurchases.Count(); ++i)
        {
            AddPageControl(CreateBuySpecialCurrencyButton( DEInAppPurchases.GetData(i)) , "main_grid");
        }

        AddPageControl(CreateButtonForStorageFill(UIText.Get("silver_fill_10"), "icon_silver_fill_10pc", DECurrencyType.Currency0, 0.1f), "main_grid");
        AddPageControl(CreateButtonForStorageFill(UIText.Get("silver_fill_50"), "icon_silver_fill_50pc", DECurrencyType.Currency0, 0.5f), "main_grid");
        AddPageControl(CreateButtonForStorageFill(UIText.Get("silver_fill_100"), "icon_silver_fill_100pc", DECurrencyType.Currency0, 1.0f), "main_grid");
        AddPageControl(CreateButtonForStorageFill(UIText.Get("life_force_fill_10"), "icon_lifeforce_fill_10pc", DECurrencyType.LifeForce, 0.1f), "main_grid");
        AddPageControl(CreateButtonForStorageFill(UIText.Get("life_force_fill_50"), "icon_lifeforce_fill_50pc", DECurrencyType.LifeForce, 0.5f), "main_grid");
        AddPageControl(CreateButtonForStorageFill(UIText.Get("life_force_fill_100"), "icon_lifeforce_fill_100pc", DECurrencyType.LifeForce, 1.0f), "main_grid");


        window.Realign();
    }

    UIControl_Container CreateBuySpecialCurrencyButton(DEInAppPurchases.IAPData data)
    {
        // A click only places the store order. The crystals are handed out later, through
        // UpdateDeliverItems in VerifyIAPs.
        UIControl_Container button =
            CreateIconButton(BuildIAPLowerText(data), data.icon, new UIButtonClickHandler_Delegate.OnClickHandlerDelegate( () => { GameInAppPurchaseManager.OrderPurchase(data.productId); } ));
            
        // Add cost
        button.AddHandler(new UIControlHandler_Delegate((UIControl c) => {  
            // The store price can be null until the product information is available. In that case
            // upperText keeps its previous text and the handler tries again on its next run.
            string realMoneyAmount = GameInAppPurchaseManager.GetProductPrice(data.productId);
            if(realMoneyAmount != null)
                button.FindControl<UIControl_Label>("upperText").text = realMoneyAmount.ToString();
            return true;
        }));

        // Add listener for purchased bool
        bool hasPurchases = (Game.currentScreen as GameScreen_Town_Home).world.hasMadePurchases;
        button.FindControl<UIControl_Label>("lowerText").AddHandler(new UIControlHandler_Delegate((UIControl c) => {  
            // hasPurchases is captured once, when the button is built. The lower text is rebuilt
            // whenever the world's hasMadePurchases value differs from that captured value.
            if(hasPurchases != (Game.currentScreen as GameScreen_Town_Home).world.hasMadePurchases)
            {
                (c as UIControl_Label).text = BuildIAPLowerText(data);
            }
            return true;
        }));

        // Setup to handle display update
        button.AddHandler(new UIHandler_BlackAndWhiteOnIAP());
        // These two handlers change the button's look and enabled state while a store purchase is
        // in progress.
        button.AddHandler(new UIHandler_DisableButtonsOnIAP());

        return button;
    }

    string BuildIAPLowerText(DEInAppPurchases.IAPData data)
    {
        // For example, title "Pack" with 500 runes gives "Pack" on the first line and "500 " plus
        // the localised "crystals" text on the second.
        return data.title + "\n" + data.runes + " " + UIText.Get("crystals");
    }

    UIControl_Container CreateButtonForStorageFill(string title, string icon, DECurrencyType currencyType, float percentage)
    {
        GameScreen_Town currentScreen = Game.currentScreen as GameScreen_Town;
        // The title is passed as null on purpose. The lower and upper labels are filled by the
        // handler below, so they follow the current storage state.
        UIControl_Container button = CreateIconButton(null, icon, new UIButtonClickHandler_Delegate.OnClickHandlerDelegate( () => { SendFillStoragesMessage(currencyType, percentage); } ), null, "icon_crystals");
        button.AddHandler(
                new UIControlHandler_Delegate
                (
                    (UIControl c) =>
                    {
                        int cost;
                        int amountRequired;

                        // Cost and amount are recomputed each time the handler runs, from the
                        // world's current storage and the given fraction (0.1, 0.5 or 1.0). They
                        // are never cached at creation.
                        currentScreen.world.ComputeRunesForStorageFill(currencyType, percentage, out cost, out amountRequired);

                        // For example, a title "Silver 10%" with amountRequired 250 gives "Silver
                        // 10%" on the first line and "(250 units)" on the second.
                        string text = title + "\n" + "(" + amountRequired + " units" + ")";

                        button.FindControl<UIControl_Label>("lowerText").text = text;
                        button.FindControl<UIControl_Label>("upperText").text = cost.ToString();
                        
                        return true;
                    }                    
                )
            );
        return button;
    }

    void SendFillStoragesMessage(DECurrencyType ct, float percentage)
    {
        DEObjectData data = new DEObjectData();
        // The server receives the currency type and the raw fraction, not the cost shown on the
        // button.
        data.SetString("id", "fillCurrencyStorage");
        data.SetCurrencyType("currencyType", ct );
        data.SetFloat("percentage", percentage);

        // The fill sound plays whenever the message is handed to sendMessageFunc, regardless of
        // its return value.
        if (GameScreen_Town_Home.sendMessageFunc != null)
        {
            GameScreen_Town_Home.sendMessageFunc(data, false);

            AudioManager.Play("ui_fill_up_storages");
        }
        else
        {
            DEDebug.LogError("Invalid sendMessageFunc");
        }
    }    

    void Setup_BuyStructuresPage()
    {
        RemoveCurrentPageControls();

        AddPageControl(CreatePurchaseStructureButton("extractorSilver"), "main_grid");
        AddPageControl(CreatePurchaseStructureButton("storageSilver"), "main_grid");
        
        AddPageControl(CreatePurchaseStructureButton("extractorLifeForce"), "main_grid");
        AddPageControl(CreatePurchaseStructureButton("storageLifeForce"), "main_grid");
        
        AddPageControl(CreatePurchaseStructureButton("barracks"), "main_grid");
        AddPageControl(CreatePurchaseStructureButton("trainingCamp"), "main_grid");

        // Walls, and connections when DE.isGC is set, are created with setMinWidth false, so their
        // icon has no 50% minimum width.
        AddPageControl(CreatePurchaseStructureButton("wall", false), "main_grid");
        if (DE.isGC)
            AddPageControl(CreatePurchaseStructureButton("connection", false), "main_grid");
        AddPageControl(CreatePurchaseStructureButton("guardtower"), "main_grid");
        AddPageControl(CreatePurchaseStructureButton("mortar"), "main_grid");

        AddPageControl(CreatePurchaseStructureButton("hutch"), "main_grid");
        AddPageControl(CreatePurchaseStructureButton("workshop"), "main_grid");
        AddPageControl(CreatePurchaseStructureButton("bunker"), "main_grid");

        AddPageControl(CreatePurchaseStructureButton("embassy"), "main_grid");

        AddPageControl(CreatePurchaseStructureButton("trap_jaws"), "main_grid");
        AddPageControl(CreatePurchaseStructureButton("trap_mine"), "main_grid");

        AddPageControl(CreatePurchaseStructureButton("machinegun"), "main_grid");

        if (finaliseStructureSetup != null)
        {
            finaliseStructureSetup(this);
        }

        AddBackButton();

        window.Realign();
    }

    UIControl_Container CreateIconButton(string title, string iconSpriteId, UIButtonClickHandler_Delegate.OnClickHandlerDelegate d, string upperText = null, string currencyIcon = null)
    {
        // Dimensions and scaler are set before the icon is adjusted, so the icon tweaks below are
        // not overwritten.
        UIControl_Container button = CreateImageButton(ButtonType.Large, title, upperText, iconSpriteId, currencyIcon, new UIButtonClickHandler_Delegate(d), UnityEngine.Color.white);
        SetupButtonDimensions(button);
        SetupButtonScaler(button);

        // MakeInfoUnique gives the icon its own layout info, so the width and offset changes only
        // affect this button. The icon is 80% wide and shifted up by 10% of the height.
        button.FindControl<UIControl_Sprite>("icon").MakeInfoUnique();
        button.FindControl<UIControl_Sprite>("icon").info.width = "80%";
        button.FindControl<UIControl_Sprite>("icon").info.offset = "0,-10%h";

        return button;
    }

    public UIControl_Container CreatePurchaseStructureButton(string objectTypeId, bool setMinWidth = true)
    {
        // A temporary level-1 structure is created only to get the price, the shop text, the
        // quantity limit and the icon. If creation fails, null is returned to the caller.
        DEObject_Structure obj = DEObjectFactory.Create<DEObject_Structure>(objectTypeId);

        if (obj == null)
        {
            DEDebug.LogError("Unable to create button for object with type id=" + objectTypeId);
            return null;
        }

        // The world is set before any query on the object, such as the currency lookup and
        // HasMaxQuantityBeenReached.
        obj.world = (Game.currentScreen as GameScreen_Town).world;

        obj.level = 1;

        string currencyIcon = null;
        int currencyAmount = 0;

        DECurrencyType ct;
        // Gives the cost amount, the icon and the currency type used by both the label and the
        // offer below.
        UIGroup.GetCurrencyAmountAndIcon(obj, out currencyAmount, out currencyIcon, out ct); 
        
        UIControl_Container button = 
            CreateImageButton
            (
                ButtonType.Large,
                obj.GetShopWindowText(), 
                currencyAmount.ToString(),
                null,
                currencyIcon, 
                new UIButtonClickHandler_Delegate
                (
                    () => 
                    {
                        // The shop flag is cleared before the currency offer appears. Once the
                        // offer goes through, the structure is built at the screen centre and the
                        // window is closed.
                        UIGroupState.shopWindow = false;

                        PopupWindows.DoActionWithCurrencyOffer
                        (
                            Game.lastKnownHomeTown
                            ,DECurrencyAmount.Create(ct, currencyAmount)
                            ,() => 
                            {
                                BuildStructureButtonClickHandler(objectTypeId);
                            }
                        );
                    } 
                ),
                UnityEngine.Color.white
            );
        SetupButtonDimensions(button);

        // The structure picture is added after the dimensions are set and before the scaler is set
        // up.
        button.FindControl<UIControl_Button>().Add(CreateStructureIconDrawCall(obj, setMinWidth));
        
        SetupButtonScaler(button);

        if (obj.HasMaxQuantityBeenReached())
        {
            DisableButton(button);
        }

        // The info popup closure below keeps this same temporary object, so the popup shows it at
        // level 1 with this position.
        obj.SetPosition(new UnityEngine.Vector2(10,10));

        AddLittleInfoButton
        (
            button,
            () => { PopupWindows.DisplayInfoPopUp(obj, false);  }
        );
        return button;
    }

    void AddLittleInfoButton(UIControl_Container button, UIButtonClickHandler_Delegate.OnClickHandlerDelegate action)
    {
        UIControl_Container infoButton = UISystem.CreateControl<UIControl_Container>("infoButton");
        if (infoButton != null)
        {
            // The info button gets its own layout info, is moved to the top-left corner and one z
            // step in front, and is added inside the button's draw call. If the "infoButton"
            // control cannot be created, no info button is added.
            infoButton.MakeInfoUnique().zOffset = -1;
            infoButton.info.offset = "-80%,-80%";
            infoButton.info.align = "top left";
            button.FindControl<UIControl_DrawCall>().Add(infoButton, true, 0);

            infoButton.FindControl<UIControl_Button>().AddHandler( new UIButtonClickHandler_Delegate( 
                () => 
                {
                    action();
                }
            ) );
        }
    }

    void SetupButtonScaler(UIControl_Container button)
    {
        if (button != null)
        {
            UIHandler_ButtonScaler scaler = button.FindControl<UIControl_Button>().FindHandler<UIHandler_ButtonScaler>();

            if (scaler != null)
            {
                // The scale values only apply if the button already has a ButtonScaler handler.
                // Without one, nothing changes.
                scaler.smallScale = 0.95f;
                scaler.largeScale = 1.025f;
            }
        }    
    }
    
    void SetupButtonDimensions(UIControl_Container button)
    {
        if (button != null)
        {
            // Alignment and z settings are reset on the button's own layout info. The size is 70%
            // by 100% of the height. Fade-in handlers are removed from the whole subtree.
            button.MakeInfoUnique();
            button.info.align = "";
            button.info.size = "70%h, 100%h";

            button.info.zOffsetId = "";
            button.info.zOffset = -1;

            button.RemoveHandlersOfTypeRecursively<UIHandler_AlphaFadeIn>();        
        }
    }

    public static UIControl CreateStructureIconDrawCall(DEObject obj, bool setMinWidth, bool useClippingShader=true, int preferredLevel=4)
    {
        // Structures with a spreadsheet icon reuse the unit icon path from the Train window. Only
        // structures without one get a rendered picture.
        if (obj.spreadsheet.icon!=null && obj.spreadsheet.icon.Length > 0)
        {
            return UIGroup_FullScreenWindow_Train.CreateUnitIconDrawCall(obj, useClippingShader);
        }

        // heuristically find a cool level

        int oldLevel = obj.level;
        // The picture is drawn at preferredLevel, 4 by default, when the structure can reach that
        // level. For example, with maxLevel 3 the object keeps its current level. The old level is
        // restored once the draw call exists.
        if (obj.spreadsheet.maxLevel >= preferredLevel)
            obj.level = preferredLevel;

        RenderObject_Sprite_Structure ro = new RenderObject_Sprite_Structure(obj);
        UIControl_DrawCall dc = ro.CreateDrawCallControl();
        dc.MakeInfoUnique();
        dc.info.zOffset = -1;
        dc.info.zOffsetId = "";
        dc.info.offset = "0,0";
        dc.info.align = "top left";
        dc.info.size = "100%,100%";

        obj.level = oldLevel;

        UIControl_Sprite sprite = dc.FindControl<UIControl_Sprite>();
        sprite.MakeInfoUnique();
        sprite.info.zOffsetId = "";
        sprite.info.offset = "0,0";
        sprite.info.align = "top left";
        sprite.info.size = "100%,100%";

        UIControl_Container container = new UIControl_Container();
        container.SetInfo(new UIControlInfo());
        container.info.align = "centre";

        container.Add<UIControl_DrawCall>(dc, true);

        UISprite s = sprite.GetSprite();
        // maxHeight is 0.288 of the screen height, so a 1080-pixel screen gives 311.04. For a
        // sprite 200 wide and 100 high, the ratio is 0.5. Since 311.04 > 200, height becomes 200
        // and width 100, and the size string is "200,100".
        float spriteHeightOverWidth = (float)s.originalHeight / (float)s.originalWidth;        
        float maxHeight = ((float)(UnityEngine.Screen.height) * 0.36f) * 0.8f;
        float height = maxHeight;
        float width = height * spriteHeightOverWidth;
        
        if (height > (float)s.originalWidth)
        {
            height = (float)s.originalWidth;
            width = (float)s.originalHeight;
        }
        
        container.info.size = height + "," + width;
        container.info.preserveAspect = true;

        // Layout limits are applied on top of that size: an optional 50% minimum width, plus
        // maximums of 70% width and 60% height.
        if (setMinWidth)
        {
            container.info.minWidth = "50%";
        }

        container.info.maxWidth = "70%";
        container.info.maxHeight = "60%";

        if (useClippingShader)
        {
            OverrideShaders(container, "UITransparent (AlphaClip)", true);
        }

        return container;
    }

    void BuildStructureButtonClickHandler(string objectTypeId)
    {
        // The map point under the screen centre is computed before the window is closed.
        BuildStructureAtPosition(objectTypeId, Map.ScreenToMap(new UnityEngine.Vector2(UnityEngine.Screen.width/2f, UnityEngine.Screen.height/2f)));
        CloseWindow();
    }

    public static void BuildStructureAtPosition(string objectTypeId, UnityEngine.Vector2 pos)
    {
        // A separate new object is created for placement, not the temporary one used by the shop
        // button.
        DEObject_Structure obj = DEObjectFactory.Create<DEObject_Structure>(objectTypeId);
        if (obj == null)
        {
            return;
        }
                
        obj.world = (Game.currentScreen as GameScreen_Town).world;
        // Hit points are computed before the level is set to 1, using whatever level the factory
        // returned.
        obj.hitPoints = obj.CalcMaxHitPoints();
        obj.CreateRenderObject();
        obj.level = 1;

        // The id is set to -1 and the object is positioned before it is handed to
        // Input_StructureMovement.SelectStructure with true.
        obj.id = -1;
        obj.SetPosition(pos);
        
        Input_StructureMovement.SelectStructure(obj, true);
    }
 }
