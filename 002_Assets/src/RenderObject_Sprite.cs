/*
 * Draws one sprite for an object as a child of its parent structure's draw call. The sprite is
 * named either by a descriptor of the form atlas/sprite@offset, where the atlas and offset parts
 * are optional, or by a sprite id with a fixed z offset. Update keeps trying to create the draw
 * call until the parent structure has one. Position and draw order then come from the custom
 * offset or the sprite's own offset. Recreate and Shutdown drop the draw call, and after Recreate
 * the next Update builds it again.
 */
using System;
using Priralin;
using UnityEngine;

public class RenderObject_Sprite : RenderObject
{
    public Priralin.UIControl_DrawCall drawCall;

    string spriteId;
    /// <summary>
    /// Stays null unless the descriptor had a '/', in which case lookups use the spreadsheet's
    /// atlas path.
    /// </summary>
    string atlasId;
    bool hasCustomOffset;
    Vector2 customOffset = Vector2.zero;
    
    /// <summary>
    /// True for descriptor-built sprites, whose z offset is derived from their position; false when
    /// the fixed zOffset from the second constructor applies.
    /// </summary>
    Boolean autoZOffset = true;
    float zOffset;

    public RenderObject_Sprite(DEObject deObject, String spriteDescriptor)
        : base(deObject)
    {
        autoZOffset = true;
        zOffset = 0;

        if (spriteDescriptor == null || spriteDescriptor.Length <= 0)
        {
            DEDebug.LogError("spriteDescriptor is invalid");
        }

        string tempDescriptor = spriteDescriptor;
        // Anything after the first '@' is an offset parsed by DEMath.TryParse; hasCustomOffset is
        // set even if parsing fails, and then the offset stays zero.
        int separatorIndex = spriteDescriptor.IndexOf("@");
        if (separatorIndex >= 0)
        {
            hasCustomOffset = true;
            tempDescriptor = spriteDescriptor.Substring(0, separatorIndex).Trim();
            string offsetString = (spriteDescriptor.Substring(separatorIndex + 1));
            Vector2 temp = Vector2.zero;
            if (DEMath.TryParse(offsetString, out temp))
            {
                customOffset = temp;
            }
            else
            {
                DEDebug.Log("Failed parsing custom offset for spriteDescriptor: " + spriteDescriptor);
            }
        }

        // The part before the first '/' becomes a trimmed atlas id and the rest the sprite id,
        // which is not trimmed; with no '/' the whole text is the sprite id.
        separatorIndex = tempDescriptor.IndexOf("/");

        if (separatorIndex >= 0)
        {
            atlasId = tempDescriptor.Substring(0, separatorIndex).Trim();
            spriteId = tempDescriptor.Substring(separatorIndex + 1);
        }
        else
        {
            spriteId = tempDescriptor;
        }
    }

    /// <summary>
    /// No atlas id or custom offset is set here, so the spreadsheet atlas and the sprite's own
    /// offset are used.
    /// </summary>
    public RenderObject_Sprite(DEObject deObject, string spriteId, float zOffset) : base(deObject) {
        autoZOffset = false;
        this.zOffset = zOffset;
        this.spriteId = spriteId;
        if (spriteId == null || spriteId.Length <= 0)
        {
            DEDebug.LogError("spriteId is invalid");
        }
    }

    /// <summary>
    /// Uses the explicit atlas id first, otherwise the atlas at the spreadsheet's path; the error
    /// text names the spreadsheet path in both cases.
    /// </summary>
    protected Priralin.UITextureAtlas GetTextureAtlas()
    {
        Priralin.UITextureAtlas atlas = null;
        if (atlasId != null)
        {
            atlas = Priralin.UISystem.GetTextureAtlas(atlasId);
        }
        else
        {
            atlas = Priralin.UISystem.GetAtlasFromPath(deObject.spreadsheet.atlasPath);
        }
        if (atlas == null)
        {
            Debug.LogError("Unable to find atlas " + deObject.spreadsheet.atlasPath);
        }
        return atlas;
    }

    public virtual Priralin.UISprite GetSprite()
    {
        Priralin.UITextureAtlas atlas = GetTextureAtlas();
        if (atlas != null)
        {
            Priralin.UISprite sprite = atlas.FindSprite(spriteId);
            if (sprite == null)
            {
                DEDebug.LogError("Couldn't locate sprite " + spriteId);
            }
            return sprite;
        }
        return null;
    }

    /// <summary>
    /// Strips the 'Assets/Resources/' prefix and the 'Texture.png' suffix from the atlas texture
    /// path and appends 'Material': 'Assets/Resources/Atlases/TownTexture.png' gives
    /// 'Atlases/TownMaterial'.
    /// </summary>
    string GetMaterialPathFromAtlas()
    {
        Priralin.UITextureAtlas atlas = GetTextureAtlas();
        string materialPath = atlas.texturePath;
        materialPath = materialPath.Substring("Assets/Resources/".Length, atlas.texturePath.Length - "Texture.png".Length - "Assets/Resources/".Length) + "Material";
        return materialPath;
    }

