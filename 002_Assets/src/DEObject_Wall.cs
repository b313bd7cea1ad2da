/*
 * A wall structure occupying a single grid tile, with type id "wall"; allowBuildMultiple lets the
 * player place more than one in a single build action.
 */
using UnityEngine;

public class DEObject_Wall : DEObject_Structure
{
	public DEObject_Wall()
	{
		shape = new FShape_Rect(Vector2.one);
	}

	public override Vector2 gridArea
	{
		get { return Vector2.one; }
	}

	public override string objectTypeId
	{
		get { return "wall"; }
	}

	public static string spreadsheetName
	{
		get { return "Spreadsheets/Structures/Wall"; }
	}

	public override bool allowBuildMultiple
	{
		get { return true; }
	}
}
