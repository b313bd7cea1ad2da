/*
 * One-time achievement paying 50 once the first high command found in the world reaches level 5,
 * with progress staying 0 while none exists. The required level is both the target and the number
 * inserted into the description.
 */
using UnityEngine;

public class DEAchievement_HQRefurbished : DEAchievement
{
	int levelRequired = 5;

	public DEAchievement_HQRefurbished(DEGameState world)
		: base(world)
	{
	}
	
	public override int maxLevel { get { return 1; } }
	public override int currentLevel { get { return world.gameStats.achievement_HQRefurbished_Level; } }
	public override void IncrementLevel()
	{
		world.gameStats.achievement_HQRefurbished_Level++;
	}
	public override string Id()
	{
		return "hq_refurbished";
	}
	public override string GetTitle()
	{
		return Priralin.UIText.Get("achievement_hq_refurbished_title");
	}
	public override string GetDescription()
	{
		return Priralin.UIText.Get("achievement_hq_refurbished_description", levelRequired.ToString());
	}
	public override int GetProgressRequired()
	{
		return levelRequired;
	}
	public override int GetReward()
	{
		return 50;
	}
	public override int GetCurrentProgress()
	{
		// Only the first high command returned is checked, so its level alone decides progress.
		var hq = world.RetrieveFirst<DEObject_HighCommand>();
		if (hq != null)
		{
			return hq.level;
		}
		
		return 0;
	}
}
