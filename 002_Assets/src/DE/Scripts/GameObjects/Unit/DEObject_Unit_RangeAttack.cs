using UnityEngine;

/// <summary>
/// A unit that attacks from a distance: it takes its place in a firing line, then fires on each "do" frame of its attack.
/// </summary>
public abstract class DEObject_Unit_RangeAttack : DEObject_Unit {

    protected DEObject_Unit_RangeAttack() {
        _isRangedAttackUnit = true;
    }

    protected void ConfigureStates_RangeAttack( UnitState_Idle.FindTargetFunc findTarget, UnitState_Pursue_Distance pursue ) {
        stateMachine.Add( StateId.Idle, new UnitState_Idle( this, findTarget ) );
        AddCommonStates();
        stateMachine.Add( StateId.IdleSheltered, new UnitState_IdleSheltered( this, FindTarget_ClosestEnemyUnit ) );
        stateMachine.Add( StateId.Pursue, pursue );
        stateMachine.Add( StateId.Attack, new UnitState_DistanceAttackFormation( this ) );
        stateMachine.Add( StateId.EffectiveAttack, new UnitState_Attack_Distance( this ) );
    }

    /// <summary>
    /// Fires a shot at the target.
    /// </summary>
    public virtual void DoFire() {
        DEObject_Projectile_Shot shot = new DEObject_Projectile_Shot();
        shot.owner = this;
        shot.target = targetObject;
        shot.damageCaused = spreadsheet.damagePerAttack;
        shot.isFromAttackingFaction = !friendly;
        shot.SetPosition( position3D + new Vector3( 0, 0, 0.4f ) );
        world.AddObject( shot );
    }
}
