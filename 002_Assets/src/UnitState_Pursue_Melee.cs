/*
 * Melee pursuit. DoMeleeAttackPathfinding picks an attack path, rejects detours far longer than
 * the straight line, falls back to retargeting a favoured structure, handles blocking walls and
 * post-processes the result. OnStart then records the target position and starts the move
 * animation before the base Update walks the path.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitState_Pursue_Melee : UnitState_Pursue
{
	public UnitState_Pursue_Melee(DEObject_Unit owner)
		: base(owner)
	{
	}
	
	public override void OnStart(StateId previousState)
	{
		DoMeleeAttackPathfinding(true);
		
		if (this.wayPoints == null)
		{
			SetState(StateId.Idle_WithDelay);
			return;
		}
		
		initialTargetObjectPosition = owner.targetObject.position2D;

		Vector2 dest = wayPoints[0].GetPosition() - owner.position2D;
		owner.animPlayer.SetAnim("move", dest);
	}
	
	/// <summary>
	/// Counts each step between distinct consecutive waypoints as 1 if straight and √2 if diagonal,
	/// treating them as grid neighbours: (0,0), (1,0), (2,1) gives 2.414.
	/// </summary>
	protected static float ComputePathLengthAdjacent(List<Waypoint> path)
	{
		float len = 0;
		
		Vector2 a = path[0].GetPosition();
		
		for (int i = 1; i < path.Count; i++)
		{
			Vector2 b = path[i].GetPosition();
			if (b.x == a.x && b.y == a.y)
			{
				continue;
			}
			
			if (b.x == a.x || b.y == a.y)
			{
				len += 1;
			}
			else
			{
				len += 1.41421356f;
			}
			
			a = b;
		}
		
		return len;
	}

	/// <summary>
	/// Detour factor of path length over straight-line distance. A null path, a path of 7 or fewer
	/// waypoints, or a target within 1 unit gives 0, so these never count as detours.
	/// </summary>
	protected static float DistanceToPathLengthRatio(DEObject_Unit unit, List<Waypoint> wayPoints)
	{
		if (wayPoints == null || wayPoints.Count <= 7)
		{
			return 0.0f;
		}
		
		float pathLength = ComputePathLengthAdjacent(wayPoints);
		float beelineLength = ((unit.position2D - unit.targetObject.position2D).magnitude);
		
		if (beelineLength > 1)
		{
			return pathLength / beelineLength;
		}
		else
		{
			return 0.0f;
		}
	}
	
	protected void DoMeleeAttackPathfinding(bool addFlockingPoint)
	{
		wayPoints = AStarSolver.FindWaypoints_Attack(
			owner.world.navigationGrid,
			owner.position2D, owner.targetObject.position2D, false, false, true);
		// A ratio above 2.1, such as a length of 24 against a straight line of 10, triggers a
		// second search with other flags. If that result is also a detour it is discarded, and a
		// null result stays null.
		if (wayPoints != null && DistanceToPathLengthRatio(owner, wayPoints) > 2.1f)
		{
			wayPoints = AStarSolver.FindWaypoints(
				owner.world.navigationGrid,
				owner.position2D, owner.targetObject.position2D, 
				true, true, false, true);
			if (DistanceToPathLengthRatio(owner, wayPoints) > 2.1f)
			{
				wayPoints = null;
			}
		}
		
		if (this.wayPoints == null)
		{
			owner.targetObject = owner.FindTarget_FavorStructure();
			wayPoints = AStarSolver.FindWaypoints_Attack(
				owner.world.navigationGrid,
				owner.position2D, owner.targetObject.position2D, 
				false, false, true);
			
			if (this.wayPoints == null)
			{
				SetState(StateId.Idle_WithDelay);
				return;
			}
		}
		
		if (CheckSwitchToWallAttack(owner, wayPoints))
		{
			List<Waypoint> newWaypoints;
			DEObject_Wall newWall;
			if (FindGroupAttackWall(owner, out newWaypoints, out newWall))
			{
				this.wayPoints = newWaypoints;
				owner.targetObject = newWall;
			}
		}

		PostProcessPath(wayPoints, owner, removeBuildingWaypoints:true, 
			removeUnnecessaryWaypoints:true, addFlockingPoint:addFlockingPoint);
	}
}
