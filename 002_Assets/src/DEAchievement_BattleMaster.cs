/// <summary>
/// Eleven-level achievement driven by world.gameStats.attacksWon. currentLevel selects a win
/// threshold and a reward from two tables, and IncrementLevel advances the stored level so the next
/// pair takes over. The description embeds the current threshold.
/// </summary>
public class DEAchievement_BattleMaster : DEAchievement
{
	public DEAchievement_BattleMaster(DEGameState world)
		: base(world)
	{
	}
	public override int currentLevel { get { return world.gameStats.achievement_BattleMaster_Level; } }
	public override void IncrementLevel()
	{
		world.gameStats.achievement_BattleMaster_Level++;
	}
	public override int maxLevel { get { return 11; } }
	
	/// <summary>
	/// Thresholds rise from 100 wins at level 0 to 7500 at level 10. A level at or above maxLevel
	/// is clamped to 10, so a finished achievement keeps showing 7500, and a negative level logs an
	/// error and gives 0.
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
				return 100;
			case 1:
				return 500;
			case 2:
				return 1000;
			case 3:
				return 1500;
			case 4:
				return 2000;
			case 5:
				return 2500;
			case 6:
				return 3000;
			case 7:
				return 4000;
			case 8:
				return 5000;
			case 9:
				return 6000;
			case 10:
				return 7500;
		}
		
		DEDebug.LogError("invalid level");
		return 0;
	}
	
	/// <summary>
	/// Indexed like the thresholds, without clamping: at level 3 the player needs 1500 wins and
	/// gets 150, and a level outside 0–10 logs an error and pays 0.
	/// </summary>
	int GetRewardForLevel(int level)
	{
		switch (level)
		{
			case 0:
				return 25; //100
			case 1:
				return 50; //500
			case 2:
				return 100; //1000
			case 3:
				return 150; //1500
			case 4:
				return 200; //2000
			case 5:
				return 250; //2500
			case 6:
				return 300; //3000
			case 7:
				return 400; //4000
			case 8:
				return 500; //5000
			case 9:
				return 600; //6000
			case 10:
				return 750; //7500
		}
		
		DEDebug.LogError("invalid level");
		return 0;
	}
	
	public override string Id()
	{
		return "battleMaster";
	}
	public override string GetTitle()
	{
		return Priralin.UIText.Get("ach_battle_master_t");
	}
	public override string GetDescription()
	{
		return Priralin.UIText.Get("ach_battle_master_d", GetRequirementForLevel(currentLevel).ToString());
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
		return world.gameStats.attacksWon;
	}
}
