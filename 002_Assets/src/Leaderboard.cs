/// <summary>
/// Fetches the top-players list from the server and caches it in a static field for later lookups.
/// Request enqueues a top_players request. Only a response that converts to a list replaces the
/// cache and reaches the callback.
/// </summary>
public static class Leaderboard
{
  public delegate void ReceivedLeadeboardCallback(DataItemList<PlayerSummary> leaderboard);
  static DataItemList<PlayerSummary> playerSummaryList = null;

  public static void Request(ReceivedLeadeboardCallback callback)
  {
    var sr = new DEServerRequest();
    sr.SetString("action", "top_players");
    sr.SetResponseCallback(delegate (DEObjectData responseData)
    {
      DataItemList<PlayerSummary> a = DataItemList<PlayerSummary>.FromData(responseData);

      if (a == null)
      {
        DEDebug.LogError("Unable to convert leaderboard");
        return;
      }
      playerSummaryList = a;
      if (callback != null)
      {
        callback(playerSummaryList);
      }
    });
    Game.serverConnection.Enqueue(sr);
  }

  public static bool HasReceivedLeaderboard()
  {
    return playerSummaryList != null;
  }

  public static DataItemList<PlayerSummary> Get()
  {
    return playerSummaryList;
  }

  public static int GetPositionInLeaderboard(int gameStateId)
  {
    if(playerSummaryList != null)
    for (int i = 0; i < playerSummaryList.count; ++i)
    {
      if (playerSummaryList.GetAt(i).id == gameStateId)
      {
        // Ranks are one-based, so the first entry is rank 1.
        return i + 1;
      }
    }

    // Returns -1 when the id isn't listed or no leaderboard has arrived yet.
    return -1;
  }
}
