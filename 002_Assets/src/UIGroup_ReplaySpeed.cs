/*
 * UI groups for the town and battle screens: a replay speed button, an end-of-battle summary
 * overlay, resource meters, and a meter variant that shows percent operational instead of premium
 * currency. Each group keeps one container, and a null container means the group is hidden. Show
 * builds the container and adds it to Game.uiDrawCall, and does nothing if one already exists.
 * Hide and Shutdown detach it and clear the field. ShouldBeVisible reads UIGroupState flags or the
 * current screen. The meter groups poll game state in Update and step the shown numbers toward
 * their targets over several refreshes.
 */
using Priralin;
using UnityEngine;

public class UIGroup_ReplaySpeed : UIGroup
{
    UIControl_Container container;

    public override void Shutdown ()
    {
        if ( container != null ) {
            container.RemoveFromTree();
            container = null;
        }
    }

    public override bool IsVisible ()
    {
        if ( container == null )
            return false;

        return true;
    }

    public override bool ShouldBeVisible ()
    {
        return UIGroupState.hasBattleEnded == false;
    }

    public override void Hide ()
    {
        if ( container == null )
            return;

        // Hide hands the container to FadeOutAndDie, while Shutdown removes it from the tree at
        // once. Either way the field is cleared at once, so a later Show builds a fresh container.
        FadeOutAndDie(container);
        container = null;
    }

    public override void Show ()
    {
        if ( container != null )
            return;

        container = new UIControl_Container();
        container.SetInfo(new UIControlInfo());

        container.Add(CreateButton());

        Game.uiDrawCall.Add(container);
    }

    UIControl_Container CreateButton ()
    {
        // The label starts as 1x; the click handler rewrites it after each change.
        UIControl_Container button = CreateImageButton(ButtonType.Small, string.Empty, "1x", string.Empty, string.Empty, null, Color.green, false);

        button.MakeInfoUnique();
        button.info.align = "bottom right";
        button.info.offset = "-3%ss, -3%ss";
        button.info.size = "15%ss,10%ss";

        // Make text unique...
        button.FindControl<UIControl_Label>("upperText").MakeInfoUnique();
        button.FindControl<UIControl_Label>("upperText").info.align = "centre";
        button.FindControl<UIControl_Label>("upperText").info.offset = "0,0";

        button.FindControl<UIControl_Button>().AddHandler(new UIButtonClickHandler_Delegate(delegate () {
            // Clicks do nothing unless the current screen is a replay screen.
            var battleScreen = Game.currentScreen as GameScreen_Town_Battle_Replay;
            if ( battleScreen != null ) {
                int val = 0;
                // Speeds cycle 1 → 2 → 4 → 8 → 1. Any other current value leaves val at 0, so the
                // speed becomes 0 and the label reads "0x".
                switch ( battleScreen.replaySpeed ) {
                    case 1: val = 2; break;
                    case 2: val = 4; break;
                    case 4: val = 8; break;
                    case 8: val = 1; break;
                }
                battleScreen.replaySpeed = val;
                button.FindControl<UIControl_Label>("upperText").text = val.ToString() + "x";
                // The label text just changed, so the button is realigned to lay it out again.
                button.Realign();
            }
        }));

        return button;
    }
}

public class UIGroup_ReplaySummary : UIGroup
{
    /// <summary>
    /// Fixed at construction; decides whether Show adds the Again button.
    /// </summary>
    bool showAgainButton;

    public UIGroup_ReplaySummary (bool showAgainButton)
    {
        this.showAgainButton = showAgainButton;
    }

    public override bool ShouldBeVisible ()
    {
        return UIGroupState.hasBattleEnded;
    }

    UIControl_Container container;

    public override bool IsVisible ()
    {
        if ( container == null )
            return false;

        return true;
    }

    public override void Hide ()
    {
        if ( container != null ) {
            container.RemoveFromTree();
            container = null;
        }
    }

    public override void Shutdown ()
    {
        // Hide removes the overlay at once instead of fading it, so Shutdown can reuse it.
        Hide();
    }

    public override void Show ()
    {
        if ( container != null )
            return;

        // The container comes from the "screen_overlay" template, and the buttons are added into
        // it.
        container = UISystem.CreateControl<UIControl_Container>("screen_overlay");

        // Create and add the dark env home button...
        var homeButton = UIGroup_HomeButton.CreateHomeButton();

        homeButton.MakeInfoUnique();
        homeButton.info.align = "centre";
        // Home sits 8%ss above centre and Again sits 8%ss below it, so the pair is symmetric about
        // the centre.
        homeButton.info.offset = "0,-8%ss";
        homeButton.info.size = "20%ss,15%ss";

        container.Add(homeButton);

        if ( showAgainButton ) {
            container.Add(CreateAgainButton());
        }

        // Add into hierarchy
        Game.uiDrawCall.Add(container);
    }

