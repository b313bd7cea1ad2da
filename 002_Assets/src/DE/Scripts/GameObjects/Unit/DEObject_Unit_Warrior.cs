/// <summary>
/// The close combat fighter: goes for enemy units first, then for structures.
/// </summary>
public class DEObject_Unit_Warrior : DEObject_Unit {

    public DEObject_Unit_Warrior() {
        stateMachine.Add( StateId.Idle, new UnitState_Idle( this, FindTarget_FavorUnitThenStructure ) );
        AddCommonStates();
        stateMachine.Add( StateId.IdleSheltered, new UnitState_IdleSheltered( this, FindTarget_ClosestEnemyUnit ) );
        stateMachine.Add( StateId.Pursue, new UnitState_Pursue_Melee( this ) );
        stateMachine.Add( StateId.Attack, new UnitState_Attack_Melee( this ) );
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
