/*
 * Draws a small bar above a map object showing a fraction from 0 to 1, such as health, research,
 * unit production or upgrade progress. The base class owns one container control, creates it under
 * the map root on demand and places it from the object's 3D position and bounds. It rewrites the
 * inner sprite's width only when the value moves by more than 0.015. Each subclass decides in
 * Update when the bar should exist and which value to pass to SetProgress, which reads the bar
 * without checking it, so CreateBar must have succeeded first. Shutdown and Reposition tear the
 * bar down, and Reposition calls Update at once so a subclass can rebuild it.
 */
using UnityEngine;
using Priralin;
using System.Collections.Generic;

public class RenderObject_ProgressBar : RenderObject
{
    protected UIControl_Container bar;
    /// <summary>
    /// Last value written to the inner sprite. -1 lies outside 0..1, so the first SetProgress after
    /// creation always passes the threshold and draws.
    /// </summary>
    float currentValue = -1;

    protected RenderObject_ProgressBar(DEObject obj)
        : base(obj)
    {
    }
    /// <summary>
    /// Does nothing if a bar already exists, so subclasses may call it every frame; a null control
    /// from the UI system leaves bar null.
    /// </summary>
    protected void CreateBar()
    {
        if (bar == null)
        {
            bar = UISystem.CreateControl<UIControl_Container>("progressBarDrawCall");
            if (bar != null)
            {
                // Size, offset and z offset are set on the new control before it joins the map
                // root.
                UpdatePositionAndZOffset();
                // A fresh control has no progress applied yet, so the cached value is reset to
                // force the next SetProgress to write.
                currentValue = -1;
                Map.mapRoot.Add(bar, true, -1);
            }
        }
    }
    /// <summary>
    /// Detaches the control from its parent if attached and drops the reference; with no bar it
    /// does nothing.
    /// </summary>
    protected void DestroyBar()
    {
        if (bar != null)
        {
            if (bar.parent != null)
            {
                bar.parent.Remove(bar, true);
            }
            bar = null;
        }
    }

    protected void UpdatePositionAndZOffset()
    {
        if (bar != null)
        {
            Vector2 p = Map.MapToUI(deObject.position3D);
            // On the DE.isGC path the bar sits a full bounds height above the position, otherwise
            // half of it: for a bounds height of 2 and 32 px tiles that is 64 px versus 32 px.
            if (DE.isGC)
            {
                p.y -= deObject.outerBounds.size.y * Map.tileHeightPixels;
            }
            else
            {
                p.y -= deObject.outerBounds.size.y * Map.tileHeightPixels / 2;
            }
            // Shifts left by 3% of the larger screen side, e.g. 1920 * 0.06 / 2 = 57.6 px on a
            // 1920x1080 screen.
            p.x -= (Screen.height > Screen.width ? Screen.height : Screen.width) * 0.06f / 2;
            bar.MakeInfoUnique();
            bar.info.size = "7%sl, 1.8%sl";
            // Units get no offset string; for them only the position set below places the bar.
            if ((deObject is DEObject_Unit) == false)
            {
                bar.info.offset = p.x + "," + p.y;
            }
            bar.info.zOffset = 5;
            bar.DrawCallChanged();

            bar.position = p;
        }
    }

    /// <summary>
    /// Progress is clamped to 0..1 and changes of 0.015 or less are ignored. With hideWhenFull a
    /// value of 1 is never written, so the bar keeps its last value below full.
    /// </summary>
    protected void SetProgress(float progress, bool hideWhenFull)
    {
        progress = Mathf.Clamp01(progress);

        if (Mathf.Abs(currentValue - progress) > 0.015f)
        {
            // Searches the bar's subtree for the sprite named progressBar_inner; if it is absent
            // nothing is drawn and currentValue is not updated.
            UIControl_Sprite sprite = bar.FindControl<UIControl_Sprite>("progressBar_inner", true);
            if (sprite != null)
            {
                if (hideWhenFull == false || progress < 1)
                {
                    RenderObject_ProgressBar.SetProgressBarProgress(progress, sprite);
                    currentValue = progress;
                }
            }
        }  
    }

    /// <summary>
    /// Sets the fill sprite's width as a percentage. On DE.isGC values below 0.05 hide the sprite
    /// entirely, otherwise the width is progress * 100%, so 0.5 gives 50%.
    /// </summary>
    public static void SetProgressBarProgress(float progress, UIControl_Container sprite)
    {
        if (DE.isGC)
        {
            progress = Mathf.Clamp01(progress);
            
            sprite.MakeInfoUnique();
            if (progress < 0.05f) {
                sprite.visible = false;
            }
            else {
                sprite.visible = true;
                sprite.info.width = (progress * 100) + "%";
                sprite.Redimension();
            }
            sprite.DrawCallChanged();
        }
        else
        {
            sprite.MakeInfoUnique();
            // Maps 0..1 onto 1%..96.5% width, so the fill never vanishes; 0.5 gives 1 + 47.75 =
            // 48.75%.
            sprite.info.width = (1 + (Mathf.Clamp01(progress) * 95.5f)) + "%";
            sprite.Redimension();
            sprite.DrawCallChanged();
        }
    }

