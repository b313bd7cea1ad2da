/*
 * Finds tile paths with A* on a square grid of Map.mapWidth by Map.mapWidth, indexing tiles as y *
 * mapWidth + x. A single shared instance owns the score and set buffers. The private FindWaypoints
 * takes it with Get, runs FindPath and hands it back with Release, so searches must not overlap.
 * The public FindWaypoints methods convert positions to indices, drop the start tile and may
 * append the exact goal position. RemoveUnnecessaryWaypoints can then shorten the result with
 * line-of-sight checks.
 */
using UnityEngine;
using System.Collections.Generic;

public class AStarSolver
{
	/// <summary>
	/// Number of expansions after which FindPath stops and returns either null or a partial path to
	/// the best open node.
	/// </summary>
	public static int MaxIterations = 200;
	
	static AStarSolver instance;
	
	private AStarSolver()
	{
	}
	
	/// <summary>
	/// Logs an error if the instance is still marked allocated, but returns it anyway.
	/// </summary>
	private static AStarSolver Get()
	{
		if (instance == null)
		{
			instance = new AStarSolver();
		}
		
		if (instance.allocated)
		{
			Debug.LogError("AStar solver already allocated in game. Make sure it's released before calling Get()");
		}
		
		instance.OnAllocated();
		return instance;
	}
	
	private static void Release(AStarSolver solver)
	{
		if (!solver.allocated)
		{
			Debug.Log("Solver was not allocated!");
		}
		solver._allocated = false;
	}
	
	public bool allocated
	{
		get
		{
			return _allocated;
		}
	}
	
	void OnAllocated()
	{
		allowWalls = false;
		_allocated = true;
	}
	
	#region Buffer Allocation
	/// <summary>
	/// Per-tile buffers indexed like the grid; cameFrom holds -1 for a node with no predecessor,
	/// which is where ReconstructPath stops.
	/// </summary>
	float[] f_score = new float[Map.mapWidth * Map.mapWidth];
	float[] g_score = new float[Map.mapWidth * Map.mapWidth];
	int[] cameFrom = new int[Map.mapWidth * Map.mapWidth];
	
	bool allowDiagonal = true;
	
	byte[] closetSetBuffer = new byte[Map.mapWidth * Map.mapWidth];
	byte[] openSetBuffer = new byte[Map.mapWidth * Map.mapWidth];
	List<int> openSetList = new List<int>();
	List<int> neighborList = new List<int>();
	DEObjectBase objectAtStartingPoint;
	DEObjectBase objectAtGoal;
	
	bool allowWalls;
	bool _allocated;
	
	void ResetArrays()
	{
		for (int i = 0; i < Map.mapWidth * Map.mapWidth; ++i)
		{
			f_score[i] = 0.0f;
			g_score[i] = 0.0f;
			cameFrom[i] = -1;
		}
	}
	
	Vector2 GetPos(int nodeIndex)
	{
		return new Vector2(nodeIndex % Map.mapWidth, nodeIndex / Map.mapWidth);
	}
	
	float Heuristic(int a, int b)
	{
		Vector2 aPos = GetPos(a);
		Vector2 bPos = GetPos(b);
		
		return (aPos - bPos).magnitude;
	}
	
	/// <summary>
	/// Step cost between adjacent tiles: 1 for an orthogonal move (index difference 1 or mapWidth)
	/// and sqrt 2 otherwise, scaled by tile cost. With walls allowed, entering a wall costs 1.5
	/// times as much, so a diagonal onto a wall costs about 2.12. Without diagonals, entering a
	/// connection is almost free and leaving one costs double.
	/// </summary>
	float Heuristic(DEObject_Structure[] grid, int current, int neighbor)
	{
		int dif = neighbor - current;
		if (dif < 0) dif = -dif;
		
		float nodeCost = 1.0f;
		
		if (allowWalls && (grid[neighbor] is DEObject_Wall))
		{
			nodeCost = 1.5f;
		}
		
		if (!allowDiagonal)
		{
			if (grid[neighbor] is DEObject_Connection)
			{
				nodeCost = 0.0001f;
			}
			else if (grid[current] is DEObject_Connection)
			{
				nodeCost = 2.0f;
			}
		}
		
		float distance;
		
		if (dif == 1 || dif == Map.mapWidth)
		{
			distance = 1.0f;
		}
		else
		{
			distance = Mathf.Sqrt(1.0f + 1.0f);
		}
		
		return distance * nodeCost;
	}
	
