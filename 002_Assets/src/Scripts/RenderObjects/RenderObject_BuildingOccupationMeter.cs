/// <summary>
/// A bar over a unit storage showing how much of its housing space is used, while it stands and isn't upgrading.
/// </summary>
public class RenderObject_BuildingOccupationMeter : RenderObject_ProgressBar
{
	public RenderObject_BuildingOccupationMeter(DEObject_Structure obj)
		: base(obj)
	{
	}

	public override void Update()
	{
		base.Update();

		DEObject_UnitStorage storage = deObject as DEObject_UnitStorage;
		int capacity = storage.spreadsheet.capacity;
		if (capacity > 0 && storage.hitPoints > 0 && !storage.upgrading)
		{
			CreateBar();
			if (bar != null)
			{
				SetProgress((float)storage.usedHousingSpace / capacity, false);
			}
		}
		else
		{
			DestroyBar();
		}
	}
}
