/*
 * Timer for a replay: it shows the time remaining, derived from the replay screen's current cycle,
 * in the base white colour. It hides once UIGroupState.hasBattleEnded is set.
 */
using UnityEngine;
using Priralin;

//Displays the timer of a battle replay

public class UIGroup_BattleTimer_Replay : UIGroup_BattleTimer
{
	GameScreen_Town_Battle_Replay		battleScreen;//The parent battle screen
	
	//======================================
	// Setup
	//======================================
	public				UIGroup_BattleTimer_Replay	(GameScreen_Town_Battle_Replay battleScreen)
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
		return DEBattleSimulator.CyclesElapsedToTimeRemainingString(battleScreen.currentCycle);
	}
}
