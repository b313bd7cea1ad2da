/*
 * Base of structures that house units. Each HousedUnit in housedUnits describes one unit by type
 * and level, and may link to the live unit object through obj. HouseUnit admits a unit only while
 * the spreadsheet capacity leaves room, links it to this house and adds it to the world. HasUnit
 * finds a housed unit, and can take it out. After a Restore, which rebuilds the list from saved
 * data, RestoreUnits creates the missing unit objects and places them around the structure.
 */
using UnityEngine;

/// <summary>
/// A structure that houses units: barracks, hutches and every populatable structure.
/// </summary>
public abstract class DEObject_UnitStorage : DEObject_Structure {

	public HousedUnits housedUnits = new HousedUnits();

	public int usedHousingSpace {
		get {
			return housedUnits.totalHousingSpaceUsed;
		}
	}

	public int GetHousingSpaceLeft() {
		// For example, a capacity of 20 with 15 used leaves 5, so a unit needing 5 still fits and
		// one needing 6 does not.
		return spreadsheet.capacity - usedHousingSpace;
	}

	public bool HasHousingSpace( int housingSpace ) {
		return GetHousingSpaceLeft() >= housingSpace;
	}

	public bool HouseUnit( DEObject_Unit unit ) {
		if( !HasHousingSpace( unit.spreadsheet.housingSpace ) ) {
			return false;
		}
		unit.house = this;
		unit.houseId = id;
		unit.friendly = true;
		housedUnits.Add( HousedUnit.FromUnit( unit ) );
		// A unit that is already in the world is linked to this house without being added to the
		// world a second time.
		if( !world.HasObject( unit ) ) {
			world.AddObject( unit );
		}
		return true;
	}

	// a housed unit that names the same object is taken before one that only has the same type and level
	public bool HasUnit( UnitDescriptor unit, bool removeIt ) {
		HousedUnit wanted = unit as HousedUnit;
		int found = -1;
		for( int i = 0; i < housedUnits.Size(); i++ ) {
			HousedUnit housedUnit = housedUnits.GetAt( i );
			// An exact match ends the search at once. It is either the same descriptor or a
			// descriptor linked to the same unit object.
			if( housedUnit == unit || ( wanted != null && wanted.obj != null && housedUnit.obj == wanted.obj ) ) {
				found = i;
				break;
			}
			// Otherwise the first entry with the same type and level is remembered, but the loop
			// keeps looking for an exact match. A houseId below 0 accepts any house; any other
			// value must be this structure's id.
			if( found < 0 && housedUnit.objectTypeId == unit.objectTypeId && housedUnit.level == unit.level && ( unit.houseId < 0 || unit.houseId == id ) ) {
				found = i;
			}
		}
		if( found < 0 ) {
			return false;
		}
		if( removeIt ) {
			housedUnits.RemoveAt( found );
		}
		return true;
	}

	public HousedUnit GetHousedUnit( DEObject_Unit unit ) {
		for( int i = 0; i < housedUnits.Size(); i++ ) {
			if( housedUnits.GetAt( i ).obj == unit ) {
				return housedUnits.GetAt( i );
			}
		}
		return null;
	}

	// a random position within the structure's area, relative to its centre
	public virtual Vector3 SelectRelativeIdlePositionForUnit( DEObject_Unit unit ) {
		// random.next lies in [0,1), so each axis spans half the grid area either side of the
		// centre; for a 3-wide area, x lies in [-1.5, 1.5). Each call advances the world's shared
		// random sequence.
		return new Vector3( ( world.random.next - 0.5f ) * gridArea.x, ( world.random.next - 0.5f ) * gridArea.y, 0f );
	}

	// creates the unit objects of the housed units after a restore
	public void RestoreUnits() {
		for( int i = 0; i < housedUnits.Size(); i++ ) {
			HousedUnit housedUnit = housedUnits.GetAt( i );
			// Entries that already have a unit object are skipped, so calling this twice creates
			// no duplicates.
			if( housedUnit.obj != null ) {
				continue;
			}
			DEObject_Unit unit = DEObjectFactory.Create<DEObject_Unit>( housedUnit.objectTypeId );
			if( unit == null ) {
				DEDebug.LogError( "Unable to restore housed unit " + housedUnit );
				continue;
			}
			unit.level = housedUnit.level;
			unit.house = this;
			unit.houseId = id;
			unit.friendly = true;
			unit.RestoreHitpoints();
			housedUnit.obj = unit;
			unit.SetPosition( position3D + SelectRelativeIdlePositionForUnit( unit ) );
			world.AddObject( unit );
		}
	}

	public override DEObjectData Save() {
		DEObjectData data = base.Save();
		// An empty list writes no key. Restore reads a missing key as an empty list.
		if( housedUnits.Size() > 0 ) {
			data.SetData( "housedUnits", housedUnits.Save() );
		}
		return data;
	}

	public override bool Restore( DEObjectData data ) {
		if( !base.Restore( data ) ) {
			return false;
		}
		housedUnits = new HousedUnits();
		if( data.ContainsKey( "housedUnits" ) ) {
			housedUnits.Restore( data.GetData( "housedUnits" ) );
		}
		// Every restored entry is pointed back at this structure's id.
		for( int i = 0; i < housedUnits.Size(); i++ ) {
			housedUnits.GetAt( i ).houseId = id;
		}
		return true;
	}
}
