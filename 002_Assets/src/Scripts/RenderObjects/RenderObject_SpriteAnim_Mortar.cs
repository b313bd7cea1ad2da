/*
 * Draws a mortar from an animated sprite. The animation follows the object's level and pauses on
 * frames tagged wait until the mortar fires. Update rebuilds the player and draw calls when the
 * level changes or when a live object has no draw call, and tears them down at zero hitpoints. It
 * then plays a one-time destruction effect in battle and a hit flash whenever hitpoints drop.
 */
using Priralin;
using UnityEngine;

public class RenderObject_SpriteAnim_Mortar : RenderObject_SpriteAnim
{
	private SpriteAnimPlayer animPlayer;

	private float previousHitpoints;

	private bool isDestroyed;

	/// <summary>
	/// Starts at -1 so the first Update always builds the animation and draw calls.
	/// </summary>
	private int lastKnownLevel = -1;

	public RenderObject_SpriteAnim_Mortar(DEObject obj)
		: base(obj)
	{
	}

	protected override bool showSpotShadow
	{
		get
		{
			return false;
		}
	}

	protected override float spotShadowSizePixels
	{
		get
		{
			return 0f;
		}
	}

	protected override string atlasPath
	{
		get
		{
			return deObject.spreadsheet.atlasPath;
		}
	}

	protected override string materialPath
	{
		get
		{
			return deObject.spreadsheet.materialPath;
		}
	}

	protected override UISprite currentFrame
	{
		get
		{
			return (animPlayer != null) ? animPlayer.GetCurrentFrame() : null;
		}
	}

	private void DestroyAnimPlayer()
	{
		if (animPlayer != null)
		{
			animPlayer = null;
		}
	}

	private void CreateAnimPlayer()
	{
		if (animPlayer == null)
		{
			animPlayer = SpriteAnimPlayer.Create(atlasPath, "mortar");
			// Levels below 1 fall back to level 1: level 0 selects l_1, and level 3 selects l_3.
			string anim = "l_" + ((deObject.level >= 1) ? deObject.level : 1);
			animPlayer.SetAnim(anim);
		}
	}

	public override void Update()
	{
		if (lastKnownLevel != deObject.level || (drawCall == null && deObject.hitPoints > 0f))
		{
			DestroyDrawCalls();
			DestroyAnimPlayer();
			CreateAnimPlayer();
			CreateDrawCalls();
			lastKnownLevel = deObject.level;
		}
		if (deObject.hitPoints <= 0f && drawCall != null)
		{
			DestroyDrawCalls();
			DestroyAnimPlayer();
		}
		if (animPlayer != null)
		{
			// A frame tagged wait is held until the mortar reports a shot this frame, and is then
			// stepped one frame forward by hand; any other frame advances through the player's own
			// Update.
			if (currentFrame != null && currentFrame.tags == "wait")
			{
				if ((deObject as DEObject_Mortar).shotThisFrame)
				{
					animPlayer.SetFrameNumber(animPlayer.GetCurrentFrameNumber() + 1);
				}
			}
			else
			{
				animPlayer.Update(deObject);
			}
		}
		if (drawCall != null)
		{
			UpdateAnimFrame();
			UpdatePosition();
			UpdateDrawOrder();
		}
		Update_Effects();
	}

	private void Update_Effects()
	{
		// isDestroyed makes the sound, prefab effect and optional camera shake fire once, and only
		// when hitpoints are exactly 0 in a battle-mode world.
		if (!isDestroyed && deObject.hitPoints == 0f && deObject.world != null && deObject.world.battleMode)
		{
			isDestroyed = true;
			AudioManager.Play("game_structure_destroyed", deObject);
			RenderObjectManager.CreatePrefabEffect(deObject.spreadsheet.structureDestroyedEffect, deObject.position2D, 1f);
			if (deObject.spreadsheet.shakeCameraEffect)
			{
				RenderObjectManager.CameraShakeEffect();
			}
		}
		// A drop since the last frame restarts the hit effect, and the handler is added to the
		// draw call on first use.
		if (previousHitpoints > deObject.hitPoints && GetDrawCall() != null)
		{
			UIHandler_TakeHitEffect uIHandler_TakeHitEffect = GetDrawCall().FindHandler<UIHandler_TakeHitEffect>();
			if (uIHandler_TakeHitEffect == null)
			{
				uIHandler_TakeHitEffect = new UIHandler_TakeHitEffect();
				GetDrawCall().AddHandler(uIHandler_TakeHitEffect);
			}
			uIHandler_TakeHitEffect.Start();
		}
		previousHitpoints = deObject.hitPoints;
	}

	public override void Recreate()
	{
		base.Recreate();
		DestroyDrawCalls();
	}
}
