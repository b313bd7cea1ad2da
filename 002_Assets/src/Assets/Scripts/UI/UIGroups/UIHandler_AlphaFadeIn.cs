/*
 * Gathers the owner's draw calls once, on the first Update, then each frame sets their material
 * alpha from the elapsed time, returning true until they are fully opaque.
 */
using UnityEngine;
using System.Collections.Generic;
using Priralin;

// Fades the draw calls of the owner's subtree in from transparent, then removes itself

public class UIHandler_AlphaFadeIn : UIControlHandler
{
	public float totalTime = 0.2f;
	private List<UIControl_DrawCall> drawCalls = null;
	private float timer = 0f;

	public override bool Update()
	{
		if (drawCalls == null)
		{
			drawCalls = new List<UIControl_DrawCall>();
			if (owner is UIControl_DrawCall)
			{
				drawCalls.Add(owner as UIControl_DrawCall);
			}
			if (owner is UIControl_Container)
			{
				drawCalls.AddRange((owner as UIControl_Container).FindControls<UIControl_DrawCall>(null, true));
			}
		}

		timer += Time.deltaTime;
		// With totalTime 0.2 and 0.05 s elapsed, alpha is 0.25; once timer passes totalTime it
		// stays clamped at 1.
		float alpha = Mathf.Clamp01(timer / totalTime);

		for (int i = 0; i < drawCalls.Count; i++)
		{
			if (drawCalls[i].uniqueMaterial != null)
			{
				Color c = drawCalls[i].uniqueMaterial.color;
				c.a = alpha;
				drawCalls[i].uniqueMaterial.color = c;
			}
		}

		return alpha < 1f;
	}
}
