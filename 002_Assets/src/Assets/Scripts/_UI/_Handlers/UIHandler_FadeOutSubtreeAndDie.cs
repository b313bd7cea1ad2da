/*
 * Timed UI effects and small control behaviours, each driven by its owner control's per-frame
 * Update. The fade, scale-down and scroll-out handlers animate the owner's draw calls and then
 * detach the owner from its parent, clearing a container's children first. The pop-up closer
 * watches for an outside tap or Escape and starts a fade-and-die, plus a scale animation, on the
 * pop-up's draw call. The settings buttons read audio, login or language state on every update and
 * recolour or relabel themselves to match. Other handlers bind label text to a delegate, follow a
 * world object, rotate, pulse, shake or scale a draw call.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Priralin;

public class UIHandler_FadeOutSubtreeAndDie : UIControlHandler
{
	private List<UIControl_DrawCall> drawCalls = null;
	public float totalTime = 0.2f;
	public int waitFrames = 0;
	protected float timer = 0f;

	public override bool Update ()
	{
		// Each waiting update consumes one frame before the fade starts. The draw calls of the
		// whole subtree are then collected only once, and a subtree with none is removed at once.
		if (waitFrames > 0){
			waitFrames--;
			return true;
		}
		
		if (drawCalls == null){
			UIControl_Container c = owner as UIControl_Container;
			if (c != null){
				drawCalls = c.FindControls<UIControl_DrawCall>(null, true);
			} 
			
			if (drawCalls == null || drawCalls.Count == 0){
				Die();
				return false;
			}
			
				
			timer = 0f;
		
		
		}
		
		if (drawCalls != null){
			timer += Time.deltaTime;	
			float alpha = 0f;
			// Alpha falls linearly. Example: with totalTime 0.2, at timer 0.1 alpha is 1 - 0.1/0.2
			// = 0.5, and once timer reaches 0.2 it is 0 and the owner is removed.
			if (timer < totalTime){
				alpha = 1f - timer/totalTime;
			} else {
				alpha = 0f;
			}
			
			for (int i = 0; i < drawCalls.Count; i++){
				UIControl_DrawCall dc = drawCalls[i];
				SetAlpha(dc, alpha);	
			}
			
			if (alpha == 0f){
				Die();
			}
		} else {
			Die();	
		}
		
		return true;	
	}
	
	/// <summary>
	/// With no owner or no parent, nothing is removed.
	/// </summary>
	private void Die(){
		if (owner != null && owner.parent != null){
			if (owner is UIControl_Container){
				(owner as UIControl_Container).RemoveAll();
			}
			
			owner.parent.Remove(owner, true);	
		}
	}
	
	private void SetAlpha(UIControl_DrawCall drawCall, float alpha){
		// Only draw calls that have a unique material are faded, so a shared material is left as
		// it is.
		if (drawCall.uniqueMaterial != null){
			Color c = drawCall.uniqueMaterial.color;
			c.a = alpha;
			drawCall.uniqueMaterial.color = c;
		}
	}
}
public class UIHandler_FadeOutSubtreeAndDie_Slow : UIHandler_FadeOutSubtreeAndDie
{
	public UIHandler_FadeOutSubtreeAndDie_Slow()
	{
		// Waits 10 updates, then fades over 2.5 s instead of 0.2 s.
		waitFrames = 10;
		totalTime = 2.5f;
	}
}
public class UIHandler_FollowDEObject : UIControlHandler
{
	DEObject o;
	
	public UIHandler_FollowDEObject(DEObject o)
	{
		this.o = o;
		if (o == null){
			DEDebug.LogError("o is null");	
		}
	}
	
	public override bool Update ()
	{
		UIControl_DrawCall d = owner as UIControl_DrawCall;
		if (d != null && o != null){
			// The world position is mapped to UI space on every update, so the draw call tracks
			// the object while it moves.
			d.position = Map.MapToUI(o.position3D);
		} else {
			DEDebug.LogError("Onwer is null or not a draw call!");	
		}
		return true;
	}
}
public class UIHandler_GiveSpecialCurrencyEffect : UIHandler_FadeOutSubtreeAndDie
{
	public int amount = 0;
	public string stringPrefix = string.Empty;
	private bool amountSet = false;
	private float myTime;
	
	public UIHandler_GiveSpecialCurrencyEffect()
	{
		totalTime = 3f;
		myTime = 0f;
		amountSet = false;
	}
	
	
	public override bool Update ()
	{
		UIControl_DrawCall d = owner as UIControl_DrawCall;
		if (d != null){
			// Drifts toward smaller y by a tenth of the screen height per second, e.g. 108 units
			// per second on a 1080-high screen.
			d.position = new Vector2(d.position.x, d.position.y - Time.deltaTime * Screen.height/10f);

		}
		if (!amountSet && d != null){
			// The label text is written once. Example: prefix "X" and amount 5 give "X  +5".
			d.SetTextInChildLabels(stringPrefix + "  +" + amount);
			amountSet = true;
		}
		
		myTime += Time.deltaTime;
		// Resetting the inherited timer during the first second holds alpha at 1. The fade
		// therefore starts after one second and takes the 3 s set in the constructor.
		if (myTime < 1){
			timer = 0f;
		}
		return base.Update ();
	}
}
public class UIHandler_ItemSelectedColorAnim : UIControlHandler
{
	private float timer = 0f;
	private UIControl_DrawCall GetDrawCall(){
		if (owner is UIControl_DrawCall)
			return owner as UIControl_DrawCall;
		else
			return owner.FindParent<UIControl_DrawCall>();
	}
	
	private bool removeSelf = false;
	
	public override bool Update ()
	{
		if (removeSelf){
			return false;	
		}
		
		timer = (timer + Time.deltaTime)%1f;
		
		// The timer wraps every second, and brightness follows a triangle wave: 0.7 at t = 0, 1.0
		// at t = 0.5, and back to 0.7 near t = 1.
		float a = 0.7f + (1f - Mathf.Abs(timer - 0.5f)/0.5f) * 0.3f;
		
		
		GetDrawCall().uniqueMaterial.color = new Color(a, a, a, 1f);
		
		return true;
	}
	
	/// <summary>
	/// Restores white at once; the next Update then returns false.
	/// </summary>
	public void RemoveSelf(){
		GetDrawCall().uniqueMaterial.color = Color.white;
		removeSelf = true;
	}
}
public class UIHandler_PopUpCloser : UIControlHandler 
{
	public UIButtonClickHandler_Delegate.OnClickHandlerDelegate onCancelDelegate = null;
	private UIControl_Container popUp = null;
	public bool isClosing = false;
	private int updateCount = 0;
	public bool closeOnOutsideTap = true;
	
	// removes the pop up from screen and fires the onCancelDelegate
	public void StartClosingAnimation(bool canceled){
	
		if (isClosing){
			// already closing, no need to do it again
			return;
		}
		isClosing = true;
		
		// The draw call to animate is the pop-up itself or its enclosing draw call. When DE.isGC
		// is set, that must be the one named "popUpWindow", falling back to "gameWindow".
		UIControl_DrawCall dc = popUp as UIControl_DrawCall;
		if (dc == null){
			dc = popUp.FindParent<UIControl_DrawCall>(DE.isGC ? "popUpWindow" : null);
			if (dc == null){
				dc = popUp.FindParent<UIControl_DrawCall>("gameWindow");
					
			}
		}
		// The fade-and-die handler removes the pop-up when it is done. The scale animation runs
		// alongside it, on "animatedFrame" if found (GC path) or as a quick bounce otherwise.
		dc.AddHandler(new UIHandler_FadeOutSubtreeAndDie());
		if (DE.isGC){
			UIControl_Container animTargetFirst = dc.FindControl<UIControl_Container>("animatedFrame", true);
			if (animTargetFirst == null){
				animTargetFirst = dc;
			}

			animTargetFirst.AddHandler(new UIControlHandler_AttachAnimation("AnimClips/ScaleOutWindows"));
		} else {
			dc.AddHandler(new UIHandler_QuickScale());
		}
		
		AudioManager.Play("ui_button_cancel");
		
		// Closing without cancel still animates and plays the sound, but skips the delegate.
		if (canceled && onCancelDelegate != null) onCancelDelegate();
		
		
	} 
	
	public override bool Update ()
	{
		if (popUp == null){
			popUp = owner as UIControl_Container;
			if (popUp == null) DEDebug.LogError("Invalid owner?");
		}
		
		updateCount++;
		// Taps in the first two updates are ignored. A tap counts only while closing is enabled
		// and not already under way, and only when this pop-up's interaction priority is at least
		// the current UI priority.
		if (updateCount > 2 && closeOnOutsideTap && !isClosing && popUp != null){
			if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1) || Input.GetMouseButtonUp(2) || Input.GetMouseButtonUp(3)){
				if (owner.CalcInteractionPriority() >= Game.uiCurrentInteractionPriority){
					
					Vector2 mouse = Input.mousePosition;
					// Input.mousePosition counts y from the bottom, so y is flipped before the hit
					// test against the pop-up.
					mouse.y = Screen.height - mouse.y;
					if (!popUp.Collide(mouse)){
					
						StartClosingAnimation(true);
					}
				}
			}
		}
		
		// Escape closes the pop-up even when closeOnOutsideTap is false.
		if (!isClosing && popUp != null && Input.GetKeyDown(KeyCode.Escape)){
			StartClosingAnimation(true);
		}
				
		return true;
	}
}
public class UIHandler_PopUpWindowState : UIControlHandler
{
	
	public override bool Update ()
	{
		// The shared flag is set again on every update while attached and cleared when this
		// handler is removed.
		UIGroupState.popUpWindowOpen = true;
		
		return true;
	}
	
	public override void OnRemove ()
	{
		base.OnRemove ();
		UIGroupState.popUpWindowOpen = false;
	}
}
public class UIHandler_QuickScale : UIControlHandler
{
	private UIControl_DrawCall drawCall = null;
	private float timer = 0f;
	private const float totalTime = 0.25f;
	
	/// <summary>
	/// Restarts the bounce from scale 1.
	/// </summary>
	public void Reset(){
		timer = 0f;	
	}
	
	public override bool Update ()
	{
		if (drawCall == null){
			if (owner is UIControl_DrawCall){
				drawCall = owner as UIControl_DrawCall;
			} else {
				drawCall = owner.FindParent<UIControl_DrawCall>();
			}
		}
		
		if (drawCall != null){
			timer += Time.deltaTime;
			if (timer < totalTime){
				// The scale rises linearly to 1.2 at the midpoint and falls back. Example: at
				// timer 0.0625, f = 1 + (1 - 0.0625/0.125) * 0.2 = 1.1. At 0.25 s the scale is
				// reset to 1.
				float f = 1f + (1f - Mathf.Abs(timer - totalTime/2f) / (totalTime/2f)) * 0.2f;
				drawCall.GetGameObject().transform.localScale = new Vector3(f, f, f);
				return true;
			} else {
				drawCall.GetGameObject().transform.localScale = Vector3.one;
				return false;
			}
		} else {
			return true;	
		}
	}
	
}
public class UIHandler_Rotator : UIControlHandler
{
	private UIControl_DrawCall drawCall;
	public Vector3 axis = Vector3.back;
	public float speed = 200f;
	
	public override bool Update ()
	{
		if (drawCall == null){
			if (owner is UIControl_DrawCall){
				drawCall = owner as UIControl_DrawCall;
			} else {
				drawCall = owner.FindParent<UIControl_DrawCall>();
			}
		}
		if (drawCall != null && drawCall.GetGameObject() != null){
			
			// Transform.Rotate takes degrees, so the default speed turns the object 200 degrees
			// per second about Vector3.back.
			drawCall.GetGameObject().transform.Rotate(axis, speed * Time.deltaTime);
		}
		return base.Update ();
	}
}
/// <summary>
/// Same waiting and removal flow as the fade handler, but the draw call game objects shrink to zero
/// scale instead of fading.
/// </summary>
public class UIHandler_ScaleDownAndDie : UIControlHandler
{
	private List<UIControl_DrawCall> drawCalls = null;
	public float totalTime = 0.2f;
	public int waitFrames = 0;
	protected float timer = 0f;

	public override bool Update ()
	{
		if (waitFrames > 0){
			waitFrames--;
			return true;
		}
		
		if (drawCalls == null){
			UIControl_Container c = owner as UIControl_Container;
			if (c != null){
				drawCalls = c.FindControls<UIControl_DrawCall>(null, true);
			} 
			
			if (drawCalls == null || drawCalls.Count == 0){
				Die();
				return false;
			}
			
				
			timer = 0f;
		
		
		}
		
		if (drawCalls != null){
			timer += Time.deltaTime;	
			float scale = 0f;
			if (timer < totalTime){
				scale = 1f - timer/totalTime;
			} else {
				scale = 0f;
			}
			
			for (int i = 0; i < drawCalls.Count; i++){
				UIControl_DrawCall dc = drawCalls[i];
				SetScale(dc, scale);	
			}
			
			if (scale == 0f){
				Die();
			}
		} else {
			Die();	
		}
		
		return true;	
	}
	
	private void Die(){
		if (owner != null && owner.parent != null){
			if (owner is UIControl_Container){
				(owner as UIControl_Container).RemoveAll();
			}
			
			owner.parent.Remove(owner, true);	
		}
	}
	
	private void SetScale(UIControl_DrawCall drawCall, float scale){
		drawCall.GetGameObject().transform.localScale = new Vector3(scale, scale, scale);
	}
}
public class UIHandler_ScaleDownAndDie_Slow : UIHandler_ScaleDownAndDie
{
	public UIHandler_ScaleDownAndDie_Slow()
	{
		// Only the delay changes: 15 updates here, 120 in the Slower variant; the shrink still
		// takes 0.2 s.
		waitFrames = 15;
	}
}
public class UIHandler_ScaleDownAndDie_Slower : UIHandler_ScaleDownAndDie
{
	public UIHandler_ScaleDownAndDie_Slower()
	{
		waitFrames = 120;
	}
}
public class UIHandler_ScaleIn : UIControlHandler
{
    public float startScale = 1.5f;
    public float endScale = 1f;
    public float totalTime = 0.25f;
    public float timer = 0f;
    private UIControl_DrawCall drawCall;

	private void Init(){
		
		drawCall = owner as UIControl_DrawCall;

		if (drawCall == null) DEDebug.LogError("Couldn't find drawcall!");
		
	}

	public override bool Update ()
	{
		if (drawCall == null){
			Init();
			timer = 0f;
		}
		timer += Time.deltaTime;
        float ratio = Mathf.Clamp01(timer / totalTime);

        // The square root makes the scale change fast early and settle late. Example: ratio 0.25
        // gives 1.5 + (1 - 1.5) * 0.5 = 1.25.
        float s = startScale + (endScale - startScale) * Mathf.Sqrt(ratio);

        if (drawCall != null)
        {
            drawCall.GetGameObject().transform.localScale = new Vector3(s, s, s);
        }

        return ratio < 1.0f;    // keep going until we reach our totalTime
    }
}
public class UIHandler_ScaleUp : UIControlHandler
{
	private UIControl_DrawCall drawCall;
	public float speed = 2f;	
	
	private void Init(){
		
		drawCall = owner as UIControl_DrawCall;

		if (drawCall == null) DEDebug.LogError("Couldn't find drawcall!");
		
	}
	public override bool Update ()
	{
		if (drawCall == null){
			Init();	
		}
		
		if (drawCall != null){
			// Growth builds on the current x scale and never finishes, since Update always returns
			// true.
			float s = drawCall.GetGameObject().transform.localScale.x;
			s += Time.deltaTime * speed;
			drawCall.GetGameObject().transform.localScale = new Vector3(s, s, s);
		}
		
		return true;
	}
	
}
public class UIHandler_ScrollInEffect : UIControlHandler
{
	private UIControl_DrawCall drawCall;
	private float timer = 0f;
	private const float totalTime = 0.5f;
	private Vector2 originalPosition;
	private Vector2 initialPosition;
	
	public override bool Update ()
	{
		if (drawCall == null){
			if (owner is UIControl_DrawCall){
				drawCall = owner as UIControl_DrawCall;
			} else {
				drawCall = owner.FindParent<UIControl_DrawCall>();
			}
			// A draw call with no game object is discarded and looked up again next update. Both
			// positions are captured only once, when it is found.
			if (drawCall != null && drawCall.GetGameObject() == null) drawCall = null;
			if (drawCall != null){
				
				originalPosition = drawCall.position;
				initialPosition = drawCall.position + new Vector2(0f, Screen.height);
				drawCall.position = initialPosition;
				
				
			}
		}
		if (drawCall != null){
			timer += Time.deltaTime;
			if (timer < totalTime){
				float p = 1f - timer/totalTime;
				// Cubic ease-out. Example: at timer 0.25, p = 0.5, and progress is 1 - 0.125 =
				// 0.875 of the way back to the original position.
				SetScrollPercentage(1f - (p*p*p));
				return true;
			} else {
				SetScrollPercentage(1f);
				return false;
			}
		} else {
			return true;	
		}
	}
	
	private void SetScrollPercentage(float alpha){
		if (drawCall != null && drawCall.GetGameObject() != null){
			drawCall.position = initialPosition + (originalPosition - initialPosition) * alpha;
		}
	}
}
public class UIHandler_ScrollOutAndDie : UIControlHandler
{
	private UIControl_DrawCall drawCall;
	private float timer = 0f;
	private const float totalTime = 0.35f;
	private Vector2 targetPosition;
	private Vector2 initialPosition;
	
	public override bool Update ()
	{
		if (drawCall == null){
			drawCall = owner as UIControl_DrawCall;
			if (drawCall == null){
				DEDebug.LogError("Not attached to a drawcall");
				return false;
			}

			timer = 0f;
			
			// The target is the start position offset by -Screen.height in y. Both points are
			// captured on the first update.
			targetPosition = drawCall.position + new Vector2(0f, -Screen.height);
			initialPosition = drawCall.position;
			drawCall.position = initialPosition;
			
		}		
		timer += Time.deltaTime;
		if (drawCall != null){
			timer += Time.deltaTime;
			if (timer < totalTime){
				SetScrollPercentage((timer)/totalTime);
				return true;
			} else {
				SetScrollPercentage(1f);
				// The owner is detached only after it has been placed at the target.
				Die();
				return false;
			}
		} else {
			return true;	
		}
	}
	
	private void Die(){
		if (owner != null && owner.parent != null){
			if (owner is UIControl_Container){
				(owner as UIControl_Container).RemoveAll();
			}
			
			owner.parent.Remove(owner, true);	
		}
	}
	
	private void SetScrollPercentage(float alpha){
		if (drawCall != null && drawCall.GetGameObject() != null){
			drawCall.position = initialPosition + (targetPosition - initialPosition) * alpha;
		}
	}
}
public class UIHandler_SetLabelFunc : UIControlHandler
{
	UIControl_Label labelControl;
	GetTextDelegate del;
	
	public UIHandler_SetLabelFunc(GetTextDelegate del)
	{
		this.del = del;
	}
	
	public override bool Update ()
	{
		if (labelControl == null){
			labelControl = owner as UIControl_Label;
			if (labelControl == null){
				DEDebug.LogError("owner is not a label");	
			}
			if (del == null){
				DEDebug.LogError("del is null");	
			}
		}
		
		if (labelControl != null && del != null){
			
			string s = del();
			// Text is assigned, and the enclosing draw call realigned, only when the delegate's
			// value differs from the current text.
			if (labelControl.text != s){
				labelControl.text = s;
				(labelControl.FindParent<UIControl_DrawCall>() as UIControl).Realign();
			}
		}
		
		return base.Update ();
	}
	
	public delegate string GetTextDelegate();

}
public class UIHandler_SettingsButton : UIButtonClickHandler
{
	protected UIControl_Label label{
		get {
			// The label is searched again on every access.
			return (owner as UIControl_Container).FindControl<UIControl_Label>(true);
		}
	}
	
	private Color previousColor = Color.black;
	
	protected void SetButtonColor(Color c){
		// The sprite's info is made unique and the draw call marked changed only when the colour
		// differs from the last one set. Because previousColor starts black, the first non-black
		// colour always applies.
		if (previousColor != c){
			UIControl_Sprite s = (owner as UIControl_Container).FindControl<UIControl_Sprite>("button_background", true);
			s.MakeInfoUnique().SetColor(c);
			s.DrawCallChanged();
			previousColor = c;		
		}
		
	}
	
}
public class UIHandler_SettingsButton_Audio : UIHandler_SettingsButton{
	protected string audioGroupName = "music";
	
	/// <summary>
	/// The localized strings are looked up once, when the handler is constructed.
	/// </summary>
	private string on = UIText.Get("on");
	private string off = UIText.Get("off");
	
	public override bool Update ()
	{
		base.Update ();
		AudioChannelGroup c = AudioManager.FindGroup(audioGroupName);
		if (c.enabled){
			label.text = on;
			SetButtonColor(Color.green);
		} else {
			label.text = off;
			SetButtonColor(Color.gray);	
		}
		return true;
	}
}
public class UIHandler_SettingsButton_Audio_MusicOnOff : UIHandler_SettingsButton_Audio
{
	public UIHandler_SettingsButton_Audio_MusicOnOff()
	{
		audioGroupName = "music";	
	}
	
	public override void OnClick_Impl ()
	{
		AudioChannelGroup c = AudioManager.FindGroup(audioGroupName);
		// Turning music back on also starts the home music track.
		c.enabled = !c.enabled;
		
		// Kick start the music, if need be
		if (c.enabled) AudioManager.Play("music_home");
	}
}
public class UIHandler_SettingsButton_Audio_SfxOnOff : UIHandler_SettingsButton_Audio
{
	public UIHandler_SettingsButton_Audio_SfxOnOff()
	{
		audioGroupName = "game";
	}
	
	
	public override void OnClick_Impl ()
	{
		AudioChannelGroup c = AudioManager.FindGroup(audioGroupName);
		// The "game" group is toggled and the "ui" group is given the same state.
		c.enabled = !c.enabled;

		// set both the game and UI channels to the same state
		AudioChannelGroup uiAudio = AudioManager.FindGroup("ui");
		uiAudio.enabled = c.enabled;
	}
}
public class UIHandler_SettingsButton_FacebookLogin : UIHandler_SettingsButton
{
	private string loggedIn = UIText.Get("logged_in");
	private string loggedOut = UIText.Get("logged_out");
	
	public override void OnClick_Impl ()
	{
		// A click toggles the login state; Update then shows blue with the logged-in text or red
		// with the logged-out text.
		if (FB.IsLoggedIn){
			FBManager.Logout();
		} else {
			FBManager.Login("email");
		}
	}
	
	public override bool Update ()
	{
		base.Update();
		
		if (FB.IsLoggedIn){
			SetButtonColor(Color.blue);
			label.text = loggedIn;
		} else {
			SetButtonColor(Color.red);
			label.text = loggedOut;
		}
		
		return true;	
	}
}
public class UIHandler_SettingsButton_Language : UIHandler_SettingsButton
{
	
	
	public override void OnClick_Impl ()
	{
		DELanguageSetting.CycleLanguages();
	}
	
	public override bool Update ()
	{
		base.Update();
		// The language name is refreshed every update, so it follows a change made by a click.
		label.text = DELanguageSetting.CurrentLanguageNiceName();
		return true;
	}
}
public class UIHandler_TabButtonScaler : UIHandler_ButtonScaler
{
	public UIHandler_TabButtonScaler()
	{
		// Sets the inherited largeScale to 1.
		largeScale = 1f;
	}
}
public class UIHandler_TakeHitEffect : UIControlHandler
{
	private UIControl_DrawCall drawCall = null;
	private float timer = 0f;
	private Vector2 currentNoisePos = new Vector2(0f, UnityEngine.Random.value * 10f);
	
	private Vector2 originalPosition = Vector2.zero;
	
	public override bool Update ()
	{
		// find out if drawcall is required
		if (drawCall == null){
			if (owner is UIControl_DrawCall){
				drawCall = owner as UIControl_DrawCall;
			} else {
				drawCall = owner.FindParent<UIControl_DrawCall>();
			}
			if (drawCall != null && drawCall.GetGameObject() == null) drawCall = null;
			if (drawCall != null){
				originalPosition = drawCall.position;
			}
		}
		if (drawCall != null && timer > 0f){
			timer -= Time.deltaTime;
			if (timer <= 0f){
				timer = 0f;
				drawCall.position = originalPosition;
				return false;
			} else {
				// Moving along x in noise space at 25 units per second gives a smooth, varying
				// shake for as long as the timer runs.
				currentNoisePos.x += Time.deltaTime * 25f;
				
				drawCall.position = originalPosition + PerlinDisplacement(currentNoisePos);
			}
		}
		return true;
	}
	
	private Vector2 PerlinDisplacement(Vector2 v){
		Vector2 samp = new Vector2(Mathf.PerlinNoise(v.x, v.y), Mathf.PerlinNoise(v.y, v.x));
		// Maps each noise sample from the 0 to 1 range onto an offset of -2 to 2; y is halved, so
		// vertical shake is about -1 to 1.
		Vector2 disp = -Vector2.one*2f + 4f*samp;
		disp.y /= 2f;
		return disp;
	}
	
	public void Start(){
		// A hit during a running shake does not extend it; only an idle handler restarts at 0.3 s.
		if (timer <= 0f) timer = 0.3f;
	}
}
public class UIHandler_TextButtonYesNo : UIControlHandler
{
	public bool state = false;
	
	public override bool Update ()
	{
		(owner as UIControl_Container).FindControl<UIControl_Label>(true).text = state ? UIText.Get("yes") : UIText.Get("no");
		return true;
	}
	
	public override void OnClick ()
	{
		// The label shows the localized yes or no text for state, rewritten on every update.
		state = !state;
	}
}
