/*
 * Draws a storage fill sprite over a structure's sprite. CreateSprites puts a
 * "storage_fill_template" container under the draw call of the parent's first
 * RenderObject_Sprite_Structure, and adds the fill only when PercentageFull is above 0.
 * DestroySprites removes both, and hasSprites records which state is current. The protected
 * constructor lets other currencies reuse this with their own fill prefix.
 */
using UnityEngine;

/*
 * Silver
 */
public class RenderObject_Storage_Fill_Silver : RenderObject_Storage_Fill
{
	private Priralin.UIControl_Sprite fill;
	private Priralin.UIControl_Container container;
	private bool hasSprites;

	private string fillPrefix;

	public RenderObject_Storage_Fill_Silver(DEObject obj) : this(obj, DECurrencyType.Currency0, "silver_storage_L1_fill_")
	{
	}

	protected RenderObject_Storage_Fill_Silver(DEObject obj, DECurrencyType currencyType, string fillPrefix) : base(obj, currencyType)
	{
		this.fillPrefix = fillPrefix;
	}

	protected override void CreateSprites()
	{
		// Builds nothing for level-0 objects or while a fill exists. A missing background, draw
		// call or atlas also ends early, leaving hasSprites false.
		if (fill != null || deObject.level == 0)
		{
			return;
		}

		RenderObject_Sprite_Structure bg = parent.GetFirstChild<RenderObject_Sprite_Structure>();
		if (bg == null)
		{
			DEDebug.LogError("Coudln't locate sprite render object");
			return;
		}

		Priralin.UIControl_DrawCall drawCall = bg.GetDrawCall();
		if (drawCall == null)
		{
			return;
		}

		Priralin.UITextureAtlas atlas = drawCall.atlas;
		if (atlas == null)
		{
			DEDebug.LogWarning("Couldn't locate texture atlas");
			return;
		}

		container = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>("storage_fill_template");
		drawCall.Add(container, true, 0);

		float percentageFull = this.PercentageFull();

		if (percentageFull > 0)
		{
			fill = CreateFillSprite(fillPrefix, bg, atlas);
			if (fill != null)
			{
				container.Add(fill, true);
			}
		}

		// Set even when the storage is empty and no fill was made, because the container now
		// exists.
		hasSprites = true;
	}

	protected override void DestroySprites()
	{
		if (fill != null)
		{
			fill.RemoveFromTree();
			fill = null;
		}

		if (container != null)
		{
			container.RemoveFromTree();
			container = null;
		}

		hasSprites = false;
	}

	protected override bool HasSprites()
	{
		return hasSprites;
	}

	public override void ApplyTintColor(Color tintColor)
	{
		ApplyTintColorToControl(this.fill, tintColor);
		base.ApplyTintColor(tintColor);
	}
}
