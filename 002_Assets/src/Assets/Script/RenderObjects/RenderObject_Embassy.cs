/// <summary>
/// Renders an embassy as a structure, plus a child time display for troop requests built from the
/// same embassy object.
/// </summary>
public class RenderObject_Embassy : RenderObject_Structure
{
	//==========================================================================
	// Setup
	//==========================================================================
	public RenderObject_Embassy(DEObject_Embassy obj) : base(obj)
	{
		AddChild(new RenderObject_TimeDisplay_TroopRequest(obj));
	}
}