    public static void SetProgressBarColor(UIControl_Sprite sprite, Color c)
    {
        sprite.MakeInfoUnique().SetColor(c);
        sprite.DrawCallChanged();
    }

    public override void Shutdown()
    {
        base.Shutdown();
        DestroyBar();
    }

    /// <summary>
    /// Destroys the bar and runs Update straight away, so a subclass recreates it at the new
    /// position in the same frame when its conditions still hold.
    /// </summary>
    public override void Reposition()
    {
        base.Reposition();
        DestroyBar();
        Update();
    }
}

/// <summary>
/// Shows health for 0.35 s after each hit point change and hides it once the timer runs out or the
/// object has no hit points left.
/// </summary>
public class RenderObject_ProgressBar_Health : RenderObject_ProgressBar
{
    float timer = 0;
    float previousHitpoints = -1;

    public RenderObject_ProgressBar_Health(DEObject obj)
        : base(obj)
    {
        // Starting from the current hit points keeps the bar hidden at spawn; only later changes
        // start the timer.
        previousHitpoints = obj.hitPoints;
    }

    public override void Update()
    {
        base.Update();
        if (previousHitpoints != deObject.hitPoints)
        {
            timer = 0.35f;
            previousHitpoints = deObject.hitPoints;
        }
        if (timer > 0 && deObject.hitPoints > 0)
        {
            timer -= Time.deltaTime;
            if (bar == null)
            {
                CreateBar();
            }
            if (bar != null)
            {
                UpdatePositionAndZOffset();
                // Because hideWhenFull is true, healing back to full leaves the last partial value
                // on screen until the timer expires.
                SetProgress(deObject.hitPoints / deObject.CalcMaxHitPoints(), true);
            }
        }
        else if (bar != null)
        {
            DestroyBar();
        }
    }
}

/// <summary>
/// Shows research progress for workshops; any other structure type never gets a bar.
/// </summary>
public class RenderObject_ProgressBar_Research : RenderObject_ProgressBar
{
    public RenderObject_ProgressBar_Research(DEObject_Structure obj)
        : base(obj)
    {
    }
    public override void Update()
    {
        base.Update();

        DEObject_Workshop w = deObject as DEObject_Workshop;
        if (w != null)
        {
            // Creation also needs the world to be out of battle mode, but removal only checks
            // research and hit points, so a bar that exists when battle mode begins stays and
            // keeps updating.
            if (w.researching == true && w.hitPoints > 0 && w.world.battleMode == false)
            {
                if (bar == null)
                {
                    CreateBar();
                }
            }
            else if (w.researching == false || w.hitPoints <= 0)
            {
                if (bar != null)
                {
                    DestroyBar();
                }
            }

            if (bar != null)
            {
                SetProgress(w.researchPercentageComplete, false);
            }
        }
    }
}

public class RenderObject_ProgressBar_UnitProducer : RenderObject_ProgressBar
{
    public RenderObject_ProgressBar_UnitProducer(DEObject_UnitProducer obj)
        : base(obj)
    {
    }
    /// <summary>
    /// CreateBar and DestroyBar both check the bar's state, so they are called unconditionally
    /// every frame. The bar shows while the next item's completion is above zero, outside battle
    /// mode and while not upgrading.
    /// </summary>
    public override void Update()
    {
        base.Update();

        DEObject_UnitProducer producer = deObject as DEObject_UnitProducer;
        if (producer != null)
        {
            float totalPercentage = producer.percentageCompleteNextItem;
            if (totalPercentage > 0 && !producer.world.battleMode && !producer.upgrading && deObject.hitPoints > 0)
            {
                CreateBar();
            }
            else
            {
                DestroyBar();
            }
            
            if (bar != null)
            {
                SetProgress(totalPercentage, false);
            }
        }
    }
}

public class RenderObject_ProgressBar_Upgrade : RenderObject_ProgressBar
{
    public RenderObject_ProgressBar_Upgrade(DEObject_Structure obj)
        : base(obj)
    {
    }
    public override void Update()
    {
        base.Update();

        DEObject_Structure obj = deObject as DEObject_Structure;
        if (obj != null)
        {
            // Creation is limited to the home town screen; as with research, leaving that screen
            // or entering battle mode does not remove an existing bar.
            if (obj.upgrading == true && obj.hitPoints > 0 && obj.world.battleMode == false && Game.currentScreen is GameScreen_Town_Home)
            {
                if (bar == null)
                {
                    CreateBar();
                }
            }
            else if (obj.upgrading == false || obj.hitPoints <= 0)
            {
                if (bar != null)
                {
                    DestroyBar();
                }
            }
            if (bar != null)
            {
                SetProgress(obj.upgradePercentage, true);
            }
        }
    }
}
