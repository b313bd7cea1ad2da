/// <summary>
/// The close combat demolisher: an attacker goes for the defences (defensive structures and defending units) first.
/// </summary>
public class DEObject_Unit_Wrecker : DEObject_Unit {

    public DEObject_Unit_Wrecker() {
        stateMachine.Add( StateId.Idle, new UnitState_Idle( this, FindTarget_Wrecker, FindTarget_FavorStructure ) );
        AddCommonStates();
        stateMachine.Add( StateId.IdleSheltered, new UnitState_IdleSheltered( this, FindTarget_ClosestEnemyUnit ) );
        stateMachine.Add( StateId.Pursue, new UnitState_Pursue_Melee( this ) );
        stateMachine.Add( StateId.Attack, new UnitState_Attack_Melee( this ) );
        SetState( StateId.Idle );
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
