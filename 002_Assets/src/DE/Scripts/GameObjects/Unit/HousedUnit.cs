/// <summary>
/// A unit that lives in a structure, with the unit object when it has been instantiated.
/// </summary>
public class HousedUnit : UnitDescriptor {
	public DEObject_Unit obj;

	public static HousedUnit FromUnit( DEObject_Unit unit ) {
		HousedUnit housedUnit = new HousedUnit();
		housedUnit.objectTypeId = unit.objectTypeId;
		housedUnit.level = unit.level;
		housedUnit.houseId = unit.houseId;
		housedUnit.obj = unit;
		return housedUnit;
	}
}
