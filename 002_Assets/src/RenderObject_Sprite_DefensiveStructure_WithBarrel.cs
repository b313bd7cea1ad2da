/*
 * Turns a defensive structure's barrel toward its target, or toward random angles while idle, and
 * shows it as a sprite named 'barrel' inside a given draw call. The helper class holds the
 * rotation state and is shared by two render objects. One puts the barrel in the structure's own
 * draw call with an alpha gradient; the other puts it in a transparent-pixel sprite at z offset
 * -0.1 without one. Each Update turns the smoothed angle at most 6 degrees toward the target and
 * snaps it to an angle the atlas has a sprite for. The barrel is rebuilt only when that angle, the
 * level or the barrel control changes, and a shot this cycle starts or restarts a quick scale
 * effect.
 */
using System;
using UnityEngine;


public class BarreledDefensiveStructureVisuals {

    DEObject deObject = null;
    public int currentBestAngle = 0;
    /// <summary>
    /// -1 never matches a real level, forcing the first Update to draw.
    /// </summary>
    int currentLevel = -1;
    float idleTimer = 0;
    public bool useAlphaGradient = false;
    float currentAngle = 0;
    int idleAngle = 0;
    /// <summary>
    /// Advanced by one degree per call while the debug rotation option is on.
    /// </summary>
    int debugAngle = 0;

    public BarreledDefensiveStructureVisuals(DEObject_ShootingDefensiveStructure deObject, bool useAlphaGradient)
    {
        this.useAlphaGradient = useAlphaGradient;
        this.deObject = deObject;
        currentBestAngle = ComputeCurrentAngle();
    }
    /// <summary>
    /// Built on first use from the atlas; stays null and is retried later if the atlas is
    /// unavailable.
    /// </summary>
    private int[] _availableAngles = null;
    int[] availableAngles
    {
        get
        {
            if (_availableAngles == null)
            {
                _availableAngles = CreateAvailableAnglesArray();
                if (_availableAngles == null)
                {
                    Debug.LogError("Unable to create angles array.");
                }
            }
            return _availableAngles;
        }
    }

    string boreSpritePrefix
    {
        get
        {
            return deObject.spreadsheet.GetString("barrelSpritePrefix", null);
        }
    }

    int ComputeCurrentAngle()
    {
        float targetAngle = ComputeTargetAngle();

        // Rotation is capped at 6 degrees per call, and MoveTowardsAngle takes the shorter way
        // around.
        currentAngle = Mathf.MoveTowardsAngle(currentAngle, targetAngle, 6);

        return FindBestAvailableAngleFor(currentAngle);
    }

    /// <summary>
    /// Normalises into 0..360 and returns the nearest available angle; ties keep the earlier entry.
    /// With {0,90,180,270,360}, -30 becomes 330, nearest 360, returned as 0.
    /// </summary>
    int FindBestAvailableAngleFor(float angle)
    {
        while (angle < 0)
        {
            angle = 360 + angle;
        }
        while (angle > 360)
        {
            angle -= 360;
        }

        int[] angles = availableAngles;
        float angleDifference = 360;
        int nearestAngle = 0;
        for (int i = 0; i < angles.Length; i++)
        {
            float diff = Mathf.Abs(angle - angles[i]);
            if (diff < angleDifference)
            {
                angleDifference = diff;
                nearestAngle = angles[i];
            }
        }

        // 360 exists in the array only for wrap-around and is reported as 0.
        if (nearestAngle == 360)
        {
            nearestAngle = 0;
        }
        return nearestAngle;
    }

    int ComputeTargetAngle()
    {
        if (PlayerPrefs.GetInt("Debug.RotateDefStructures", 0) == 1)
        {
            return FindBestAvailableAngleFor(debugAngle++);
        }

        DEObject_ShootingDefensiveStructure structure = deObject as DEObject_ShootingDefensiveStructure;
        if (structure != null)
        {
            if (structure.target != null)
            {
                Vector2 direction = structure.target.position2D - structure.position2D;
                // Atan2 in degrees is reversed with 360 - angle and shifted by 45: a target
                // straight along +x gives 0, then 360, then 405, normalised to 45.
                float angle = (180.0f / Mathf.PI) * Mathf.Atan2(direction.y, direction.x);
                angle = 360.0f - angle;
                angle += 45.0f;
                return FindBestAvailableAngleFor(angle);
            }
        }

        // Without a target the barrel picks a new random angle every 3 to 6 seconds.
        idleTimer -= Time.deltaTime;
        if (idleTimer <= 0)
        {
            idleTimer = NextChange();
            idleAngle = FindBestAvailableAngleFor(UnityEngine.Random.value * 360);
        }
        return idleAngle;
    }

    /// <summary>
    /// Probes the atlas for level 1 sprites prefix_L1_0000 to prefix_L1_0359 and keeps every angle
    /// found, then appends 360 so angles near 360 snap to 0.
    /// </summary>
    int[] CreateAvailableAnglesArray()
    {
        Priralin.UITextureAtlas atlas = ((DEObject_Structure)deObject).GetTextureAtlas();
        if (atlas != null)
        {
            System.Collections.Generic.List<int> angles = new System.Collections.Generic.List<int>();
            for (int i = 0; i < 360; i++)
            {
                Priralin.UISprite sprite = atlas.FindSprite(this.boreSpritePrefix + "_L1_" + i.ToString("D4"));
                if (sprite != null)
                {
                    angles.Add(i);
                }
            }
            angles.Add(360);
            return angles.ToArray();
        }
        return null;
    }

