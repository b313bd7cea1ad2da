/*
 * Shows a single top-centre button during an attack until UIGroupState.hasBattleEnded is set. Show
 * builds the container once and adds it to the draw call. Hide fades the container out and
 * Shutdown removes it at once; both clear the field, so IsVisible turns false and a later Show
 * rebuilds it. The click handler either ends the battle, starts a retreat or goes home, depending
 * on the attack screen's state and DE.isGC.
 */
using UnityEngine;
using Priralin;

//Allows the user to end the battle, or retreat from it

public class UIGroup_BattleEndButton : UIGroup
{
	//======================================
	// Variables
	//======================================
	UIControl_Container				container;

	//======================================
	// Setup
	//======================================
	public				UIGroup_BattleEndButton			()
	{
	}
	
	public	override	void			Shutdown			()
	{
		if(container != null)
		{
			container.RemoveFromTree();
			container = null;
		}
	}
	
	//======================================
	// State
	//======================================
	public		override	bool			IsVisible		()
	{
		return (container != null);
	}
	
	public		override	bool			ShouldBeVisible	()
	{
		return !UIGroupState.hasBattleEnded;
	}
	
	public		override	void			Hide			()
	{
		if(container != null)
		{
			FadeOutAndDie(container);
			container = null;
		}
	}
	
	public		override	void			Show			()
	{
		if(container != null)
		{
			return;
		}
		
		container = new UIControl_Container();
		container.SetInfo(new UIControlInfo());
		
		container.Add(CreateEndButton());		
		
		Game.uiDrawCall.Add(container);
	}
	
	//======================================
	// Helpers
	//======================================
	UIControl_Container CreateEndButton()
	{
		// The button text is "retreat" when DE.isGC is true and "end" otherwise, and the button is
		// tinted gray.
		UIControl_Container endButton = CreateImageButton(ButtonType.Small, DE.isGC ? UIText.Get("retreat") : UIText.Get("end"), string.Empty, "icon_battle", string.Empty, null, Color.gray, false);
		endButton.MakeInfoUnique();
		endButton.info.align = "top center";
		endButton.info.offset = "0, 3%ss";
		endButton.info.size = "20%ss,10%ss";
		
		endButton.FindControl<UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(delegate() {

			GameScreen_Town_Battle_Attack battleScreen = GetScreen<GameScreen_Town_Battle_Attack>();
			
			// If there is no attack screen, or the battle has not started or has already ended,
			// the click skips any confirmation and goes straight home.
			if(battleScreen != null && battleScreen.HasBattleStarted() && !UIGroupState.hasBattleEnded)
			{
			    // The click confirms an immediate end once a retreat has started, or whenever
			    // DE.isGC is false. Only a first click with DE.isGC true asks to retreat. That
			    // retreat relabels the button "end", so the next click takes this first branch.
			    if(battleScreen.world.retreatStarted || !DE.isGC)
			    {
			    	PopupWindows.DisplayConfirmPopUp(UIText.Get("confirm"), UIText.Get("confirm_end_battle_now"), delegate() {

	    				battleScreen.EndBattle();

			    	}, 60, 60, "okay_exclamation", null);
			    }
			    else
			    {
			    	PopupWindows.DisplayConfirmPopUp(UIText.Get("confirm"), UIText.Get("confirm_retreat"), delegate() {

	    				battleScreen.Retreat();	    				
	    				endButton.FindControl<UIControl_Label>("lowerText", true).text = UIText.Get("end");

			    	}, 60, 60, "okay_exclamation", null);
			    }
			}
			else
			{
				GameScreen_Town_Home.GoTo();
			}
			
		}));
		
		// This gives the button the id battle_end_button.
		endButton.MakeInfoUnique().id = "battle_end_button";
		
		return endButton;
	}
}
