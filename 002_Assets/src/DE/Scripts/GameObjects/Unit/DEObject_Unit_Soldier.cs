/// <summary>
/// The rifleman: shoots at the closest structure.
/// </summary>
public class DEObject_Unit_Soldier : DEObject_Unit_RangeAttack {

    public DEObject_Unit_Soldier() {
        // Uses the shared ranged-attack states with a structure-favouring search; SetState follows
        // because ConfigureStates_RangeAttack is what registers the Idle state it selects.
        ConfigureStates_RangeAttack( FindTarget_FavorStructure, new UnitState_Pursue_Distance( this ) );
        SetState( StateId.Idle );
    }

    public override string objectTypeId {
        get {
            return "soldier";
        }
    }

    public static string spreadsheetName {
        get {
            return "Spreadsheets/Units/Soldier";
        }
    }
}
