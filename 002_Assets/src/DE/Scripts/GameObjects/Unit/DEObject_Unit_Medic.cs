/// <summary>
/// Follows the units of its own side and heals them.
/// </summary>
public class DEObject_Unit_Medic : DEObject_Unit {

    public DEObject_Unit_Medic() {
        stateMachine.Add( StateId.Idle, new UnitState_Idle( this, FindTargetFunc_ClosestSameTeamUnit ) );
        AddCommonStates();
        stateMachine.Add( StateId.IdleSheltered, new UnitState_IdleSheltered( this, FindTargetFunc_ClosestSameTeamUnit ) );
        stateMachine.Add( StateId.Pursue, new UnitState_Pursue_Medic( this ) );
        stateMachine.Add( StateId.Attack, new UnitState_Medic_Heal( this ) );
        SetState( StateId.Idle );
    }

    public override string objectTypeId {
        get {
            return "medic";
        }
    }

    public static string spreadsheetName {
        get {
            return "Spreadsheets/Units/Medic";
        }
    }

    /// <summary>
    /// The closest wounded unit of the medic's side, or the closest one of its side when none is wounded.
    /// </summary>
    public DEObject FindTargetFunc_ClosestSameTeamUnit() {
        DEObject obj = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_Unit>( position2D, ( DEObject o ) => {
            return IsSameTeamUnit( o ) && !o.IsHealthFull();
        } );
        if( obj == null ) {
            obj = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_Unit>( position2D, IsSameTeamUnit );
        }
        return obj;
    }

    bool IsSameTeamUnit( DEObject o ) {
        DEObject_Unit unit = o as DEObject_Unit;
        return unit != null && unit != this && !( unit is DEObject_Unit_NPC ) && !( unit is DEObject_Unit_Medic ) && unit.friendly == friendly && unit.hitPoints > 0;
    }
}
