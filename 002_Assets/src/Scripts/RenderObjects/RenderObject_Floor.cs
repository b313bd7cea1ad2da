/// <summary>
/// The floor tiles under a structure: spreadsheet row "floorHealthy" (optional) while it stands, "floorDestroyed"
/// (the rubble) once its hit points reach 0.
/// </summary>
public class RenderObject_Floor : RenderObject_StructureFloor
{
	private bool created;

	private bool showingDestroyed;

	public RenderObject_Floor(DEObject_Structure structure) : base(structure, null) { }

	public override void Update()
	{
		base.Update();

		bool destroyed = deObject.hitPoints <= 0;
		if (!created || destroyed != showingDestroyed)
		{
			DestroyRender();
			created = true;
			showingDestroyed = destroyed;
			spriteBaseName = destroyed ? deObject.spreadsheet.floorDestroyed : deObject.spreadsheet.floorHealthy;
			if (spriteBaseName != null && spriteBaseName != "-")
			{
				CreateRender();
			}
		}
	}
}
