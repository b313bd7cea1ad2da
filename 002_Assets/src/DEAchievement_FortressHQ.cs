/*
 * One-time achievement paying 100 once the high command reaches level 10. Progress is the level of
 * the first high command found in the world, or 0 if there is none, and the description shows the
 * required level.
 */
using UnityEngine;

public class DEAchievement_FortressHQ : DEAchievement
{
	/// <summary>
	/// Required high-command level, used both as the progress target and in the description text.
	/// </summary>
	int levelRequired = 10;

	public DEAchievement_FortressHQ(DEGameState world)
		: base(world)
	{
	}
	
	public override int maxLevel { get { return 1; } }
	public override int currentLevel { get { return world.gameStats.achievement_HQFortress_Level; } }
	public override void IncrementLevel()
	{
		world.gameStats.achievement_HQFortress_Level++;
	}
	public override string Id()
	{
		return "fortress_hq";
	}
	public override string GetTitle()
	{
		return Priralin.UIText.Get("ach_fortress_hq_t");
	}
	public override string GetDescription()
	{
		return Priralin.UIText.Get("ach_fortress_hq_d", levelRequired.ToString());
	}
	public override int GetProgressRequired()
	{
		return levelRequired;
	}
	public override int GetReward()
	{
		return 100;
	}
	public override int GetCurrentProgress()
	{
		var hq = world.RetrieveFirst<DEObject_HighCommand>();
		if (hq != null)
		{
			return hq.level;
		}
		
		return 0;
	}
}