    public static UIControl_Container CreateAgainButton ()
    {
        UIControl_Container button = CreateImageButton(ButtonType.Small, "Again", string.Empty, "icon_again", string.Empty, null, Color.green, false);

        button.MakeInfoUnique();
        button.info.align = "center";
        button.info.offset = "0, 8%ss";
        button.info.size = "20%ss,15%ss";

        button.FindControl<UIControl_Button>().AddHandler(new UIButtonClickHandler_Delegate(delegate () {
            // Deactivating and then activating the replay screen restarts the replay. The
            // deactivate call comes first so the screen is torn down before it starts again.
            GetScreen<GameScreen_Town_Battle_Replay>().OnDeactivate();
            GetScreen<GameScreen_Town_Battle_Replay>().OnActivate();
        }));

        return button;
    }
}

public class UIGroup_ResourceMeters : UIGroup
{
    protected UIControl_Container container;

    /// <summary>
    /// _maxA, _maxB, _a, _b and _p hold the values last written to the controls. A value of -1
    /// forces the next write.
    /// </summary>
    int _maxA;
    int _maxB;
    int _a;
    int _b;
    int _p;
    /// <summary>
    /// These hold the animated display values, which AnimInterp moves toward the game-state
    /// targets.
    /// </summary>
    int _maxOre = -1;
    int _ore = -1;
    int _maxForce = -1;
    int _force = -1;
    int _runes = -1;

    /// <summary>
    /// Starting this high makes the first Update refresh at once. After a reset to 0 the
    /// post-increment test passes on the third call (0, 1, then 2 &gt; 1), so the panel refreshes
    /// every third Update.
    /// </summary>
    int staggerUpdate = 100000000;

    public UIGroup_ResourceMeters ()
    {
    }

    public override void Shutdown ()
    {
        if ( container != null ) {
            container.RemoveFromTree();
            container = null;
        }
    }

    public override bool IsVisible ()
    {
        if ( container == null )
            return false;

        return true;
    }

    public override bool ShouldBeVisible ()
    {
        return UIGroupState.fullScreenWindowOpen == false && UIGroupState.missionsScreen == false;
    }

    public override void Hide ()
    {
        if ( container == null )
            return;

        FadeOutAndDie(container);
        container = null;
    }

    public override void Show ()
    {
        if ( container != null )
            return;

        container = UISystem.CreateControl<UIControl_Container>("resourceMeters");

        Game.uiDrawCall.Add(container);

        // hide the percentageOperational label by default
        container.FindControl<UIControl_Container>("percentageOperational").visible = false;

        // wire up the premium currency button to the shop...
        container.FindControl<UIControl_Container>("premiumCurrencyButton").FindControl<UIControl_Button>().AddHandler(new UIButtonClickHandler_Delegate(delegate () {
            UIGroupState.shopWindow = true;
            UIGroupState.shopWindowGoToRunes = true;
        }));

        // Snaps the display values to the targets with no animation.
        UpdatePanel(false);
        // Making _runes differ from gs.runes forces the change test in the next animated pass to
        // succeed. AnimInterp then closes a gap of 1 in a single step. Resetting the caches to -1
        // makes that pass rewrite every control.
        _runes--;
        _maxA = _maxB = _a = _b = _p = -1;
    }

    public override void Update ()
    {
        base.Update();

        if ( staggerUpdate++ > 1 ) {
            UpdatePanel(true);
            staggerUpdate = 0;
        }
    }

    void UpdatePanel (bool animate)
    {
        // This needs the current screen to be a GameScreen_Town, because the cast result is
        // dereferenced before any null check.
        DEGameState gs = (Game.currentScreen as GameScreen_Town).world;
        if ( gs != null ) {
            int currencyA;
            int maxA;
            int currencyB;
            int maxB;

            // Outside battle the meters show total currency. In battle they show only what is
            // available for loot.
            if ( gs.battleMode == false ) {
                gs.CalcTotalCurrency(DECurrencyType.Currency0, out currencyA, out maxA);
                gs.CalcTotalCurrency(DECurrencyType.LifeForce, out currencyB, out maxB);
            }
            else {
                gs.CalcTotalCurrencyAvailableForLoot(DECurrencyType.Currency0, out currencyA, out maxA);
                gs.CalcTotalCurrencyAvailableForLoot(DECurrencyType.LifeForce, out currencyB, out maxB);
            }

            // Values are recomputed and pushed to the controls only when a target differs from the
            // value on display.
            if ( _maxOre != maxA || _ore != currencyA || _force != currencyB || _maxForce != maxB || _runes != gs.runes ) {
                _maxOre = AnimInterp(_maxOre, maxA, animate);
                _ore = AnimInterp(_ore, currencyA, animate);

                _maxForce = AnimInterp(_maxForce, maxB, animate);
                _force = AnimInterp(_force, currencyB, animate);
                _runes = AnimInterp(_runes, gs.runes, animate);

                UpdatePanel(_maxOre, _ore, _maxForce, _force, _runes);
            }
        }
    }

