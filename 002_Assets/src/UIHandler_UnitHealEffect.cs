/*
 * Over 1.5 seconds, pulses the colour of the owning draw call's shared material, then reports
 * false; it also reports false when the owner is not a draw call.
 */
using UnityEngine;
using Priralin;

public class UIHandler_UnitHealEffect : UIControlHandler
{
	const float totalTime = 1.5f;

	UIControl_DrawCall drawCall;
	float timer = 0;

	public override bool Update()
	{
		if (drawCall == null)
		{
			drawCall = owner as UIControl_DrawCall;
			if (drawCall == null)
			{
				DEDebug.LogError("Not attached to a drawcall");
				return false;
			}
			timer = 0;
		}

        if (drawCall != null)
        {
			timer += Time.deltaTime;
			if (timer <totalTime)
			{
				SetEffectPercentage(timer / totalTime);
				return true;
			}
            SetEffectPercentage(1f);
            return false;
        }
        return true;
	}

	void SetEffectPercentage(float p)
	{
		if (drawCall != null)
		{
			// col equals 0.5 + 0.5|cos 2πp|. It is 1 at p = 0, 0.5 and 1, and 0.5 at p = 0.25 and
			// 0.75, so red and green dip twice.
			var col = 0.5f + Mathf.Abs(Mathf.Sin((Mathf.PI/2f) + p * 2f * Mathf.PI)) * 0.5f;
			drawCall.sharedMaterial.color = new Color(col, col, 1, 1);
		}
	}	
}
