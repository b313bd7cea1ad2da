/*
 * Eight-level achievement counting revenges won. Requirements rise from 10 to 1000 and rewards
 * from 10 to 500 runes, both indexed by the level stored in game stats, which each claim raises by
 * one.
 */
using UnityEngine;

public class DEAchievement_Vindicated : DEAchievement
{

	public DEAchievement_Vindicated(DEGameState world) : base(world)
	{

	}
	
	public override int currentLevel
	{
		get
		{
			return this.world.gameStats.achievement_Vindicated_Level;
		}
	}
	
	public override void IncrementLevel()
	{
		this.world.gameStats.achievement_Vindicated_Level++;
	}
	
	public override int maxLevel
	{
		get
		{
			return 8;
		}
	}
	
	private int GetRequirementForLevel(int level)
	{
		// At the final level value of 8, the clamp reuses index 7. The description then keeps
		// showing 1000 instead of falling to the error branch and returning 0.
		if (level >= this.maxLevel) level = this.maxLevel-1;
		switch (level)
		{
		case 0: return 10;
		case 1: return 30;
		case 2: return 100;
		case 3: return 150;
		case 4: return 250;
		case 5: return 500;
		case 6: return 750;
		case 7: return 1000;
		}
		DEDebug.LogError("invalid level");
		return 0;
	}

	/// <summary>
	/// Only levels 0 to 7 have a reward; Claim stops at maxLevel, so it never asks for level 8.
	/// </summary>
	private int GetRewardForLevel(int level)
	{
		switch (level)
		{
		case 0: return 10;
		case 1: return 15;
		case 2: return 50;
		case 3: return 75;
		case 4: return 125;
		case 5: return 250;
		case 6: return 325;
		case 7: return 500;
		}
		DEDebug.LogError("invalid level");
		return 0; 
	}
	
	public override string Id()
	{
		return "vindicated";
	}
	
	public override string GetTitle()
	{
		return Priralin.UIText.Get("achievement_vindicated_title");
	}
	
	public override string GetDescription()        
	{
		return Priralin.UIText.Get("achievement_vindicated_description", this.GetRequirementForLevel(this.currentLevel).ToString());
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
		// For example, with 120 revenges won at level 3, the requirement is 150 and nothing can be
		// claimed yet.
		return this.world.gameStats.revengesWon;
	}
   	
}
