/*
 * Daily repeatable achievement for watching rewarded videos, where the watched count serves as the
 * level, capped at 10 per 24-hour window. Progress is set equal to the requirement whenever
 * Chartboost has a rewarded video ready, so the achievement is claimable exactly when an ad is
 * available and the cap isn't reached.
 */
using System;
using UnityEngine;

public class DEAchievement_WatchVideo : DEAchievement
{

	public DEAchievement_WatchVideo(DEGameState world) : base(world)
	{
		
	}

	public override int currentLevel
	{
		get
		{
			// Reading the level resets the daily count once the stored refresh date has passed,
			// and schedules the next reset 24 hours after now.
			if (this.world.gameStats.dateToRefreshVideos < this.world.now)
			{
				this.world.gameStats.dateToRefreshVideos = this.world.now.Add(new TimeSpan(24,0,0));
				this.world.gameStats.numberOfWatchedVideos = 0;
			}
			return this.world.gameStats.numberOfWatchedVideos;
		}
	}
	
	public override void IncrementLevel()
	{
        this.world.gameStats.numberOfWatchedVideos++;
	}
	
	public override int maxLevel
	{
		get
		{
			return 10;
		}
	}
	public override string Id()
	{
		return "watchVideo";
	}
	
	public override string GetTitle()
	{
		return Priralin.UIText.Get("ach_watchvideo_t");
	}
	
	public override string GetDescription()        
	{
		return Priralin.UIText.Get("ach_watchvideo_d");
	}
	
	public override int GetReward()        
	{
		return 3;
	}
	
	public override int GetProgressRequired()
	{
		// Always one more than the count watched, so it is met only through GetCurrentProgress
		// returning the same value.
		return this.world.gameStats.numberOfWatchedVideos + 1;
	}
	
	public override int GetCurrentProgress()
	{
	    // If no video is ready, this asks for one to be cached; the second check decides whether
	    // progress reaches the requirement now.
	    if (!ChartboostSDK.Chartboost.hasRewardedVideo(ChartboostSDK.CBLocation.Default)) {
            ChartboostSDK.Chartboost.cacheRewardedVideo(ChartboostSDK.CBLocation.Default);
        }

        return ChartboostSDK.Chartboost.hasRewardedVideo(ChartboostSDK.CBLocation.Default) ?  this.world.gameStats.numberOfWatchedVideos + 1 : 0;
	}
   	
}
