/// <summary>
/// A player's request to the group for troops: how much housing space was asked for and how much has been donated.
/// </summary>
public class DETroopRequestData
{
    public int troopRequestId;
    public int housingSpace;
    public int totalTroopsDonated;

    public int housingSpaceLeft
    {
        get
        {
            return housingSpace - totalTroopsDonated;
        }
    }

    public DEObjectData ToData()
    {
        DEObjectData data = new DEObjectData();
        data.SetInt("troopRequestId", troopRequestId);
        data.SetInt("housingSpace", housingSpace);
        data.SetInt("totalTroopsDonated", totalTroopsDonated);
        return data;
    }

    public static DETroopRequestData FromData(DEObjectData data)
    {
        DETroopRequestData requestData = null;
        if (data != null)
        {
            requestData = new DETroopRequestData();
            requestData.troopRequestId = data.GetInt("troopRequestId", -1);
            requestData.housingSpace = data.GetInt("housingSpace", 0);
            requestData.totalTroopsDonated = data.GetInt("totalTroopsDonated", 0);
        }
        return requestData;
    }
}
