/*
 * A storage structure holding LifeForce and Currency0 that also sets per-type building limits and
 * upgrade caps from its spreadsheet at the current level. It writes itself into the navigation
 * grid through a 5x5 mask scaled over its footprint. The mask leaves the border cells empty except
 * the bottom centre, so grid lookups see the HighCommand only in the masked cells.
 * LevelWhenMoreIsAvailable changes level for a moment to read the values of later levels.
 */
using UnityEngine;

public class DEObject_HighCommand : DEObject_Storage
{
	public DEObject_HighCommand()
	{
		shape = new FShape_Rect(new Vector2(3, 4));

		storages[(int)DECurrencyType.LifeForce] = new DECurrencyStorage(DECurrencyType.LifeForce, this);
		storages[(int)DECurrencyType.Currency0] = new DECurrencyStorage(DECurrencyType.Currency0, this);
	}

	public override string objectTypeId
	{
		get { return "highCommand"; }
	}
	
	public static string spreadsheetName
	{
		get { return "Spreadsheets/Structures/HighCommand"; }
	}
	
    public override Vector2 gridArea
    {
		get { return DE.isGC ? new Vector2(6, 6) : new Vector2(5, 5); }
    }

    // set the position of the HighCommand in the NavigationGrid array
    public override void UpdateNavigationGrid(bool enabled)
    {
        // A change between on and off forces a rewrite even when the flag is not set.
        if (enabled != _navigationGridWasOn)
        {
            _navigationGridNeedsUpdate = true;
        }

        // Skips the work when nothing has changed or when the building or the grid is not
        // available.
        if (!_navigationGridNeedsUpdate || !Map.IsWithinBounds(this) || world == null || world.navigationGrid == null)
        {
            return;
        }
        DEObject_Structure valueToSet = enabled ? this : null;
        FShape_Rect boundingRect = FShape_Rect.CreateBoundingRect(outerBounds);
        int minX = (int)boundingRect.topLeft.x;
        int minY = (int)boundingRect.topLeft.y;
        int maxX = (int)boundingRect.bottomRight.x;
        int maxY = (int)boundingRect.bottomRight.y;

		var t = new int[] {
			0, 0, 0, 0, 0,
			0, 1, 1, 1, 0,
			0, 1, 1, 1, 0,
			0, 1, 1, 1, 0,
			0, 0, 1, 0, 0
		}; //Declaring pattern to enable non rect shapes for the nav grid. It works on a 5x5 pattern grid, laid proportionally over the footprint of the hc (cell by cell on a 5x5 one).

        for (int y = minY; y < maxY; ++y)
        {
            for (int x = minX; x < maxX; ++x)
            {
                int idx = y * Map.mapWidth + x;
                DEObject_Structure navigationGridElement = world.navigationGrid[idx];
                if (navigationGridElement != null && navigationGridElement != this) // don't want our own element, this gets messed up when we have both "StructureBelowMe" and "ThisRect"
                {
                    // Overlapped neighbours are flagged to redraw their own cells, since this pass
                    // may overwrite them.
                    navigationGridElement._navigationGridNeedsUpdate = true;
                }
					if(valueToSet != null)
					{
						// Maps each cell to the mask with integer division: row (y-minY)*5/height
						// and column (x-minX)*5/width. On a 6-wide footprint, offset 5 maps to
						// 25/6 = 4, the last mask column, while a 5x5 footprint maps one to one.
						world.navigationGrid[idx] = t[(y - minY) * 5 / (maxY - minY) * 5 + (x - minX) * 5 / (maxX - minX)] == 1 ? valueToSet : null;
					}
					else
					{
                // Disabling clears the whole bounding rect, mask or not.
                world.navigationGrid[idx] = valueToSet;
					}
				}
			}
        _navigationGridNeedsUpdate = false;
        _navigationGridWasOn = enabled;
    }

    public bool CanBuild(string objectTypeId)
    {
        if (objectTypeId == null)
        {
            return false;
        }

        int max = MaxNumberOfObjects(objectTypeId);
        int count = world.CountObjectsWithId(objectTypeId);
        // E.g. a maximum of 2 with 2 already built gives false, and a type with no key has a
        // maximum of 0, so it can never be built.
        return (count + 1) <= max;
    }

    public int MaxNumberOfObjects(string objectTypeId)
    {
		if (world.unlimitedBuildings)
		{
			return 9999;
		}
		return spreadsheet.GetInt(objectTypeId + "_maxCount", 0);
    }

    public int LevelWhenMoreIsAvailable(string objectTypeId)
    {
        int currentLevel = level;
        int currentMax = MaxNumberOfObjects(objectTypeId);
        int targetLevel = -1;
        // Scans higher levels by setting level, since spreadsheet reads depend on it, then
        // restores level afterwards; -1 means no later level raises the limit. E.g. a maximum of 2
        // at level 3 that rises to 3 at level 5 returns 5.
        for (int l = currentLevel + 1; l <= spreadsheet.maxLevel; ++l)
        {
            level = l;
            if (MaxNumberOfObjects(objectTypeId) > currentMax)
            {
                targetLevel = l;
                break;
            }
        }
        level = currentLevel;
        return targetLevel;
    }

    public bool CanUpgrade(string objectTypeId, int toLevel)
    {
        if (objectTypeId == null)
        {
            return false;
        }

        string maxLevelKey = objectTypeId + "_maxLevel";
        int maxLevelForObject = spreadsheet.GetInt(maxLevelKey, 0);

        // A missing key gives 0, which blocks any upgrade to a positive level.
        return toLevel <= maxLevelForObject;
    }
}