	/// <summary>
	/// Rejects indices off the grid; accepts empty tiles, the start and goal occupants, walls when
	/// they are allowed, and navigable structures.
	/// </summary>
	void AddNode(int node, DEObject_Structure[] grid, List<int> list)
	{
		if (node >= 0 && node < Map.mapWidth * Map.mapWidth)
		{
			if ((grid[node] == null || grid[node] == objectAtStartingPoint || grid[node] == objectAtGoal ||
			     (allowWalls && grid[node] is DEObject_Wall)) || grid[node].isNavigable)
			{
				list.Add(node);
			}
		}
	}
	
	/// <summary>
	/// Sideways moves are taken only when the tile is not on the first or last column, which keeps
	/// the index arithmetic from wrapping to the other end of a row. Vertical moves off the top or
	/// bottom fall outside the array, and AddNode drops them.
	/// </summary>
	void NeighborNodes(int nodeIndex, DEObject_Structure[] grid, List<int> output)
	{
		output.Clear();
		
		if (nodeIndex % Map.mapWidth != 0)
		{
			AddNode(nodeIndex - 1, grid, output);
			if (allowDiagonal)
			{
				AddNode(nodeIndex - Map.mapWidth - 1, grid, output);
				AddNode(nodeIndex + Map.mapWidth - 1, grid, output);
			}
		}
		
		if (nodeIndex % Map.mapWidth != Map.mapWidth - 1)
		{
			AddNode(nodeIndex + 1, grid, output);
			if (allowDiagonal)
			{
				AddNode(nodeIndex - Map.mapWidth + 1, grid, output);
				AddNode(nodeIndex + Map.mapWidth + 1, grid, output);
			}
		}
		
		AddNode(nodeIndex - Map.mapWidth, grid, output);
		AddNode(nodeIndex + Map.mapWidth, grid, output);
	}
	
	/// <summary>
	/// Recurses back through cameFrom to the start and appends on the way out, which gives
	/// start-to-current order.
	/// </summary>
	List<int> ReconstructPath(int currentNode)
	{
		if (cameFrom[currentNode] != -1)
		{
			List<int> nodeList = ReconstructPath(cameFrom[currentNode]);
			nodeList.Add(currentNode);
			return nodeList;
		}
		else
		{
			List<int> nodeList = new List<int>();
			nodeList.Add(currentNode);
			return nodeList;
		}
	}
	
	byte[] InitialiseBuffer(byte[] buffer, byte value)
	{
		for (int i = 0, count = buffer.Length; i < count; ++i)
		{
			buffer[i] = value;
		}
		return buffer;
	}
	
