/*
 * Defines the shared behaviour of every battle unit: a state machine drives it each frame, and
 * each subclass picks its idle state and target finders. The constructor builds a collision circle
 * from the spreadsheet radius and starts at full hit points, and subclasses then fill the state
 * machine with AddMeleeStates or AddCommonStates. Update runs the base update, then the sprite
 * animation, then the current state, then the height correction and the new-target effect. The
 * target finders and filters are passed to the world's closest-object search, and the unit's side
 * decides which objects count. Damage can be passed on to a sheltering house, and deaths are
 * recorded in the world's battle summary.
 */
using UnityEngine;
using System.IO;
using Priralin;

public abstract class DEObject_Unit : DEObject {
    public bool friendly;
    public DEObject_UnitStorage house;
    public DEObject targetObject;

    // for showing the crosshairs effect on a new target
    DEObject lastKnownTarget;

    /// <summary>
    /// Cached player that belongs to the level stored in _animPlayerLevel. Always read it through
    /// animPlayer so that a level change rebuilds it.
    /// </summary>
    public SpriteAnimPlayer _animPlayer;
    /// <summary>
    /// -1 never equals a real level, so the first read of animPlayer always creates the player.
    /// </summary>
    int _animPlayerLevel = -1;
    public bool shouldFadeOut;

    protected bool _isRangedAttackUnit;

    public Vector2 lastHitDirection;

    SimpleStateMachine<StateId, UnitState> _stateMachine;

    /// <summary>
    /// Stays -1 until assigned. RegisterKilledUnit treats a negative value on an attacking unit as
    /// an error.
    /// </summary>
    public int houseId = -1;

    public DEObject_Unit() {
        _stateMachine = new SimpleStateMachine<StateId, UnitState>();
        // spreadsheet is read inside the constructor, so it has to resolve for the concrete type
        // at this point.
        float rad = spreadsheet.collisionRadius;
        shape = new FShape_Circle( rad );
        hitPoints = CalcMaxHitPoints();
    }

    // The states every fighting unit has alike; each unit adds its own idle, shelter, pursue and attack states.
    protected void AddCommonStates() {
        stateMachine.Add( StateId.Idle_WithDelay, new UnitState_IdleWithDelay( this ) );
        stateMachine.Add( StateId.IdleMove, new UnitState_IdleMove( this ) );
        stateMachine.Add( StateId.Knockback, new UnitState_Knockback( this ) );
        stateMachine.Add( StateId.Dead, new UnitState_Die( this ) );
        stateMachine.Add( StateId.Retreat, new UnitState_Retreat( this ) );
        stateMachine.Add( StateId.DeployWin, new UnitState_DeployWin( this ) );
        stateMachine.Add( StateId.DeployLose, new UnitState_DeployLose( this ) );
    }

    /// <summary>
    /// The states of a close combat unit, idle with its own way of finding targets.
    /// </summary>
    protected void AddMeleeStates( UnitState_Idle idle ) {
        stateMachine.Add( StateId.Idle, idle );
        AddCommonStates();
        stateMachine.Add( StateId.IdleSheltered, new UnitState_IdleSheltered( this, FindTarget_ClosestEnemyUnit ) );
        stateMachine.Add( StateId.Pursue, new UnitState_Pursue_Melee( this ) );
        stateMachine.Add( StateId.Attack, new UnitState_Attack_Melee( this ) );
        // Idle has to be registered before this call, which is why it is added first.
        SetState( StateId.Idle );
    }

    public bool isRangedAttackUnit {
        get {
            return _isRangedAttackUnit;
        }
    }

    /// <summary>
    /// Rebuilds the player whenever the unit's level has changed since it was created, so a new
    /// level gets its own atlas and sprite prefix. The old player's animation name, facing, looping
    /// flag and frame are copied over, so the animation carries on without a jump. Facing.None
    /// means the animation has no facing, so the overload without a facing is used.
    /// </summary>
    public SpriteAnimPlayer animPlayer {
        get {
            if( _animPlayer != null && level == _animPlayerLevel ) {
                return _animPlayer;
            }

            string animName = null;
            int frameNum = -1;
            Facing frameFacing = Facing.None;
            bool isLooping = false;

            if( _animPlayer != null ) {
                animName = _animPlayer.currentAnimName;
                frameNum = _animPlayer.GetCurrentFrameNumber();
                frameFacing = _animPlayer.currentAnimFacing;
                isLooping = _animPlayer.isAnimLooping;
            }

            _animPlayer = SpriteAnimPlayer.Create( spreadsheet.atlasPath, spreadsheet.spritePrefix );
            _animPlayerLevel = level;

            if( animName != null ) {
                if( frameFacing != Facing.None ) {
                    _animPlayer.SetAnim( animName, frameFacing, isLooping );
                } else {
                    _animPlayer.SetAnim( animName, isLooping );
                }
                _animPlayer.SetFrameNumber( frameNum );
            }

            return _animPlayer;
        }
    }

