using System.Collections.Generic;

/// <summary>
/// The demolition expert: runs to a structure, plants a C4 bomb on it and takes cover back along its path.
/// After that it fights on as a soldier.
/// </summary>
public class DEObject_Unit_DemExp : DEObject_Unit_RangeAttack {
    /// <summary>
    /// The path to the bomb's target, reversed: the way back to cover.
    /// </summary>
    public List<Waypoint> coverPath;

    public DEObject_Unit_DemExp() {
        stateMachine.Add( StateId.Idle, new UnitState_Idle( this, FindTarget_FavorStructure ) );
        AddCommonStates();
        stateMachine.Add( StateId.IdleSheltered, new UnitState_IdleSheltered( this, FindTarget_ClosestEnemyUnit ) );
        stateMachine.Add( StateId.Pursue, new UnitState_Pursue_Melee_DemExp( this ) );
        stateMachine.Add( StateId.TakeCover, new UnitState_DemExp_TakeCover( this ) );
        SetState( StateId.Idle );
    }

    public override string objectTypeId {
        get {
            return "demexp";
        }
    }

    public static string spreadsheetName {
        get {
            return "Spreadsheets/Units/DemExp";
        }
    }

    /// <summary>
    /// The bomb is planted: from now on the unit pursues and shoots like a soldier.
    /// </summary>
    public void ConfigureStates_SoldierMode() {
        ConfigureStates_RangeAttack( FindTarget_FavorStructure, new UnitState_Pursue_Distance( this ) );
    }
}
