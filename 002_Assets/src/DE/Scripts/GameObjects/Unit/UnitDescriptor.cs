/// <summary>
/// Names a unit by its type and level, and the structure that houses it.
/// </summary>
public class UnitDescriptor {
	/// <summary>
	/// level and houseId travel with objectTypeId; -1 in houseId is the value a descriptor has
	/// until a house is set, and LoadFromData passes -1 as the default when reading it back.
	/// </summary>
	public string objectTypeId;
	public int level;
	public int houseId = -1;

	public UnitDescriptor() {
	}

	public virtual DEObjectData ToData() {
		DEObjectData data = new DEObjectData();
		data.SetString( "objectTypeId", objectTypeId );
		data.SetInt( "level", level );
		data.SetInt( "houseId", houseId );
		return data;
	}

	public virtual bool LoadFromData( DEObjectData data ) {
		// Null data or a missing objectTypeId fails the load before any field is written, so the
		// descriptor keeps its earlier values.
		if( data == null || string.IsNullOrEmpty( data.GetString( "objectTypeId" ) ) ) {
			return false;
		}
		objectTypeId = data.GetString( "objectTypeId" );
		level = data.GetInt( "level" );
		houseId = data.GetInt( "houseId", -1 );
		return true;
	}

	public static UnitDescriptor FromData( DEObjectData data ) {
		UnitDescriptor descriptor = new UnitDescriptor();
		if( descriptor.LoadFromData( data ) ) {
			return descriptor;
		}
		return null;
	}

	public DEObject_Unit Instantiate() {
		// Null comes back for an id the factory doesn't know or whose object isn't a unit; level
		// and houseId are copied only onto a unit that was made.
		DEObject_Unit unit = DEObjectFactory.Create<DEObject_Unit>( objectTypeId );
		if( unit != null ) {
			unit.level = level;
			unit.houseId = houseId;
		}
		return unit;
	}

	public override string ToString() {
		string str = "";
		str += "objectTypeId=" + objectTypeId + "\n";
		str += "level=" + level + "\n";
		str += "houseId=" + houseId + "\n";
		return str;
	}
}