    public SimpleStateMachine<StateId, UnitState> stateMachine {
        get {
            return _stateMachine;
        }
    }

    public override bool isSavedWithGameState {
        get {
            return false;
        }
    }

    /// <summary>
    /// A circle of radius r gives a square of side 2r at position2D. Any other shape falls back to
    /// a 1x1 rect.
    /// </summary>
    public override FShape_Rect outerBounds {
        get {
            FShape_Circle circle = shape as FShape_Circle;
            if( circle != null ) {
                return new FShape_Rect( position2D, new Vector2( circle.radius * 2, circle.radius * 2 ) );
            }
            DEDebug.LogError( "Not possible to convert bounding shape of unit. Returning default value." );
            return new FShape_Rect( position2D, Vector2.one );
        }
    }

    public override void AlignToGrid() {
        Vector2 newPos = position2D;
        newPos.x = DE.Round( newPos.x + 0.5f ) - 0.5f;
        newPos.y = DE.Round( newPos.y + 0.5f ) - 0.5f;
    }

    public void GoToNewIdlePosition() {
        Vector3 newIdlePosition;
        if( UnitState_IdleMove.SelectNewIdleTargetPosition( this, out newIdlePosition ) ) {
            SetPosition( newIdlePosition );
        } else {
            DEDebug.LogError( "Unable to go to target location" );
        }
    }

    /// <summary>
    /// The state update runs after the animation update, so a state change shows its new animation
    /// only on the next frame.
    /// </summary>
    public override void Update() {
        base.Update();
        animPlayer.Update( this );
        stateMachine.Update();

        VerticalPositionHack();
        Update_CrossHairEffect();
    }

    /// <summary>
    /// The effect fires only when the target changes to a different non-null object. A null target
    /// leaves lastKnownTarget as it is, so taking back the same target later does not show the
    /// effect again.
    /// </summary>
    protected virtual void Update_CrossHairEffect() {
        if( lastKnownTarget != targetObject && targetObject != null ) {
            // remember old reference
            lastKnownTarget = targetObject;

            // show effect of crosshairs on new target
            RenderObjectManager.CreateUISystemEffect( "target_object_effect", targetObject );
        }
    }

    /// <summary>
    /// Puts the unit back on the ground when it is raised but has no house, or when its house is
    /// destroyed. Dead and Knockback keep their own height, because those states move the unit
    /// vertically themselves.
    /// </summary>
    protected virtual void VerticalPositionHack() {
        if( ( _verticalPos > 0 && house == null ) || ( house != null && house.hitPoints <= 0 ) ) {
            if( stateMachine.currentStateId != StateId.Dead && 
                stateMachine.currentStateId != StateId.Knockback ) {
                _verticalPos = 0f;
            }
        }
    }

    public bool SetState( StateId s ) {
        return stateMachine.SetState( s );
    }

    /// <summary>
    /// Accepts a living, targetable T that is neither a wall nor a unit on the same side.
    /// Structures pass the side check because only units carry the friendly flag.
    /// </summary>
    public bool FindTargetFunc<T>( DEObject o ) where T : DEObject {
        T t = o as T;
        if( t == null || !t.isTargetable || o is DEObject_Wall ) {
            return false;
        }
        DEObject_Unit unit = o as DEObject_Unit;
        if( unit != null && unit.friendly == friendly ) {
            return false;
        }
        return t.hitPoints > 0;
    }

    /// <summary>
    /// Accepts living friendly units that are not NPCs, and living defensive structures that are
    /// not walls. Everything else is rejected.
    /// </summary>
    public bool FindTargetFuncFavorDefensiveStructure( DEObject o ) {
        if( !o.isTargetable ) {
            return false;
        }
        DEObject_Unit unit = o as DEObject_Unit;
        if( unit != null && !( unit is DEObject_Unit_NPC ) ) {
            return unit.friendly && unit.hitPoints > 0;
        }
        DEObject_Structure structure = o as DEObject_Structure;
        if( structure != null && !( structure is DEObject_Wall ) ) {
            return structure.hitPoints > 0 && structure.isDefensive;
        }
        return false;
    }

    /// <summary>
    /// An attacking (non-friendly) unit goes for the closest valid object of any kind, structures
    /// included. A friendly unit only looks at living enemy units.
    /// </summary>
    public DEObject FindTarget_FavorStructure() {
        DEObject obj = null;
        if( !friendly ) {
            obj = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject>( position2D, FindTargetFunc<DEObject> );
        } else {
            obj = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_Unit>( position2D, ( DEObject o ) => {
                DEObject_Unit unit = o as DEObject_Unit;
                return ( unit != null && !unit.friendly && unit.hitPoints > 0 );
            } );
        }
        return obj;
    }

    /// <summary>
    /// Looks at living units of the other side first. Only when none is found does it fall back to
    /// FindTarget_FavorStructure.
    /// </summary>
    public DEObject FindTarget_FavorUnitThenStructure() {
        DEObject obj = null;
        obj = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_Unit>( position2D, ( DEObject o ) => {
            DEObject_Unit unit = o as DEObject_Unit;
            return ( unit != null && unit.friendly != friendly && unit.hitPoints > 0 );
        } );
        if( obj == null ) {
            obj = FindTarget_FavorStructure();
        }
        return obj;
    }

