/*
 * Medic pursuit of a same-team unit. OnStart goes idle with a delay if the target is already in
 * range and at full health; otherwise it builds a path that the base Update walks. Pathfinding
 * tries standing in range, then the in-range route, then retargets to the closest same-team unit.
 */
using UnityEngine;

public class UnitState_Pursue_Medic : UnitState_Pursue
{
	public UnitState_Pursue_Medic(DEObject_Unit owner)
		: base(owner)
	{
	}

	public override void OnStart(StateId previousState)
	{
		var pos = owner.targetObject.shape.ClosestPoint(owner.position2D);
		Vector2 dist = pos - owner.position2D;
		float distSq = dist.sqrMagnitude;
		float attackRange = owner.spreadsheet.attackRange;
		if (distSq <= attackRange * attackRange && owner.targetObject.IsHealthFull())
		{
			SetState(StateId.Idle_WithDelay);
			return;
		}
		
		DoMedicPathfinding(true, false);
		if (this.wayPoints == null)
		{
			SetState(StateId.Idle_WithDelay);
			return;
		}
		
		initialTargetObjectPosition = owner.targetObject.position2D;

		if (wayPoints != null)
		{
			Vector2 dest = wayPoints[0].GetPosition() - owner.position2D;
			owner.animPlayer.SetAnim("move", dest);
		}
	}

	/// <summary>
	/// Does no wall switching, and PostProcessPath runs only on a found path. A null target leaves
	/// wayPoints null, so OnStart idles.
	/// </summary>
	protected void DoMedicPathfinding(bool removeUnnecessaryWaypoints, bool addFlockingPoint)
	{
		wayPoints = FindImmediatePath(owner);
		if (this.wayPoints == null)
		{
			wayPoints = FindShootOverWallRoute(owner);
		}
		if (this.wayPoints == null)
		{
			owner.targetObject = (owner as DEObject_Unit_Medic).FindTargetFunc_ClosestSameTeamUnit();
			if (owner.targetObject != null)
			{
				wayPoints = AStarSolver.FindWaypoints(
					owner.world.navigationGrid,
					owner.position2D, owner.targetObject.position2D, false, true, true, true);
			}
		}
		
		if (this.wayPoints != null)
		{
			PostProcessPath(wayPoints, owner, 
				removeBuildingWaypoints:true, 
				removeUnnecessaryWaypoints:removeUnnecessaryWaypoints, addFlockingPoint:addFlockingPoint);
		}
	}	
}
