/*
 * Draws an extra sprite for a structure, taken from an atlas and material derived from a base
 * resource path and picked by level with fallbacks. Update creates, removes or rebuilds the draw
 * call as hit points and level change, and repositions it each frame when alwaysUpdatePosition is
 * set. Position lines up the sprite's bottom with the bottom of the tile, and depth comes from the
 * centre of the object's rectangle.
 */
using UnityEngine;
using Priralin; 

public class RenderObject_StructureDetail : RenderObject
{
	protected int displayedLevel;
	public UIControl_DrawCall drawCall;
	public bool alwaysUpdatePosition;
	protected float zOffsetTweak = 0;
	protected string baseResourcePath;
	protected string spritePrefix;
	
	public RenderObject_StructureDetail(DEObject deObject, string baseResourcePath, string spritePrefix) : base(deObject)
	{
		this.baseResourcePath = baseResourcePath;
		this.spritePrefix = spritePrefix;
	}
	
	/// <summary>
	/// For example, a base path of "X/" gives "X/Atlas" and "X/Material".
	/// </summary>
	private string atlasPath { get { return baseResourcePath+"Atlas"; } }
	private string materialPath { get { return baseResourcePath+"Material"; } }
	
	protected UITextureAtlas GetTextureAtlas()
	{
		UITextureAtlas atlas = UISystem.GetAtlasFromPath(atlasPath);
		if (atlas == null) Debug.LogError("Unable to find atlas " + atlasPath);
		return atlas;
	}
	
	private string GetSpriteIdForLevel()
	{
		int level = deObject.level;
		// Sprite ids take the form prefix_L_level; the search walks down from the current level to
		// the nearest level the atlas has.
		string spriteId = spritePrefix+"_L_"+level;
		UITextureAtlas atlas = GetTextureAtlas();
		if (atlas == null)
		{
			// Without an atlas, the id is returned unchecked.
			return spriteId;
		}
		
		// Level 3 with only _L_1 present tries _L_3, then _L_2, then stops at _L_1. If no level is
		// found, the loop ends with the id _L_-1.
		while(atlas.FindSprite(spriteId) == null && level >= 0)
		{
			level --;
			spriteId = spritePrefix+"_L_"+level;
		}

		// At level 0, a missing sprite (so _L_-1 after the walk) is replaced by _L_1 when the
		// atlas has it.
		if (deObject.level == 0)
		{
			if (atlas.FindSprite(spriteId) == null)
			{
				//The level 0 doesn't exist, use the level 1, it looks better 90% of the time
				string newSpriteId = spritePrefix+"_L_1";
				if (atlas.FindSprite(newSpriteId) != null)
				{
					spriteId = newSpriteId;
				}
			}

		}
		
		return spriteId;
	}
	
	protected virtual UISprite GetSprite()
	{
		UITextureAtlas atlas = GetTextureAtlas();
		if (atlas != null)
		{
			return atlas.FindSprite(GetSpriteIdForLevel());
		}
		return null;
	}
	
	protected void CreateDrawCall()
	{
		UISprite sprite = GetSprite();
		
		drawCall = UISystem.CreateControl<UIControl_DrawCall>("structure_template");
		if (drawCall == null || sprite == null || deObject == null)
		{
			Debug.LogError("Unable to create drawcall");
			return;
		}
		
		drawCall.MakeInfoUnique();
		
		drawCall.info.atlasId = UISystem.MakeIdFromResourcePath(atlasPath);
		drawCall.info.materialPath = materialPath;
		drawCall.info.size = sprite.originalWidth + "," + sprite.originalHeight;
		// Uses the runtime type name as the control id.
		drawCall.info.id = this.GetType().ToString();
		
		UIControl_Sprite control = drawCall.FindControl<UIControl_Sprite>();
		if (control == null)
		{
			Debug.Log("Unable to find sprite control");
			return;
		}
		
		control.MakeInfoUnique();
		
		control.info.spriteId = sprite.id;

		// Centres the sprite on the control; the bottom alignment is applied later, in
		// UpdatePosition.
		control.info.offset = "-50%,-50%";
		
		// Positioning and depth run only after the sprite control is set up; displayedLevel is
		// recorded so Update doesn't rebuild straight away.
		UpdatePosition();
		Map.mapRoot.Add(drawCall);
		UpdateDrawOrder();
		displayedLevel = deObject.level;
	}
	
	protected virtual void DestroyDrawCall()
	{
		if (drawCall != null && drawCall.parent != null)
		{
			drawCall.parent.Remove(drawCall);
		}
		
		drawCall = null;
	}
	
	/// <summary>
	/// Same blend as the structure depth, with 190 far and 100 near, taken from the rectangle's
	/// centre; returns 0 when there is no draw call or the shape isn't an FShape_Rect.
	/// </summary>
	protected float ComputeZOffset()
	{
		FShape_Rect rect = deObject == null ? null : deObject.shape as FShape_Rect;
		if (drawCall != null && rect != null)
		{
			float deltaZOffset = 190f - 100f;

			Vector2 centre = rect.centre;
			float zOffset = 50f - centre.x + centre.y;
			zOffset /= 100f;
			zOffset = 190f - (zOffset * deltaZOffset);
			return zOffset + zOffsetTweak;
		}
		return 0;
	}
	
	public void UpdateDrawOrder()
	{
		if (drawCall != null)
		{
			drawCall.info.zOffset = ComputeZOffset();
		}
	}
	
	public void UpdatePosition()
	{
		UISprite sprite = GetSprite();
		if (drawCall != null && deObject != null && sprite != null)
		{
			//the bottom of the sprite should be the bottom of the tile, not the bottom of the bounding box of the sprite
			float spriteEndToRoom = sprite.originalWidth * ((float)Map.tileHeightPixels / (float)Map.tileWidthPixels);
			float extraOffset = (sprite.originalHeight - spriteEndToRoom) / 2;

			Vector2 pos = Map.MapToUI(deObject.position2D);
			pos.y += Map.tileHeightPixels / 2f - extraOffset;
			drawCall.info.offset = pos.x + "," + pos.y;
			drawCall.position = new Vector2(pos.x, pos.y);
		}
	}

	public override void Update ()
	{
		if (deObject.hitPoints <= 0)
		{
			if (drawCall != null)
			{
				DestroyDrawCall();
			}
		}
		
		if (deObject.hitPoints > 0)
		{
			if (drawCall == null)
			{
				CreateDrawCall();
			}
		}
		
		if (deObject.hitPoints > 0 && displayedLevel != deObject.level)
		{
			DestroyDrawCall();
			CreateDrawCall();
		}

		// Set this when the owner's position can change between Reposition calls.
		if (alwaysUpdatePosition)
		{
			UpdatePosition();
			UpdateDrawOrder();
		}
	}
	
	public override void Shutdown ()
	{
		DestroyDrawCall();
		base.Shutdown ();
	}

	public override void Reposition ()
	{
		UpdatePosition();
		UpdateDrawOrder();
		base.Reposition ();
	}
}