	/// <summary>
	/// The open set is a list kept sorted by f_score, so its head is the best node. A new node is
	/// inserted after every node with equal or lower f, which keeps ties in insertion order.
	/// </summary>
	List<int> FindPath(DEObject_Structure[] grid, int start, int goal, bool allowWalls, bool allowPartialPaths, bool allowDiagonal)
	{
		this.allowWalls = allowWalls;
		this.allowDiagonal = allowDiagonal;
		if (start < 0 || goal < 0 || start >= Map.mapWidth * Map.mapWidth || goal >= Map.mapWidth * Map.mapWidth)
		{
			return null;
		}
		
		// A start equal to the goal gives a one-tile path, which the private FindWaypoints then
		// trims to empty.
		if (start == goal)
		{
			List<int> list = new List<int>();
			list.Add(goal);
			return list;
		}
		
		objectAtStartingPoint = grid[start];
		objectAtGoal = grid[goal];
		
		ResetArrays();
		
		byte[] closedSet = InitialiseBuffer(closetSetBuffer, 0);
		
		byte[] openSetMembership = InitialiseBuffer(openSetBuffer, 0);
		
		List<int> openSet = openSetList;
		openSetList.Clear();
		openSet.Add(start);
		openSetMembership[start] = 1;
		
		g_score[start] = 0.0f;
		f_score[start] = g_score[start] + Heuristic(start, goal);
		
		int iterationCount = 0;
		
		while (openSet.Count > 0)
		{
			int shiftedNode = openSet[0];   // Lowest f_score value
			
			if (shiftedNode == goal)
			{
				return ReconstructPath(goal);
			}
			
			int current = openSet[0];   // Lowest f_score value
			openSet.RemoveAt(0);
			openSetMembership[current] = 0;
			
			closedSet[shiftedNode] = 1;
			
			List<int> adj = neighborList;
			NeighborNodes(shiftedNode, grid, adj);
			
			for (int i = 0; i < adj.Count; ++i)
			{
				int neighbor = adj[i];
				
				float tentativeScore = g_score[shiftedNode] + Heuristic(grid, shiftedNode, neighbor);
				
				// g_score starts at 0 for every tile, so for an unreached tile this test is always
				// true and only the closed check can skip it. A closed tile reached more cheaply
				// is reopened.
				if (tentativeScore >= g_score[neighbor])
				{
					if (closedSet[neighbor] == 1)
						continue;
				}
				
				bool inOpenSet = openSetMembership[neighbor] == 1;
				// Unreached tiles enter through !inOpenSet; an open tile with a better score is
				// removed and reinserted at its new sorted position.
				if (tentativeScore < g_score[neighbor] || !inOpenSet)
				{
					cameFrom[neighbor] = shiftedNode;
					g_score[neighbor] = tentativeScore;
					f_score[neighbor] = g_score[neighbor] + Heuristic(neighbor, goal);
					if (!inOpenSet || openSet.Remove(neighbor))
					{
						int j = 0;
						
						for (; j < openSet.Count; ++j)
						{
							if (f_score[openSet[j]] > f_score[neighbor])
							{
								break;
							}
						}
						
						openSet.Insert(j, neighbor);
						openSetMembership[neighbor] = 1;
					}
				}
			}
			
			// With MaxIterations at 200, the loop gives up after its 201st expansion.
			iterationCount++;
			if (iterationCount > MaxIterations)
			{
				if (allowPartialPaths)
				{
					return ReconstructPath(openSet[0]);
				}
				else
					return null;
			}
		}
		
		return null;
	}
	#endregion
	
	private static List<Waypoint> FindWaypoints(DEObject_Structure[] grid, int start, int goal, bool allowWalls, bool allowPartialPaths, bool allowDiagonal)
	{
		List<Waypoint> result = null;
		AStarSolver solver = Get();
		
		List<int> list = solver.FindPath(grid, start, goal, allowWalls, allowPartialPaths, allowDiagonal);
		
		if (list != null)
		{
			// The first path node is the start tile, so copying begins at index 1.
			result = new List<Waypoint>();   // Skip the first
			
			for (int i = 1; i < list.Count; ++i)
			{
				result.Add(new Waypoint(list[i]));
			}
		}
		
		Release(solver);
		
		return result;
	}
	
	public static List<Waypoint> FindWaypoints(DEObject_Structure[] grid, Vector2 start, Vector2 goal, bool allowWalls, bool allowPartialPaths, bool addGoalIfFullPathFound, bool allowDiagonal)
	{
		int startIndex = Map.PositionToTileIndex(start);
		int goalIndex = Map.PositionToTileIndex(goal);
		List<Waypoint> waypoints = FindWaypoints(grid, startIndex, goalIndex, allowWalls, allowPartialPaths, allowDiagonal);
		if (waypoints != null)
		{
			// The goal position itself is added when it lies within reach of the last waypoint, or
			// of the start when no waypoints remain.
			if (addGoalIfFullPathFound &&
			    ((waypoints.Count == 0 && ArePositionsAdjacent(start, goal)) ||
			 (waypoints.Count > 0 && ArePositionsAdjacent(waypoints[waypoints.Count-1].GetPosition(), goal))))
			{
				waypoints.Add(new Waypoint(goal));
			}
			
			// An empty path is reported as null.
			if (waypoints.Count == 0)
			{
				waypoints = null;
			}
		}
		
		return waypoints;
	}
	
