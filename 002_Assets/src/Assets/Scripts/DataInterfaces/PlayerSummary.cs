/// <summary>
/// Holds one player's entry in server responses, such as the members of an alliance, and converts
/// it to and from DEObjectData. ToData and FromData use the same five keys.
/// </summary>
public class PlayerSummary : DataConvertible
{
	/// <summary>
	/// _Min and _Max alias the first and last values, so the valid range is 0 to 2.
	/// </summary>
	public enum GroupStatus
	{
		Member = 0,
		Officer = 1,
		Leader = 2,
		_Min = Member,
		_Max = Leader
	}

	public int id;

	public string playerName;

	/// <summary>
	/// -1 means the player is in no group. FromData also falls back to -1 when the key is missing.
	/// </summary>
	public int groupId = -1;

	public string groupName;

	public int totalPoints;

	public DEObjectData ToData()
	{
        DEObjectData dEObjectData = new DEObjectData();
        dEObjectData.SetInt("id", id);
        dEObjectData.SetString("playerName", playerName);
        dEObjectData.SetInt("groupId", groupId);
        dEObjectData.SetString("groupName", groupName);
        dEObjectData.SetInt("totalPoints", totalPoints);
        return dEObjectData;
	}

	public static PlayerSummary FromData(DEObjectData data)
	{
		PlayerSummary playerSummary = null;
		// Null data gives a null summary rather than an empty one.
		if (data != null)
		{
			playerSummary = new PlayerSummary();
			playerSummary.id = data.GetInt("id");
			playerSummary.playerName = data.GetString("playerName");
			playerSummary.groupId = data.GetInt("groupId", -1);
			playerSummary.groupName = data.GetString("groupName");
			playerSummary.totalPoints = data.GetInt("totalPoints");
		}
		return playerSummary;
	}
}
