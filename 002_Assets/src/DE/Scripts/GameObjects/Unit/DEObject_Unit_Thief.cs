/// <summary>
/// The close combat raider: an attacker goes for the structures that hold currency first.
/// </summary>
public class DEObject_Unit_Thief : DEObject_Unit {

    public DEObject_Unit_Thief() {
        AddMeleeStates( new UnitState_Idle( this, FindTarget_Thief, FindTarget_FavorStructure ) );
    }

    public override string objectTypeId {
        get {
            return "thief";
        }
    }

    public static string spreadsheetName {
        get {
            return "Spreadsheets/Units/Thief";
        }
    }

    public DEObject FindTarget_Thief() {
        if( friendly ) {
            return FindTarget_FavorStructure();
        }
        return world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_ResourceHolder>( position2D, FindTargetFunc<DEObject_ResourceHolder> );
    }
}
