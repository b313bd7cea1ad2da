/*
 * Moves an attacking unit out of the battle. OnStart asks AStarSolver for waypoints from the
 * unit's position to the nearest map edge. Each Update then steps the unit along them by
 * movementPerCycle, snapping onto a waypoint once it is within one step and dropping that
 * waypoint. When no waypoints remain, including when none were found, the unit is removed from the
 * world. At zero hit points it switches to Dead instead. The waypoint list lives only between
 * OnStart and OnEnd.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An attacking unit walks to the nearest edge of the map and leaves the battle.
/// </summary>
public class UnitState_Retreat : UnitState
{
    private List<Waypoint> wayPoints;

    public UnitState_Retreat(DEObject_Unit owner) : base(owner)
    {
    }

    public override void OnStart(StateId previousState)
    {
        wayPoints = AStarSolver.FindWaypoints_Attack(owner.world.navigationGrid, owner.position2D, FindClosestEdgePosition(owner.position2D), true, true, true);
        if (wayPoints != null && wayPoints.Count > 0)
        {
            owner.animPlayer.SetAnim("move", wayPoints[0].GetPosition() - owner.position2D);
        }
    }

    public override void OnEnd(StateId nextState)
    {
        wayPoints = null;
    }

    private static Vector2 FindClosestEdgePosition(Vector2 pos)
    {
        float edge = Map.mapWidth - 0.5f;
        float left = pos.x;
        float right = Map.mapWidth - pos.x;
        float top = pos.y;
        float bottom = Map.mapWidth - pos.y;
        float closest = Mathf.Min(Mathf.Min(left, right), Mathf.Min(top, bottom));
        // Targets sit half a tile inside the edge. Ties go to left, then right, then top, then
        // bottom. For example, on a 40-wide map at (3, 20) the left gap of 3 is smallest, so the
        // target is (0.5, 20).
        if (closest == left)
        {
            return new Vector2(0.5f, pos.y);
        }
        if (closest == right)
        {
            return new Vector2(edge, pos.y);
        }
        if (closest == top)
        {
            return new Vector2(pos.x, 0.5f);
        }
        return new Vector2(pos.x, edge);
    }

    public override void Update()
    {
        if (owner.hitPoints <= 0)
        {
            SetState(StateId.Dead);
            return;
        }
        if (wayPoints == null || wayPoints.Count == 0)
        {
            // Off the map: the unit has left the battle
            owner.RemoveFromWorld();
            return;
        }

        float movementPerCycle = owner.spreadsheet.movementPerCycle;
        Vector2 distance = wayPoints[0].GetPosition() - owner.position2D;
        // Within one step, snap onto the waypoint instead of overshooting it, then face the next
        // one.
        if (distance.sqrMagnitude <= movementPerCycle * movementPerCycle)
        {
            owner.SetPosition(wayPoints[0].GetPosition());
            wayPoints.RemoveAt(0);
            if (wayPoints.Count > 0)
            {
                owner.animPlayer.UpdateFacing(wayPoints[0].GetPosition() - owner.position2D);
            }
        }
        else
        {
            owner.SetPosition(owner.position2D + DEMath.MakeLength(distance, movementPerCycle));
            owner.animPlayer.UpdateFacing(distance);
        }
    }
}
