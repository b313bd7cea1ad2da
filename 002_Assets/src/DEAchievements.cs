using UnityEngine;
using System.Collections.Generic;

public class DEAchievements {
	List<DEAchievement> all;

	public DEAchievements(DEGameState world) {
		this.Add(new DEAchievement_WatchVideo(world));
		this.Add(new DEAchievement_FirstSteps(world));
		this.Add(new DEAchievement_SpecialCurrencyAddict(world));
		this.Add(new DEAchievement_Vindicated(world));
		this.Add(new DEAchievement_HQRefurbished(world));
		this.Add(new DEAchievement_FortressHQ(world));
		this.Add(new DEAchievement_Defender(world));
		this.Add(new DEAchievement_Aligned(world));
		this.Add(new DEAchievement_ILikeIt(world));
		this.Add(new DEAchievement_BattleMaster(world));
		this.Add(new DEAchievement_TroopDonator(world));
		this.Add(new DEAchievement_TroopReceiver(world));
	}

	void Add(DEAchievement a) {
		if (this.all == null) this.all = new List<DEAchievement>();

		// make sure this achievement isn't already in the array and log an error if it is
		// Dictionaries can't be used because the order of the elements needs to be preserved
		// and during development new achievements can be added with the same id
		for (int i=0; i<this.all.Count; i++)
		{
			if (a.Id() == this.all[i].Id())
			{
				DEDebug.LogError("Achievement with same ID already added: " + a.Id());
				return;
			}
		}

		all.Add(a);
	}
	
	public int count {     												// total number of achievements
		get {
			return all.Count;
		}
	}
	
	public DEAchievement GetByIndex(int index) {     					// get achievement by index
		return all[index];
	}
	
	public DEAchievement GetById(string achievementId) {				// get achievement by its id
		for (int i=0; this.all != null && i<this.all.Count; i++) {
			if (this.all[i].Id() == achievementId) return this.all[i];
		}
		return null;
	}

	public bool Claim(string achievementId)							// claim one achievement, if it's finished
	{
		DEAchievement achievement = this.GetById(achievementId);
		if (achievement != null)
		{
			return achievement.Claim();
		}	
		return false;
	}

	public int CountClaimable()          							// counts achievements that can be claimed
	{
		int retVal = 0;
		for (int i=0; this.all != null && i<this.all.Count; i++) {
			if (this.all[i].CanBeClaimed()) retVal++;
		}
		return retVal;
	}   	
}
