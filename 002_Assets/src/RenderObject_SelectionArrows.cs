/*
 * Draws four arrows around the selected object and, when several structures are selected or being
 * moved, around the rectangle enclosing all of them. The draw call is created under the map root
 * whenever no full-screen UI is open and destroyed when one opens. Arrow positions are recomputed
 * only when this object's own 2D position changes, tracked in lastPosition.
 */
using System.Collections.Generic;
using Priralin;
using UnityEngine;

public class RenderObject_SelectionArrows : RenderObject
{
    protected UIControl_DrawCall drawCall;
    /// <summary>
    /// (-1,-1) stands for not yet placed, so the first UpdatePosition always lays out the arrows;
    /// DestroyDrawCall restores it.
    /// </summary>
    Vector2 lastPosition = Vector2.one * -1;

    public RenderObject_SelectionArrows(DEObject obj)
        : base(obj)
    {
    }

    protected void CreateDrawCall()
    {
        if (drawCall == null && Map.mapRoot != null)
        {
            drawCall = UISystem.CreateControl<UIControl_DrawCall>("selectionArrows");
            if (drawCall != null && Map.mapRoot != null)
            {
                Map.mapRoot.Add(drawCall, true);
                // Each arrow sprite is sized to one map tile.
                drawCall.FindControl<UIControl_Sprite>("ne", true).info.size = Map.tileWidthPixels + "," + Map.tileHeightPixels;
                drawCall.FindControl<UIControl_Sprite>("nw", true).info.size = Map.tileWidthPixels + "," + Map.tileHeightPixels;
                drawCall.FindControl<UIControl_Sprite>("se", true).info.size = Map.tileWidthPixels + "," + Map.tileHeightPixels;
                drawCall.FindControl<UIControl_Sprite>("sw", true).info.size = Map.tileWidthPixels + "," + Map.tileHeightPixels;
                UpdatePosition();
            }
        }
    }
    void DestroyDrawCall()
    {
        if (drawCall != null)
        {
            drawCall.RemoveFromTree();
            drawCall = null;
            lastPosition = Vector2.one * -1;
        }
    }

    void SetPos(string arrowId, Vector2 worldPos)
    {
        Vector2 p = Map.MapToUI(worldPos);
        // Shifts left by half a tile so the tile-wide sprite is centred on the point.
        p.x -= Map.tileWidthPixels / 2;
        drawCall.FindControl<UIControl_Sprite>(arrowId, true).info.offset = p.x + "," + p.y;
    }

    public void UpdatePosition()
    {
        if (drawCall != null)
        {
            // Changes to other selected structures alone do not trigger a new layout; only
            // movement of this object does.
            if (lastPosition != deObject.position2D)
            {
                drawCall.info.zOffset = -49;
                FShape_Rect boundingRect = FShape_Rect.CreateBoundingRect(deObject.shape);
                // Uses whichever list is longer; on a tie the moving list is used.
                List<DEObject_Structure> selectionList = Input_StructureMovement.GetSelectedStructures().Count > Input_StructureMovement.GetMovingStructures().Count ? Input_StructureMovement.GetSelectedStructures() : Input_StructureMovement.GetMovingStructures();

                for (int i = 0; i < selectionList.Count; i++)
                {
                    FShape_Rect s = selectionList[i].shape as FShape_Rect;
                    // Only rectangular shapes extend the bounding rect; others are skipped with a
                    // warning.
                    if (s != null)
                    {
                        boundingRect.GrowToFit(s);
                    }
                    else
                    {
                        DEDebug.LogWarning("Shape is not a rect.");
                    }
                }

                // Half extents plus half a tile: a 3x2 rect gives w = 2 and h = 1.5.
                float w = (boundingRect.size.x / 2) + 0.5f;
                float h = (boundingRect.size.y / 2) + 0.5f;
                Vector2 center = boundingRect.centre;
                center = center + new Vector2(0.5f, -0.5f);

                // Each arrow sits at one side's mid-point, offset from the shifted centre by w
                // along x or h along y.
                SetPos("ne", center + new Vector2(w, 0));
                SetPos("nw", center + new Vector2(0, -h));
                SetPos("se", center + new Vector2(0, h));
                SetPos("sw", center + new Vector2(-w, 0));
                drawCall.Realign();
                lastPosition = deObject.position2D;
            }
        }
    }

    public override void Shutdown()
    {
        DestroyDrawCall();
        base.Shutdown();
    }

    public override void Update()
    {
        base.Update();
        if (UIGroupState.fullScreenUIOpen == false)
        {
            CreateDrawCall();
            UpdatePosition();
        }
        else
        {
            DestroyDrawCall();
        }
    }

    public override void Reposition()
    {
        UpdatePosition();
        base.Reposition();
    }
}
