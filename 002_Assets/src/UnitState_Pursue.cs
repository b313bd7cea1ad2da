/*
 * Moves a unit along wayPoints toward owner.targetObject. Subclasses build the path in OnStart
 * with the static helpers and PostProcessPath, then Update takes one step per cycle until the
 * target's shape is within attack range and DestinationReached hands over to Attack. The chase
 * drops to Idle if the target dies or vanishes, drifts an attack range from where it stood at path
 * time, or the path runs out. Crowded allies speed each other up by writing each other's
 * flockingMovementLeft.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnitState_Pursue : UnitState
{
	/// <summary>
	/// Crowding spacing; its squared form (0.09) is compared with squared distances so no square
	/// root is needed.
	/// </summary>
	const float flockingMinDistanceBetweenUnits = 0.3f;
	const float flockingMinDistanceBetweenUnitsSq = flockingMinDistanceBetweenUnits * flockingMinDistanceBetweenUnits;
	
	/// <summary>
	/// Path to target.
	/// </summary>
	public List<Waypoint> wayPoints;
	
	/// <summary>
	/// Position of the target's root object
	/// </summary>
	protected Vector2 initialTargetObjectPosition;
	
	private int flockingNextUpdate;
	/// <summary>
	/// Boosted distance left, set to 0.3 by a neighbour's scan. While it is positive the unit moves
	/// a third faster and skips its own scans.
	/// </summary>
	private float flockingMovementLeft = 0;
	
	public float speedMultiplier = 1;
	
	public UnitState_Pursue(DEObject_Unit owner)
		: base(owner)
	{
	}
	
	static readonly Vector2 half = Vector2.one * 0.5f;
	
	public override void OnEnd(StateId nextState)
	{
		wayPoints = null;
	}
	
	public virtual void DestinationReached()
	{
		SetState(StateId.Attack);
	}

	public override void Update()
	{
		if (owner.targetObject == null || owner.targetObject.hitPoints <= 0)
		{
			SetState(StateId.Idle);
		}
		else
		{
			Update_Pursue();
		}
	}
	
	protected void Update_Pursue()
	{
		if (owner.hitPoints <= 0)
		{
			SetState(StateId.Dead);
			return;
		}

		float attackRange = owner.ComputeAttackRange();
		
		if (owner.targetObject != null)
		{
			// A target that drifted at least one attack range from its position at path time makes
			// the path stale: with range 2, a move of 2.5 sends the unit to Idle.
			float movedDistanceSq = (owner.targetObject.position2D - initialTargetObjectPosition).sqrMagnitude;
			if (movedDistanceSq >= attackRange * attackRange)
			{
				SetState(StateId.Idle);
				return;
			}
		}
		
		if (owner.targetObject != null)
		{
			// Measuring to the closest point of the shape lets units stop at the edge of large
			// structures.
			Vector2 pos = owner.targetObject.shape.ClosestPoint(owner.position2D);
			Vector2 dist = pos - owner.position2D;
			float distSq = dist.sqrMagnitude;
			if (distSq <= attackRange * attackRange)
			{
				DestinationReached();
				return;
			}
		}
		
		float movementPerCycle = CalcMovementSpeed();
		// With a speed of 0.06 the step becomes 0.08 and 0.02 leaves the budget, so a 0.3 boost
		// lasts 15 cycles. The clamp keeps the budget from going below 0.
		if (flockingMovementLeft > 0)
		{
			flockingMovementLeft = DE.Clamp(flockingMovementLeft - (movementPerCycle/3), 0, flockingMovementLeft);
			movementPerCycle += (movementPerCycle/3);
		}
		
		Vector2 facingVec;
		var nextPosition = wayPoints[0].GetPosition();
		facingVec = nextPosition - owner.position2D;
		// If the waypoint is farther than one step, the unit moves a full step toward it.
		// Otherwise the waypoint is consumed and the step goes toward the next one, so the unit
		// never stalls on a reached point.
		if (facingVec.sqrMagnitude > movementPerCycle * movementPerCycle)
		{
			facingVec = DEMath.MakeLength(facingVec, movementPerCycle);
			owner.SetPosition(owner.position2D + facingVec);
		}
		else
		{
			wayPoints.RemoveAt(0);
			if (wayPoints.Count == 0)
			{
				SetState(StateId.Idle);
				return;
			}
			
			facingVec = wayPoints[0].GetPosition() - owner.position2D;
			facingVec = DEMath.MakeLength(facingVec, movementPerCycle);
			owner.SetPosition(owner.position2D + facingVec);
		}
		owner.animPlayer.UpdateFacing(facingVec);
		
		Update_Flocking();
	}
	
	protected virtual float CalcMovementSpeed()
	{
		return owner.spreadsheet.movementPerCycle * speedMultiplier;
	}
	
	/// <summary>
	/// Runs once every 30 to 89 updates (30 plus nextUint mod 60) and never while boosted. Any
	/// same-side pursuing unit within 0.3 that still has waypoints and no active boost gets a 0.3
	/// boost, so it pulls ahead along its own path.
	/// </summary>
	protected void Update_Flocking()
	{
		if (flockingMovementLeft > 0)
		{
			return;
		}
		
		if (owner.world.updateCount < flockingNextUpdate) 
		{
			return;
		}
		flockingNextUpdate = owner.world.updateCount + 30 + (int)(owner.world.random.nextUint % 60);

		flockingMovementLeft = 0;

		DEGameState world = owner.world;
		for (int i = 0; i < world.ObjectCount(); i++)
		{
			var other = world.GetObjectByIndex(i) as DEObject_Unit;
			if (other != null && other != owner && other.friendly == owner.friendly && other.stateMachine.currentStateId == StateId.Pursue)
			{
				float sqd = (other.position2D - owner.position2D).sqrMagnitude;
				if (sqd < flockingMinDistanceBetweenUnitsSq)
				{
					var otherPursueState = other.stateMachine.Find(StateId.Pursue).obj as UnitState_Pursue;
					if (otherPursueState != null 
						&& otherPursueState.wayPoints != null 
						&& otherPursueState.wayPoints.Count > 0 
						&& otherPursueState.flockingMovementLeft <= 0)
					{
						otherPursueState.flockingMovementLeft = flockingMinDistanceBetweenUnits;
					}
				}
			}
		}
	}

	/// <summary>
	/// Joins walls that non-friendly units are already hitting within 3.1 of the current target. It
	/// returns false with null outputs if there are none or the target is already among them.
	/// Otherwise it tries them nearest first and returns the first wall A* can reach, with its
	/// path.
	/// </summary>
	protected static bool FindGroupAttackWall(DEObject_Unit unit, out List<Waypoint> newWaypoints, out DEObject_Wall newWall)
	{
		//find candidate walls
		var walls = FindWallsUnderAttack(unit, unit.targetObject, minimumDistance:3.1f);
		
		if (walls == null)
		{
			newWaypoints = null;
			newWall = null;
			return false;
		}
			
		//if current target is in the list, then dont change anything
		for (int i = 0; i < walls.Count; i++)
		{
			if (walls[i] == unit.targetObject)
			{
				newWaypoints = null;
				newWall = null;
				return false;
			}
		}
		
		//sort them, nearest ones first
		walls.Sort((DEObject_Wall a, DEObject_Wall b) =>
		{
			float sqrd_a = (a.position2D - unit.position2D).sqrMagnitude;
			float sqrd_b = (b.position2D - unit.position2D).sqrMagnitude;
			if (sqrd_a > sqrd_b)
				return +1;
			if (sqrd_a < sqrd_b)
				return -1;
			return 0;
		});					
		
		//find path to these walls, stop at the first one we can reach
		for (int i = 0; i < walls.Count; i++)
		{
			var candidateWall = walls[i];
			var candidateWaypoints = AStarSolver.FindWaypoints(unit.world.navigationGrid, unit.position2D, candidateWall.position2D, false, false, true, true);
			if (candidateWaypoints != null)
			{
				newWall = candidateWall;
				newWaypoints = candidateWaypoints;
				return true;
			}
		}
		
		newWall = null;
		newWaypoints = null;
		return false;
	}
	
	/// <summary>
	/// Gathers, each only once, the living walls targeted by non-friendly units other than owner
	/// that lie within minimumDistance of obj. It returns null rather than an empty list when none
	/// qualify.
	/// </summary>
	protected static List<DEObject_Wall> FindWallsUnderAttack(DEObject_Unit owner, DEObject obj, float minimumDistance)
	{
		List<DEObject_Wall> walls = null;
		
		var world = obj.world;
		
		for (int i = 0; i < world.ObjectCount(); i++)
		{
			var otherObj = world.GetObjectByIndex(i) as DEObject_Unit;
			if (otherObj != null && otherObj != owner && !otherObj.friendly)
			{
				var wall = otherObj.targetObject as DEObject_Wall;
				if (wall != null && wall.hitPoints > 0)
				{
					if ((obj.position2D - wall.position2D).sqrMagnitude <= minimumDistance * minimumDistance)
					{
						if (walls == null) 
						{
							walls = new List<DEObject_Wall>();
						}
						if (!walls.Contains(wall))
						{
							walls.Add(wall);
						}
					}
				}
			}
		}
		
		return walls;
	}
	
	/// <summary>
	/// Retargets owner to the first living non-navigable structure on the path that is not already
	/// its target, and cuts the path after it. This changes both owner.targetObject and the
	/// caller's list.
	/// </summary>
	protected static bool CheckSwitchToWallAttack(DEObject_Unit owner, List<Waypoint> wayPoints)
	{
		for (int i = 0; i < wayPoints.Count; i++)
		{
			var waypoint = wayPoints[i];
			DEObject objectAtWaypoint = waypoint.ObjectAt(owner.world);
			if (objectAtWaypoint != null 
				&& objectAtWaypoint != owner.targetObject
				&& objectAtWaypoint.hitPoints > 0 
				&& objectAtWaypoint is DEObject_Structure
				&& (objectAtWaypoint as DEObject_Structure).isNavigable == false)
			{
				owner.targetObject = objectAtWaypoint;
				wayPoints.RemoveRange(i + 1, wayPoints.Count - (i + 1)); //last waypoint is always the target, so we dont need it, because we go there anyway until we reach attack range
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// No post-processing is done when the path is empty or ends more than 1 unit from the target's
	/// position. Trailing waypoints inside the target are stripped before the flocking point is
	/// appended, so that point follows the last waypoint outside the target.
	/// </summary>
	protected void PostProcessPath(
		List<Waypoint> wayPoints, DEObject_Unit owner, 
		bool removeBuildingWaypoints, bool removeUnnecessaryWaypoints, bool addFlockingPoint)
	{
		if (wayPoints.Count <= 0 
			|| (wayPoints[wayPoints.Count - 1].GetPosition() - owner.targetObject.position2D).sqrMagnitude > 1)
		{
			return;
		}
		
		if (removeBuildingWaypoints)
		{
			for (int i = wayPoints.Count - 1; i >= 0; i--)
			{
				if (wayPoints[i].ObjectAt(owner.world) == owner.targetObject)
				{
					wayPoints.RemoveAt(i);
				}
				else
				{
					break;
				}
			}
		}
		
		if (addFlockingPoint)
		{
			AddFlockingPoint(wayPoints, owner);
		}
		
		if (removeUnnecessaryWaypoints)
		{
			AStarSolver.RemoveUnnecessaryWaypoints(owner.world.navigationGrid, wayPoints, owner.targetObject);
		}
		
		AddRandomOffset(wayPoints, owner.world.random);
	}
	
	/// <summary>
	/// One offset is drawn per path, -0.4 + 0.8·next per axis. It shifts only waypoints lying
	/// exactly on cell centres such as (3.5, 7.5), so the route moves as a whole and different
	/// units take slightly different lines.
	/// </summary>
	protected static void AddRandomOffset(List<Waypoint> wayPoints, DERandom random)
	{
		Vector2 offsetVec = new Vector2(-0.4f + 0.8f*random.next, -0.4f + 0.8f*random.next);
		
		for (int i = 0; i < wayPoints.Count; i++)
		{
			Vector2 pos = wayPoints[i].GetPosition();
			
			Vector2 posModOne = new Vector2(pos.x % 1, pos.y % 1);
			
			if ((half - posModOne).sqrMagnitude < 0.001f)
			{
				wayPoints[i].SetPosition(pos + offsetVec);
			}
		}
	}
	
	/// <summary>
	/// Makes up to 6 shape requests near the path's end, each with a fresh value of the world's
	/// flockingPointCounter. The first walkable point is appended; if none is walkable, the
	/// target's own position is appended instead.
	/// </summary>
	protected void AddFlockingPoint(List<Waypoint> wayPoints, DEObject_Unit owner)
	{
		Vector2 lastPoint;
		if (wayPoints.Count > 0) 
		{
			lastPoint = wayPoints[wayPoints.Count - 1].GetPosition();
		}
		else
		{
			lastPoint = owner.position2D;
		}
		
		int searchDepth = 6;
		
		int tries = searchDepth;
		bool isWalkable;
		Vector2 flockingPoint;
		do
		{
			flockingPoint = owner.targetObject.shape.FlockingPoint(lastPoint, searchDepth, owner.world.flockingPointCounter++);
			tries--;
			isWalkable = owner.world.IsWalkable(flockingPoint);
		}
		while (tries > 0 && !isWalkable);
		
		if (isWalkable)
		{
			wayPoints.Add(new Waypoint(flockingPoint));
		}
		else
		{
			wayPoints.Add(new Waypoint(owner.targetObject.position2D));
		}
	}
	
	/// <summary>
	/// Within spreadsheet attack range of the target's centre (for example range 3 at distance
	/// 2.5), it returns a one-waypoint path at the unit's own position; otherwise null.
	/// </summary>
	protected static List<Waypoint> FindImmediatePath(DEObject_Unit owner)
	{
		float attackRangeSq = owner.spreadsheet.attackRange;
		attackRangeSq *= attackRangeSq;
			
		if ((owner.targetObject.position2D - owner.position2D).sqrMagnitude < attackRangeSq)
		{
			List<Waypoint> wayPoints = new List<Waypoint>();
			wayPoints.Add(new Waypoint(owner.position2D));
			return wayPoints;
		}
		
		return null;
	}
	
	/// <summary>
	/// Paths to the target and cuts the path after the first waypoint within range of the target's
	/// shape. It returns null if there is no path, if no waypoint comes within range, or if a
	/// living non-navigable structure comes first.
	/// </summary>
	protected static List<Waypoint> FindShootOverWallRoute(DEObject_Unit owner)
	{
		var wayPoints = AStarSolver.FindWaypoints(
			owner.world.navigationGrid,
			owner.position2D, owner.targetObject.position2D, 
			true, false, true, true);
		if (wayPoints == null)
		{
			return null;
		}
		
		float attackRangeSq = owner.spreadsheet.attackRange;
		attackRangeSq *= attackRangeSq;
		
		for (int i = 0; i < wayPoints.Count; i++)
		{
			var waypoint = wayPoints[i];
			var waypointObj = waypoint.ObjectAt(owner.world) as DEObject_Structure;
			if (waypointObj != null && waypointObj.hitPoints > 0 && waypointObj.isNavigable == false)
			{
				return null;
			}
			
			Vector2 waypointPos = waypoint.GetPosition();
			Vector2 shapePos = owner.targetObject.shape.ClosestPoint(waypointPos);
			
			float distanceSq = (waypointPos - shapePos).sqrMagnitude;
			if (distanceSq <= attackRangeSq)
			{
				wayPoints.RemoveRange(i + 1, wayPoints.Count - (i + 1));
				return wayPoints;
			}
		}
		
		return null;
	}
}
