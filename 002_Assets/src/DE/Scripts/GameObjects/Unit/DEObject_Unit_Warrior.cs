/// <summary>
/// The close combat fighter: goes for enemy units first, then for structures.
/// </summary>
public class DEObject_Unit_Warrior : DEObject_Unit {

    public DEObject_Unit_Warrior() {
        AddMeleeStates( new UnitState_Idle( this, FindTarget_FavorUnitThenStructure ) );
    }

    public override string objectTypeId {
        get {
            return "warrior";
        }
    }

    public static string spreadsheetName {
        get {
            return "Spreadsheets/Units/Warrior";
        }
    }
}
