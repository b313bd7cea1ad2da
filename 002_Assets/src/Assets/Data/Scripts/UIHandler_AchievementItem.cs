/*
 * Keeps an achievement row's title, trophy fill, level badge, progress bar and claim button in
 * step with its achievement, rebuilding them whenever the achievement's state hash changes.
 * Claiming sends a claimAchievement request and, on success, plays a sound and spawns a
 * self-removing particle. The watchVideo achievement first plays a rewarded video, stopping music
 * and adding a UI blocker until the video's completion or dismissal callback fires.
 */
using UnityEngine;
using Priralin;

public class UIHandler_AchievementItem : UIControlHandler
{
	private DEAchievement achievement;
	private UIControl_Container container;
	private UIControl_Label title, description, progressText, rewardText, levelText;
	private UIControl_Sprite trophy;

	private int lastState = -1;
	private static int _animTimerCount = 0;
	/// <summary>
	/// Each new instance starts its colour cycle 2 further along than the one created before it (0,
	/// 2, 4, ...), so several claim buttons do not pulse in step.
	/// </summary>
	private float animTimer = _animTimerCount++ * 2;

	public UIHandler_AchievementItem( DEAchievement achievement ) 
	{
		this.achievement = achievement;
	}

	public override bool Update()
	{
		Update_Init();
		
		// Compares against the hash stored at the end of the last UpdateControls, so the controls
		// are rebuilt only when the state changes.
		if( lastState != achievement.GetStateHashCode() )
		{
			UpdateControls();
		}

		return base.Update();
	}

	private void Update_Init()
	{
		// Runs once: the container reference doubles as the initialised flag, and the first
		// refresh happens here.
		if( container == null ) 
		{

			container = owner as UIControl_Container;
			title = container.FindControl<UIControl_Label>( "achievement_title" );
			description = container.FindControl<UIControl_Label>( "achievement_description" );
			progressText = container.FindControl<UIControl_Label>( "achievement_progress_text" );
			rewardText = container.FindControl<UIControl_Label>( "reward_text" );
			levelText = container.FindControl<UIControl_Label>( "achievement_level_text" );
			trophy = container.FindControl<UIControl_Sprite>( "trophy_icon_on" );
			
			UpdateControls();
		}
	}

	private void UpdateControls() 
	{
		title.text = achievement.GetTitle();
		description.text = achievement.GetDescription();

		// Trophy fill is level over max level, e.g. level 2 of 4 gives 0.5. The sprite is then
		// shown at 50% height with its UVs cut to the same fraction, so the image is cropped
		// rather than squashed.
		float percentageComplete = Mathf.Clamp01( (float)achievement.currentLevel / (float)achievement.maxLevel );
		
		trophy.MakeInfoUnique().size = "100%," + ((int)(percentageComplete * 100f)).ToString() + "%";
		trophy.info.innerUVs = new Vector4( 0f, 0f, 1f, percentageComplete );

		trophy.Realign();

		// The level badge's whole draw call is hidden at level 0 and for single-level
		// achievements.
		if( achievement.currentLevel == 0 || achievement.maxLevel <= 1 ) {
			levelText.FindParent<UIControl_DrawCall>().visible = false;
		} else {
			levelText.FindParent<UIControl_DrawCall>().visible = true;
			levelText.text = UIText.Get( "ach_level", achievement.currentLevel.ToString() );
		}

		if( achievement.currentLevel < achievement.maxLevel ) {
		
			progressText.text = achievement.GetCurrentProgress() + "/" + achievement.GetProgressRequired();
			progressText.MakeInfoUnique().align = "center";
			progressText.Realign();
	
			rewardText.text = achievement.GetReward() + " x";
	
			SetProgress( (float)achievement.GetCurrentProgress() / (float)achievement.GetProgressRequired() );
			
			container.FindControl<UIControl_Container>( "achievement_progress_bar" ).visible = true;
			container.FindControl<UIControl_Grid>( "right_grid" ).visible = true;

			// The claim button is created only when the achievement is claimable and the button is
			// absent, and removed in the opposite case, so repeated refreshes never add a second
			// one.
			if( achievement.CanBeClaimed() && container.FindControl<UIControl>( "achievement_reward_button" ) == null ) {

				UIControl_Container button = UISystem.CreateControl<UIControl_Container>( "achievement_reward_button" );
				container.FindControl<UIControl_Grid>( "right_grid" ).Add( button );
				button.parent.Realign();

				button.FindControl<UIControl_Button>().AddHandler( new UIButtonClickHandler_Delegate( 
					delegate() {
						// The watchVideo achievement is claimed only after its rewarded video
						// completes.
						if( achievement.Id() == "watchVideo" ) {
							StartClaimWatchVideoAchievement();
						} else {
							ClaimAchievement();
						}
					}
				) );

				button.FindControl<UIControl_Button>().FindControl<UIControl_Sprite>( "button_background" ).AddHandler( new UIControlHandler_Delegate( AnimateButtonColor, null ) );

			} else if( achievement.CanBeClaimed() == false && container.FindControl<UIControl>( "achievement_reward_button" ) != null ) {
				container.FindControl<UIControl_Container>( "achievement_reward_button" ).RemoveFromTree();
				container.FindControl<UIControl_Grid>( "right_grid" ).Realign();
			}

		} else {

			// At max level the progress bar and reward column are hidden, and the label shows the
			// conquered text, left-aligned.
			container.FindControl<UIControl_Container>( "achievement_progress_bar" ).visible = false;
	
			progressText.text = UIText.Get( "achievement_conquered" );
			progressText.MakeInfoUnique().align = "left";
			progressText.Realign();
			
			rewardText.text = string.Empty;
			
			SetProgress( 1f );

			container.FindControl<UIControl_Grid>( "right_grid" ).visible = false;

		}

		container.DrawCallChanged();

		lastState = achievement.GetStateHashCode();
	}

