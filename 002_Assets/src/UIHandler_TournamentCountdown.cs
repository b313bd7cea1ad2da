/*
 * Every frame, writes the time left until the static endingTime into the owning label, measured
 * from server time and clamped at zero.
 */
using System;
using UnityEngine;
using Priralin;

public class UIHandler_TournamentCountdown : UIControlHandler 
{
	public static DateTime endingTime;

	public override bool Update()
	{
		base.Update();

		var label = owner as UIControl_Label;
		if (label != null)
		{
			var ts = endingTime - DE.serverNow;
			if (ts.TotalSeconds < 0)
			{
				ts = TimeSpan.Zero;
			}
			label.text = UIText.Get("tournament_ends_in") + RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(ts);
		}

		return true;
	}	
}
