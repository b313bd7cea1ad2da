/*
 * Per-unit behaviour states that run on each DEObject_Unit's state machine. Every state reads and
 * changes its owner unit (position, target, animation, hit points) once per Update and switches
 * state by calling SetState, which forwards to owner.stateMachine. Most Update methods first send
 * a unit with no hit points left to Dead, then chase a target, walk a waypoint list or count
 * update ticks; timers assume 60 ticks per second. Attack-like states act only on the first tick
 * that shows a new animation frame tagged "do", which they track in lastFrame. OnStart resets
 * per-entry fields because a state object is reused across entries, and several OnStart methods
 * read owner.targetObject, so a target must be set before entering them.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Priralin;

/// <summary>
/// Base for every unit state: keeps the owning unit and routes transitions through that unit's
/// state machine.
/// </summary>
public class UnitState : SimpleStateMachineState<StateId>
{
    /// <summary>
    /// The unit this state drives; all subclasses read and write unit data through it.
    /// </summary>
    protected DEObject_Unit owner;

    public UnitState(DEObject_Unit owner)
    {
        this.owner = owner;
        // A null owner is only logged, not rejected, so a state built with null fails at its first
        // use of owner.
        if (owner == null)
        {
            DEDebug.LogError("owner is null");
        }
    }

    /// <summary>
    /// Virtual so subclasses can intercept transitions; returns whatever the owner's state machine
    /// reports for the switch.
    /// </summary>
    protected virtual bool SetState(StateId stateId)
    {
        return owner.stateMachine.SetState(stateId);
    }
}

/// <summary>
/// Shared base for the ranged, melee and heal states; it adds a per-entry counter used to give up
/// on long wall attacks.
/// </summary>
public abstract class UnitState_Attack : UnitState
{
    /// <summary>
    /// Update ticks spent on a wall target since this state was entered; reset in OnStart.
    /// </summary>
    protected int breakFromWallAttackCycles;

    public UnitState_Attack(DEObject_Unit owner) : base(owner)
    {
    }

    public override void OnStart(StateId previousState)
    {
        base.OnStart(previousState);
        // Reset on every entry, so a unit that comes back to the same wall gets a full new window.
        breakFromWallAttackCycles = 0;
    }

    /// <summary>
    /// Subclasses call this once per in-range Update. The count first exceeds 60 on the 61st tick;
    /// from then on the unit leaves for Idle on the first tick its animation is on its last frame,
    /// so the current swing finishes first.
    /// </summary>
    protected void UpdateBreakFromWallAttack()
    {
        // Special hack to break from attacking a wall after a while
        if (owner.targetObject is DEObject_Wall)
        {
            breakFromWallAttackCycles++;

            if (breakFromWallAttackCycles > 60)
            {
                // We've been attacking this wall for more than a second
                if (owner.animPlayer.GetCurrentFrameNumber() == owner.animPlayer.GetCurrentAnimTotalFrames() - 1)
                {
                    // We're at the end of the animation loop, so we give up
                    SetState(StateId.Idle);
                }
            }
        }
    }
}

/// <summary>
/// Ranged attack: plays "attack" toward the target and fires through the owner's DoFire on tagged
/// frames, dropping to Idle when the target dies or leaves range.
/// </summary>
public class UnitState_Attack_Distance : UnitState_Attack
{
    /// <summary>
    /// Animation frame seen on the previous Update; comparing against it makes a frame held for
    /// several ticks fire only once.
    /// </summary>
    private UISprite lastFrame;

    public UnitState_Attack_Distance(DEObject_Unit owner) : base(owner)
    {
    }

    /// <summary>
    /// The firing logic lives on DEObject_Unit_RangeAttack; an owner of any other type only logs an
    /// error and nothing is fired.
    /// </summary>
    protected void DoFire()
    {
        DEObject_Unit_RangeAttack rangedUnit = owner as DEObject_Unit_RangeAttack;
        if (rangedUnit != null)
        {
            rangedUnit.DoFire();
        }
        else
        {
            DEDebug.LogError("Unable to cast owner to DEObject_Unit_RangeAttack");
        }
    }

    public override void OnStart(StateId previousState)
    {
        base.OnStart(previousState);
        // Cleared so the first frame after entry counts as new and can fire if it is tagged.
        lastFrame = null;
        // Needs a non-null targetObject on entry; the offset to it chooses the animation's facing.
        owner.animPlayer.SetAnim("attack", owner.targetObject.position2D - owner.position2D);
    }

    public override void Update()
    {        
        if (owner.hitPoints <= 0)
        {
            SetState(StateId.Dead);
            return;
        }
        {
            if (owner.targetObject == null || owner.targetObject.hitPoints <= 0)
            {
                // With attackBreakLoopWait set, the unit keeps playing until the animation wraps
                // to frame 0, so the loop is not cut mid-cycle; otherwise it goes Idle at once.
                if (owner.spreadsheet.attackBreakLoopWait == false || owner.animPlayer.GetCurrentFrameNumber() == 0)
                {
                    SetState(StateId.Idle);
                }
            }
            else
            {
                // Range is measured to the nearest point of the target's shape, not its centre, so
                // large targets can be hit from their edge. Squared lengths are compared to avoid
                // a square root: a range of 2 gives a limit of 2.1² = 4.41.
                float attackRange = owner.ComputeAttackRange() + 0.1f;
                Vector2 distanceFromMe = owner.targetObject.shape.ClosestPoint(owner.position2D) - owner.position2D;
                if (distanceFromMe.sqrMagnitude > attackRange * attackRange)
                {
                    SetState(StateId.Idle);
                }
                else
                {
                    UISprite currentFrame = owner.animPlayer.GetCurrentFrame();
                    if (lastFrame != currentFrame)
                    {
                        // Null tags means the frame carries no events.
                        if (currentFrame.tags != null && currentFrame.tags.Contains("do"))
                        {
                            DoFire();
                        }
                    }
                    // Stored on every tick, tagged or not, so the next frame change is detected.
                    lastFrame = currentFrame;

                    owner.animPlayer.UpdateFacing(owner.targetObject.position2D - owner.position2D);

                    UpdateBreakFromWallAttack();
                }
            }
        }
    }
}
/// <summary>
/// Melee attack: uses the same range and frame-tag logic as the ranged state, but a tagged frame
/// applies spreadsheet damagePerAttack directly through the target's TakeHit, passing the direction
/// from attacker to target.
/// </summary>
public class UnitState_Attack_Melee : UnitState_Attack
{
    private UISprite lastFrame;

    public UnitState_Attack_Melee(DEObject_Unit owner) : base(owner)
    {
    }

    public override void OnStart(StateId previousState)
    {
        base.OnStart(previousState);
        lastFrame = null;
        owner.animPlayer.SetAnim("attack", owner.targetObject.position2D - owner.position2D);
    }

    public override void Update()
    {
        if (owner.hitPoints <= 0)
        {
            SetState(StateId.Dead);
            return;
        }
        if (owner.targetObject == null || owner.targetObject.hitPoints <= 0)
        {
            // Unlike the ranged state, the melee unit always waits for the animation to return to
            // frame 0 before going Idle after its target is gone.
            if (owner.animPlayer.GetCurrentFrameNumber() == 0)
            {
                SetState(StateId.Idle);
            }
        }
        else
        {
            float attackRange = owner.ComputeAttackRange() + 0.1f;
            Vector2 distanceFromMe = (owner.targetObject.shape.ClosestPoint(owner.position2D) - owner.position2D);
            if (distanceFromMe.sqrMagnitude > attackRange * attackRange)
            {
                SetState(StateId.Idle);
            }
            else
            {
                UISprite currentFrame = owner.animPlayer.GetCurrentFrame();
                if (lastFrame != currentFrame)
                {
                    string currentTags = owner.animPlayer.GetCurrentFrame().tags;
                    if (currentTags != null && currentTags.Contains("do"))
                    {
                        int damage = owner.spreadsheet.damagePerAttack;
                        owner.targetObject.TakeHit(damage, owner.targetObject.position2D - owner.position2D, owner);
                    }
                }
                lastFrame = currentFrame;
                // Faces along the vector to the target's closest point rather than to its centre.
                owner.animPlayer.UpdateFacing(distanceFromMe);

                UpdateBreakFromWallAttack();
            }
        }
    }
}
/// <summary>
/// Builder working on an upgrading structure: plays "build" toward the site and leaves for Pursue
/// when the site is no longer valid or a battle starts, or for IdleMove after about 100 ticks.
/// </summary>
public class UnitState_Builder_Build : UnitState
{
    private int updateCount;

    public UnitState_Builder_Build(DEObject_Unit owner) : base(owner)
    {
    }

    public override void OnStart(StateId previousState)
    {
        // SetAnim reports false when the animation is missing, so builders without a "build"
        // animation fall back to "attack".
        if (!owner.animPlayer.SetAnim("build", owner.targetObject.position2D - owner.position2D))
        {
            owner.animPlayer.SetAnim("attack", owner.targetObject.position2D - owner.position2D);
        }
        updateCount = 0;
    }

    public override void Update()
    {
        if (owner.hitPoints <= 0)
        {
            SetState(StateId.Dead);
            return;
        }
        {
            DEObject_Structure structure = owner.targetObject as DEObject_Structure;
            if (structure == null || !structure.upgrading || structure.hitPoints <= 0)
            {
                // Clearing the target makes Pursue's OnStart search for a new site.
                owner.targetObject = null;
                SetState(StateId.Pursue);
            }
            else
            {
                // In battle mode with attackers present, Pursue's OnStart redirects the builder to
                // its house.
                if (owner.world.battleMode && owner.world.HasAttackingUnits())
                {
                    SetState(StateId.Pursue);
                }
                else
                {
                    // Post-increment: the test sees the old value, so it first passes when the old
                    // count is 101, which is the 102nd Update since entry.
                    if(updateCount++>100)
                    {
                        SetState(StateId.IdleMove);
                    }
                    Vector2 distanceFromTarget = owner.targetObject.position2D - owner.position2D;
                    owner.animPlayer.UpdateFacing(distanceFromTarget);
                }
            }
        }
    }
}
/// <summary>
/// Builder idle: sets the idle animation and moves to Pursue on its first Update, so it lasts a
/// single tick.
/// </summary>
public class UnitState_Builder_Idle : UnitState
{
    public UnitState_Builder_Idle(DEObject_Unit owner) : base(owner)
    {
    }

    public override void OnStart(StateId previousState)
    {
        owner.animPlayer.SetAnim("idle");
    }

    public override void Update()
    {
        SetState(StateId.Pursue);
    }
}
/// <summary>
/// Builder wander: picks a point on the edge of the target's bounding rectangle, walks there in
/// straight steps, then returns to Build.
/// </summary>
public class UnitState_Builder_IdleMove : UnitState
{
    /// <summary>
    /// The position the builder will move to.
    /// </summary>
    private Vector2 targetPosition;

    public UnitState_Builder_IdleMove(DEObject_Unit owner) : base(owner)
    {
    }

    public override void OnStart(StateId previousState)
    {
        // On failure the out parameter leaves targetPosition at the owner's own position, so the
        // next Update is already within reach and switches to Build.
        if (SelectNewIdleTargetPosition(owner, out targetPosition))
        {
            Vector2 relativePos = (targetPosition - owner.position2D);
            owner.animPlayer.SetAnim("move", relativePos);
        }
        else
        {
            DEDebug.LogError("Unable to find target position for builder.");
        }
    }

    /// <summary>
    /// Select a position to idle to.
    /// </summary>
    /// <param name="owner">The builder.</param>
    /// <param name="pos">The selected position.</param>
    /// <returns>True if a position was found.</returns>
    public static bool SelectNewIdleTargetPosition(DEObject_Unit owner, out Vector2 pos)
    {
        if (owner.targetObject != null)
        {
            // We work clockwise around the construction site, out of the way of the player area.
            FShape_Rect boundingRect = FShape_Rect.CreateBoundingRect(owner.targetObject.shape);
            boundingRect.size = boundingRect.size * 0.95f;
            // A value from the world's random generator chooses where along the clockwise edge the
            // point falls.
            pos = boundingRect.ClockwiseEdgePosition(owner.world.random.next);
            return true;
        }
        else
        {
            pos = owner.position2D;
            return false;
        }
    }

    public override void Update()
    {
        if (owner.hitPoints <= 0)
        {
            SetState(StateId.Dead);
            return;
        }
        {
            // Move towards target position
            float movementPerCycle = owner.spreadsheet.movementPerCycle;

            Vector2 distanceToTarget = targetPosition - owner.position2D;
            // The squared distance is compared with an unsquared movementPerCycle × 1.1: with
            // movementPerCycle 0.05 the limit is 0.055, so the builder stops within about 0.23
            // units.
            if (distanceToTarget.sqrMagnitude <= movementPerCycle * 1.1f)
            {
                // Close to target position, so consider ourselves idle
                SetState(StateId.Build);
            }
            else
            {
                // Normalize and apply movementPerCycle to get the distance to move
                distanceToTarget = DEMath.MakeLength(distanceToTarget, owner.spreadsheet.movementPerCycle);
                owner.SetPosition(owner.position2D + distanceToTarget);

                owner.animPlayer.UpdateFacing(targetPosition - owner.position2D);
            }
        }
    }
}
/// <summary>
/// Builder pursue: targets an upgrading structure that no other builder is headed for, falling back
/// to its house, and follows an A* waypoint path there. On arrival it hands over to IdleMove, or
/// leaves the map if the destination was the house.
/// </summary>
public class UnitState_Builder_Pursue : UnitState
{
    /// <summary>
    /// Path built in OnStart and consumed from the front as each point is reached; cleared in
    /// OnEnd.
    /// </summary>
    private List<Waypoint> wayPoints;

    public UnitState_Builder_Pursue(DEObject_Unit owner) : base(owner)
    {
    }

    /// <summary>
    /// Returns the closest upgrading structure that no builder is already targeting, otherwise the
    /// owner's house, which may itself be null.
    /// </summary>
    private DEObject_Structure FindTarget()
    {
        // Find the nearest structure one which is upgrading.
        DEObject_Structure structure = owner.world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_Structure>(
                owner.position2D,
                (DEObject o) =>
                {
                    DEObject_Structure str = o as DEObject_Structure;
                    if (str == null || !str.upgrading)
                    {
                        return false;
                    }

                    // Check there is not another builder heading for the same target
                    const int expectedBuilderCount = 4;
                    // The builder list is fetched inside the predicate, so it is fetched again for
                    // each candidate structure. The loop stops at the end of the array or at its
                    // first null slot.
                    DEObject_Unit_NPC_Builder[] builders = owner.world.GetObjects<DEObject_Unit_NPC_Builder>(null, expectedBuilderCount);
                    for (int i = 0; builders != null && i < builders.Length && builders[i] != null; ++i)
                    {
                        if (builders[i].targetObject == str)
                        {
                            return false;
                        }
                    }

                    return true;
                });

        if (structure == null)
        {
            structure = owner.house;
        }

        return structure;
    }

    public override void OnStart(StateId previousState)
    {
        // Set our target
        if (owner.targetObject == null)
        {
            // Searches only when no target is carried over, so a target set before entry is kept.
            owner.targetObject = FindTarget();
        }

        if (owner.world.battleMode && owner.world.HasAttackingUnits())
        {
            // Battle time, so go back home
            owner.targetObject = owner.house;
        }
        else if(owner.targetObject != null && owner.world.updateCount <= 1)
        {
            owner.SetPosition(owner.targetObject.position2D);
            SetState(StateId.Build);
            return;
        }
      
        // Pick a path
        wayPoints = AStarSolver.FindWaypoints_Attack(owner.world.navigationGrid, owner.position2D, owner.targetObject.position2D, true, true, true);

        Vector2 relativePos = (wayPoints[0].GetPosition() - owner.position2D);
        owner.animPlayer.SetAnim("move", relativePos);
    }

    public override void OnEnd(StateId nextState)
    {
        // Dropping the list on exit means every entry plans a fresh path.
        wayPoints = null;
    }

    public override void Update()
    {
        if (owner.hitPoints <= 0)
        {
            SetState(StateId.Dead);
            return;
        }
        DEObject_Structure structure = owner.targetObject as DEObject_Structure;
        // A site that stops upgrading or is destroyed is dropped by restarting Pursue with no
        // target, except when the target is the house or battle mode is on; then the walk
        // continues.
        if (structure == null || !structure.upgrading || structure.hitPoints <= 0)
        {
            if (structure != owner.house && !owner.world.battleMode)
            {
                owner.targetObject = null;
                SetState(StateId.Pursue);
                return;
            }
        }
        // While walking home outside battle, FindTarget runs every tick, so any new upgrading site
        // diverts the builder.
        if (structure == owner.house && !owner.world.battleMode)
        {
            // Builders may be headed to their house
            // Check to see if we should go to another project instead
            DEObject_Structure nextStructure = FindTarget();
            if (nextStructure != structure)
            {
                // Go to next project, start again
                owner.targetObject = null;
                SetState(StateId.Pursue);
                return;
            }
        }

        float movementPerCycle = owner.spreadsheet.movementPerCycle;

        // Move towards target position
        Vector2 distance = wayPoints[0].GetPosition() - owner.position2D;
        // Within one step of the waypoint, the point is removed and the unit steps toward the next
        // one in the same tick, so no tick is spent standing at a corner.
        if (distance.sqrMagnitude > movementPerCycle * movementPerCycle)
        {
            // Normalize and apply movementPerCycle to get the distance to move
            distance = DEMath.MakeLength(distance, movementPerCycle);
            owner.SetPosition(owner.position2D + distance);
        }
        else
        {
            wayPoints.RemoveAt(0);
            if (wayPoints.Count == 0)
            {
                // Check if we are heading towards our house. This takes priority over any possible building tasks.
                if (owner.targetObject == owner.house)
                {
                    // We've reached our house, take the builder off the map
                    DEObject_Hutch hutch = owner.house as DEObject_Hutch;
                    // Taking the builder off the map also clears the hutch's builder link.
                    owner.RemoveFromWorld();
                    hutch.builder = null;
                    return;
                }

                // Target position reached
                SetState(StateId.IdleMove);
                return;
            }
            else
            {
                // Move towards target position
                distance = wayPoints[0].GetPosition() - owner.position2D;
                // Skips the step when the next waypoint is at the current position, since a
                // near-zero vector has no usable direction to scale.
                if (distance.sqrMagnitude > 0.0001f)
                {
                    distance = DEMath.MakeLength(distance, movementPerCycle);
                    owner.SetPosition(owner.position2D + distance);
                }
            }
        }

        // distance holds the last step or offset, which sets the facing.
        owner.animPlayer.UpdateFacing(distance);
    }
}
/// <summary>
/// Take-cover walk: follows the owner's coverPath through the inherited wayPoints to its end, then
/// goes Idle; it also goes Idle as soon as the target is gone or the path is empty.
/// </summary>
public class UnitState_DemExp_TakeCover : UnitState_Pursue_Melee
{
    public UnitState_DemExp_TakeCover(DEObject_Unit owner) : base(owner)
    {
    }

    public override void OnStart(StateId previousState)
    {
        // The owner must be a DEObject_Unit_DemExp. base.OnStart is not called, so the melee
        // pursue setup does not run.
        wayPoints = (owner as DEObject_Unit_DemExp).coverPath;
    }

    public override void Update()
    {
        if (owner.hitPoints <= 0)
        {
            SetState(StateId.Dead);
            return;
        }
        {
            if (owner.targetObject == null || owner.targetObject.hitPoints <= 0)
            {
                SetState(StateId.Idle);
            }
            else if (wayPoints == null || wayPoints.Count == 0)
            {
                SetState(StateId.Idle);
            }
            else
            {
                float movementPerCycle = owner.spreadsheet.movementPerCycle;

                // Move towards target position
                Vector2 distanceToTarget = wayPoints[0].GetPosition() - owner.position2D;

                {
                    if (distanceToTarget.sqrMagnitude > movementPerCycle * movementPerCycle)
                    {
                        // Normalize and apply movementPerCycle to get the distance to move
                        distanceToTarget = DEMath.MakeLength(distanceToTarget, movementPerCycle);
                        owner.SetPosition(owner.position2D + distanceToTarget);
                    }
                    else
                    {
                        wayPoints.RemoveAt(0);
                        if (wayPoints.Count == 0)
                        {
                            // Target position reached
                            SetState(StateId.Idle);
                            return;
                        }
                        else
                        {
                            // Move towards target position
                            distanceToTarget = wayPoints[0].GetPosition() - owner.position2D;
                            distanceToTarget = DEMath.MakeLength(distanceToTarget, movementPerCycle);
                            owner.SetPosition(owner.position2D + distanceToTarget);
                        }
                    }
                }
                owner.animPlayer.UpdateFacing(distanceToTarget);
            }
        }
    }
}
/// <summary>
/// Death: picks a "die" animation, slides the body back with falling speed for 30 ticks while
/// bouncing it in z, then removes the unit after 100 ticks.
/// </summary>
public class UnitState_Die : UnitState
{
    public const int totalDeadFrames = 100;
    private const int movebackFrames = 30;

    public int deadUpdateCount;
    private float startingZ;

    public UnitState_Die(DEObject_Unit owner) : base(owner)
    {
    }

    public override void OnStart(StateId previousState)
    {
        // Direction fallback: last hit direction, else the offset toward the target, else (1,1).
        Vector2 awayFromDamageDir = owner.lastHitDirection;
        if (awayFromDamageDir.sqrMagnitude< 0.0000001f)
        {
            if (owner.targetObject != null)
            {
                awayFromDamageDir = owner.targetObject.position2D - owner.position2D;
            }
            else
            {
                awayFromDamageDir = Vector2.one;
            }
        }
        // The directional "die" animation is tried first, then the plain one.
        if (!owner.animPlayer.SetAnim("die", awayFromDamageDir))
        {
            if (!owner.animPlayer.SetAnim("die"))
            {
                DEDebug.LogError("Failed setting die anim");
            }
        }
        deadUpdateCount = 0;
        // Registered once, on entry.
        owner.RegisterKilledUnit();

        // Bounce heights are added to this z, so they do not build up over ticks.
        startingZ = owner.position3D.z;
    }

    public override void Update()
    {
        // Move the unit back a little when it is killed
        Vector2 distToMove = owner.lastHitDirection;
        if (distToMove.sqrMagnitude < 0.0000001f)
        {
            if (owner.targetObject != null)
            {
                // When there is no hit direction, the slide goes away from the target.
                distToMove = owner.position2D - owner.targetObject.position2D;
            }
            else
            {
                distToMove = Vector2.one;
            }
        }
        // Slide speed falls off linearly: tick 0 moves 30 × 0.0028 = 0.084, tick 29 moves 0.0028,
        // and from tick 30 on nothing; the total is 0.0028 × 465 ≈ 1.30 units.
        int framesToMove = movebackFrames - deadUpdateCount;
        if (framesToMove < 0)
        {
            framesToMove = 0;
        }
        distToMove = distToMove.normalized * 0.0028f * framesToMove;

        owner.SetPosition(owner.position2D + distToMove);
        const int totalFrames = movebackFrames;
        // completePercent reaches 1 at tick 30 and keeps rising to 99/30 ≈ 3.3 by the last tick.
        float completePercent = deadUpdateCount / ((float)totalFrames);

        const float totalBouncedHeight = 0.5f;
        float bounceHeight = DE.BounceFunction(
                             completePercent,
                             totalBouncedHeight,		// totalBouncedHeight
                             1.0f,		            // first bounce percentModifier
                             0.75f,                 // second bounce percentModifier
                             0.5f,                  // third bounce percentModifier
                             0f);                   // time before thie bounce starts

        float targetZ = bounceHeight + startingZ;
        owner.SetPosition(new Vector3(owner.position2D.x, owner.position2D.y, targetZ));

        deadUpdateCount++;
        // Removal happens on the 100th Update.
        if (deadUpdateCount >= totalDeadFrames)
        {
            // Remove the dead type from the world.
            owner.RemoveFromWorld();
        }
    }
}
/// <summary>
/// Ranged formation: before attacking, spreads friendly attackers along an arc around the target so
/// they do not stack. It picks a free point on the arc that can be reached in a straight line,
/// walks there, then switches to EffectiveAttack.
/// </summary>
public class UnitState_DistanceAttackFormation : UnitState
{
    /// <summary>
    /// Used both as the "already close enough" distance to the target and as the minimum spacing
    /// between attackers.
    /// </summary>
    private const float minDistanceForFormation = 0.5f;
    private const float formationLineSize = 8f;
    private const int formationLinePositions = 9;

    /// <summary>
    /// The position on the formation line the unit will move to.
    /// </summary>
    private Vector2 targetPosition;

    public UnitState_DistanceAttackFormation(DEObject_Unit owner) : base(owner)
    {
    }

    public override void OnStart(StateId previousState)
    {
        base.OnStart(previousState);

        // No need for a formation for buildings
        if (owner.house != null)
        {
            // Units with a house skip the formation.
            SetState(StateId.EffectiveAttack);
            return;
        }

        Vector2 target = owner.targetObject.shape.ClosestPoint(owner.position2D);
        Vector2 distVector = owner.position2D - target;
        // Skips the formation when within 0.5 of the target's closest point, or when no other
        // friendly attacker is within 0.5 of this unit.
        if (distVector.sqrMagnitude < minDistanceForFormation * minDistanceForFormation || !IsThereAnotherAttackingUnitAtPos(owner.position2D))
        {
            // If the distance to the target is very small, it is ok to attack directly
            SetState(StateId.EffectiveAttack);
            return;
        }

        float dist = distVector.magnitude;
        // At a distance of 4, angle = 8 / 8 = 1, and each slot below rotates distVector by a
        // multiple of 1/9 of it.
        float angle = formationLineSize / (2 * dist); // for formationLineSize = 8
        targetPosition = owner.position2D;
        // First 18 attemps to find a position of the formation line
        for (int i = 0; i < 18; ++i)
        {
            if (i < formationLinePositions)
            {
                // For i = 0..8 the multiplier runs 1, −1, 2, −2, 3, −3, 4, −4, 5, so the current
                // bearing (0) is never tried in this phase.
                int sign = (i + 2) / 2 * (i % 2 > 0 ? -1 : 1);
                float angleSize = angle / formationLinePositions * sign;
                // Rotating distVector about the target keeps every candidate at the same distance
                // from the target's closest point.
                targetPosition = target + DE.Rotate(distVector, angleSize);

                // Make sure our target position is not currently taken
                if (!IsThereAnotherAttackingUnitAtPos(targetPosition) && CanMoveInStraightLineTo(targetPosition))
                {
                    break;
                }
            }
            else
            {
                // Get a random one otherwise
                int sign = -formationLinePositions / 2 + (int)(owner.world.random.nextUint % (formationLinePositions + 1));
                float angleSize = angle / formationLinePositions * sign;
                targetPosition = target + DE.Rotate(distVector, angleSize);
                if (CanMoveInStraightLineTo(targetPosition))
                {
                    break;
                }
                // A failed random try resets targetPosition, so after all 18 tries fail it equals
                // the start position.
                targetPosition = owner.position2D;
            }
        }

        // If the position is too close to an existing distance attack unit, or we cannot move in a straight
        // line to the new target, don't move
        if (targetPosition == owner.position2D)
        {
            // Reached when no candidate was accepted; the unit attacks from where it stands.
            SetState(StateId.EffectiveAttack);
            return;
        }

        // Select the movement animation
        owner.animPlayer.SetAnim("move", targetPosition - owner.position2D);
    }

    /// <summary>
    /// Scans every world object for a friendly unit in Attack or EffectiveAttack within 0.5 of pos;
    /// each call is linear in the object count, and OnStart makes up to 10 calls.
    /// </summary>
    private bool IsThereAnotherAttackingUnitAtPos(Vector2 pos)
    {
        DEGameState world = owner.world;
        for (int i = 0; i < world.ObjectCount(); ++i)
        {
            DEObject_Unit unit = world.GetObjectByIndex(i) as DEObject_Unit;
            // Check it is not the same unit
            if (unit == null || unit == owner)
            {
                continue;
            }
            // Check is a friendly unit
            if (unit.friendly != owner.friendly)
            { 
                continue;
            }
            // Check is an attacking unit
            StateId state = unit.stateMachine.currentStateId;
            if (state != StateId.Attack && state != StateId.EffectiveAttack)
            { 
                continue;
            }
            // If it has started the formation move, its position is given by the target position in the formation
            UnitState_DistanceAttackFormation unitFormationState = unit.stateMachine.GetStateObject(state) as UnitState_DistanceAttackFormation;
            Vector2 unitPos;
            if (unitFormationState != null)
            {
                unitPos = unitFormationState.targetPosition;
            }
            else
            {
                unitPos = unit.position2D;
            }

            // Check if it is on top of us. It is assumed it can be at most two attackers on the same position.
            Vector2 dist = unitPos - pos;
            if (dist.sqrMagnitude < minDistanceForFormation * minDistanceForFormation)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Steps from the owner toward target in 0.05 increments and checks walkability once for each
    /// newly entered tile.
    /// </summary>
    private bool CanMoveInStraightLineTo(Vector2 target)
    {
        // Check if we can detect no obstacle while we are moving in a straight line towards the target.
        // Pretty inefficient but gets the job done for now.
        float movementPerCheck = 0.05f;
        Vector2 pos = owner.position2D;
        Vector2 movement = (target - pos).normalized * movementPerCheck;
        int lastTileIndex = -1;
        Vector2 distVector;
        int tileIndex;
        do
        {
            pos += movement;
            tileIndex = Map.PositionToTileIndex(pos);
            if (tileIndex != lastTileIndex)
            {
                if (!owner.world.IsWalkable(tileIndex))
                {
                    return false;
                }
                lastTileIndex = tileIndex;
            }

            distVector = pos - target;
        } while (distVector.sqrMagnitude > movementPerCheck);

        return true;
    }

    public override void Update()
    {
        base.Update();
        if (owner.hitPoints <= 0)
        {
            SetState(StateId.Dead);
            return;
        }
        {
            // Move towards target position
            float movementPerCycle = owner.spreadsheet.movementPerCycle;

            Vector2 distanceToTarget = targetPosition - owner.position2D;
            // Squared distance against an unsquared limit, the same as in the builder wander
            // state.
            if (distanceToTarget.sqrMagnitude <= movementPerCycle * 1.1f)
            {
                // Close to target position, so consider ourselves in the formation
                SetState(StateId.EffectiveAttack);
            }
            else
            {
                // Normalize and apply movementPerCycle to get the distance to move
                distanceToTarget = DEMath.MakeLength(distanceToTarget, owner.spreadsheet.movementPerCycle);
                owner.SetPosition(owner.position2D + distanceToTarget);

                owner.animPlayer.UpdateFacing(targetPosition - owner.position2D);
            }
        }
    }
}
/// <summary>
/// Idle: runs the target finders every 60 ticks and switches to Pursue on a hit. Sheltered units
/// move to IdleSheltered, units with a standing non-barracks house go to IdleMove, and friendly
/// units wander when a random timer runs out.
/// </summary>
public class UnitState_Idle : UnitState
{
    public const string specialIdle = "dance";

    /// <summary>
    /// The time before a a check for attacks on the structure will be made.
    /// </summary>
    /// <remarks>The random nature of this ensures each type does not check for structures at the same time,
    /// which prevents all units switching to pursue mode all at once.
    /// This way it can spread the load over multiple update cycles.</remarks>
    private int idleTimer;

    /// <summary>
    /// findTarget is required; findSecondaryTarget is optional and is tried only when findTarget
    /// returns null.
    /// </summary>
    private FindTargetFunc findTarget;
    private FindTargetFunc findSecondaryTarget;

    /// <remarks>This isn't an amazing way to offset the start of the timers, but it is at least deterministic.</remarks>
    private int activeCount;

    /// <summary>
    /// Ticks since the last target search.
    /// </summary>
    protected int findTargetLoadBalancer;

    public delegate DEObject FindTargetFunc();

    public UnitState_Idle(DEObject_Unit owner, FindTargetFunc findTarget) : base(owner)
    {
        Setup(owner, findTarget, null);
    }

    public UnitState_Idle(DEObject_Unit owner, FindTargetFunc findTarget, FindTargetFunc findSecondaryTarget) : base(owner)
    {
        Setup(owner, findTarget, findSecondaryTarget);
    }

    private void Setup(DEObject_Unit owner, FindTargetFunc findTarget, FindTargetFunc findSecondaryTarget)
    {
        this.findTarget = findTarget;
        this.findSecondaryTarget = findSecondaryTarget;
        if(findTarget == null)
        {
            DEDebug.LogError("findTarget is null");
        }
    }


    public override void OnStart(StateId previousState)
    {
        // 5 to roughly 11 seconds.
        if (owner != null && owner.world != null)
        {
            // If next lies in [0,1), this gives 300 to 650 ticks.
            idleTimer = (int)(60.0f * 5.0f + 350.0f * owner.world.random.next);
        }
        else
        {
            // Default for testing.
            idleTimer = 400;
        }

        if (activeCount++ == 0)
        {
            // First one to run idle, do it straight away
            idleTimer = 0;
        }

        // Any value of 59 or more makes the first Update search: the counter passes 60 and resets
        // to 0, so searches run on the first tick and then every 60 ticks.
        findTargetLoadBalancer = (1000000); // Trigger find target on update.

            // 50% chance of the "dance" idle when the unit has that animation.
            if (owner != null && owner.world != null
                && owner.world.random.next < 0.5f
                && owner.animPlayer.HasAnim(specialIdle) == true)
            {
                owner.animPlayer.SetAnim(specialIdle);
            }
            else
            {
                owner.animPlayer.SetAnim("idle");
            }
    }

    public override void Update()
    {
        // The shelter check comes before the death check.
        if (owner.IsSheltered())
        {
            SetState(StateId.IdleSheltered);
        }
        else if (owner.hitPoints <= 0)
        {
            SetState(StateId.Dead);
        }
        else
        {
            findTargetLoadBalancer++;
            if (findTargetLoadBalancer >= 60)
            {
                findTargetLoadBalancer = 0;
                // targetObject is overwritten with the search result even when that result is
                // null.
                owner.targetObject = findTarget();
                if (owner.targetObject != null)
                {
                    SetState(StateId.Pursue);
                    return;
                }
                else if (findSecondaryTarget != null)
                {
                    owner.targetObject = findSecondaryTarget();
                    if (owner.targetObject != null)
                    {
                        SetState(StateId.Pursue);
                        return;
                    }
                }
            }

            // Only friendly units count down toward wandering.
            if (owner.friendly)
            {
                // Make them change position every so often.
                idleTimer--;
                if (idleTimer <= 0)
                {
                    // Go change pos.
                    SetState(StateId.IdleMove);
                }
            }

            // Non-soldier units with a standing house go to IdleMove, whose default position
            // picker targets a slot in that house.
            if (owner.house != null && !(owner.house is DEObject_Barracks) && owner.house.hitPoints > 0)
            {
                // Jump to a covering position in our house (if we're not a soldier)
                SetState(StateId.IdleMove);
            }
        }
    }
}
/// <summary>
/// Idle walk: asks selectIdlePositionFunc for a destination, follows an A* path there, then calls
/// reachDestinationFunc, which by default returns to Idle. Both delegates are public fields, so
/// other code can replace them.
/// </summary>
public class UnitState_IdleMove : UnitState
{
    private List<Waypoint> wayPoints;
    private float movementPerCycle;

    public delegate bool SelectIdlePositionFunc(DEObject_Unit owner, out Vector3 pos);
    /// <summary>
    /// Defaults to the static SelectNewIdleTargetPosition; a false result sends the unit back to
    /// Idle without moving.
    /// </summary>
    public SelectIdlePositionFunc selectIdlePositionFunc;

    public delegate void ReachDestinationFunc();
    public ReachDestinationFunc reachDestinationFunc;

    public UnitState_IdleMove(DEObject_Unit owner) : base(owner)
    {
        selectIdlePositionFunc = SelectNewIdleTargetPosition;
        reachDestinationFunc = DefaultReachDestinationFunc;
    }

    public override void OnStart(StateId previousState)
    {
        // Cached on entry for use in every Update.
        movementPerCycle = owner.spreadsheet.movementPerCycle;

        Vector3 pos;
        if (selectIdlePositionFunc(owner, out pos))
        {
            // Pick a path
            wayPoints = AStarSolver.FindWaypoints_Attack(owner.world.navigationGrid, owner.position2D, pos, true, true, true);

            // The path is read at index 0 at once, so it must hold at least one point.
            Vector2 relativePos = (wayPoints[0].GetPosition() - owner.position2D);
            owner.animPlayer.SetAnim("move", relativePos);
        }
        else
        {
            SetState(StateId.Idle);
        }
    }

    public override void OnEnd(StateId nextState)
    {
        wayPoints = null;
    }

    public static bool SelectNewIdleTargetPosition(DEObject_Unit owner, out Vector3 pos)
    {
        if (owner.house != null)
        {
            // The house chooses the slot offset, which is added to its own position.
            pos = owner.house.position3D + owner.house.SelectRelativeIdlePositionForUnit(owner);
            return true;
        }
        else
        {
            pos = owner.position3D;
            return false;
        }
    }

    public override void Update()
    {
        if (owner.hitPoints <= 0)
        {
            SetState(StateId.Dead);
            return;
        }
        // A missing or empty path counts as already arrived.
        if (wayPoints == null || wayPoints.Count == 0)
        {
            reachDestinationFunc();
        }
        else
        {
            // Move towards target position
            Vector2 distance = wayPoints[0].GetPosition() - owner.position2D;
            // When a waypoint is dropped, the step taken this tick still follows the offset to
            // that dropped point; only the facing below uses the new first waypoint.
            if (distance.sqrMagnitude <= movementPerCycle * 1.1f)
            {
                wayPoints.RemoveAt(0);
                if (wayPoints.Count == 0)
                {
                    // Target position reached
                    reachDestinationFunc();
                    return;
                }
            }

            // Normalize and apply movementPerCycle to get the distance to move
            distance = DEMath.MakeLength(distance, movementPerCycle);
            owner.SetPosition(owner.position2D + distance);

            owner.animPlayer.UpdateFacing(wayPoints[0].GetPosition() - owner.position2D);
        }
    }

    private void DefaultReachDestinationFunc()
    {
        SetState(StateId.Idle);
    }
}
/// <summary>
/// Sheltered idle: places the unit in a house slot and alternates idle and aiming animations. Every
/// 60 ticks it checks for a target in attack range and switches to Attack; it returns to Idle when
/// moved out of the slot or when the house has no hit points.
/// </summary>
public class UnitState_IdleSheltered : UnitState
{
    public delegate DEObject FindTargetFunc();
    
    private FindTargetFunc findTarget;
    private int findTargetLoadBalancer;
    /// <summary>
    /// Slot offset relative to the house, kept so IsStillSheltered can tell whether the unit was
    /// moved.
    /// </summary>
    private Vector3 slotPosition = Vector3.zero;

    /// <summary>
    /// Seconds left on the current idle or aiming animation.
    /// </summary>
    private float timer = 0;
    private bool aiming = false;

    public UnitState_IdleSheltered(DEObject_Unit owner, FindTargetFunc findTarget) : base(owner)
    {
        this.findTarget = findTarget;
        if (findTarget == null)
        {
            DEDebug.LogError("findTarget is null");
        }
    }

    public override void OnStart(StateId previousState)
    {
        // owner.house must be non-null on entry.
        slotPosition = owner.house.SelectRelativeIdlePositionForUnit(owner);
        owner.SetPosition(owner.house.position3D + slotPosition);
        SetIdleAnim();
    }

    private bool IsStillSheltered()
    {
        // Not sure the health check is needed at all, but it is enough to make sure no unit is trapped forever.
        return owner.house.hitPoints > 0 && ((owner.house.position3D + slotPosition) - owner.position3D).sqrMagnitude < 0.0001f;
    }

    public override void Update()
    {
        if (!IsStillSheltered())
        {
            // Casting to Vector3 sets z to 0, putting the unit back on the ground plane at its
            // current x and y.
            owner.SetPosition((Vector3)owner.position2D);
            SetState(StateId.Idle);
        }
        else if (owner.hitPoints <= 0)
        {
            SetState(StateId.Dead);
        }
        else
        {
            findTargetLoadBalancer++;
            // The counter is not reset in OnStart, so it carries across entries.
            if (findTargetLoadBalancer == 60) // roughly 1 sec
            {
                findTargetLoadBalancer = 0;
                DEObject target = findTarget();
                if (target != null)
                {
                    // Check if the enemy is near enough
                    float attackRange = owner.ComputeAttackRange();
                    // Measured to the target's centre, with no leeway, unlike the attack states.
                    if ((target.position2D - owner.position2D).sqrMagnitude <= attackRange * attackRange)
                    {
                        owner.targetObject = target; 
                        SetState(StateId.Attack);
                        return;
                    }
                }
            }

            if (aiming)
            {
                // While aiming, the animation is pinned to frame 0 every tick, holding a still aim
                // pose.
                owner.animPlayer.SetFrameNumber(0);
            }

            timer -= (1f / 60);
            // The timer is refilled only inside this branch, so when allowExtendedIdle is false
            // the current animation simply keeps running. The split is 60% idle, 40% aiming.
            if (timer <= 0 && owner.spreadsheet.allowExtendedIdle == true)
            {
                if (owner.world.random.next < 0.6f)
                {
                    SetIdleAnim();
                }
                else
                {
                    SetAimingAnim();
                }
            }
        }
    }

    private void SetIdleAnim()
    {
        owner.animPlayer.SetAnim("idle");
        // If next lies in [0,1), idle lasts 2–4 s and aiming 1–2 s.
        timer = 2 + 2 * owner.world.random.next;
        aiming = false;
    }

    private void SetAimingAnim()
    {
        Vector2 dir = Vector2.zero;
        // Redraws components in [−1,1) until the vector's length exceeds 0.1, so the aim always
        // has a direction.
        while (dir.sqrMagnitude < 0.01f)
        {
            dir = new Vector2(-1.0f + 2 * owner.world.random.next, -1.0f + 2 * owner.world.random.next);
        }
        owner.animPlayer.SetAnim("attack", dir);
        timer = 1 + 1 * owner.world.random.next;
        aiming = true;
    }
}
/// <summary>
/// Idle with delay: plays idle, then returns to Idle after a randomised wait.
/// </summary>
public class UnitState_IdleWithDelay : UnitState
{
    private float updateCount;

    public UnitState_IdleWithDelay(DEObject_Unit owner) : base(owner)
    {
    }

    public override void OnStart(StateId previousState)
    {
        base.OnStart(previousState);
        owner.animPlayer.SetAnim("idle");
        updateCount = 0;
    }

    public override void Update()
    {
        if (owner.hitPoints <= 0)
        {
            SetState(StateId.Dead);
        }
        else
        {
            updateCount++;
            // The bound is redrawn every tick: 60 + nextUint % 120 is 60..179, so the switch can
            // come at tick 61 at the earliest and always comes by tick 180.
            if (updateCount > (60 + owner.world.random.nextUint % (60 + 60)))
            {
                SetState(StateId.Idle);
            }
        }
    }
}
/// <summary>
/// Knockback: a half-second hop whose height comes from BounceFunction, while the unit slides along
/// lastHitDirection, then back to Idle.
/// </summary>
public class UnitState_Knockback : UnitState
{
    private const float totalKnockbackTime = 0.5f;
    private float timer;
    private float initialZ;

    public UnitState_Knockback(DEObject_Unit owner) : base(owner)
    {
    }

    public override void OnStart(StateId previousState)
    {
        timer = 0;
        initialZ = owner.position3D.z;
        owner.animPlayer.SetAnim("idle");
    }

    public override void Update()
    {
        if (owner.hitPoints <= 0)
        {
            SetState(StateId.Dead);
            return;
        }
        // At 60 ticks per second, the unit leaves after about 30 ticks.
        timer += (1f / 60);
        UpdateMoveBack();

        float height = DE.BounceFunction(timer,
                                         0.25f,  // first jump, up + down
                                         0.70f,  // height
                                         0.4f,  // bounciness
                                         0.4f,  // third bounce percentModifier
                                         0f);

        Vector2 currentPos = owner.position2D;
        owner.SetPosition(new Vector3(currentPos.x, currentPos.y, initialZ + height));
        if (timer > totalKnockbackTime)
        {
            SetState(StateId.Idle);
            return;
        }
    }

    /// <summary>
    /// Slides 1.5 units per second (0.025 per tick). Nothing happens without a hit direction or
    /// when the current spot is unwalkable, and a step into an unwalkable spot is skipped rather
    /// than shortened.
    /// </summary>
    private void UpdateMoveBack()
    {
        if (owner.lastHitDirection.sqrMagnitude < 0.001f)
        {
            return;
        }

        if (!owner.world.IsWalkable(owner.position2D))
        {
            return;
        }

        Vector2 moveAmount = owner.lastHitDirection.normalized;

        moveAmount = moveAmount * 1.5f * (1f / 60);

        Vector2 newPos = owner.position2D + moveAmount;
        if (owner.world.IsWalkable(newPos))
        {
            owner.SetPosition(newPos);
        }
    }
}
/// <summary>
/// Medic heal: the melee frame-tag logic, but tagged frames apply healingPerCycle through Heal; a
/// target already at full health on entry sends the medic to Idle_WithDelay.
/// </summary>
public class UnitState_Medic_Heal : UnitState_Attack
{
    private UISprite lastFrame;

    public UnitState_Medic_Heal(DEObject_Unit owner) : base(owner)
    {
    }

    public override void OnStart(StateId previousState)
    {
        base.OnStart(previousState);

        if (owner.targetObject != null && owner.targetObject.IsHealthFull())
        {
            // Target is at full health.
            SetState(StateId.Idle_WithDelay);
        }
        else
        {
            lastFrame = null;
            owner.animPlayer.SetAnim("attack", owner.targetObject.position2D - owner.position2D);
        }
    }

    public override void Update()
    {
        if (owner.hitPoints <= 0)
        {
            SetState(StateId.Dead);
            return;
        }
        // Stop conditions are checked only at frame 0 so a heal swing finishes, while the range
        // check below runs on every tick.
        if (owner.animPlayer.GetCurrentFrameNumber() == 0)
        {
            // Hold off shooting till the frame is 0, i.e. the animation has finished
            if (owner.targetObject == null || owner.targetObject.hitPoints <= 0 || owner.targetObject.IsHealthFull())
            {
                SetState(StateId.Idle);
                return;
            }
        }

        float attackRange = owner.ComputeAttackRange() + 0.1f;   // Give a little bit of leeway
        Vector2 distanceFromMe = (owner.targetObject.shape.ClosestPoint(owner.position2D) - owner.position2D);
        if (distanceFromMe.sqrMagnitude > attackRange * attackRange)
        {
            SetState(StateId.Idle);
        }
        else
        {
            UISprite currentFrame = owner.animPlayer.GetCurrentFrame();
            if (lastFrame != currentFrame)
            {
                string currentTags = owner.animPlayer.GetCurrentFrame().tags;
                if (currentTags != null && currentTags.Contains("do"))
                {
                    int healing = owner.spreadsheet.healingPerCycle;
                    owner.targetObject.Heal(healing, owner.targetObject.position2D - owner.position2D, owner);
                }
            }
            lastFrame = currentFrame;
            owner.animPlayer.UpdateFacing(distanceFromMe);
        }
    }
}
