/*
 * Timer for a live attack. Before the battle starts it counts down the pre-battle time in red.
 * After the battle starts it shows the time remaining, derived from the screen's current cycle, in
 * white.
 */
using UnityEngine;
using Priralin;

//Displays the timer of a live battle

public class UIGroup_BattleTimer_Battle : UIGroup_BattleTimer
{
	GameScreen_Town_Battle_Attack		battleScreen;//The parent battle screen
	
	//======================================
	// Setup
	//======================================
	public				UIGroup_BattleTimer_Battle	(GameScreen_Town_Battle_Attack battleScreen)
	{
		this.battleScreen = battleScreen;
	}

	//======================================
	// Overrides
	//======================================
	
	public		override	bool			ShouldBeVisible	()
	{
		return !UIGroupState.hasBattleEnded;
	}
		
	public		override	string			GetTimerText	()
	{	
		if(battleScreen.HasBattleStarted())
		{
			return DEBattleSimulator.CyclesElapsedToTimeRemainingString(battleScreen.currentCycle);
		}
		
		// The pre-start time is truncated and zero-padded to two digits; for example, 7.9 shows as
		// "00:07" and 12 shows as "00:12".
		int time = (int)battleScreen.timeToStartBattle;
		return "00:" + (time < 10 ? "0" + time.ToString() : time.ToString());
	}
	
	public		override	string			GetTimerColor	()
	{
		if(!battleScreen.HasBattleStarted())
		{
			return "255,10,10,255";
		}
		
		return "255,255,255,255";
	}
}
