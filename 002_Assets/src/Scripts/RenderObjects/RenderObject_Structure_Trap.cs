/*
 * Shows a trap as a structure whose floor and default sprite are swapped for a trap sprite, and
 * hides it while the trap object reports itself not visible. Hiding applies only in battle mode or
 * when the world is not the last known home town, so outside battle at home the trap keeps its
 * current visibility. wasNotVisible records a hide so that the draw calls are turned back on once
 * the trap becomes visible.
 */
using Priralin;
using UnityEngine;

public class RenderObject_Structure_Trap : RenderObject_Structure
{
	private bool wasNotVisible;

	public RenderObject_Structure_Trap(DEObject_Trap obj)
		: base(obj)
	{
		// Removes the floor and sprite children that the base constructor added, before the trap
		// sprite is added.
		RemoveFirst<RenderObject_Floor>();
		RemoveFirst<RenderObject_Sprite_Structure>();
		AddChild(new RenderObject_Sprite_Structure_Trap(obj));
	}

	public override void Update()
	{
		base.Update();
		DEGameState world = deObject.world;
		// A world with a groupId below 0 is compared by worldId, otherwise by groupId.
		if (world.battleMode || (world.groupId < 0 && world.worldId != Game.lastKnownHomeTown.worldId) || (world.groupId >= 0 && world.groupId != Game.lastKnownHomeTown.groupId))
		{
			Update_Visible();
		}
	}

	private void Update_Visible()
	{
		if (!(deObject as DEObject_Trap).visible)
		{
			RenderObject_Sprite_Structure structureSprite = GetFirstChild<RenderObject_Sprite_Structure>();
			if (structureSprite != null)
			{
				UIControl_DrawCall drawCall = structureSprite.GetDrawCall();
				if (drawCall != null && drawCall.visible)
				{
					drawCall.visible = false;
					wasNotVisible = true;
				}
				RenderObject_SpriteAnim spriteAnim = structureSprite.GetFirstChild<RenderObject_SpriteAnim>();
				if (spriteAnim != null)
				{
					drawCall = spriteAnim.GetDrawCall();
					if (drawCall != null && drawCall.visible)
					{
						drawCall.visible = false;
					}
				}
			}
		}
		else if (wasNotVisible)
		{
			RenderObject_Sprite_Structure structureSprite = GetFirstChild<RenderObject_Sprite_Structure>();
			if (structureSprite != null)
			{
				UIControl_DrawCall drawCall = structureSprite.GetDrawCall();
				if (drawCall != null)
				{
					drawCall.visible = true;
				}
				RenderObject_SpriteAnim spriteAnim = structureSprite.GetFirstChild<RenderObject_SpriteAnim>();
				if (spriteAnim != null)
				{
					drawCall = spriteAnim.GetDrawCall();
					if (drawCall != null)
					{
						drawCall.visible = true;
					}
				}
			}
			wasNotVisible = false;
		}
	}
}
