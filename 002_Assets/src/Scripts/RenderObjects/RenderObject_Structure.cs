/*
 * Builds a structure's visual as a stack of child render objects chosen from spreadsheet flags and
 * world state, such as carpet, floor, sprite, scaffolding, progress bars and an occupation meter.
 * It exposes the sprite child's draw call as its own.
 */
using Priralin;

public class RenderObject_Structure : RenderObject
{
	public RenderObject_Structure(DEObject_Structure obj)
		: base(obj)
	{
		if (obj.spreadsheet.useGrassCarpet)
		{
			AddChild(new RenderObject_StructureFloor_Carpet(obj));
		}
		if (DE.isGC && !obj.spreadsheet.ignoreConnectivity && !obj.world.battleMode)
		{
			AddChild(new RenderObject_ConnectionCollectBubble(obj));
		}
		AddChild(new RenderObject_Floor(obj));
		if (!deObject.spreadsheet.dontRenderSprite)
		{
			AddChild(new RenderObject_Sprite_Structure(obj));
		}
		if (obj.spreadsheet.useScaffolding)
		{
			AddChild(new RenderObject_Scaffold(obj));
		}
		AddChild(new RenderObject_ProgressBar_Upgrade(obj));
		AddChild(new RenderObject_ProgressBar_Health(obj));
		AddChild(new RenderObject_TimeDisplay_Upgrade(obj));
		// The occupation meter appears only outside battle, and only for unit storage other than
		// the hutch.
		if (!deObject.world.battleMode && obj is DEObject_UnitStorage && !(obj is DEObject_Hutch))
		{
			AddChild(new RenderObject_BuildingOccupationMeter(obj));
		}
	}

	/// <summary>
	/// Returns null when no sprite child was added, for example when dontRenderSprite is set.
	/// </summary>
	public override UIControl_DrawCall GetDrawCall()
	{
		RenderObject_Sprite_Structure firstChild = GetFirstChild<RenderObject_Sprite_Structure>();
		if (firstChild != null)
		{
			return firstChild.GetDrawCall();
		}
		return null;
	}
}
