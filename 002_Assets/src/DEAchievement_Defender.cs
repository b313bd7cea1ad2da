/// <summary>
/// Eleven-level achievement driven by world.gameStats.defensesWon. currentLevel picks a threshold
/// and a reward from two tables, and IncrementLevel moves the stored level forward so the next pair
/// applies.
/// </summary>
public class DEAchievement_Defender : DEAchievement
{
	public DEAchievement_Defender(DEGameState world)
		: base(world)
	{
	}
	public override int currentLevel { get { return world.gameStats.achievement_Defender_Level; } }
	public override void IncrementLevel()
	{
		world.gameStats.achievement_Defender_Level++;
	}
	public override int maxLevel { get { return 11; } }
	
	/// <summary>
	/// Thresholds go 10, 50, 100, 250 up to 5000 successful defenses. Levels of 11 or more are
	/// clamped to level 10's 5000, and negative ones log an error and return 0.
	/// </summary>
	int GetRequirementForLevel(int level)
	{
		if (level >= maxLevel)
		{
			level = maxLevel - 1;
		}
		
		switch (level)
		{
			case 0:
				return 10;
			case 1:
				return 50;
			case 2:
				return 100;
			case 3:
				return 250;
			case 4:
				return 500;
			case 5:
				return 1000;
			case 6:
				return 1500;
			case 7:
				return 2000;
			case 8:
				return 2500;
			case 9:
				return 3000;
			case 10:
				return 5000;
		}
		
		DEDebug.LogError("invalid level");
		return 0;
	}
	
	/// <summary>
	/// Unlike the threshold lookup, the level is used as given: level 4 pays 250 for 500 defenses,
	/// and any level outside 0–10 logs an error and pays 0.
	/// </summary>
	int GetRewardForLevel(int level)
	{
		switch (level)
		{
			case 0:
				return 10;
			case 1:
				return 25;
			case 2:
				return 50;
			case 3:
				return 125;
			case 4:
				return 250;
			case 5:
				return 500;
			case 6:
				return 750;
			case 7:
				return 1000;
			case 8:
				return 1250;
			case 9:
				return 1500;
			case 10:
				return 2500;
		}
		
		DEDebug.LogError("invalid level");
		return 0;
	}
	
	public override string Id()
	{
		return "defender";
	}
	public override string GetTitle()
	{
		return Priralin.UIText.Get("ach_defender_t");
	}
	public override string GetDescription()
	{
		return Priralin.UIText.Get("ach_defender_d", GetRequirementForLevel(currentLevel).ToString());
	}
	public override int GetProgressRequired()
	{
		return GetRequirementForLevel(currentLevel);
	}
	public override int GetReward()
	{
		return GetRewardForLevel(currentLevel);
	}
	public override int GetCurrentProgress()
	{
		return world.gameStats.defensesWon;
	}
}
