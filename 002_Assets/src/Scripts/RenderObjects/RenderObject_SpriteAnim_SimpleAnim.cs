/*
 * Renders an object with one fixed sprite animation. The atlas, base name, anim name, material,
 * spot shadow and z-offset tweak are set at construction and exposed through the base class's
 * overridable properties. The constructor starts the player, Update advances it against the object
 * after the base update, and Recreate drops the draw calls and starts a fresh player from the same
 * settings.
 */
using Priralin;
using UnityEngine;

public class RenderObject_SpriteAnim_SimpleAnim : RenderObject_SpriteAnim
{
	private string _atlasPath;

	private string _baseName;

	private string _animName;

	private string _materialPath;

	private bool _showSpotShadow;

	private float _spotShadowSizePixels;

	private float _zOffsetTweak;

	private SpriteAnimPlayer animPlayer;

	public RenderObject_SpriteAnim_SimpleAnim(DEObject obj, string atlasPath, string baseName, string animName, string materialPath, bool showSpotShadow, float shadowSizePixels, float zOffsetTweak = 0f)
		: base(obj)
	{
		_atlasPath = atlasPath;
		_baseName = baseName;
		_animName = animName;
		_materialPath = materialPath;
		_showSpotShadow = showSpotShadow;
		_spotShadowSizePixels = shadowSizePixels;
		_zOffsetTweak = zOffsetTweak;
		animPlayer = null;
		StartAnim();
	}

	protected override string atlasPath
	{
		get
		{
			return _atlasPath;
		}
	}

	protected override string materialPath
	{
		get
		{
			return _materialPath;
		}
	}

	protected override bool showSpotShadow
	{
		get
		{
			return _showSpotShadow;
		}
	}

	protected override float spotShadowSizePixels
	{
		get
		{
			return _spotShadowSizePixels;
		}
	}

	protected override float zOffsetTweak
	{
		get
		{
			return _zOffsetTweak;
		}
	}

	/// <summary>
	/// Has no null check; it relies on StartAnim having run, which the constructor and Recreate
	/// both do.
	/// </summary>
	protected override UISprite currentFrame
	{
		get
		{
			return animPlayer.GetCurrentFrame();
		}
	}

	private void StartAnim()
	{
		animPlayer = SpriteAnimPlayer.Create(_atlasPath, _baseName);
		animPlayer.SetAnim(_animName);
	}

	public override void Update()
	{
		base.Update();
		animPlayer.Update(deObject);
	}

	public override void Recreate()
	{
		base.Recreate();
		DestroyDrawCalls();
		animPlayer = null;
		StartAnim();
	}
}
