/*
 * A shooting defensive structure with a 1x1 collision shape inside a 3x3 grid area.
 */
using UnityEngine;

public class DEObject_GuardTower : DEObject_ShootingDefensiveStructure
{
	public DEObject_GuardTower()
	{
		shape = new FShape_Rect(Vector2.one);
	}
	
	public override Vector2 gridArea
	{
		get { return new Vector2(3, 3); }
	}
	
	public override string objectTypeId
	{
		get { return "guardtower"; }
	}
	
	public static string spreadsheetName
	{
		get { return "Spreadsheets/Structures/GuardTower"; }
	}
}
