/// <summary>
/// Debug label showing a unit's level above it while it lives (PlayerPrefs "ShowUnitLevels").
/// </summary>
public class RenderObject_DebugObjectLevel : RenderObject_Text
{
	public RenderObject_DebugObjectLevel(DEObject_Unit obj)
		: base(obj)
	{
	}

	public override void Update()
	{
		base.Update();

		if (deObject.hitPoints <= 0)
		{
			DestroyRender();
			return;
		}

		CreateRender();
		UpdatePositionAndZOffset();
		SetText("L" + deObject.level);
	}
}
