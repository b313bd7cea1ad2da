/// <summary>
/// Adds research time display and progress bar children to the usual structure visual.
/// </summary>
public class RenderObject_Workshop : RenderObject_Structure
{
	public RenderObject_Workshop(DEObject_Workshop obj)
		: base(obj)
	{
		AddChild(new RenderObject_TimeDisplay_Research(obj));
		AddChild(new RenderObject_ProgressBar_Research(obj));
	}
}
