/*
 * Animates a button by scaling its parent draw call. Holding shrinks it toward smallScale,
 * releasing eases it back to 1, and a click grows it to largeScale before it settles back to 1.
 */
using Priralin;
using UnityEngine;

public class UIHandler_ButtonScaler : UIControlHandler
{
	UIControl_Button button;
	UIControl_DrawCall drawCall;
	bool playClickedAnim = false;
	public float smallScale = DE.isGC ? 0.95f : 0.90f;
	public float largeScale = DE.isGC ? 1.05f : 1.10f;
	public float speed = DE.isGC ? 2.5f : 2.0f;

	void Init()
	{
		button = owner as UIControl_Button;
		if (button == null)
		{
			DEDebug.LogError( "Couldn't find button!" );
			return;
		}

		drawCall = button.FindParent<UIControl_DrawCall>();
		if (drawCall == null)
		{
			DEDebug.LogError( "Couldn't find drawcall!" );
		}
	}

	public override bool Update()
	{
		if (button == null)
		{
			Init();
		}

		if( drawCall != null )
		{
			if( button.Clicked() ) playClickedAnim = true;
			float scale = drawCall.GetGameObject().transform.localScale.x;
			// Scale moves by speed per second, e.g. speed 2 with a deltaTime of 0.016 moves 0.032.
			float amt = Time.deltaTime * speed;

			if( !playClickedAnim ) // default state, responsive
			{
				if( button.IsPressed() )
				{
					if( scale > smallScale ) scale = Mathf.Max( smallScale, scale - amt );
				}
				else
				{
					if( scale < 1f ) scale = Mathf.Min( 1f, scale + amt );
					else if( scale > 1f ) scale = Mathf.Max( 1f, scale - amt );
				}
			}

			else // playing animation. This will only happen if clicked, while a little delay
			{
				// The click animation runs at double speed. On reaching largeScale it hands back
				// to the responsive branch, which eases the scale down to 1.
				scale += amt * 2f;
				if( scale >= largeScale ) { scale = largeScale; playClickedAnim = false; }
			}

			drawCall.GetGameObject().transform.localScale = new UnityEngine.Vector3( scale, scale, scale );
		}


		return true;
	}
}
