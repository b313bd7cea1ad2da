/*
 * Shows a bottom-right "next" button during an attack until units have been deployed. Both
 * ShouldBeVisible and the click handler check the attack screen's HaveUnitsBeenDeployed, so a
 * click that arrives after deployment does nothing. Show builds the container once. Hide fades it
 * out and Shutdown removes it at once, and both clear the field so IsVisible turns false.
 */
using UnityEngine;
using Priralin;

//Allows the user to go to the next town from an attack

public class UIGroup_BattleNextTown : UIGroup
{
	//======================================
	// Variables
	//======================================
	UIControl_Container				container;

	//======================================
	// Setup
	//======================================
	public				UIGroup_BattleNextTown			()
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
		GameScreen_Town_Battle_Attack battleScreen = GetScreen<GameScreen_Town_Battle_Attack>();
		// This requires GetScreen to return an attack screen, because the result is used directly
		// with no null check.
		return !battleScreen.HaveUnitsBeenDeployed();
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
		
		container.Add(CreateButton());		
		
		Game.uiDrawCall.Add(container);
	}
	
	//======================================
	// Helpers
	//======================================
	UIControl_Container CreateButton()
	{
		UIControl_Container button = CreateImageButton(ButtonType.Small, string.Empty, UIText.Get("next"), string.Empty, string.Empty, null, Color.green, false);
		button.MakeInfoUnique();
		button.info.align = "bottom right";
		button.info.offset = "-1.5%ss, -28%ss";
		button.info.size = "15%ss,10%ss";
		// The upperText label is centred with a zero offset, so the "next" text sits in the middle
		// of the button.
		button.FindControl<UIControl_Label>("upperText", true).MakeInfoUnique();
		button.FindControl<UIControl_Label>("upperText", true).info.align = "centre";
		button.FindControl<UIControl_Label>("upperText", true).info.offset = "0,0";
		
		button.FindControl<UIControl_Button>(true).AddHandler(new UIControlHandler_Delegate(null, delegate(UIControl control) {
			
			if(!GetScreen<GameScreen_Town_Battle_Attack>().HaveUnitsBeenDeployed())
			{
				
				// If the attacker can still pay for an attack, GoTo(-1, -1, null) loads another
				// town to attack; otherwise the player is sent home.
				if(GetScreen<GameScreen_Town_Battle_Attack>().attackerWorld.HasCurrencyForAttack())
				{
					//Load in the next town
					GameScreen_Town_Battle_Attack.GoTo(-1, -1, null);
				}
				else
				{
					GameScreen_Town_Home.GoTo();
				}
			}
			
		}));
		
		return button;
	}
}
