using System.Collections.Generic;

/// <summary>
/// The units of one type and level that are available, and how many there were to begin with.
/// </summary>
public class UnitQuantity
{
	private List<UnitDescriptor> units = new List<UnitDescriptor>();
	public int max;

	public int current
	{
		get { return units.Count; }
	}

	public UnitDescriptor Peek()
	{
		return units.Count > 0 ? units[0] : null;
	}

	public UnitDescriptor GetAndRemoveNext()
	{
		UnitDescriptor unit = Peek();
		if (unit != null)
		{
			units.RemoveAt(0);
		}
		return unit;
	}

	public void Add(UnitDescriptor unit)
	{
		units.Add(unit);
	}

	/// <summary>
	/// Groups the world's deployable units by type and level; keys are "objectTypeId_level_N".
	/// </summary>
	public static Dictionary<string, UnitQuantity> MakeAvailableUnitsList(DEGameState world, bool includeForcesDeployer = false)
	{
		Dictionary<string, UnitQuantity> list = new Dictionary<string, UnitQuantity>();
		foreach (HousedUnit unit in world.ListAvailableUnits(includeForcesDeployer))
		{
			string key = unit.objectTypeId + "_level_" + unit.level;
			UnitQuantity quantity;
			if (!list.TryGetValue(key, out quantity))
			{
				quantity = new UnitQuantity();
				list.Add(key, quantity);
			}
			quantity.Add(unit);
			quantity.max++;
		}
		return list;
	}
}
