/*
 * One-time achievement paying 20 whose progress always reads as complete. The real condition sits
 * in Claim, which holds back the base claim until there is an FB login with the user_likes
 * permission and the configured page has been opened once.
 */
using UnityEngine;

public class DEAchievement_ILikeIt : DEAchievement
{
	public DEAchievement_ILikeIt(DEGameState world)
		: base(world)
	{
	}
	public override int currentLevel { get { return world.gameStats.achievement_ILikeIt_Level; } }
	public override void IncrementLevel()
	{
		world.gameStats.achievement_ILikeIt_Level++;
	}
	public override int maxLevel { get { return 1; } }
	public override string Id()
	{
		return "ilikeit";
	}
	public override string GetTitle()
	{
		return Priralin.UIText.Get("ach_ilikeit_t");
	}
	public override string GetDescription()
	{
		return Priralin.UIText.Get("ach_ilikeit_d");
	}
	public override int GetProgressRequired()
	{
		return 1;
	}
	public override int GetCurrentProgress()
	{
		return 1;
	}
	public override int GetReward()
	{
		return 20;
	}
	/// <summary>
	/// Takes up to three calls. The first starts a login and returns false. The next opens the
	/// page, sets the liked_game preference and returns false. Only then does the base claim run.
	/// </summary>
	public override bool Claim()
	{
		var facebookPermissionIsGranted = FBManager.HasPermission("user_likes");
		
		if (!FB.IsLoggedIn || !facebookPermissionIsGranted)
		{
			FBManager.Login("email,user_likes");
			
			return false;
		}

		int liked_game = PlayerPrefs.GetInt("liked_game", 0);
		if (liked_game == 0)
		{
			Application.OpenURL(Game.configFileContents.GetString("facebook_page_url"));
			PlayerPrefs.SetInt("liked_game", 1);

			return false;
		}
		
		return base.Claim();
	}
}
