/// <summary>
/// Render object for a life force extractor: the structure with its collect bubble outside battles.
/// </summary>
public class RenderObject_ExtractorLifeForce : RenderObject_Structure
{
	public RenderObject_ExtractorLifeForce(DEObject_ExtractorLifeForce obj)
		: base(obj)
	{
		if (!obj.world.battleMode)
		{
			AddChild(new RenderObject_ExtractorCollectBubble(obj, DECurrencyType.LifeForce));
		}
	}
}
