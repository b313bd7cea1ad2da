/*
 * Drives the boot screen. It eases the progress bar toward the boot screen's completion, shows one
 * random hint once, and hands the control to a fade-out handler once the game leaves the boot and
 * load screens.
 */
using System;
using Priralin;

public class UIHandler_BootScreen : UIControlHandler
{
	UIControl_Container progressFill;
	bool hintSet = false;
	float currentProgress = 0f;
	int totalFrames = 0;

	public override bool Update()
	{
		if (progressFill == null)
		{
			progressFill = Game.uiDrawCall.FindControl<UIControl_Container>( "progressBar_inner" );
		}
		
		if (progressFill != null)
		{
			float bootProgress = 0f;
			
			bootProgress = Game.GetScreen<GameScreen_Boot>().PercentageComplete();
			// The first 10 Updates use a target of 0. After that the bar closes 20% of the gap
			// each Update, e.g. going from 0 toward 0.5 gives 0.1, then 0.18.
			if( totalFrames++ < 10 ) 
			{
				bootProgress = 0f;
			}
			currentProgress = currentProgress + (bootProgress - currentProgress) * 0.2f;

			RenderObject_ProgressBar.SetProgressBarProgress( currentProgress, progressFill );
		}
		
		if (!hintSet)
		{
			SetHint();
			hintSet = true;
		}

		if (!(Game.currentScreen is GameScreen_Boot) &&
			!(Game.currentScreen is GameScreen_Load))
		{
			UIHandler_FadeOutSubtreeAndDie fade = new UIHandler_FadeOutSubtreeAndDie();
			fade.totalTime	= 1f;
			fade.waitFrames	= 10;
			
			owner.AddHandler( fade );
			
			return false;
		}
		
		return true;
	}
	
	void SetHint()
	{
		UIControl_Label hint = Game.uiDrawCall.FindControl<UIControl_Label>( "hint" );
		
		if (hint != null)
		{
			int numHints	= 0;
			int num			= 0;
			
			// Counts consecutive keys hint_0, hint_1, ... up to the first missing one.
			// Random.Range's exclusive upper bound keeps the index within them.
			for (; ; )
			{
				if (UIText.HasText( "hint_"+num ) == false)
				{
					break;
				}
				numHints++;
				num++;
			}
			
			if (numHints > 0)
			{
				int hintIndex	= UnityEngine.Random.Range( 0, numHints );
				
				hint.text = UIText.Get( "hint_"+hintIndex );
			}
		}
	}
}
