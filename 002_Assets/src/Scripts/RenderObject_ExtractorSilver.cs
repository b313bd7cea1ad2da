/// <summary>
/// Render object for a silver extractor: the structure with its collect bubble outside battles.
/// </summary>
public class RenderObject_ExtractorSilver : RenderObject_Structure
{
	public RenderObject_ExtractorSilver(DEObject_ExtractorSilver obj)
		: base(obj)
	{
		if (!obj.world.battleMode)
		{
			AddChild(new RenderObject_ExtractorCollectBubble(obj, DECurrencyType.Currency0));
		}
	}
}
