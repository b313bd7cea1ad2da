/*
 * Shows an embassy's time to its next troop request, under a localized heading, while the request
 * cost is above zero outside battle mode. The label is centred and nudged up after it is created
 * and after each Reposition.
 */
using UnityEngine;
using Priralin;

public class RenderObject_TimeDisplay_TroopRequest : RenderObject_TimeDisplay
{
	public RenderObject_TimeDisplay_TroopRequest(DEObject obj) : base(obj) { }

	public override void Update ()
	{
		bool showText = (deObject as DEObject_Embassy) != null &&
			!this.deObject.world.battleMode &&
			((DEObject_Embassy) this.deObject).totalCostToRequestNow > 0;
			
		if (showText && drawCall == null)
		{
			CreateRender();
			Adjust();
		}
		
		if (!showText && drawCall != null)
		{
			DestroyRender();
		}
		
		if (drawCall != null)
		{
			// The newline puts the heading on its own line above the countdown.
			SetTimeLeft(((DEObject_Embassy) this.deObject).timeToNextRequest, UIText.Get("request_troops_next") + "\n");
		}
	}

	public override void Reposition ()
	{
		base.Reposition ();
		// The base Reposition rebuilds the draw call, so the centring and the 20 px lift have to
		// be applied again.
		Adjust();
	}
	
	private void Adjust()
	{
		if (drawCall != null)
		{
			drawCall.FindControl<UIControl_Label>().MakeInfoUnique().textAlign = "center";
			drawCall.FindControl<UIControl_Label>().info.fitToParentWidth = true;
			drawCall.Realign();
			drawCall.position = drawCall.position + new Vector2(0, -20);

		}
	}
}
