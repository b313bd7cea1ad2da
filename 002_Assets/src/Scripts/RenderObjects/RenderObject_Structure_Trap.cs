using Priralin;
using UnityEngine;

public class RenderObject_Structure_Trap : RenderObject_Structure
{
	private bool wasNotVisible;

	public RenderObject_Structure_Trap(DEObject_Trap obj)
		: base(obj)
	{
		RemoveFirst<RenderObject_Floor>();
		RemoveFirst<RenderObject_Sprite_Structure>();
		AddChild(new RenderObject_Sprite_Structure_Trap(obj));
	}

	public override void Update()
	{
		base.Update();
		DEGameState world = deObject.world;
		if (world.battleMode || (world.groupId < 0 && world.worldId != Game.lastKnownHomeTown.worldId) || (world.groupId >= 0 && world.groupId != Game.lastKnownHomeTown.groupId))
		{
			Update_Visible();
		}
	}

	private void Update_Visible()
	{
		if (!(deObject as DEObject_Trap).visible)
		{
			RenderObject_Sprite_Structure firstChild = GetFirstChild<RenderObject_Sprite_Structure>();
			if (firstChild != null)
			{
				UIControl_DrawCall drawCall = firstChild.GetDrawCall();
				if (drawCall != null && drawCall.visible)
				{
					drawCall.visible = false;
					wasNotVisible = true;
				}
				RenderObject_SpriteAnim firstChild2 = firstChild.GetFirstChild<RenderObject_SpriteAnim>();
				if (firstChild2 != null)
				{
					drawCall = firstChild2.GetDrawCall();
					if (drawCall != null && drawCall.visible)
					{
						drawCall.visible = false;
					}
				}
			}
		}
		else if (wasNotVisible)
		{
			RenderObject_Sprite_Structure firstChild3 = GetFirstChild<RenderObject_Sprite_Structure>();
			if (firstChild3 != null)
			{
				UIControl_DrawCall drawCall2 = firstChild3.GetDrawCall();
				if (drawCall2 != null)
				{
					drawCall2.visible = true;
				}
				RenderObject_SpriteAnim firstChild4 = firstChild3.GetFirstChild<RenderObject_SpriteAnim>();
				if (firstChild4 != null)
				{
					drawCall2 = firstChild4.GetDrawCall();
					if (drawCall2 != null)
					{
						drawCall2.visible = true;
					}
				}
			}
			wasNotVisible = false;
		}
	}
}