	private bool AnimateButtonColor( UIControl control )
	{
		// Three sine waves at different rates give each colour channel its own 0–1 cycle, so the
		// colour drifts through hues.
		float t = animTimer += Time.deltaTime * 3f;
		Color rainbow = new Color(
				Mathf.Sin( t * 0.33f ) * 0.5f + 0.5f,
				Mathf.Sin( t ) * 0.5f + 0.5f,
				Mathf.Sin( t * 0.44f ) * 0.5f + 0.5f,
				1f );

		control.MakeInfoUnique().SetColor( rainbow );
		control.DrawCallChanged();

		return true;
	}

	private void ClaimAchievement()
	{
		DEObjectData request	= new DEObjectData();
		
		request.SetString( "id", "claimAchievement" );
		request.SetString( "achievementId", achievement.Id() );
		
		// The sound and particle appear only if the send function reports success.
		bool success = GameScreen_Town_Home.sendMessageFunc( request, false );
		
		if (success)
		{
			AudioManager.Play( "ui_achievement_claimed" );
			
			// create an autodestructive particle for shiny fun //
			UIControl_Prefab clone = UISystem.CreateControl<UIControl_Prefab>( "prefab_template" );
			clone.MakeInfoUnique().resourcePath = "Effects/UI/AchievementClaimed";
			clone.info.zOffset = -1f;
			clone.info.offset = "50%,50%";
			clone.info.size = "1,1";
		
			// The particle is removed after 2 seconds unless its prefab carries its own lifetime.
			UIHandler_AutoRemove autoRemove = new UIHandler_AutoRemove();
			autoRemove.timer = 2f;
		
			clone.AddHandler( autoRemove );
		
			container.FindControl<UIControl_Container>("trophy_icon_off").Add( clone );
		}
	}

	//Utilities
	protected void SetProgress( float progress ) {
		// Clamping keeps the bar within 0–1 even when progress exceeds the requirement.
		progress = DE.Clamp01( progress );
		UIControl_Sprite progressBar = ( owner as UIControl_Container ).FindControl<UIControl_Sprite>( "progressBar_inner" );

		RenderObject_ProgressBar.SetProgressBarProgress( progress, progressBar );
	}

	private void StartClaimWatchVideoAchievement() {
		SetupForRewardVideo( true );
		ChartboostSDK.Chartboost.showRewardedVideo( ChartboostSDK.CBLocation.Default );
	}

	private void DidCompleteRewardedVideo( ChartboostSDK.CBLocation c, int i ) {
		DEDebug.Log( "DidCompleteRewardedVideo(" + c + "," + i + ")" );
		// Completion tears down the video state and then claims; dismissal only tears it down, so
		// no reward is claimed.
		SetupForRewardVideo( false );
		ClaimAchievement();
	}

	private void DidDismissRewardedVideo( ChartboostSDK.CBLocation c ) {
		SetupForRewardVideo( false );
	}

	private void SetupForRewardVideo( bool start ) {
		// Subscriptions added here are removed in the other branch, which both callbacks reach
		// through SetupForRewardVideo(false).
		if( start ) {
			//audio
			AudioManager.FindGroup( "music" ).StopAll();
			
			//ui
			Game.uiDrawCall.Add( UISystem.CreateControl( "uiDisabler" ) );
			
			//callbacks
			ChartboostSDK.Chartboost.didCompleteRewardedVideo += DidCompleteRewardedVideo;
			ChartboostSDK.Chartboost.didDismissRewardedVideo += DidDismissRewardedVideo;
		} else {
			//ui
			while( Game.uiDrawCall.FindControl<UIControl_Container>("uiDisabler", true ) != null ) {
				// Removes every blocker found, in case more than one was added.
				Game.uiDrawCall.FindControl<UIControl_Container>( "uiDisabler", true ).RemoveFromTree();
			}
			
			//audio
			AudioChannelGroup music = AudioManager.FindGroup("music");
			
			if( music.enabled ) {
				AudioManager.Play("music_home");
			}
			
			//callbacks
			ChartboostSDK.Chartboost.didCompleteRewardedVideo -= DidCompleteRewardedVideo;
			ChartboostSDK.Chartboost.didDismissRewardedVideo -= DidDismissRewardedVideo;
		}
	}

}
