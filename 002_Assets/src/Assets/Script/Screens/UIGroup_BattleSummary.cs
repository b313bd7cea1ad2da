/*
 * Builds the end-of-battle summary once UIGroupState.hasBattleEnded is set. Show asks the attack
 * screen's world for the final summary, using the attacker world and battle id, and plays an end
 * stinger. It then loads the battle_summary template, removes whichever outcome section does not
 * apply and fills in the labels. Hide and Shutdown both remove the container at once and clear it,
 * so a later Show builds the summary and plays the stinger again.
 */
using UnityEngine;
using Priralin;

//Displays the summary of a finished battle

public class UIGroup_BattleSummary : UIGroup
{
	//======================================
	// Variables
	//======================================
	UIControl_Container				container;

	//======================================
	// Setup
	//======================================
	public				UIGroup_BattleSummary		()
	{
	}
	
	//======================================
	// Overrides
	//======================================
	
	public		override	bool			ShouldBeVisible	()
	{
		return UIGroupState.hasBattleEnded;
	}
	
	public		override	bool			IsVisible		()
	{
		return container != null;
	}
	
	public		override	void			Hide			()
	{
		if(container != null)
		{
			container.RemoveFromTree();
			container = null;
		}
	}
	
	public	override	void			Shutdown			()
	{
		Hide();
	}
	
	public		override	void			Show			()
	{
		if(container != null)
		{
			return;
		}

		GameScreen_Town_Battle_Attack battleScreen = GetScreen<GameScreen_Town_Battle_Attack>();
		// The summary is built from the attack screen's world, using the attacker world and the
		// battle id the screen holds.
		DEBattleSummary summary = battleScreen.world.GetFinalBattleSummary(battleScreen.attackerWorld, battleScreen.battleId);
        AudioManager.Play("music_battle_end_stinger");

		container = UISystem.CreateControl<UIControl_Container>("battle_summary");
		container.FindControl<UIControl_Grid>(true).Add(CreateHomeButton());

		// The template holds both a battle_win and a battle_loss section. Exactly one is removed
		// here: the loss section when the attacker won, the win section otherwise.
		if (summary.attackerWon)
			container.FindControl<UIControl_Container>("battle_loss", true).RemoveFromTree();
		else
			container.FindControl<UIControl_Container>("battle_win", true).RemoveFromTree();

		// The fraction is scaled to a percentage and truncated toward zero; for example, 0.678
		// becomes 67.
		int percentageDestroyed = (int)(summary.percentageDestroyed * 100);
		
		container.FindControl<UIControl_Label>("heading", true).text = summary.attackerWon ? UIText.Get("battle_won") : UIText.Get("battle_lost");
		container.FindControl<UIControl_Label>("heading", true).info.color = summary.attackerWon ? "150,255,150,255" : "255,150,150,255";
		container.FindControl<UIControl_Label>("silver_taken", true).text = UIText.Get("silver_plundered", summary.currencyATaken.ToString());
		container.FindControl<UIControl_Label>("food_plundered", true).text = UIText.Get("food_plundered", summary.currencyBTaken.ToString());
		container.FindControl<UIControl_Label>("percentage_destroyed", true).text = UIText.Get("structures_destroyed_pc", percentageDestroyed.ToString());
		// A negative point change is shown as a positive amount under honor_lost, so -12 displays
		// 12. A change of zero or more uses honor_conquered.
		container.FindControl<UIControl_Label>("honor_conquered", true).text = summary.attackersPointChange < 0 ? UIText.Get("honor_lost", (-summary.attackersPointChange).ToString()) : UIText.Get("honor_conquered", summary.attackersPointChange.ToString());
		
		Game.uiDrawCall.Add(container);
	}
	
	public static UIControl_Container CreateHomeButton()
	{
		// This reuses the shared home button and recentres it at 20% by 15% of screen size for the
		// summary grid.
		UIControl_Container homeButton = UIGroup_HomeButton.CreateHomeButton();
		homeButton.MakeInfoUnique();
		homeButton.info.align = "centre";
		homeButton.info.offset = "0,0";
		homeButton.info.size = "20%ss,15%ss";
		
		return homeButton;
	}
}
