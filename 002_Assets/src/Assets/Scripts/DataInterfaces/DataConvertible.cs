/// <summary>
/// A data item that converts itself to DEObjectData; the class also has a static FromData(DEObjectData).
/// </summary>
public interface DataConvertible
{
	DEObjectData ToData();
}
