using UnityEngine;
using Priralin;

/// <summary>
/// Render object that handles a sprite animation.  Includes handling of a spot shadow that is rendered at the
/// unit's position (as opposed to the shadow from the light source).
/// </summary>
public abstract class RenderObject_SpriteAnim : RenderObject
{
	/// <summary>
	/// Gets the path to the atlas being used.
	/// </summary>
	/// <value>The atlas.</value>
	protected abstract string atlasPath { get; }

	/// <summary>
	/// Gets the path to the material being used.
	/// </summary>
	/// <value>The path to the material.</value>
	protected abstract string materialPath { get; }

	/// <summary>
	/// Gets a value indicating whether or not we show the spot shadow.
	/// </summary>
	/// <value><c>true</c> if show spot shadow; otherwise, <c>false</c>.</value>
	protected abstract bool showSpotShadow { get; }

	/// <summary>
	/// Gets the current frame of animation.
	/// </summary>
	/// <value>The current frame.</value>
	protected abstract UISprite currentFrame { get; }

	/// <summary>
	/// Gets the size of the spot shadow in pixels.
	/// </summary>
	/// <value>The size of the spot shadow in pixels.</value>
	protected abstract float spotShadowSizePixels { get; }

	/// <summary>
	/// The previous rendered sprite (for the current animation) (if any).
	/// </summary>
	private UISprite lastRenderedSprite = null;

	/// <summary>
	/// The draw call control being used to render the unit.
	/// </summary>
	public UIControl_DrawCall drawCall = null;

	/// <summary>
	/// Additional pixel offset to shift the sprite by.
	/// </summary>
	protected Vector2 additionalOffset = Vector2.zero;

	/// <summary>
	/// The draw call control being used to render the spot shadow.
	/// </summary>
	private UIControl_DrawCall shadowDrawCall = null;


	/// <summary>
	/// Initializes a new instance of the <see cref="RenderObject_SpriteAnim"/> class.
	/// </summary>
	/// <param name="obj">The DE object that is being rendered.</param>
	public RenderObject_SpriteAnim(DEObject obj) : base(obj)
	{
	}

	/// <summary>
	/// Gets a value indicating whether this <see cref="RenderObject_SpriteAnim"/> flip horizontally.
	/// </summary>
	/// <value><c>true</c> if flip horizontally; otherwise, <c>false</c>.</value>
	protected virtual bool flipHorizontally { get { return false; } }

	/// <summary>
	/// Gets the zOffset for depth tweaking (e..g. flying things).
	/// </summary>
	/// <value>The zOffset tweak.</value>
	protected virtual float zOffsetTweak { get { return 0f; } }

	/// <summary>
	/// Update this instance.
	/// </summary>
	public override void Update()
	{
		base.Update();

		CreateDrawCalls();

		UpdateAnimFrame();

		UpdatePosition();

		UpdateDrawOrder();
	}

	/// <summary>
	/// Creates supporting drawcalls - main unit and, if desired (see 'showSpotShadow'), the spot shadow.
	/// </summary>
	protected void CreateDrawCalls()
	{
		if (drawCall == null)
		{
			drawCall = UISystem.CreateControl<UIControl_DrawCall>("spriteAnimTemplate");
			
			if (drawCall == null || deObject == null)
			{
				Debug.LogError("Unable to create drawcall");
				return;
			}

			// create the atlas if it doesn't exist.
			UISystem.GetAtlasFromPath(atlasPath);
			
			drawCall.MakeInfoUnique();
			drawCall.info.atlasId = UISystem.MakeIdFromResourcePath(atlasPath);
			drawCall.info.materialPath = materialPath;
			drawCall.info.size = "1,1";

			UIControl_Sprite uiSprite = drawCall.FindControl<UIControl_Sprite>(true);
			if (uiSprite == null)
			{
				Debug.Log("Unable to find sprite control");
				return;
			}
			uiSprite.MakeInfoUnique();
			uiSprite.info.spriteId = null;
			uiSprite.uvs = new Rect(0, 0, 1, 1);

			UpdatePosition();
			Map.mapRoot.Add(drawCall);

			if (shadowDrawCall == null && showSpotShadow && PlayerPrefs.GetInt("spotShadows", 1) == 1)
			{
				CreateShadowDrawcall();
			}
		}
	}

