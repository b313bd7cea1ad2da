/*
 * Waits on one server request as a screen. A caller sets the static serverRequest and nextScreenId
 * and then activates this screen, which queues the request and shows a spinning loading circle
 * unless the splash screen is up. Once the callback has stored the response in loadedData, Update
 * switches to nextScreenId. Leaving removes the circle and clears serverRequest, so every visit
 * needs a fresh request.
 */
using UnityEngine;
using Priralin;

/// <summary>
/// Generic loading screen that either accepts a server request that you want to page on (using the
/// [load] tag in the view's viewcomponents.txt), or simply pages on an external data callback.
/// </summary>
public class GameScreen_Load : GameScreen
{
	public static DEServerRequest serverRequest;
	public static DEObjectData loadedData;
	public static GameScreenId nextScreenId = GameScreenId.INVALID;

	private bool responseReceived;
	public UIControl_DrawCall circle = null;
	
	public override void OnActivate ()
	{
		base.OnActivate();

		if(serverRequest == null)
		{
			DEDebug.LogError("invalid serverRequest!");
			return;
		}

		loadedData = null;

		serverRequest.SetResponseCallback(ResponseCallback);
		Game.serverConnection.Enqueue(serverRequest);
		responseReceived = false;


		RemoveCircle ();
		if (Game.uiDrawCall.FindControl<UIControl_Container> ("splashScreen", true) == null)
		{
			circle = CreateLoadingCircle ();
			Game.uiDrawCall.Add (circle);
		}
	}

	public static Priralin.UIControl_DrawCall CreateLoadingCircle()
	{
		UIControl_DrawCall c = UISystem.CreateControl<UIControl_DrawCall>("centeredSpriteDrawcall");
		c.MakeInfoUnique();
		c.info.id = "loading_circle";
		c.info.size = "15%ss,15%ss";
		c.info.offset = "50%,50%";  
		c.FindControl<UIControl_Sprite>(true).MakeInfoUnique();
		c.FindControl<UIControl_Sprite>(true).info.spriteId = "loading_circle";
		c.AddHandler(new UIHandler_Rotator());
		return c;
	}
	
	public override void OnDeactivate ()
	{
		base.OnDeactivate();

		RemoveCircle();
		serverRequest = null;
	}

	private void RemoveCircle()
	{
		if (circle != null)
		{
			circle.RemoveFromTree();
			circle = null;
		}
	}

	void ResponseCallback(DEObjectData data)
	{
		loadedData = data;
		responseReceived = true;
	}

	public override void Update ()
	{
		base.Update ();

		if(responseReceived)
		{
			// If nextScreenId is not registered, activation fails, and because responseReceived
			// stays set the error is logged again every frame.
			if(!Game.ActivateScreen(nextScreenId))
			{
				UnityEngine.Debug.LogError("Unable to activate next game screen.");
			}
		}
	}
}
