using UnityEngine;
using Priralin;

/// <summary>
/// Render object that displays a collect bubble that has a timer, for e.g. extracting currency from an extractor.
/// </summary>
public class RenderObject_ExtractorCollectBubble : RenderObject_CollectBubble
{
	/// <summary>
	/// What percentage full the extractor bubble must be to be seen.
	/// </summary>
	private const float bubbleShowsAt = 0.8f;

	/// <summary>
	/// The type of currency to show in the bubble.
	/// </summary>
	private DECurrencyType currencyType;

	/// <summary>
	/// Initializes a new instance of the <see cref="RenderObject_ExtractorCollectBubble"/> class.
	/// </summary>
	/// <param name="obj">The extractor upon which to display the collect bubble.</param>
	/// <param name="currencyType">The currency type being shown in the bubble.</param>
	public RenderObject_ExtractorCollectBubble(DEObject_Extractor obj, DECurrencyType currencyType) : base(obj)
	{
		this.currencyType = currencyType;
	}

	/// <summary>
	/// True if the bubble should be displayed.
	/// </summary>
	/// <returns>is true if we should display.</returns>
	protected override bool ShouldDisplay()
	{
		DEObject_Extractor extractor = deObject as DEObject_Extractor;

		return deObject.hitPoints > 0 && extractor.percentageFull >= bubbleShowsAt && !extractor.upgrading;
	}

	/// <summary>
	/// Does the collect action.
	/// </summary>
	protected override void DoCollect()
	{
		UIGroup_StructureOptionsPanel.SendCollectMessage(deObject as DEObject_Extractor);
	}

	/// <summary>
	/// Returns the spriteId to show as the logo.
	/// </summary>
	/// <returns>The sprite identifier.</returns>
	protected override string GetSpriteId()
	{
		return currencyType == DECurrencyType.LifeForce ? "icon_lifeforce" : "icon_silver";
	}
}
