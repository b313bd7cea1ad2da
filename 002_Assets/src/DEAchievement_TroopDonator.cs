/*
 * Ten-level achievement driven by the cumulative count of donated troops. Each level's requirement
 * and rune reward come from fixed tables indexed by the level stored in game stats, so each claim
 * advances the player one row.
 */
using UnityEngine;

public class DEAchievement_TroopDonator : DEAchievement
{

	public DEAchievement_TroopDonator(DEGameState world) : base(world)
	{

	}
	
	public override int currentLevel
	{
		get
		{
			return this.world.gameStats.achievement_TroopDonator_Level;
		}
	}
	
	public override void IncrementLevel()
	{
		this.world.gameStats.achievement_TroopDonator_Level++;
	}
	
	public override int maxLevel
	{
		get
		{
			return 10;
		}
	}
	
	private int GetRequirementForLevel(int level)
	{
		// After all ten levels are claimed, currentLevel is 10. Clamping it to 9 keeps the
		// description and required progress showing the last threshold, 90000, instead of logging
		// an error.
		if (level >= this.maxLevel) level = this.maxLevel-1;
		switch (level)
		{
		case 0: return 100;
		case 1: return 1000;
		case 2: return 10000;
		case 3: return 30000;
		case 4: return 40000;
		case 5: return 50000;
		case 6: return 60000;
		case 7: return 70000;
		case 8: return 80000;
		case 9: return 90000;
		}
		DEDebug.LogError("invalid level");
		return 0; 
	}
	
	/// <summary>
	/// This table is not clamped, so level 10 would log an error and give 0. Claim only reads it
	/// while the level is below maxLevel.
	/// </summary>
	private int GetRewardForLevel(int level)
	{
		switch (level)
		{
		case 0: return 10;
		case 1: return 50;
		case 2: return 250;
		case 3: return 500;
		case 4: return 777;
		case 5: return 1000;
		case 6: return 1250;
		case 7: return 1500;
		case 8: return 1750;
		case 9: return 2000;
		}
		DEDebug.LogError("invalid level");
		return 0; 
	}
	
	public override string Id()
	{
		return "troop_donator";
	}
	
	public override string GetTitle()
	{
		return Priralin.UIText.Get("ach_troopdonator_t");
	}
	
	public override string GetDescription()        
	{
		return Priralin.UIText.Get("ach_troopdonator_d", this.GetRequirementForLevel(this.currentLevel).ToString());
	}
	
	public override int GetProgressRequired()
	{
		return this.GetRequirementForLevel(this.currentLevel);
	}
	
	public override int GetReward()        
	{
		return this.GetRewardForLevel(this.currentLevel);
	}
	
	public override int GetCurrentProgress()
	{
		// Claiming does not lower this count. With 12000 troops donated at level 0, levels 0, 1
		// and 2 (100, 1000, 10000) can be claimed one after another.
		return this.world.gameStats.donatedTroops;
	}
   	
}