    static float NextChange()
    {
        return UnityEngine.Random.value * 3 + 3;
    }

    Priralin.UISprite GetCurrentSprite()
    {
        // Levels of 0 or below use level 1; if the current level has no sprite at this angle,
        // lower levels are tried down to 1.
        int level = deObject.level;
        if (level <= 0)
        {
            level = 1;
        }
        Priralin.UITextureAtlas atlas = ((DEObject_Structure)deObject).GetTextureAtlas();
        while (atlas != null && level > 0)
        {
            // Uses the smoothed currentAngle, not the snapped target, so the drawn barrel turns
            // gradually.
            Priralin.UISprite sprite = atlas.FindSprite(boreSpritePrefix + "_L" + level + "_" + FindBestAvailableAngleFor(currentAngle).ToString("D4"));
            if (sprite != null)
            {
                return sprite;
            }
            level--;
        }
        DEDebug.LogError("Unable to find bore sprite for " + deObject.objectTypeId + " level " + deObject.level);
        return null;
    }

    void UpdateSprite(Priralin.UIControl_DrawCall drawCall)
    {
        if (drawCall != null)
        {
            Priralin.UISprite sprite = GetCurrentSprite();
            if (sprite == null)
            {
                return;
            }
            Priralin.UIControl_Sprite barrel = drawCall.FindControl<Priralin.UIControl_Sprite>("barrel", true);
            if (barrel == null)
            {

                // The gradient flag is applied only when the control is created here.
                barrel = Priralin.UISystem.CreateControl<Priralin.UIControl_Sprite>("spriteTemplate");
                barrel.MakeInfoUnique();
                barrel.info.id = "barrel";
                barrel.alphaGradient = this.useAlphaGradient;
            }

            barrel.info.spriteId = sprite.id;
            barrel.info.preserveSpriteDimensions = true;
            barrel.info.offset = (-sprite.GetXOffset()) + "," + (-sprite.GetYOffset());
            // Detaching and adding again works for both a freshly created and an existing barrel.
            barrel.RemoveFromTree();
            drawCall.Add(barrel, true);
        }
    }

    public void Update(Priralin.UIControl_DrawCall drawCall) {
        if (drawCall != null)
        {
            int angle = ComputeCurrentAngle();

            // Sprite lookups run only when the snapped angle or level changed, or the barrel is
            // missing, e.g. after the draw call was recreated.
            if (angle != currentBestAngle || drawCall.FindControl<Priralin.UIControl>("barrel", true) == null || currentLevel != deObject.level)
            {
                UpdateSprite(drawCall);
            }
            currentBestAngle = angle;
            currentLevel = deObject.level;
        }
        else
        {
            // An angle no call can return, so the next draw call forces a redraw.
            currentBestAngle = -1000;
        }
        
        // The first shot adds the scale handler; later shots reset it.
        if (drawCall != null && ((DEObject_ShootingDefensiveStructure)deObject).shotThisCycle) {
            UIHandler_QuickScale handler = drawCall.FindHandler<UIHandler_QuickScale>();
            if (handler == null) {
                drawCall.AddHandler<UIHandler_QuickScale>();
            }
            else {
                handler.Reset();
            }
        }
    }
}

public class RenderObject_Sprite_DefensiveStructure_WithBarrel : RenderObject_Sprite_DefensiveStructure
{
    BarreledDefensiveStructureVisuals visuals = null;

    public RenderObject_Sprite_DefensiveStructure_WithBarrel(DEObject_ShootingDefensiveStructure obj)
        : base(obj)
    {
        visuals = new BarreledDefensiveStructureVisuals(obj, true);
    }

    /// <summary>
    /// Adds a debug button under 'Game' that flips the PlayerPrefs flag between 0 and 1 and shows
    /// On or Off.
    /// </summary>
    public static void AddDebugOptions()
    {
        DebugMenu.AddMenuOption((out string buttonText, bool pressed, ref string text)=> {
            if (pressed)
            {
                PlayerPrefs.SetInt("Debug.RotateDefStructures", (PlayerPrefs.GetInt("Debug.RotateDefStructures", 0) + 1) % 2);
            }
            buttonText = "Rotate Def.\nStructures " + (PlayerPrefs.GetInt("Debug.RotateDefStructures") == 1 ? "On" : "Off");
        }
        , "Game");
    }

    public override void Update()
    {
        base.Update();
        // Runs after the base so drawCall reflects this frame's creation.
        visuals.Update(drawCall);
    }
}

public class RenderObject_DefensiveStructureBarrel : RenderObject_Sprite
{
    BarreledDefensiveStructureVisuals visuals = null;

    /// <summary>
    /// The transparent one-pixel sprite with fixed z -0.1 provides the draw call that hosts the
    /// barrel, which is drawn without an alpha gradient.
    /// </summary>
    public RenderObject_DefensiveStructureBarrel(DEObject_ShootingDefensiveStructure obj)
        : base(obj, "transparent_pixel", -0.1f)
    {
        visuals = new BarreledDefensiveStructureVisuals(obj, false);
    }

    public override void Shutdown()
    {
        base.Shutdown();
    }

    public override void Update()
    {
        base.Update();
        visuals.Update(drawCall);
    }

}
