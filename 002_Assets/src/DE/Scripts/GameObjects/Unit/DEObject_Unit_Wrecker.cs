/// <summary>
/// The close combat demolisher: an attacker goes for the defences (defensive structures and defending units) first.
/// </summary>
public class DEObject_Unit_Wrecker : DEObject_Unit {

    public DEObject_Unit_Wrecker() {
        AddMeleeStates( new UnitState_Idle( this, FindTarget_Wrecker, FindTarget_FavorStructure ) );
    }

    public override string objectTypeId {
        get {
            return "wrecker";
        }
    }

    public static string spreadsheetName {
        get {
            return "Spreadsheets/Units/Wrecker";
        }
    }

    public DEObject FindTarget_Wrecker() {
        if( friendly ) {
            return FindTarget_FavorStructure();
        }
        return world.FindClosestNonConnectionObjectMatchingCriteria<DEObject>( position2D, FindTargetFuncFavorDefensiveStructure );
    }
}
