/*
 * Per-frame handlers attached to UI controls: each Update works on its owner control, and the
 * timed effect returns false once it has finished. The flash effect blends a draw call's shared
 * material colour from the flash colour back to white over its timer. The name validator enables
 * the create button only for a trimmed name that passes character, length and vulgarity checks.
 * The other handlers switch every child button off while an in-app purchase is busy, or show and
 * hide their owner from claimable achievements and unread group chat messages.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Priralin;

public class UIHandler_ColorFlashEffect : UIControlHandler
{
	private UIControl_DrawCall drawCall;
	public float timer = 0.5f;
	private float startTime;
	public Color flashColor = Color.blue;
	
	
	public override bool Update ()
	{


		if (drawCall == null){
			drawCall = owner as UIControl_DrawCall;
			if (drawCall == null){
				DEDebug.LogError("Not attached to a drawcall");
				return false;
			}
			startTime = timer;
		}
		
		timer -= Time.deltaTime;
		
		if (drawCall != null){
			if (timer > 0f){
				// startTime holds the full duration, so the ratio runs from 0 to 1. Example: with
				// timer 0.5, after 0.25 s it is 0.25, giving 1 - 0.25/0.5 = 0.5, and blue becomes
				// (0.5, 0.5, 1, 1).
				SetEffectPercentage(1f - timer / startTime);
				return true;
			} else {
				SetEffectPercentage(1f);
				return false;
			}
		} else {
			return true;	
		}
	}
	
	private void SetEffectPercentage(float p){
		if (drawCall != null){
			Color c = flashColor + (Color.white - flashColor) * p;

			drawCall.sharedMaterial.color = new Color(c.r, c.g, c.b, c.a);

		}
	}
	
}
public class UIHandler_DataEntry_NameValidator : UIControlHandler
{
	private UIControl_Label inputLabel;
	private UIControl_Label errorLabel;
	private UIControl_Container button;
	
	private void SetButtonEnabled(bool enabled){
		UIControl_Button b = 
			button is UIControl_Button ? 
			button as UIControl_Button :
			button.FindControl<UIControl_Button>(true);
		if (b != null){
			b.enabled = enabled;
		}
	}
	
	public override bool Update ()
	{
		// Controls are looked up by name under the owner on each update until the input label has
		// been found.
		if (inputLabel == null){
			UIControl_Container c = owner as UIControl_Container;
			inputLabel = c.FindControl<UIControl_Container>("inputText", true).FindControl<UIControl_Label>("input", true);
			errorLabel = c.FindControl<UIControl_Label>("error", true);
			button =c.FindControl<UIControl_Container>("createButton", true).FindControl<UIControl_Container>(true);
		}
		
		if (inputLabel == null || errorLabel == null || button == null){
			DEDebug.LogError("UIHandler_DataEntry_NameValidator - unable to locate controls.");
			return false;
		}
		
		string s = inputLabel.text;
		if (s != null)
		s = s.Trim();
		// Checks run in order, so invalid characters take precedence over a short name. A name
		// needs at least 2 trimmed characters before the vulgarity filter sees it, and only a name
		// passing all three checks enables the button.
		if (!DEGameState.AreAllCharactersValid(s)){
			errorLabel.text = "Sorry, text includes invalid characters";
			SetButtonEnabled(false);
		} else if (s == null || s.Length < 2){
			errorLabel.text = string.Empty;
			SetButtonEnabled(false);
		} else if (DEVulgarityFilter.HasVulgarity(s)){
			errorLabel.text = "Invalid name";
			SetButtonEnabled(false);
		} else {
			errorLabel.text = string.Empty;
			SetButtonEnabled(true);
		}
		
		return true;
	}
}
public class UIHandler_DisableButtonsOnIAP : UIControlHandler
{
	private bool isDisabled = false;	
		
	public override bool Update ()
	{
		// isDisabled makes each busy/idle transition touch the buttons once rather than on every
		// frame.
		if (GameInAppPurchaseManager.IsBusy() && !isDisabled){
			SetEnabled(false);
			isDisabled = true;
		}
		
		if (!GameInAppPurchaseManager.IsBusy() && isDisabled){
			SetEnabled(true);
			isDisabled = false;
		}
		
		return true;
	}
	
	private bool SetEnabled(bool enabled){
		if (owner is UIControl_Container){
			List<UIControl_Button> buttons = (owner as UIControl_Container).FindControls<UIControl_Button>(null, true);
			if (buttons != null && buttons.Count > 0){
				for (int i = 0; i < buttons.Count; i++){
					buttons[i].enabled = enabled;	
				}
				return true;
			}
		} else {
			DEDebug.LogError("owner is not a container");	
		}
		return false;			
	}
}
public class UIHandler_EnableWhenAchievementsClaimable : UIButtonClickHandler
{
	private  int updateLoadBalancer = 0;
	private  DEGameState gameState = null;
	
	
	public override bool Update ()
	{
		base.Update ();
		
		// The post-increment makes the check run on updates 0, 183, 366 and so on, so visibility
		// can lag an achievement change by up to 182 updates.
		if (updateLoadBalancer++ % 183 == 0){
			if (gameState == null){
				gameState = ((Game.currentScreen as GameScreen_Town).world);
			}
			
			if (gameState != null && gameState.achievements.CountClaimable() > 0){
				owner.visible = true;
			} else {
				owner.visible = false;	
			}
		}
		return true;
	}
	
}
public class UIHandler_EnableWhenUnreadGroupMessages : UIButtonClickHandler
{
	
	public override bool Update ()
	{
		base.Update ();
		
		if (DEChatClientManager.groupClient.hasUnreadMessages){
			owner.visible = true;
		} else {
			owner.visible = false;	
		}

		return true;
	}
	
}
