using UnityEngine;

/// <summary>
/// The army camp: trained units live here until they are deployed in a battle or moved into a structure.
/// </summary>
public class DEObject_Barracks : DEObject_UnitStorage {
	private bool unitsRestored;

	public DEObject_Barracks() {
		shape = new FShape_Rect( gridArea );
	}

	public override Vector2 gridArea {
		get { return new Vector2( 4, 4 ); }
	}

	public override string objectTypeId {
		get { return "barracks"; }
	}

	public static string spreadsheetName {
		get { return "Spreadsheets/Structures/Barracks"; }
	}

	public override void Update() {
		base.Update();
		if( !unitsRestored ) {
			RestoreUnits();
			unitsRestored = true;
		}
	}
}
