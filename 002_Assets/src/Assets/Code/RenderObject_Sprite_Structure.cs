/*
 * Draws a structure as a sprite draw call on the map root, with child render objects for fixed
 * sprites and animations, and keeps them in step with the structure's hit points and level. The
 * draw call uses the atlas sprite for the current level, sized and offset from that sprite and
 * then positioned and depth-sorted from the object's map position. Update tears everything down
 * when hit points reach zero, rebuilds it when they rise again or the level changes, plays a
 * one-time destruction effect in battle, and starts a take-hit effect whenever hit points drop.
 * The static ComputeZOffset overloads turn a map position into depth and are also used for floor
 * tiles.
 */
using UnityEngine;
using System.Collections.Generic;
using Priralin; 

//Uses a UIControl_DrawCall
public class RenderObject_Sprite_Structure : RenderObject
{
	/// <summary>
	/// Level the current draw call was built for; Update compares it with deObject.level to rebuild
	/// after an upgrade.
	/// </summary>
	protected int displayedLevel;
	protected UIControl_DrawCall drawCall;
	protected float zOffsetTweak = 0;
	/// <summary>
	/// Hit points seen on the previous Update, so that any drop can be detected as a hit.
	/// </summary>
	private float previousHitpoints = -1;
	/// <summary>
	/// Set once the destruction effect has played; it starts true for a structure created at zero
	/// hit points, so that structure never explodes.
	/// </summary>
	private bool isDestroyed;

	public RenderObject_Sprite_Structure(DEObject deObject) : base(deObject)
	{
		if (deObject.hitPoints == 0) 
		{
			isDestroyed = true;
		}

		previousHitpoints = deObject.hitPoints;

		// The black-and-white-when-disabled handler is added only in DE.isGC mode and only when
		// the spreadsheet does not set ignoreConnectivity.
		if (DE.isGC && !deObject.spreadsheet.ignoreConnectivity)
		{
			this.AddHandler(new RenderObjectHandler_BWWhenDisabled());
		}
	}

	public virtual string GetSpriteIdForLevel()
	{
		return (this.deObject as DEObject_Structure).GetSpriteIdForCurrentLevel();
	}

	public virtual UISprite GetSprite()
	{
		UITextureAtlas atlas = (this.deObject as DEObject_Structure).GetTextureAtlas();
		if (atlas != null)
		{
			return atlas.FindSprite(GetSpriteIdForLevel());
		}
		return null;
	}

	protected void CreateDrawCall()
	{
		// The control must exist before UpdatePosition and UpdateDrawOrder, because both write
		// into its info and do nothing while drawCall is null.
		drawCall = CreateDrawCallControl();
		UpdatePosition();
		Map.mapRoot.Add(drawCall);
        UpdateDrawOrder();
        // Recording the level here keeps Update's level-change branch from rebuilding again in the
        // same frame.
        displayedLevel = deObject.level;
		// Reads fixedSprite0, fixedSprite1, … and stops at the first null, empty or "-" entry; for
		// example, with fixedSprite2 set to "-", only two child sprites are made.
		for(int i=0; true; ++i)
		{
			string spriteId = deObject.spreadsheet.GetString("fixedSprite"+i);
			if (spriteId == null || spriteId.Length == 0 || spriteId == "-")
				break;

			RenderObject_Sprite sprite = null;
			// A per-entry depth is used only when the spreadsheet has the row
			// "fixedSpriteN_zoffset" for this object.
			if (deObject.spreadsheet.HasRow(deObject, "fixedSprite"+i+"_zoffset"))
			{
				sprite = new RenderObject_Sprite(deObject, spriteId, deObject.spreadsheet.GetFloat("fixedSprite"+i+"_zoffset"));
			}
			else
			{
				sprite = new RenderObject_Sprite(deObject, spriteId);
			}

			this.AddChild(sprite);
			sprite.Update();
		}
		if (drawCall != null && drawCall.GetGameObject() != null)
		{
			drawCall.GetGameObject().isStatic = true;
		}
		// Hook for subclasses, run after the draw call, its position, its depth and the fixed
		// sprites are all in place.
		PostCreateDrawCall();
	}

	protected virtual void PostCreateDrawCall()
	{
	}
	
