/*
 * Ranged pursuit: OnStart builds the path through DoRangedAttackPathfinding and records where the
 * target stood, then the base Update walks it. Pathfinding tries, in turn, standing still in
 * range, a route that stops once in range without crossing a blocking structure, and a retarget to
 * a favoured structure with a full attack path.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitState_Pursue_Distance : UnitState_Pursue
{
	public UnitState_Pursue_Distance(DEObject_Unit owner)
		: base(owner)
	{
	}

	public override void OnStart(StateId previousState)
	{
		DoRangedAttackPathfinding(true, true);
		if (this.wayPoints == null)
		{
			DEDebug.LogError("UnitState_Pursue_Distance - Unable to resolve path");
			SetState(StateId.Idle_WithDelay);
			return;
		}
		
		initialTargetObjectPosition = owner.targetObject.position2D;
		
		if (wayPoints != null)
		{
			Vector2 dest = wayPoints[0].GetPosition() - owner.position2D;
			// Starts the move animation only if it is not already playing, so re-pathing does not
			// restart it.
			if (owner.animPlayer.currentAnimName != "move")
			{
				owner.animPlayer.SetAnim("move", dest);
			}
		}
	}

	protected void DoRangedAttackPathfinding(bool removeUnnecessaryWaypoints, bool addFlockingPoint)
	{
		wayPoints = FindImmediatePath(owner);
		if (this.wayPoints == null)
		{
			wayPoints = FindShootOverWallRoute(owner);
		}
		if (this.wayPoints == null)
		{
			owner.targetObject = owner.FindTarget_FavorStructure();
			wayPoints = AStarSolver.FindWaypoints_Attack(
				owner.world.navigationGrid,
				owner.position2D, owner.targetObject.position2D, false, false, true);
		}
		if (this.wayPoints == null)
		{
			DEDebug.LogError("DoRangedAttackPathfinding - Unable to find path!");
			SetState(StateId.Idle);
			return;
		}
		
		// A blocking structure on the route becomes the target, and FindGroupAttackWall may then
		// redirect the unit to a wall other units already attack.
		if (CheckSwitchToWallAttack(owner, wayPoints))
		{
			List<Waypoint> newWaypoints;
			DEObject_Wall newWall;
			if (FindGroupAttackWall(owner, out newWaypoints, out newWall))
			{
				//find a path that leads to the wall, so then we can shoot at the target behind it
				this.wayPoints = newWaypoints;
				owner.targetObject = newWall;
			}
		}
		
		PostProcessPath(wayPoints, owner, removeBuildingWaypoints:true, removeUnnecessaryWaypoints:removeUnnecessaryWaypoints, addFlockingPoint:addFlockingPoint);
	}	
}
