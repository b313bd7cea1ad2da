/*
 * Shows a scaffolding sprite over a structure while it is being upgraded. Update creates the draw
 * call when the structure starts upgrading with hit points left, and removes it when upgrading
 * ends or hit points reach zero. The atlas, sprite, material and extra offset all come from the
 * object's spreadsheet. Reposition drops the scaffold so the next Update rebuilds it at the new
 * place.
 */
using UnityEngine;

public class RenderObject_Scaffold : RenderObject
{
    protected Priralin.UIControl_DrawCall drawCall;

    public RenderObject_Scaffold(DEObject obj)
        : base(obj)
    {
    }

    /// <summary>
    /// Returns without drawing when a spreadsheet entry is missing; an empty sprite name counts as
    /// no scaffold and is not logged.
    /// </summary>
    protected void CreateScaffold()
    {
        if (drawCall != null)
        {
            DEDebug.LogError("Already created");
            return;
        }
        Priralin.UITextureAtlas atlas = Priralin.UISystem.GetAtlasFromPath(deObject.spreadsheet.scaffoldingAtlas);
        if (atlas == null)
        {
            DEDebug.LogError("Unable to find atlas.");
            return;
        }

        string spriteName = deObject.spreadsheet.scaffoldingSprite;
        if (spriteName == null || spriteName.Length == 0)
        {
            return;
        }
        Priralin.UISprite sprite = atlas.FindSprite(spriteName);
        if (sprite == null)
        {
            DEDebug.LogError("Couldn't locate sprite " + spriteName + " in atlas " + atlas.textureResourcePath);
            return;
        }

        drawCall = Priralin.UISystem.CreateControl<Priralin.UIControl_DrawCall>("structure_template");
        drawCall.MakeInfoUnique();
        drawCall.info.atlasId = Priralin.UISystem.MakeIdFromResourcePath(deObject.spreadsheet.scaffoldingAtlas);
        drawCall.info.materialPath = deObject.spreadsheet.scaffoldingMaterial;
        drawCall.FindControl<Priralin.UIControl_Sprite>(true).MakeInfoUnique();
        drawCall.FindControl<Priralin.UIControl_Sprite>(true).info.spriteId = sprite.id;
        drawCall.FindControl<Priralin.UIControl_Sprite>(true).info.size = sprite.originalWidth + "," + sprite.originalHeight;
        // Adding and subtracting the centre leaves just the point of outerBounds closest to a
        // point offset (-1000, 1000) from the centre, i.e. the bounds corner in that direction.
        Vector2 center = deObject.shape.centre + (deObject.outerBounds.ClosestPoint(deObject.shape.centre + new Vector2(-1000, 1000)) - deObject.shape.centre);
        Vector2 offset = Map.MapToUI(center);
        // Centres the sprite horizontally on that corner and moves it by its full height plus 2
        // px: a 120x80 sprite moves 60 px in x and 82 px in y.
        offset.x -= sprite.originalWidth / 2;
        offset.y -= sprite.originalHeight + 2;
        offset += deObject.spreadsheet.scaffoldingOffset;
        drawCall.FindControl<Priralin.UIControl_Sprite>(true).info.offset = offset.x + "," + offset.y;
        drawCall.MakeInfoUnique();
        // Drawn 1.75 below the z offset the structure sprite formula gives for this position.
        drawCall.info.zOffset = RenderObject_Sprite_Structure.ComputeZOffset(deObject.position2D, 190.0f, 100.0f) - 1.75f;
        Map.mapRoot.Add(drawCall, true, -1);
    }

    protected void DestroyScaffold()
    {
        if (drawCall != null)
        {
            drawCall.RemoveFromTree();
            drawCall = null;
        }
    }

    public override void Update()
    {
        base.Update();

        DEObject_Structure structure = deObject as DEObject_Structure;
        if (structure != null)
        {
            if (structure.upgrading == true && structure.hitPoints > 0 && drawCall == null)
            {
                CreateScaffold();
            }
            else if (structure.upgrading == false || structure.hitPoints <= 0)
            {
                if (drawCall != null)
                {
                    DestroyScaffold();
                }
            }
        }
    }

    public override void Shutdown()
    {
        base.Shutdown();
        DestroyScaffold();
    }

    public override void ApplyTintColor(Color tintColor)
    {
        base.ApplyTintColor(tintColor);

        if (drawCall != null)
        {
            ApplyTintColorTo(drawCall.FindControl<Priralin.UIControl_Sprite>(true), tintColor);
        }
    }

    /// <summary>
    /// Writes the color only when it differs from the current one, read with white as default, so
    /// repeated calls with the same tint don't mark the draw call changed.
    /// </summary>
    void ApplyTintColorTo(Priralin.UIControl_Sprite s, Color tintColor)
    {
        if (s != null)
        {
            if (s.info.GetColor(Color.white) != tintColor)
            {
                s.MakeInfoUnique();
                s.info.SetColor(tintColor);
                s.DrawCallChanged();
            }
        }
    }

    /// <summary>
    /// The scaffold is removed first; Update recreates it on the next frame if the structure is
    /// still upgrading.
    /// </summary>
    public override void Reposition()
    {
        DestroyScaffold();
        base.Reposition();
    }
}
