/// <summary>
/// The long range shooter: picks off enemy units first, and looks again for a better target while on its way.
/// </summary>
public class DEObject_Unit_Sniper : DEObject_Unit_RangeAttack {

    public DEObject_Unit_Sniper() {
        ConfigureStates_RangeAttack( FindTarget_Sniper, new UnitState_Pursue_Distance_Sniper( this ) );
        SetState( StateId.Idle );
    }

    public override string objectTypeId {
        get {
            return "sniper";
        }
    }

    public static string spreadsheetName {
        get {
            return "Spreadsheets/Units/Sniper";
        }
    }

    public DEObject FindTarget_Sniper() {
        return FindTarget_FavorUnitThenStructure();
    }
}
