/// <summary>
/// Single-level achievement worth 10 that counts as complete once the player belongs to a group.
/// Progress is 1 whenever world.groupId is not -1, against a requirement of 1, and its level is
/// kept in gameStats.
/// </summary>
public class DEAchievement_Aligned : DEAchievement
{
	public DEAchievement_Aligned(DEGameState world)
		: base(world)
	{
	}
	public override int maxLevel { get { return 1; } }
	public override int currentLevel { get { return world.gameStats.achievement_Aligned_Level; } }
	public override void IncrementLevel()
	{
		world.gameStats.achievement_Aligned_Level++;
	}
	
	public override string Id()
	{
		return "aligned";
	}
	public override string GetTitle()
	{
		return Priralin.UIText.Get("ach_aligned_t");
	}
	public override string GetDescription()
	{
		return Priralin.UIText.Get("ach_aligned_d");
	}
	public override int GetProgressRequired()
	{
		return 1;
	}
	public override int GetReward()
	{
		return 10;
	}
	public override int GetCurrentProgress()
	{
		return world.groupId != -1 ? 1 : 0;
	}
}
