/*
 * Renders a unit from the animation player that the unit object owns, taking the atlas, current
 * frame and horizontal flip from it. Each Update detects the change from alive to dead, then plays
 * the death sound and adds a shadow draw call. It fades the sprite out once the unit is dead or
 * asks to fade, and adds a heal effect when hitpoints rise.
 */
using Priralin;
using UnityEngine;

public class RenderObject_SpriteAnim_Unit : RenderObject_SpriteAnim
{
	private DEObject_Unit unit;

	private int fadeOutFrames;

	/// <summary>
	/// Starts true so that a unit which never had positive hitpoints plays no death sound; it
	/// clears on the first Update with hitpoints above zero.
	/// </summary>
	private bool isDead = true;

	private float previousHitpoints = -1f;

	protected override string atlasPath
	{
		get
		{
			return objectAsUnit.animPlayer.data.atlasPath;
		}
	}

	protected override string materialPath
	{
		get
		{
			return deObject.spreadsheet.materialPath;
		}
	}

	protected override bool showSpotShadow
	{
		get
		{
			return deObject.spreadsheet.useSpotShadow;
		}
	}

	protected override float spotShadowSizePixels
	{
		get
		{
			return deObject.spreadsheet.spotShadowSizePixels;
		}
	}

	protected override UISprite currentFrame
	{
		get
		{
			return objectAsUnit.animPlayer.GetCurrentFrame();
		}
	}

	protected override bool flipHorizontally
	{
		get
		{
			return objectAsUnit.animPlayer.flipHorizontally;
		}
	}

	private DEObject_Unit objectAsUnit
	{
		get
		{
			return deObject as DEObject_Unit;
		}
	}

	public RenderObject_SpriteAnim_Unit(DEObject_Unit obj)
		: base(obj)
	{
		unit = obj;
		if (obj.spreadsheet.displayHealthBar)
		{
			AddChild(new RenderObject_ProgressBar_Health(obj));
		}
		if (PlayerPrefs.GetInt("ShowUnitLevels", 0) == 1)
		{
			AddChild(new RenderObject_DebugObjectLevel(obj));
		}
		fadeOutFrames = 0;
		// Seeded from the current hitpoints so the first Update does not treat them as a heal.
		previousHitpoints = obj.hitPoints;
	}

	public override void Update()
	{
		base.Update();
		if (deObject.hitPoints > 0f)
		{
			isDead = false;
		}
		else if (!isDead && deObject.hitPoints <= 0f)
		{
			isDead = true;
			string dieAudioId = deObject.spreadsheet.dieAudioId;
			// A die audio id of - or an empty string means no sound is played.
			if (dieAudioId != "-" && dieAudioId.Length > 0)
			{
				AudioManager.Play(deObject.spreadsheet.dieAudioId, deObject);
			}
			CreateShadowDrawcall();
		}
		if (isDead || unit.shouldFadeOut)
		{
			Update_FadeOut();
		}
		if (deObject.hitPoints > previousHitpoints && drawCall != null && drawCall.FindHandler<UIHandler_UnitHealEffect>() == null)
		{
			drawCall.AddHandler(new UIHandler_UnitHealEffect());
		}
		previousHitpoints = deObject.hitPoints;
	}

	private void Update_FadeOut()
	{
		// A unit asked to fade skips the 50-update delay that a plain death waits through.
		if (unit.shouldFadeOut && fadeOutFrames < 50)
		{
			fadeOutFrames = 50;
		}
		fadeOutFrames++;
		if (fadeOutFrames > 50)
		{
			// Alpha falls from 1 to 0 over the next 50 updates: at 75 frames it is 1 - 25/50 =
			// 0.5, and at 100 frames or more it is clamped to 0.
			float a = 1f - (float)(fadeOutFrames - 50) / 50f;
			a = Mathf.Clamp01(a);
			Color tintColor = new Color(1f, 1f, 1f, a);
			ApplyTintColor(tintColor);
		}
	}
}