    /// <summary>
    /// Matches only non-friendly units, whatever side this unit is on.
    /// </summary>
    public DEObject FindTarget_ClosestEnemyUnit() {
        DEObject obj = null;
        obj = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_Unit>( position2D, delegate( DEObject o ) {
            DEObject_Unit unit = o as DEObject_Unit;
            return ( unit != null && !unit.friendly && unit.hitPoints > 0 && unit.isTargetable );
        } );
        return obj;
    }

    /// <summary>
    /// While sheltered in a house that protects its units, the house takes all the damage. In that
    /// case lastHitDirection is not updated.
    /// </summary>
    public override void TakeHit( float points, Vector2 hitDirection, DEObject attacker ) {
        if( IsSheltered() && house != null && house.spreadsheet.protectShelteredUnits ) {
            house.TakeHit( points, hitDirection, attacker );
            return;
        }
        base.TakeHit( points, hitDirection, attacker );
        lastHitDirection = hitDirection;
    }

    /// <summary>
    /// Barracks never count as shelter. Otherwise the unit is sheltered when its house is alive and
    /// it stands within about 0.707 of its idle spot (squared distance under 0.5). For example,
    /// being 0.6 away in x and 0.3 in y gives 0.45, which counts as sheltered.
    /// </summary>
    public bool IsSheltered() {
        if( house is DEObject_Barracks ) {
            return false;
        }
        if( house != null && house.hitPoints > 0 ) {
            Vector2 relativeIdlePosition = ( Vector2 )( house.position3D + house.SelectRelativeIdlePositionForUnit( this ) );
            float dist = ( position2D - relativeIdlePosition ).sqrMagnitude;
            return dist < 0.5f;
        }
        return false;
    }

    /// <summary>
    /// Only ranged units get the shelter bonus. For example, range 5 becomes 6.5 when sheltered,
    /// while a melee unit always keeps its spreadsheet range.
    /// </summary>
    public virtual float ComputeAttackRange() {
        if( isRangedAttackUnit ) {
            float range = spreadsheet.attackRange;
            if( IsSheltered() ) {
                range += 1.5f;
            }
            return range;
        }
        return spreadsheet.attackRange;
    }

    /// <summary>
    /// A killed attacker goes into the summary only if it has a houseId. A killed defender with a
    /// house must have a matching housed entry, and without one it returns before its death
    /// position is recorded. A defender with no house still has its position recorded.
    /// </summary>
    public void RegisterKilledUnit() {
        if( !friendly ) {
            if( this.houseId < 0 ) {
                DEDebug.LogError( "Killed attacking unit does not have a houseId!" );
                return;
            }

            world.battleSummary.AddKilledAttackingHousedUnit( HousedUnit.FromUnit( this ) );
        } else {
            if( house != null ) {
                HousedUnit housedUnit = house.GetHousedUnit( this );
                if( housedUnit == null ) {
                    DEDebug.LogWarning( "Unit with a house doesn't have a housed unit" );
                    return;
                } else {
                    world.battleSummary.AddKilledDefendingHousedUnit( housedUnit );
                }
            }
            world.battleSummary.AddKilledUnitPosition( position2D );
        }
    }
    
    public override void PopulateInfoGrid( PopulateInfoGridDelegate addContentLine, bool forUpgrade ) {
        bool addedWeapons = false;
        if( spreadsheet.weaponTextId != null ) {
            addContentLine( UIText.Get( "weapon" ), () => {
                return "#FFFF00FF" + UIText.Get( spreadsheet.weaponTextId );
            }, false );
            addedWeapons = true;
        }
        if( spreadsheet.weaponSecondaryTextId != null ) {
            addContentLine( UIText.Get( "weapon_secondary" ), () => {
                return "#FFFF00FF" + UIText.Get( spreadsheet.weaponSecondaryTextId );
            }, false );
            addedWeapons = true;
        }
        if( addedWeapons ) {
            // A null line with true adds a separator, and only when at least one weapon line was
            // shown.
            addContentLine( null, null, true );
        }

        base.PopulateInfoGrid( addContentLine, forUpgrade );
        
        if( forUpgrade ) {
            // damage per second
            int curDam = spreadsheet.damagePerAttack;
            // Raises the level for a moment so that spreadsheet gives the next level's damage,
            // then restores it. The two reads have to stay between these two lines.
            level += 1;
            int nextDam = spreadsheet.damagePerAttack;
            level -= 1;
            addContentLine( UIText.Get( "damage_per_second" ), DEObject.UpgradeDeltaDelegate( curDam, nextDam ), false );
        } else {
            addContentLine( UIText.Get( "damage_per_second" ), () => {
                return spreadsheet.damagePerAttack.ToString();
            }, false );
        }
        addContentLine( null, null, true );
    }
}
