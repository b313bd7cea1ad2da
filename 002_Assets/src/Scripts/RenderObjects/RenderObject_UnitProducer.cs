/// <summary>
/// Outside battle mode, adds unit-training progress bar and timer children to the usual structure
/// visual.
/// </summary>
public class RenderObject_UnitProducer : RenderObject_Structure
{
	public RenderObject_UnitProducer(DEObject_UnitProducer obj)
		: base(obj)
	{
		if (!obj.world.battleMode)
		{
			AddChild(new RenderObject_ProgressBar_UnitProducer(obj));
			AddChild(new RenderObject_TimeDisplay_TrainUnit(obj));
		}
	}
}
