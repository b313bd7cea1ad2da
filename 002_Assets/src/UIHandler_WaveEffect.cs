/*
 * Animates two wave draw calls on a 50-second loop: wave0 drifts right and wave1 left while their
 * height falls and they fade. The first Update finds the "centraliser", "wave0" and "wave1"
 * children and turns the centraliser to 325 degrees about z. It uses the static count to stagger
 * the start of each new instance.
 */
using UnityEngine;
using Priralin;

public class UIHandler_WaveEffect : UIControlHandler
{
	const float totalTime = 50;
	const int waveCount = 4;

	UIControl_DrawCall waveCentre;
	UIControl_DrawCall wave0;
	UIControl_DrawCall wave1;

	float timer = 0;

	public override bool Update()
	{
		if (waveCentre == null)
		{
			waveCentre = (owner as UIControl_Container).FindControl<UIControl_DrawCall>("centraliser");
			wave0 = (owner as UIControl_Container).FindControl<UIControl_DrawCall>("wave0");
			wave1 = (owner as UIControl_Container).FindControl<UIControl_DrawCall>("wave1");
			if (wave0 == null || wave1 == null || waveCentre == null)
			{
				DEDebug.LogError("Not attached to correct control");
				return false;
			}

			waveCentre.GetGameObject().transform.localRotation = Quaternion.AngleAxis(325, Vector3.forward);

			count++;

			// count rises once per instance, so successive instances start 12.5, 25, 37.5 and then
			// 0 seconds into the loop.
			timer = (totalTime / 4)*((float)count % 4);
		}

		timer += Time.deltaTime;
        if (waveCentre != null)
        {
			if (timer > totalTime)
			{
				timer = timer % totalTime;
			}

            SetEffectPercentage(wave0, timer / totalTime, 1);
            SetEffectPercentage(wave1, timer / totalTime, -1);

            return true;
        }
		return true;
	}

	void SetEffectPercentage(UIControl_DrawCall drawCall, float p, float sideDir)
	{
		if (drawCall != null)
		{
			float alpha = 0;
			float fadeInTransitionPoint = 0.7f;
			float fadeOutTransitionPoint = 0.9f;
			// Fades in with DE.SmoothStep over p 0 to 0.7, and out over p 0.9 to 1.
			if (p < fadeInTransitionPoint)
			{
				alpha = DE.SmoothStep(0,fadeInTransitionPoint,p);
			}
			else
			{
				alpha = 1 - DE.SmoothStep(fadeOutTransitionPoint,1,p);
			}
			drawCall.sharedMaterial.color = new Color(1, 1, 1, alpha);

			float travelHeight = 0;

			fadeOutTransitionPoint = 0.9f;
			// Height falls linearly from 1000 at p = 0 to 0 at p = 0.9 (500 at p = 0.45). After
			// that it is DE.SmoothStep(0.9, 1, p) times 100.
			if (p < fadeOutTransitionPoint)
			{
				travelHeight = (1-p/fadeOutTransitionPoint)*1000;
			}
			else
			{
				travelHeight = DE.SmoothStep(fadeOutTransitionPoint, 1,p)*100;
			}

			// Sideways travel grows linearly with p, reaching 400 units at p = 1, with the sign
			// set by sideDir.
			var horizontalTravel = sideDir * 400 * p;
			drawCall.GetGameObject().transform.localPosition = new Vector3(horizontalTravel, travelHeight, 0);
		}
	}

	static int count = 0;
}