	/// <summary>
	/// A squared distance under 4 means closer than 2 units: (0,0) and (1,1) give 2 and count as
	/// adjacent, while (2,0) gives 4 and does not.
	/// </summary>
	public static bool ArePositionsAdjacent(Vector2 a, Vector2 b)
	{
		return (a - b).sqrMagnitude < 4;
	}
	
	public static List<Waypoint> FindWaypoints_Attack(DEObject_Structure[] navigationGrid, Vector2 start, Vector2 goal, bool forceDestinationIfNoPathPossible, bool allowPartialPathsOnFirstSearch, bool allowDiagonal)
	{
		List<Waypoint> wayPoints;
		
		// The first search avoids walls. If it fails, a second search may pass through walls and
		// accepts a partial path.
		wayPoints = FindWaypoints(navigationGrid, start, goal, false, allowPartialPathsOnFirstSearch, true, allowDiagonal);
		
		if (wayPoints == null)
		{
			wayPoints = FindWaypoints(navigationGrid, start, goal, true, true, true, allowDiagonal);
		}
		
		if (forceDestinationIfNoPathPossible)
		{
			if (wayPoints == null)
			{
				wayPoints = new List<Waypoint>();
			}
			
			// The goal is appended unless the last waypoint already lies within 1 unit of it.
			if (wayPoints.Count == 0 || (wayPoints[wayPoints.Count - 1].GetPosition() - goal).sqrMagnitude > 1)
			{
				wayPoints.Add(new Waypoint(goal));
			}
		}
		
		return wayPoints;
	}
	
	/// <summary>
	/// Repeatedly tests the straight line from the third-last waypoint to the last one. If every
	/// sampled tile is empty or holds the target, the middle waypoint is dropped; the first blocked
	/// line ends the pruning.
	/// </summary>
	public static void RemoveUnnecessaryWaypoints(DEObject_Structure[] navigationGrid, List<Waypoint> wayPoints, DEObject targetObject)
	{
		while (wayPoints.Count > 2)
		{
			float dist = 0.3f;
			
			Vector2 origin = wayPoints[wayPoints.Count - 3].GetPosition();
			Vector2 target = wayPoints[wayPoints.Count - 1].GetPosition();
			
			Vector2 step = target - origin;
			float remain = step.magnitude;
			
			if (remain > 0.001f)
			{
				step = DEMath.MakeLength(step, dist);
			}
			
			// Ray trace
			while (remain > dist)
			{
				// Samples every 0.3 units until 0.3 or less remains, so a 1-unit line is checked
				// at 0.3, 0.6 and 0.9.
				origin = origin + step;
				remain -= dist;
				
				int index = (int)origin.y * Map.mapWidth + (int)origin.x;
				
				if (navigationGrid[index] != null && navigationGrid[index] != targetObject)
				{
					return;
				}
			}
			
			wayPoints.RemoveAt(wayPoints.Count - 2);
		}
	}
	
	public static void DebugRenderPath(DEGameState gameState, List<Waypoint> wayPoints)
	{
		for (int i = 0; i < wayPoints.Count; ++i)
		{
			Waypoint wp = wayPoints[i];
			
			// Green marks a free tile, red an occupied one and blue the last waypoint, all at half
			// transparency.
			Color c = Color.green;
			
			if (wp.ObjectAt(gameState) != null)
			{
				c = Color.red;
			}
			
			if (i == wayPoints.Count - 1)
			{
				c = Color.blue;
			}
			
			c.a = 0.5f;
			
			DebugRender.DrawTile(wp.GetPosition(), c);
		}
	}
}