	/// <summary>
	/// Creates the drawcall for the spot shadow.
	/// </summary>
	protected void CreateShadowDrawcall()
	{
		if (shadowDrawCall != null)
		{
			return;
		}
		
		shadowDrawCall = UISystem.CreateControl<UIControl_DrawCall>("unit_spotShadow");
		
		if (shadowDrawCall == null || deObject == null)
		{
			Debug.LogError("Unable to create shadowDrawCall");
			return;
		}
		
		shadowDrawCall.MakeInfoUnique();
		shadowDrawCall.info.size = "" + spotShadowSizePixels + "," + spotShadowSizePixels;
		shadowDrawCall.info.zOffset = 195;
		Map.mapRoot.Add(shadowDrawCall);
	}

	/// <summary>
	/// Destroys the managed drawcalls.
	/// </summary>
	protected void DestroyDrawCalls()
	{
		if (shadowDrawCall != null)
		{
			shadowDrawCall.RemoveFromTree();
			shadowDrawCall = null;
		}

		if (drawCall != null)
		{
			drawCall.RemoveFromTree();
			drawCall = null;
		}

		lastRenderedSprite = null;
	}

	/// <summary>
	/// Updates the current animation frame.
	/// </summary>
	protected void UpdateAnimFrame()
	{
		UISprite cf = currentFrame;

		if (lastRenderedSprite != cf && cf != null && drawCall != null && drawCall.uniqueMaterial != null)
		{
			Material mat = drawCall.uniqueMaterial;
			
			Rect r = cf.GetUVs();
			mat.mainTextureScale = new Vector2(r.width, r.height);
			mat.mainTextureOffset = new Vector2(r.x, r.y);
			lastRenderedSprite = cf;
		}
	}

	/// <summary>
	/// Updates the draw order.  
	/// </summary>
	public void UpdateDrawOrder()
	{
		if (drawCall != null)
		{
			drawCall.info.zOffset = RenderObject_Sprite_Structure.ComputeZOffset(deObject.position3D, 190, 100) + this.zOffsetTweak;
		}
	}

	/// <summary>
	/// Updates the rendered position of the main unit and (if present) the spot shadow.
	/// </summary>
	public void UpdatePosition()
	{
		if (drawCall != null)
		{
			UISprite cf = currentFrame;

			if (cf != null)
			{
				float flip = !flipHorizontally ? 1 : -1;

				Vector2 off = Map.MapToUI(deObject.position3D);
				off = off - new Vector2(cf.GetXOffset() * flip, cf.GetYOffset()) + additionalOffset;

				if (shadowDrawCall != null)
				{
					shadowDrawCall.position = Map.MapToUI(deObject.position2D);
				}

				drawCall.position = off;
				if (drawCall.hasGameObject)
				{
					drawCall.GetGameObject().transform.localScale = new Vector3(flip * cf.originalWidth, cf.originalHeight, 1);
				}
			}
			else
			{
				cf = currentFrame;
				DEDebug.LogError("sprite not found.");
			}
		}
	}

	/// <Docs>Shuts down this render object.</Docs>
	public override void Shutdown()
	{
		DestroyDrawCalls();
		base.Shutdown();
	}

	/// <summary>
	/// Repostition this instance - update the draw call and draw order.
	/// </summary>
	public override void Reposition()
	{
		UpdatePosition();
		UpdateDrawOrder();
		base.Reposition();
	}

	/// <Docs>
	/// Applies a tint to the object's components, useful for showing when something is invalid (e.g. turned red)
	/// </Docs>
	public override void ApplyTintColor(Color tintColor)
	{
		if (this.drawCall != null && this.drawCall.uniqueMaterial != null)
		{
			this.drawCall.uniqueMaterial.color = tintColor;
		}

		if (this.shadowDrawCall != null && shadowDrawCall.uniqueMaterial != null)
		{
			this.shadowDrawCall.uniqueMaterial.color = tintColor;
		}

		base.ApplyTintColor(tintColor);
	}

	/// <Docs>
	/// Returns the draw call associated with this render object or null.
	/// </Docs>
	public override UIControl_DrawCall GetDrawCall()
	{
		return drawCall;
	}
}