	public virtual UIControl_DrawCall CreateDrawCallControl()
	{
		UISprite sprite = GetSprite();
		if (sprite == null)
		{
			GetSprite();
			DEDebug.LogError("Couldn't find sprite for object: " + deObject.objectTypeId + " level: " + deObject.level);
			return null;
		}

		UIControl_DrawCall dc = UISystem.CreateControl<UIControl_DrawCall>("structure_template");

		if (dc == null || deObject == null)
		{
			Debug.LogError("Unable to create drawcall");
			return null;
		}

		dc.MakeInfoUnique();

		dc.info.atlasId = UISystem.MakeIdFromResourcePath(deObject.spreadsheet.atlasPath);
		dc.info.materialPath = deObject.spreadsheet.materialPath;
		dc.info.size = sprite.originalWidth + "," + sprite.originalHeight;
		dc.info.id = deObject.objectTypeId;

		UIControl_Sprite control = dc.FindControl<UIControl_Sprite>();
		if (control == null)
		{
			Debug.Log("Unable to find sprite control");
			return null;
		}

		control.MakeInfoUnique();

		control.info.spriteId = sprite.id;

		// The offset starts at minus half the sprite size. For a 200×100 sprite with offsets
		// (10,5), it becomes (-90,-45) normally, but (-10,-5) when relativeCentre is set, because
		// there the half-size terms cancel.
		Vector2 offset = new Vector2(-sprite.originalWidth * 0.5f, -sprite.originalHeight * 0.5f);
		if (sprite.relativeCentre)
		{
			offset.x += -sprite.GetXOffset() + sprite.originalWidth * 0.5f;
			offset.y += -sprite.GetYOffset() + sprite.originalHeight * 0.5f;
		}
		else 
		{
			offset.x += sprite.GetXOffset();
			offset.y += sprite.GetYOffset();
		}
		
		control.info.offset = offset.x + "," + offset.y;

		return dc;
	}
	
	/// <summary>
	/// Removes the fixed-sprite children along with the draw call, but leaves the animations; those
	/// go through DestroyAnims.
	/// </summary>
	protected void DestroyDrawCall()
	{
		if (drawCall != null && drawCall.parent != null)
		{
			drawCall.parent.Remove(drawCall);
		}
		
		drawCall = null;
		this.ShutdownAndRemoveChildrenOfType<RenderObject_Sprite>();
	}
	
	public virtual void UpdateDrawOrder()
	{
		if (drawCall != null)
		{
			// Uses depth 190 at the far end and 100 at the near end, plus any subclass tweak.
			drawCall.info.zOffset = ComputeZOffset(deObject.position2D, 190, 100) + zOffsetTweak;
		}
	}

    public void UpdatePosition()
    {
        UISprite sprite = GetSprite();
        if (drawCall != null && deObject != null && sprite != null)
        {
            // Writes the map position in UI coordinates to both the info offset string and the
            // live position; this is skipped when the sprite can't be found.
            Vector2 pos = Map.MapToUI(deObject.position2D);
            drawCall.info.offset = pos.x + "," + pos.y;
			drawCall.position = new Vector2(pos.x, pos.y);
        }
    }
	
	public override void Update ()
	{
		base.Update ();

		// Zero or negative hit points remove the visuals; positive hit points with no draw call
		// bring them back, together with the animations.
		if (deObject.hitPoints <= 0)
		{
			if (drawCall != null)
			{
				DestroyDrawCall();
				DestroyAnims();
			}
		}
		
		if (deObject.hitPoints > 0)
		{
			if (drawCall == null)
			{
				CreateDrawCall();
				RecreateAnims();
			}
		}
		
		// A level change while alive plays the upgrade sound and rebuilds the draw call, fixed
		// sprites and animations for the new level.
		if (deObject.hitPoints > 0 && displayedLevel != deObject.level)
		{
			AudioManager.Play("ui_structure_upgrade_complete", deObject);

			DestroyDrawCall();
			CreateDrawCall();
			RecreateAnims();
		}

		// Fires only once, only when hit points are exactly zero, only in battle mode, and only if
		// the spreadsheet asks for an explosion.
		if (!isDestroyed && deObject.hitPoints == 0 && deObject.world != null && deObject.world.battleMode && deObject.spreadsheet.explodeWhenDestroyed)
		{
			isDestroyed = true;
			AudioManager.Play("game_structure_destroyed", deObject);
			RenderObjectManager.CreatePrefabEffect(deObject.spreadsheet.structureDestroyedEffect, deObject.position2D, 1f);
			if (deObject.spreadsheet.shakeCameraEffect)
			{
				RenderObjectManager.CameraShakeEffect();
			}
		}

		// Any drop since the last Update counts as a hit; an existing take-hit handler on the draw
		// call is reused and restarted instead of a second one being added.
		if (previousHitpoints > deObject.hitPoints)
		{
			//This object just took a hit, worth rendering an effect
			if (GetDrawCall() != null)
			{
				UIHandler_TakeHitEffect handler = GetDrawCall().FindHandler<UIHandler_TakeHitEffect>();
				if (handler == null)
				{
					handler = new UIHandler_TakeHitEffect();
					GetDrawCall().AddHandler(handler);
				}
				handler.Start();
			}
		}
		previousHitpoints = deObject.hitPoints;
	}
	
