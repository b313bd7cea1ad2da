/// <summary>
/// The builder that a Hutch sends out: walks to a structure being upgraded and hammers at it, and goes back home
/// to its Hutch when there is nothing left to build or when the town is attacked.
/// </summary>
public class DEObject_Unit_NPC_Builder : DEObject_Unit_NPC {

    public DEObject_Unit_NPC_Builder() {
        stateMachine.Add( StateId.Idle, new UnitState_Builder_Idle( this ) );
        stateMachine.Add( StateId.Pursue, new UnitState_Builder_Pursue( this ) );
        stateMachine.Add( StateId.IdleMove, new UnitState_Builder_IdleMove( this ) );
        stateMachine.Add( StateId.Build, new UnitState_Builder_Build( this ) );
        stateMachine.Add( StateId.Knockback, new UnitState_Knockback( this ) );
        stateMachine.Add( StateId.Dead, new UnitState_Die( this ) );
        SetState( StateId.Idle );
    }

    public override string objectTypeId {
        get {
            return "builder";
        }
    }

    public static string spreadsheetName {
        get {
            return "Spreadsheets/Units/Builder";
        }
    }
}
