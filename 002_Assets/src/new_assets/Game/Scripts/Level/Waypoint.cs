/*
 * Holds one 2D path point, built from a tile centre or a raw position, and finds the
 * navigation-grid entry under it, returning null when the tile index is out of range.
 */
using UnityEngine;


public class Waypoint
{
    public Vector2 position;
    public Waypoint(int tileIndex)
    {
        SetPosition(Map.TileIndexToCentre(tileIndex));
    }

    public Waypoint(Vector2 position)
    {
        SetPosition(position);
    }

    public void SetPosition(Vector2 position)
    {
        this.position = position;
    }

    public Vector2 GetPosition()
    {
        return position;
    }

    public DEObject ObjectAt(DEGameState world)
    {
        int tileIndex = Map.PositionToTileIndex(position);
        if (tileIndex >= 0 && tileIndex < world.navigationGrid.Length)
        {
            return world.navigationGrid[tileIndex];
        }
        return null;
    }
}
