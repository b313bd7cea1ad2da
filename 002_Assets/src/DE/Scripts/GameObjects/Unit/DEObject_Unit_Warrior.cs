/// <summary>
/// The close combat fighter: goes for enemy units first, then for structures.
/// </summary>
public class DEObject_Unit_Warrior : DEObject_Unit {

    public DEObject_Unit_Warrior() {
        stateMachine.Add( StateId.Idle, new UnitState_Idle( this, FindTarget_FavorUnitThenStructure ) );
        stateMachine.Add( StateId.Idle_WithDelay, new UnitState_IdleWithDelay( this ) );
        stateMachine.Add( StateId.IdleMove, new UnitState_IdleMove( this ) );
        stateMachine.Add( StateId.IdleSheltered, new UnitState_IdleSheltered( this, FindTarget_ClosestEnemyUnit ) );
        stateMachine.Add( StateId.Pursue, new UnitState_Pursue_Melee( this ) );
        stateMachine.Add( StateId.Attack, new UnitState_Attack_Melee( this ) );
        stateMachine.Add( StateId.Knockback, new UnitState_Knockback( this ) );
        stateMachine.Add( StateId.Dead, new UnitState_Die( this ) );
        stateMachine.Add( StateId.Retreat, new UnitState_Retreat( this ) );
        stateMachine.Add( StateId.DeployWin, new UnitState_DeployWin( this ) );
        stateMachine.Add( StateId.DeployLose, new UnitState_DeployLose( this ) );
        SetState( StateId.Idle );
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
