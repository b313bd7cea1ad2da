/*
 * A trap variant that keeps its draw call even at zero hit points, showing the spreadsheet's
 * "floorDestroyed" sprite instead. Its Update replaces the base flow and rebuilds the visuals
 * whenever hit points cross zero in either direction.
 */
using UnityEngine;
using Priralin;

public class RenderObject_Sprite_Structure_Trap : RenderObject_Sprite_Structure
{
	private bool wasDestroyed;

	public RenderObject_Sprite_Structure_Trap(DEObject deObject) : base(deObject) 
	{
		wasDestroyed = deObject.hitPoints <= 0;
	}

	public override string GetSpriteIdForLevel ()
	{
		if (deObject.hitPoints <= 0)
		{
			return deObject.spreadsheet.GetString("floorDestroyed");
		}
		return base.GetSpriteIdForLevel ();
	}

	public override void Update ()
	{
		// base.Update is not called, so the explosion and take-hit effects of the base class don't
		// run for traps.
		this.UpdateChildrenAndHandlers();
		if (drawCall == null)
		{
			CreateDrawCall();
			if (deObject.hitPoints > 0)
			{
				RecreateAnims();
				wasDestroyed = false;
			}
			else
			{
				wasDestroyed = true;
			}
		}

		// wasDestroyed no longer matches the hit points, so the draw call is dropped. The next
		// Update recreates it with the matching sprite and resets the flag.
		if (!wasDestroyed && deObject.hitPoints <= 0 || wasDestroyed && deObject.hitPoints > 0)
		{
			DestroyDrawCall();
			DestroyAnims();
		}
		
		if (deObject.hitPoints > 0 && displayedLevel != deObject.level)
		{
			AudioManager.Play("ui_structure_upgrade_complete");

			DestroyDrawCall();
			CreateDrawCall();
			RecreateAnims();
		}
	}
}
