/*
 * Shakes the nearest draw call horizontally along a triangle wave whose amplitude falls linearly
 * to zero over totalTime, then restores the saved position and returns false.
 */
using UnityEngine;
using Priralin;

public class UIHandler_CameraShakeEffect : UIControlHandler
{
	UIControl_DrawCall drawCall;
	Vector2 originalPosition;
	float timer = 0.0f;

	public float totalTime = 0.50f;
	public float magnitudePixels = DE.isGC ? 50f : 25f;
	public float frequency = 20.0f;

	public override bool Update()
	{
		if (drawCall == null)
		{
			if( owner is UIControl_DrawCall ) {
				drawCall = owner as UIControl_DrawCall;
			}
			else {
				drawCall = owner.FindParent<UIControl_DrawCall>();
			}
			
			// A draw call without a GameObject is discarded, so the lookup repeats on later
			// Updates.
			if( drawCall != null && drawCall.GetGameObject() == null ) {
				drawCall = null;
			}
			
			if (drawCall != null) originalPosition = drawCall.position;
		}
		
		if( drawCall != null ) {
			timer += Time.deltaTime;
			
			if (timer > totalTime)
			{
				timer = 0f;
				drawCall.position = originalPosition;
				return false;
			}
			else
			{
				// t scales the amplitude, e.g. halfway through 0.5 s with 25 px gives 12.5 px.
				float t = ( 1.0f - ( timer / totalTime ) );
				
				drawCall.position = originalPosition + new Vector2( DE.TriangleWaveP4(timer*4*frequency)*(magnitudePixels * t), 0f);
			}
		}
		
		return true;
	}
}
