/*
 * Draws a wall segment whose sprite joins up with neighbouring walls. ComputeSpriteId picks a
 * prefix from the live walls in the north-west and north-east cells and appends the level, and the
 * result is cached until rebuilt. When this wall appears, is destroyed, changes level or moves, it
 * rebuilds its own draw call and those of walls in the south-west and south-east cells. Those
 * walls look back at this cell as one of their own neighbours.
 */
using Priralin;
using UnityEngine;

public class RenderObject_Wall : RenderObject_Sprite_Structure
{
	private string currentSpriteId;

	private Vector2 prevPos;

	/// <summary>
	/// Starts below zero, like prevLevel, so the first Update of a live wall takes the appear
	/// branch and refreshes its neighbours.
	/// </summary>
	private float prevHitpoints = -1f;

	private int prevLevel = -1;

	private readonly Vector2 northEastOffset = new Vector2(1f, 0f);

	private readonly Vector2 northWestOffset = new Vector2(0f, -1f);

	private readonly Vector2 southEastOffset = new Vector2(-1f, 0f);

	private readonly Vector2 southWestOffset = new Vector2(0f, 1f);

	public RenderObject_Wall(DEObject_Wall obj)
		: base(obj)
	{
		AddChild(new RenderObject_Floor(obj));
		AddChild(new RenderObject_ProgressBar_Health(obj));
	}

	public override string GetSpriteIdForLevel()
	{
		if (currentSpriteId == null)
		{
			currentSpriteId = ComputeSpriteId();
		}
		return currentSpriteId;
	}

	public string ComputeSpriteId()
	{
		bool hasNorthWestWall = false;
		bool hasNorthEastWall = false;
		DEObject_Wall neighbour = null;
		neighbour = ((deObject.world != null) ? deObject.world.GetObjectAtPosition<DEObject_Wall>(deObject.position2D + northWestOffset) : null);
		hasNorthWestWall = (neighbour != null && neighbour.hitPoints > 0f);
		neighbour = ((deObject.world != null) ? deObject.world.GetObjectAtPosition<DEObject_Wall>(deObject.position2D + northEastOffset) : null);
		hasNorthEastWall = (neighbour != null && neighbour.hitPoints > 0f);
		string spritePrefix = null;
		// With both neighbours the prefix is wall_NWE_L_; with only north-east it is wall_NE_L_,
		// with only north-west wall_NW_L_, and with neither wall_L_. A level 3 wall with only a
		// north-east neighbour becomes wall_NE_L_3.
		spritePrefix = ((!hasNorthEastWall || !hasNorthWestWall) ? ((!hasNorthEastWall) ? ((!hasNorthWestWall) ? "wall_L_" : "wall_NW_L_") : "wall_NE_L_") : "wall_NWE_L_");
		return spritePrefix + deObject.level;
	}

	public override UIControl_DrawCall CreateDrawCallControl()
	{
		UIControl_DrawCall uIControl_DrawCall = base.CreateDrawCallControl();
		if (uIControl_DrawCall != null)
		{
			currentSpriteId = GetSpriteIdForLevel();
		}
		else
		{
			// Clearing the cache when no control was made forces the next GetSpriteIdForLevel to
			// recompute.
			currentSpriteId = null;
		}
		return uIControl_DrawCall;
	}

	private void UpdateWallSprite()
	{
		currentSpriteId = ComputeSpriteId();
		DestroyDrawCall();
		CreateDrawCall();
	}

	private void UpdateWallSpritesAtPos(Vector2 pos)
	{
		System.Collections.Generic.List<DEObject_Wall> objectsAtPosition = deObject.world.GetObjectsAtPosition<DEObject_Wall>(pos);
		for (int i = 0; objectsAtPosition != null && i < objectsAtPosition.Count; i++)
		{
			RenderObject_Wall renderObject_Wall = objectsAtPosition[i].renderObject as RenderObject_Wall;
			if (renderObject_Wall != null)
			{
				renderObject_Wall.UpdateWallSprite();
			}
		}
	}

	public override void Update()
	{
		base.Update();
		if ((prevHitpoints <= 0f && deObject.hitPoints > 0f) || (prevHitpoints > 0f && deObject.hitPoints <= 0f) || prevLevel != deObject.level)
		{
			UpdateWallSprite();
			UpdateWallSpritesAtPos(deObject.position2D + southWestOffset);
			UpdateWallSpritesAtPos(deObject.position2D + southEastOffset);
			prevHitpoints = deObject.hitPoints;
			prevLevel = deObject.level;
		}
		// A move refreshes the neighbours of both the old and the new cell, since walls near the
		// old cell lost a neighbour and walls near the new cell gained one.
		if (prevPos != deObject.position2D)
		{
			UpdateWallSprite();
			UpdateWallSpritesAtPos(prevPos + southWestOffset);
			UpdateWallSpritesAtPos(prevPos + southEastOffset);
			UpdateWallSpritesAtPos(deObject.position2D + southWestOffset);
			UpdateWallSpritesAtPos(deObject.position2D + southEastOffset);
			prevPos = deObject.position2D;
		}
	}
}