    /// <summary>
    /// Moves a a tenth of the way toward b, at least 10 per step, without overshooting. From 0 to
    /// 1000 the steps are 100, 190, and so on. From 950 the step is 10, giving 960. From 995 the
    /// result is 1000. With animate false it returns b directly.
    /// </summary>
    int AnimInterp (int a, int b, bool animate)
    {
        if ( animate == false )
            return b;

        if ( a == b )
            return b;

        // Integer division truncates toward zero, so gaps under 100 give a step below 10 and fall
        // into the minimum-step branch.
        int dif = (b - a) / 10;
        if ( Mathf.Abs(dif) < 10 ) {
            if ( b < a ) {
                dif = -10;
                if ( a + dif < b )
                    return b;
            }
            else {
                dif = 10;
                if ( a + dif > b )
                    return b;
            }
        }
        return a + dif;
    }

    /// <summary>
    /// p is the rune count. Each group of controls is written only when its cached value changed.
    /// </summary>
    void UpdatePanel (int maxA, int a, int maxB, int b, int p)
    {
        if ( container == null )
            return;

        bool realignContainer = false;

        // This check runs before _maxA is updated below, so a change in the maximum alone also
        // redraws the meter fill.
        if ( _a != a || _maxA != maxA ) {
            // A maximum of 0 or less gives an empty fill instead of dividing by zero. Clamp01 caps
            // the fill at 1 when the value exceeds the maximum; for example, 250 of 1000 gives
            // 0.25.
            SetMeterPercentageValueAndColor(container.FindControl<UIControl_Container>("meterA"), a, maxA <= 0f ? 0f : DE.Clamp01(a / (float)maxA), Color.white);
            _a = a;
        }
        if ( _b != b || _maxB != maxB ) {
            SetMeterPercentageValueAndColor(container.FindControl<UIControl_Container>("meterB"), b, maxB <= 0f ? 0f : DE.Clamp01(b / (float)maxB), Color.yellow);
            _b = b;
        }

        // Only the max-text changes trigger a container realign. The meter fill realigns itself in
        // SetMeterPercentageValueAndColor.
        if ( _maxA != maxA ) {
            container.FindControl<UIControl_Label>("maxCurrencyAText").text = "Max: " + FormatNumber(maxA);
            _maxA = maxA;
            realignContainer = true;
        }
        if ( _maxB != maxB ) {
            container.FindControl<UIControl_Label>("maxCurrencyBText").text = "Max: " + FormatNumber(maxB);
            _maxB = maxB;
            realignContainer = true;
        }

        if ( _p != p ) {
            container.FindControl<UIControl_Container>("premiumCurrencyButton").SetTextInChildLabels(FormatNumber(p));
            _p = p;
        }

        if ( realignContainer )
            container.Realign();
    }

    string FormatNumber (int number)
    {
        // "n0" uses culture group separators and no decimals, so 12345 becomes "12,345" under
        // en-US.
        return string.Format("{0:n0}", number);
    }

    void SetMeterPercentageValueAndColor (UIControl_Container meter, int val, float percentage, Color color)
    {
        UIControl_NineSlice fillControl = meter.FindControl<UIControl_NineSlice>("fill");
        fillControl.MakeInfoUnique();
        // The percentage is truncated, so 0.999 becomes "99%,100%".
        fillControl.info.size = ((int)(percentage * 100f)).ToString() + "%,100%";
        fillControl.info.SetColor(color);
        fillControl.Realign();
        meter.FindControl<UIControl_Label>().text = FormatNumber(val);
    }
}

public class UIGroup_ResourceMeters_NoRunes : UIGroup_ResourceMeters
{
    /// <summary>
    /// Starts at -1 so the first Update with a town screen writes the label.
    /// </summary>
    int lastPercentageFunctional = -1;

    public UIGroup_ResourceMeters_NoRunes ()
    {
    }

    public override bool ShouldBeVisible ()
    {
        // On a battle screen the group hides once the battle ends. On other screens it is shown,
        // and the base checks for full-screen windows and the missions screen are not applied.
        var screen = Game.currentScreen as GameScreen_Town_Battle;
        if ( screen != null )
            return UIGroupState.hasBattleEnded == false;

        return true;
    }

    public override void Show ()
    {
        // base.Show creates the container and hides the percentage label, so this swap must run
        // after it.
        base.Show();

        // hide the premium currency button and replace it with the percentage-operational text...
        container.FindControl<UIControl_Container>("premiumCurrencyButton").visible = false;
        container.FindControl<UIControl_Label>("percentageOperational").visible = true;
    }

    public override void Update ()
    {
        base.Update();

        if ( container != null ) {
            var screen = Game.currentScreen as GameScreen_Town;
            if ( screen != null ) {
                // A destroyed fraction of 0.25 gives 75 percent operational.
                float percentageOperational = (1f - screen.world.CalcPercentageOfDestroyedStructures()) * 100f;

                // The cast truncates, so 74.9 shows as 74, and the label is rewritten only when
                // that whole number changes.
                if ( lastPercentageFunctional != (int)percentageOperational ) {
                    lastPercentageFunctional = (int)percentageOperational;
                    container.FindControl<UIControl_Label>("percentageOperational").text = UIText.Get("operational", lastPercentageFunctional.ToString());
                }
            }
        }
    }
}