    protected void CreateDrawCall()
    {
        // Builds only when the parent is a structure sprite that already has a draw call;
        // otherwise drawCall stays null and Update tries again next frame.
        if (parent != null && parent is RenderObject_Sprite_Structure && ((RenderObject_Sprite_Structure)parent).GetDrawCall() != null)
        {
            drawCall = CreateDrawCallControl();
            UpdatePosition();
            if (drawCall != null)
            {
                ((RenderObject_Sprite_Structure)parent).GetDrawCall().Add(drawCall, true);
            }
            UpdateDrawOrder();
        }
    }

    public Priralin.UIControl_DrawCall CreateDrawCallControl()
    {
        Priralin.UISprite sprite = GetSprite();
        if (sprite == null)
        {
            DEDebug.LogError("Couldn't find sprite for object: " + deObject.objectTypeId);
            return null;
        }

        Priralin.UIControl_DrawCall drawCallTemp = Priralin.UISystem.CreateControl<Priralin.UIControl_DrawCall>("structure_template");


        if (drawCallTemp == null || deObject == null)
        {
            Debug.LogError("Unable to create drawcall");
            return null;
        }

        drawCallTemp.MakeInfoUnique();
        // Without an atlas id, the id is derived from the spreadsheet path, the same path
        // GetTextureAtlas falls back to.
        drawCallTemp.info.atlasId = atlasId != null ? atlasId : Priralin.UISystem.MakeIdFromResourcePath(deObject.spreadsheet.atlasPath);
        drawCallTemp.info.materialPath = GetMaterialPathFromAtlas();
        drawCallTemp.info.size = sprite.originalWidth + "," + sprite.originalHeight;
        drawCallTemp.info.id = deObject.objectTypeId;

        Priralin.UIControl_Sprite s = drawCallTemp.FindControl<Priralin.UIControl_Sprite>(true);
        if (s == null)
        {
            Debug.Log("Unable to find sprite control");
            return null;
        }


        s.MakeInfoUnique();
        s.info.spriteId = sprite.id;
        // Shifts the sprite by half its width and its full height, anchoring it at its bottom
        // centre.
        s.info.offset = "-50%,-100%";

        return drawCallTemp;
    }

    protected void DestroyDrawCall()
    {
        if (drawCall != null)
        {
            if (drawCall.parent != null)
            {
                drawCall.parent.Remove(drawCall, true);
            }
        }
        // Cleared even when no draw call existed, so callers always end with null.
        drawCall = null;
    }

    /// <summary>
    /// A custom offset replaces the sprite's own offset entirely.
    /// </summary>
    public Vector2 GetOffset()
    {
        if (hasCustomOffset)
        {
            return customOffset;
        }
        Priralin.UISprite sprite = GetSprite();
        return new Vector2(sprite.GetXOffset(), sprite.GetYOffset());
    }

    public void UpdateDrawOrder()
    {
        if (drawCall != null)
        {
            if (autoZOffset)
            {
                // The z offset is relative: structure z at the map point under the sprite's offset
                // minus z at the object's own position, so a zero offset gives zero.
                Vector2 offset2D = GetOffset() + Map.MapToUI(deObject.position2D);
                Vector2 posAtOffset = Map.UIToMap(offset2D);
                drawCall.info.zOffset = RenderObject_Sprite_Structure.ComputeZOffset(posAtOffset, 190.0f, 100.0f) - RenderObject_Sprite_Structure.ComputeZOffset(deObject.position2D, 190.0f, 100.0f);
            }
            else
            {
                drawCall.info.zOffset = zOffset;
            }
        }
    }

    public void UpdatePosition()
    {
        if (drawCall != null && deObject != null)
        {
            Vector2 offset = GetOffset();
            drawCall.info.offset = offset.x + "," + offset.y;
            // The info offset and the control's position get the same value.
            drawCall.position = new Vector2(offset.x, offset.y);
        }
    }

    public override void Update()
    {
        base.Update();
        if (drawCall == null)
        {
            CreateDrawCall();
        }
    }

    public override void Shutdown()
    {
        DestroyDrawCall();
        base.Shutdown();
    }

    public override void Reposition()
    {
        UpdatePosition();
        UpdateDrawOrder();
        base.Reposition();
    }

    public override void ApplyTintColor(Color tintColor)
    {
        if (drawCall != null && drawCall.FindControl<Priralin.UIControl_Sprite>(true) != null)
        {
            Priralin.UIControl_Sprite sliceControl = drawCall.FindControl<Priralin.UIControl_Sprite>(true);
            // Only a changed color, read with white as default, is written, so repeated tints do
            // not redraw.
            if (sliceControl.info.GetColor(Color.white) != tintColor)
            {
                sliceControl.MakeInfoUnique();
                sliceControl.info.SetColor(tintColor);
                sliceControl.DrawCallChanged();
            }
        }
        base.ApplyTintColor(tintColor);
    }

    /// <summary>
    /// After the base recreates, the draw call is dropped and Update rebuilds it from current data.
    /// </summary>
    public override void Recreate()
    {
        base.Recreate();
        DestroyDrawCall();
    }


}