	public override void Shutdown ()
	{
		DestroyDrawCall();
		base.Shutdown ();
	}
	
	/// <summary>
	/// Computes (50 − x + y)/100 and blends between far and near: position (50,0) gives 190, and
	/// (0,50) gives 1 × 90 below far, which is 100. Values outside that range extrapolate.
	/// </summary>
	public static float ComputeZOffset(Vector2 position, float farZOffset, float nearZOffset)
	{
		float deltaZOffset = farZOffset - nearZOffset;
		float zOffset = 50f - position.x + position.y;
		zOffset /= 100f;
		zOffset = farZOffset - (zOffset * deltaZOffset);
		return zOffset;
	}
	
	public static float ComputeZOffset(Vector3 position, float farZOffset, float nearZOffset)
	{
		float deltaZOffset = farZOffset - nearZOffset;
		// Same blend, with the third coordinate weighted three times before the division.
		float zOffset = 50f - position.x + 3*position.z + position.y;
		zOffset /= 100f;
		zOffset = farZOffset - (zOffset * deltaZOffset);
		return zOffset;
	}
	
	public override void Reposition()
	{
		UpdatePosition();
        UpdateDrawOrder();
        base.Reposition();
	}
	
	public override void ApplyTintColor(Color tintColor)
	{
		if (drawCall != null && drawCall.FindControl<UIControl_Sprite>() != null)
		{
			UIControl_Sprite control = drawCall.FindControl<UIControl_Sprite>();
			// Only rewrites the colour, and flags the draw call as changed, when the tint differs
			// from the current one (Color.white is passed to GetColor).
			if (control.info.GetColor(Color.white) != tintColor)
			{
				control.MakeInfoUnique();
				control.info.SetColor(tintColor);
				control.DrawCallChanged();
			}
		}
		base.ApplyTintColor (tintColor);
	}
	
	public override void Recreate ()
	{
		base.Recreate ();
		
		// With the draw call dropped, the next Update with positive hit points creates it again.
		DestroyDrawCall();
		RecreateAnims();
	}

	protected void DestroyAnims()
	{
		this.ShutdownAndRemoveChildrenOfType<RenderObject_SpriteAnim_StructureAnim>();
	}

	protected void RecreateAnims()
	{
		// Clearing first prevents duplicate animation children on repeated calls.
		DestroyAnims();

		if (deObject.spreadsheet.spriteAnim != null)
		{
			// The main spriteAnim sits at depth -0.1. spriteAnim0, spriteAnim1, … follow at -0.2,
			// -0.3 and so on. A "-" entry skips that slot without ending the loop, which stops at
			// the first null entry.
			this.AddChild(new RenderObject_SpriteAnim_StructureAnim(deObject, deObject.spreadsheet.atlasPath, deObject.spreadsheet.spritePrefix, deObject.spreadsheet.spriteAnim, deObject.spreadsheet.materialPath, false, 0, -0.1f));
		}
		for(int i=0; deObject.spreadsheet.GetString("spriteAnim" + i) != null; ++i)
		{
			string spriteAnim = deObject.spreadsheet.GetString("spriteAnim" + i);
			if (spriteAnim != "-")
			{
				this.AddChild(new RenderObject_SpriteAnim_StructureAnim(deObject, deObject.spreadsheet.atlasPath, deObject.spreadsheet.spritePrefix, spriteAnim, deObject.spreadsheet.materialPath, false, 0, (1+i)*-0.1f));
			}
		}
	}
	
	public override UIControl_DrawCall GetDrawCall()
	{
		return drawCall;
	}
}
