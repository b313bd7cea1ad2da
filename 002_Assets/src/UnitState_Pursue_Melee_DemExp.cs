/*
 * Demolition pursuit: the unit walks to the target's centre, plants a C4 bomb within 0.5 of it,
 * switches to TakeCover and leaves the owner in soldier-mode states. OnStart stores a reversed
 * copy of the route as the owner's coverPath before pruning the forward path. Update replaces the
 * base loop, so speedMultiplier, boost and flocking do not apply.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitState_Pursue_Melee_DemExp : UnitState_Pursue_Melee
{
	public UnitState_Pursue_Melee_DemExp(DEObject_Unit owner)
		: base(owner)
	{
	}

	public override void OnStart(StateId previousState)
	{
		DoMeleeAttackPathfinding(false);
		
		if (this.wayPoints == null || this.wayPoints.Count == 0)
		{
			SetState(StateId.Idle_WithDelay);
			return;
		}
		
		// If the path ends next to the target's shape, the centre is appended so the unit walks
		// onto it, because planting needs a centre distance of 0.5.
		Vector2 lastWayPoint = wayPoints[wayPoints.Count - 1].GetPosition();
		if (AStarSolver.ArePositionsAdjacent(lastWayPoint, owner.targetObject.shape.ClosestPoint(lastWayPoint)))
		{
			wayPoints.Add(new Waypoint(owner.targetObject.position2D));
		}
		
		initialTargetObjectPosition = owner.targetObject.position2D;
		
		Vector2 dest = wayPoints[0].GetPosition() - owner.position2D;
		owner.animPlayer.SetAnim("move", dest);
		
		// Built after the centre is appended and before pruning, so the cover route starts at the
		// target and retraces every waypoint back to the start.
		var wayPointsTakeCover = new List<Waypoint>();
		for (int i = 0; this.wayPoints != null && i < wayPoints.Count; i++)
		{
			wayPointsTakeCover.Add(wayPoints[wayPoints.Count - 1 - i]);
		}
		(owner as DEObject_Unit_DemExp).coverPath = wayPointsTakeCover;
		
		AStarSolver.RemoveUnnecessaryWaypoints(owner.world.navigationGrid, wayPoints, owner.targetObject);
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
			SetState(StateId.Idle);
			return;
		}
		
		// 0.5 serves both as the tolerated target drift and as the planting distance, measured
		// centre to centre rather than to the shape edge.
		float attackRange = 0.5f;
		float movedDistanceSq = (owner.targetObject.position2D - initialTargetObjectPosition).sqrMagnitude;
		
		if (movedDistanceSq >= attackRange * attackRange)
		{
			SetState(StateId.Idle);
			return;
		}

		float distanceSq = (owner.targetObject.position2D - owner.position2D).sqrMagnitude;
		if (distanceSq <= attackRange * attackRange)
		{
			AudioManager.Play("game_demexp_plantbomb", owner);
			
			DEObject_C4Bomb c4 = new DEObject_C4Bomb();
			
			c4.SetPosition(owner.targetObject.position2D + new Vector2(0, 0.001f));
			// The bomb takes its damage from the spreadsheet, the demolition unit as owner, and
			// its side from the owner's friendly flag.
			c4.damageCaused = owner.spreadsheet.bombDamage;
			c4.owner = owner as DEObject_Unit_DemExp;
			c4.isFromAttackingFaction = !owner.friendly;
			owner.world.AddObject(c4);
			
			SetState(StateId.TakeCover);
			
			var soldierOwner = owner as DEObject_Unit_DemExp;
			if (soldierOwner != null)
			{
				soldierOwner.ConfigureStates_SoldierMode();
			}

			return;
		}
		else
		{
			Vector2 facingVec;
			
			float movementPerCycle = owner.spreadsheet.movementPerCycle;
			
			var nextPosition = wayPoints[0].GetPosition();
			facingVec = nextPosition - owner.position2D;
			if (facingVec.sqrMagnitude > movementPerCycle * movementPerCycle)
			{
				facingVec = DEMath.MakeLength(facingVec, movementPerCycle);
				owner.SetPosition(owner.position2D + facingVec);
			}
			else
			{
				// Running out of waypoints before planting logs an error and idles.
				wayPoints.RemoveAt(0);
				if (wayPoints.Count == 0)
				{
					DEDebug.LogError("Reached objective, but nothing to attack!");
					SetState(StateId.Idle);
					return;
				}
				
				facingVec = wayPoints[0].GetPosition() - owner.position2D;
				facingVec = DEMath.MakeLength(facingVec, movementPerCycle);
				owner.SetPosition(owner.position2D + facingVec);
			}
			
			owner.animPlayer.UpdateFacing(facingVec);
		}
	}
}
