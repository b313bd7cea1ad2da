/*
 * Represents a one-tile connector that joins other connectors on orthogonally adjacent tiles of
 * world.navigationGrid into a network. Network queries flood-fill from this node and collect every
 * reachable connection exactly once. Size is the node count, and power comes either from node
 * levels or from whether the network touches a HighCommand. Moving or upgrading a node changes the
 * network, so both clear the world's cached network power, and ownerId is saved with the base
 * state.
 */
using System.Collections.Generic;
using UnityEngine;
using Priralin;

public class DEObject_Connection : DEObject_Structure
{
	public const int minimumNetworkSize = 0;

	public int ownerId = -1;

	public DEObject_Connection()
	{
		shape = new FShape_Rect(gridArea);
	}

	public override Vector2 gridArea
	{
		get { return Vector2.one; }
	}

	public override string objectTypeId
	{
		get { return "connection"; }
	}

	public static string spreadsheetName
	{
		get { return "Spreadsheets/Structures/Connection"; }
	}

	public override bool isNavigable
	{
		get { return true; }
	}

	public override bool isTargetable
	{
		get { return false; }
	}

	public override bool allowBuildMultiple
	{
		get { return true; }
	}

	public int ComputeNetworkSize()
	{
		// Each call runs a fresh flood fill, so the cost grows with the size of the network.
		return FindNetworkNodes(new List<DEObject_Connection>()).Count;
	}

	public int ComputeNetworkPower()
	{
        int computedNetworkPower = 0;
        List<DEObject_Connection> networkNodes = FindNetworkNodes(new List<DEObject_Connection>());
        for (int i = 0; i < networkNodes.Count; i++)
        {
            // Power here is the sum of node levels, e.g. three level-2 nodes give 6.
            computedNetworkPower += networkNodes[i].level;
        }
		
		return computedNetworkPower;
	}

	public void ComputeNetworkPowerAndSize(out int power, out int size)
	{
        bool hasHighCommand = false;

        power = 0;
        List<DEObject_Connection> networkNodes = FindNetworkNodes(new List<DEObject_Connection>());
        for (int i = 0; i < networkNodes.Count; i++)
        {
            DEObject_Connection node = networkNodes[i];
            power += node.level;
            // Checks the four neighbouring tiles of each node for a HighCommand, and the first hit
            // stops the scan.
            if (HasHighCommand(node.position2D + new Vector2(1, 0)) ||
                HasHighCommand(node.position2D + new Vector2(-1, 0)) ||
                HasHighCommand(node.position2D + new Vector2(0, -1)) ||
                HasHighCommand(node.position2D + new Vector2(0, 1)))
            {
                hasHighCommand = true;
                break;
            }
        }

        // Size comes from the full node list, so the early break above does not affect it.
        size = networkNodes.Count;
		// The level sum is replaced here: power ends as 1 if any scanned node borders a
		// HighCommand and 0 otherwise. E.g. four nodes with one next to a HighCommand give power 1
		// and size 4.
		if (!hasHighCommand)
		{
			power = 0;
		}
        else
        {
            power = 1;
        }
	}

	private bool HasHighCommand(Vector2 position)
	{
		int tileIndex = Map.PositionToTileIndex(position);
		// Tiles outside the checked range count as having no HighCommand.
		if (tileIndex < 0 || tileIndex >= Map.mapWidth * Map.mapWidth)
		{
			return false;
		}
		return world.navigationGrid[tileIndex] is DEObject_HighCommand;
	}

	private List<DEObject_Connection> FindNetworkNodes(List<DEObject_Connection> networkNodes)
	{
		// The shared list also serves as the visited set, so loops in the network end the
		// recursion instead of cycling.
		if (networkNodes.Contains(this))
		{
			return networkNodes;
		}
		networkNodes.Add(this);
		FindNetworkNodesAtPosition(networkNodes, position2D + new Vector2(1, 0));
		FindNetworkNodesAtPosition(networkNodes, position2D + new Vector2(-1, 0));
		FindNetworkNodesAtPosition(networkNodes, position2D + new Vector2(0, 1));
		FindNetworkNodesAtPosition(networkNodes, position2D + new Vector2(0, -1));
		return networkNodes;
	}

	private void FindNetworkNodesAtPosition(List<DEObject_Connection> networkNodes, Vector2 position)
	{
		int tileIndex = Map.PositionToTileIndex(position);
		// Neighbour positions that fall off the grid are skipped.
		if (tileIndex < 0 || tileIndex >= world.navigationGrid.Length)
		{
			return;
		}
		DEObject_Connection connection = (world.navigationGrid[tileIndex] as DEObject_Connection);
		if (connection != null)
		{
			connection.FindNetworkNodes(networkNodes);
		}
	}

	public override void PopulateInfoGrid(PopulateInfoGridDelegate addContentLine, bool forUpgrade)
	{
		// Size is computed inside the delegate, so it is recalculated each time the line is read,
		// while power below is computed once and captured.
		addContentLine(UIText.Get("network_size"), () => ComputeNetworkSize().ToString());

        int currentPower = this.ComputeNetworkPower();
        if (forUpgrade)
        {
            // The upgrade view shows the current level-sum power against that value plus one.
            addContentLine(
                UIText.Get("network_power"), 
                UpgradeDeltaDelegate(currentPower, currentPower + 1)
                );
        }
        else
        {
            addContentLine(UIText.Get("network_power"), () => "#FFFF00FF" + currentPower.ToString());
        }
	}

	public override bool ProcessMessage(DEObjectData message)
	{
		var msgId = message.GetString("id");

		if (msgId == "moveStructure")
		{
			// Only a move that the base class accepts changes adjacency, so the cache is cleared
			// only on success.
			if (base.ProcessMessage(message))
			{
				world.InvalidateNetworkPowerCaches();
				return true;
			}

			return false;
		}

		return base.ProcessMessage(message);
	}

	protected override void FinishUpgrade()
	{
		base.FinishUpgrade();

		// Node levels feed network power, so cached values go stale after an upgrade.
		world.InvalidateNetworkPowerCaches();
	}

	#region Save/Restore

	public override DEObjectData Save()
	{
		DEObjectData dEObjectData = base.Save();
		dEObjectData.SetInt("ownerId", ownerId);

		return dEObjectData;
	}

	public override bool Restore(DEObjectData data)
	{
		if (!base.Restore(data))
		{
			return false;
		}

		// Data without an ownerId restores the unowned value -1.
		this.ownerId = data.GetInt("ownerId", -1);

		return true;
	}

	#endregion Save/Restore
}
