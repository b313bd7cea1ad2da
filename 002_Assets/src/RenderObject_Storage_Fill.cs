using UnityEngine;
using Priralin;

/// <summary>
/// Shows how full a storage is by a fill sprite drawn into the storage's own sprite draw call.
/// Fill sprites are named prefix + frame (prefix + "0", prefix + "1", ...), the last frame being full; each has the
/// size of the storage sprite and is drawn at the same offset.
/// </summary>
public abstract class RenderObject_Storage_Fill : RenderObject
{
	protected DECurrencyType currencyType;

	private float shownPercentage = -1;

	private int shownLevel = -1;

	private UIControl_DrawCall shownDrawCall;

	public RenderObject_Storage_Fill(DEObject obj, DECurrencyType currencyType) : base(obj)
	{
		this.currencyType = currencyType;
	}

	protected abstract void CreateSprites();

	protected abstract void DestroySprites();

	protected abstract bool HasSprites();

	protected float PercentageFull()
	{
		return (deObject as DEObject_Storage).GetPercentageFull(currencyType);
	}

	protected UIControl_Sprite CreateFillSprite(string prefix, RenderObject_Sprite_Structure bg, UITextureAtlas atlas)
	{
		int frameCount = 0;
		while (atlas.FindSprite(prefix + frameCount) != null)
		{
			frameCount++;
		}
		if (frameCount == 0)
		{
			DEDebug.LogError("Couldn't locate fill sprites " + prefix);
			return null;
		}

		UISprite sprite = atlas.FindSprite(prefix + Mathf.Min(frameCount - 1, (int)(PercentageFull() * frameCount)));
		UIControl_Sprite fill = UISystem.CreateControl<UIControl_Sprite>("spriteTemplate");
		fill.MakeInfoUnique();
		fill.info.spriteId = sprite.id;
		fill.info.preserveSpriteDimensions = true;
		fill.info.offset = bg.GetDrawCall().FindControl<UIControl_Sprite>().info.offset;
		return fill;
	}

	protected void ApplyTintColorToControl(UIControl_Sprite control, Color tintColor)
	{
		if (control != null && control.info.GetColor(Color.white) != tintColor)
		{
			control.MakeInfoUnique();
			control.info.SetColor(tintColor);
			control.DrawCallChanged();
		}
	}

	public override void Update()
	{
		base.Update();

		RenderObject_Sprite_Structure bg = parent.GetFirstChild<RenderObject_Sprite_Structure>();
		UIControl_DrawCall drawCall = bg != null ? bg.GetDrawCall() : null;
		float percentage = PercentageFull();
		if (HasSprites() && (drawCall != shownDrawCall || percentage != shownPercentage || deObject.level != shownLevel))
		{
			DestroySprites();
		}

		if (!HasSprites() && drawCall != null)
		{
			CreateSprites();
			shownDrawCall = drawCall;
			shownPercentage = percentage;
			shownLevel = deObject.level;
		}
	}

	public override void Shutdown()
	{
		DestroySprites();
		base.Shutdown();
	}
}
