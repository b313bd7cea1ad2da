/*
 * Manages one free-floating sprite. AddSprite or AddSpriteCustom creates a draw-call control with
 * a child named sprite and adds it under the static uiRoot, which must be set first. Callers then
 * set the public position, rotation, size, colour and depth fields, and UpdateSprite pushes into
 * the controls only the fields that differ from their last* copies. After RemoveSprite detaches
 * the draw call, UpdateSprite does nothing.
 */
using System.Collections.Generic;

using UnityEngine;

using Priralin;

public class UISpriteHelper {
    public static UIControl_Container uiRoot;

    public UIControl_Sprite theSprite;

    public UIControl_DrawCall spriteDraw;

    public Vector2 position;
    public float rotation;

    public float lastRotation;

    public float zOffset;
    public float lastZ;

    /// <summary>
    /// Off-screen sentinel, so the first UpdateSprite after a reset always applies the position.
    /// </summary>
    public Vector2 lastPosition = new Vector2(-100000.0f, -10000.0f);
    public string lastColor = "255,255,255";

    public string color = "255,255,255";

    public string height = "100%";

    /// <summary>
    /// Empty, so the first update always pushes the height and triggers Redimension.
    /// </summary>
    public string lastHeight = string.Empty;

    public string width = "100%";

    public string lastWidth = string.Empty;

    /// <summary>
    /// Forces width, height, rotation and position to be re-applied on the next update. Colour is
    /// reset to the default white string, so it is pushed again only if color differs from that
    /// string.
    /// </summary>
    public void ResetSprite() {
        lastColor = "255,255,255";

        lastWidth = string.Empty;
        lastHeight = string.Empty;
        lastRotation = -1000f;
        lastPosition = new Vector2(-100000.0f, -10000.0f);
    }

    public void AddSpriteCustom(string name, float z = 0.0f) {
        ResetSprite();

        // Uses the control registered as "sprite_" and gives it the texture named by name instead
        // of an atlas sprite.
        spriteDraw = UISystem.CreateControl<UIControl_DrawCall>("sprite_");
        spriteDraw.MakeInfoUnique();
        spriteDraw.info.customTexture = name;

        spriteDraw.info.zOffset = z;
        zOffset = z;
        lastZ = z;

        theSprite = spriteDraw.FindControl<UIControl_Sprite>("sprite", true);
        theSprite.MakeInfoUnique();
        theSprite.info.color = color;

        uiRoot.Add(spriteDraw, realign: true);
    }

    public void AddSprite(string name, string atlas = "main", float z = 0.0f) {
        ResetSprite();

        spriteDraw = UISystem.CreateControl<UIControl_DrawCall>("sprite_" + atlas);

        theSprite = spriteDraw.FindControl<UIControl_Sprite>("sprite", true);

        // The sprite and the draw call each get a fresh UIControlInfo whose baseInfo is their
        // previous info. So spriteId, color and zOffset are written to the new object, not to the
        // previous one.
        UIControlInfo spriteInfo = new UIControlInfo();
        spriteInfo.baseInfo = theSprite.info;
        theSprite.info = spriteInfo;
        theSprite.info.spriteId = name;
        theSprite.info.color = color;

        UIControlInfo drawCallInfo = new UIControlInfo();
        drawCallInfo.baseInfo = spriteDraw.info;
        spriteDraw.info = drawCallInfo;
        spriteDraw.info.zOffset = z;
        zOffset = z;
        lastZ = z;

        uiRoot.Add(spriteDraw, realign: true);
    }

    public void RemoveSprite() {
        if (spriteDraw != null) {
            uiRoot.Remove(spriteDraw);
            spriteDraw = null;
        }
    }

    public void UpdateSprite(float elapsed) {
        if (theSprite != null && spriteDraw != null) {
            if (lastPosition != position) {
                // position is a fraction of the screen: (0.5,0.25) on an 800x600 screen gives
                // pixel (400,150) and the offset "50%,25%".
                spriteDraw.position = new Vector2(Screen.width * position.x,
                    Screen.height * position.y);

                spriteDraw.info.offset = (100.0f * position.x).ToString() + "%," + (100.0f * position.y) + "%";

                lastPosition = position;
            }

            bool dimensionsDirty = false;

            if (lastWidth != width) {
                theSprite.info.width = width;
                lastWidth = width;
                dimensionsDirty = true;
                theSprite.DrawCallChanged();
            }

            if (lastHeight != height) {
                theSprite.info.height = height;
                lastHeight = height;
                dimensionsDirty = true;
                theSprite.DrawCallChanged();
            }

            if (lastZ != zOffset) {
                spriteDraw.info.zOffset = zOffset;

                lastZ = zOffset;
            }

            if (rotation != lastRotation) {
                // rotation is in radians and is turned about Z after conversion to degrees.
                Quaternion rotAsQuat = Quaternion.Euler(0.0f, 0.0f, rotation * Mathf.Rad2Deg);

                spriteDraw.GetGameObject().transform.localRotation = rotAsQuat;

                lastRotation = rotation;
                theSprite.DrawCallChanged();
            }

            // Redimension runs only once, even when both width and height changed.
            if (dimensionsDirty)
                theSprite.Redimension();

            if (lastColor != color) {
                theSprite.info.color = color;
                theSprite.DrawCallChanged();

                lastColor = color;
            }
        }
    }
}
