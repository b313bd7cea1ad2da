/// <summary>
/// Holds a group's id, total points, name and leader name, and converts them to and from
/// DEObjectData under keys matching the field names. Its static FromData has the signature that
/// DataItemList looks up by reflection.
/// </summary>
public class GroupSummary : DataConvertible
{
	public int id;

	public int totalPoints;

	public string name;

	public string leaderName;

	public DEObjectData ToData()
	{
        DEObjectData dEObjectData = new DEObjectData();
        dEObjectData.SetInt("id", id);
        dEObjectData.SetInt("totalPoints", totalPoints);
        dEObjectData.SetString("leaderName", leaderName);
        dEObjectData.SetString("name", name);
        return dEObjectData;
	}

	public static GroupSummary FromData(DEObjectData data)
	{
		// Null input gives null, which DataItemList.FromData skips.
		GroupSummary groupSummary = null;
		if (data != null)
		{
			groupSummary = new GroupSummary();
			groupSummary.id = data.GetInt("id");
			groupSummary.totalPoints = data.GetInt("totalPoints");
			groupSummary.name = data.GetString("name");
			groupSummary.leaderName = data.GetString("leaderName");
		}
		return groupSummary;
	}
}
