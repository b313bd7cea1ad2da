using UnityEngine;

// a garrison: the ranged units housed in it shoot from inside
public class DEObject_Bunker : DEObject_PopulatableStructure
{
	public DEObject_Bunker()
	{
		shape = new FShape_Rect(new Vector2(3, 3));
	}

	public override Vector2 gridArea
	{
		get { return new Vector2(3, 3); }
	}

	public override string objectTypeId
	{
		get { return "bunker"; }
	}

	public static string spreadsheetName
	{
		get { return "Spreadsheets/Structures/Bunker"; }
	}

	public override bool isDefensive
	{
		get { return true; }
	}
}
