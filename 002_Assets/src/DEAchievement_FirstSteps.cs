/*
 * Seven-step tutorial achievement where the stored level is the step reached and each step pays
 * 10. Progress is reported as step+1 once the world shows that step's goal (a barracks, training
 * camp, soldier, won attack, life force extractor or storage), and otherwise as the step itself.
 */
using UnityEngine;

public class DEAchievement_FirstSteps : DEAchievement
{
	public DEAchievement_FirstSteps(DEGameState world)
		: base(world)
	{
	}
	public override int currentLevel { get { return world.gameStats.achievement_FirstSteps_Level; } }
	public override void IncrementLevel()
	{
		world.gameStats.achievement_FirstSteps_Level++;
	}
	public override int maxLevel { get { return 7; } }
	public override string Id()
	{
		return "first_steps";
	}
	public override string GetTitle()
	{
		return Priralin.UIText.Get("ach_firststeps_t");
	}
	
	/// <summary>
	/// Clamped to 6, so after the final step the description key and the progress check stay on
	/// step 6.
	/// </summary>
	int currentStep
	{
		get
		{
			return DE.Min(world.gameStats.achievement_FirstSteps_Level, maxLevel - 1);
		}
	}
	public override string GetDescription()
	{
		return Priralin.UIText.Get("ach_firststeps_d" + currentStep);
	}
	public override int GetProgressRequired()
	{
		return currentStep + 1;
	}
	public override int GetReward()
	{
		return 10;
	}
	public override int GetCurrentProgress()
	{
		// Step 0 reports 1 against a requirement of 1, so it is always complete. At step 2 the
		// result is 3 once a training camp exists, and 2 otherwise.
		switch (currentStep)
		{
			case 0: //battle
				return 1;
			case 1: //barracks
				return world.RetrieveFirst<DEObject_Barracks>() != null ? 2 : 1;
			case 2: //train soldier
				return world.RetrieveFirst<DEObject_TrainingCamp>() != null ? 3 : 2;
			case 3: //soldier completed
				return world.RetrieveFirst<DEObject_Unit_Soldier>() != null ? 4 : 3;
			case 4: //battle complete
				return world.gameStats.attacksWon > 0 ? 5 : 4;
			case 5: //life force extractor
				return world.RetrieveFirst<DEObject_ExtractorLifeForce>() != null ? 6 : 5;
			case 6: //life force storage
				return world.RetrieveFirst<DEObject_StorageLifeForce>() != null ? 7 : 6;
		}
		
		return 6;
	}
}
