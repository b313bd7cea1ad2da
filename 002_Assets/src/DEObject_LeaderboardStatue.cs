/*
 * A monument that requires leaderboard position 50, and whose shop text always starts with the
 * short statue label on its own line.
 */
using Priralin;

public class DEObject_LeaderboardStatue : DEObject_Monument
{
	public DEObject_LeaderboardStatue()
	{
	}

    public override string objectTypeId
    {
        get { return "leaderboardStatue"; }
	}

	public static string spreadsheetName
	{
		get { return "Spreadsheets/Structures/LeaderboardStatue"; }
	}

    public override int requiredLeaderboardPosition
    {
		get { return 50; }
    }

	public override string GetShopWindowText()
	{
		var retString = base.GetShopWindowText();
		if (retString == null)
		{
			// When the base returns no text, a leaderboard-only note is used once the maximum
			// quantity is reached, and empty text otherwise.
			if (HasMaxQuantityBeenReached())
			{
				retString = UIText.Get("available_to_leaderboard_players_only");
			}
			else
			{
				retString = string.Empty;
			}
		}
		retString = UIText.Get("leaderboard_statue_short") + '\n' + retString;
		return retString;
	}
}
