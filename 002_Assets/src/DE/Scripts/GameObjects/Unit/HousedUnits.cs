/// <summary>
/// The units housed in a structure (also the killed units of a battle summary).
/// </summary>
public class HousedUnits : UnitDescriptorList<HousedUnit> {

	public int totalHousingSpaceUsed {
		get {
			int total = 0;
			SpreadsheetHelper_Int finder = new SpreadsheetHelper_Int();
			for( int i = 0; i < items.Count; i++ ) {
				if( items[ i ].obj != null ) {
					total += items[ i ].obj.spreadsheet.housingSpace;
				}
				else if( finder.Configure( items[ i ].objectTypeId, items[ i ].level ) ) {
					total += finder.housingSpace;
				}
			}
			return total;
		}
	}
}
