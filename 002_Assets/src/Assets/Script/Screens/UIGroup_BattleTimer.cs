/*
 * Base class for battle timers: a top-left label whose text and colour come from the virtual
 * GetTimerText and GetTimerColor. The base versions return an empty string and white, and
 * subclasses override them.
 */
using UnityEngine;
using Priralin;

//Displays the battle timer

public class UIGroup_BattleTimer : UIGroup
{
	//======================================
	// Variables
	//======================================
	UIControl_Label				labelControl;

	//======================================
	// Setup
	//======================================
	public				UIGroup_BattleTimer			()
	{
	}
	
	//======================================
	// Overrides
	//======================================
	public		override	bool			IsVisible		()
	{
		return labelControl != null;
	}
	
	public		override	void			Hide			()
	{
		if(labelControl != null)
		{
			labelControl.RemoveFromTree();
			labelControl = null;
		}
	}
	
	public	override	void			Shutdown			()
	{
		Hide();
	}
	
	public			virtual		string			GetTimerText	()
	{
		return string.Empty;
	}
	
	public			virtual		string			GetTimerColor	()
	{
		return "255,255,255,255";
	}
	
	public		override	void			Show			()
	{
		if(labelControl != null)
		{
			// Unlike the other groups, a repeated Show removes the old label and builds a new one
			// instead of returning early.
			Hide();
		}

		labelControl = UISystem.CreateControl<UIControl_Label>("mediumText");
		Game.uiDrawCall.Add(labelControl);
		labelControl.MakeInfoUnique();
		labelControl.info.align = "top left";
		labelControl.info.offset = "8.5%ss, 8.5%ss";
		
		// This handler reloads the text and colour from the virtual getters on the label, so the
		// label follows whatever the subclass returns. It returns true.
		labelControl.AddHandler(new UIControlHandler_Delegate(delegate(UIControl owner) {

			labelControl.text = GetTimerText();
			labelControl.info.color = GetTimerColor();
			return true;

		}, null));
	}
}
