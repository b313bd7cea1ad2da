/*
 * Tests that start the game and server as separate processes through GameProcess drive
 * achievements, settings, pause reminders, analytics, the debug menu and the build-version popup,
 * and read the results from printed screen dumps. In those dumps a control's line starts with its
 * name and ends with its quoted text, and GameProcess.Control turns a line into numbers that these
 * tests read as x, y, width and height. The other tests call the game's classes directly in this
 * process (DEGameState, DEAchievements, DELanguageSetting, AudioManager, the notification
 * scheduler), so static state such as PlayerPrefs, audio groups and pending notifications is
 * shared between them. Town and Crystals are the helpers most of the process tests share.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Issue 9: achievements, settings, sound, notifications, analytics, the debug menu and the build-version check.
// Each job run in the player against the server stand-in; the rules they rest on through the game's own classes.
public class ExtrasTests
{
	/// <summary>
	/// xUnit makes a new instance for each test, so the spreadsheets and UI text are loaded before
	/// every test; CurrentLanguageId goes in as a method group, so UIText can ask for the language
	/// again when it changes.
	/// </summary>
	public ExtrasTests()
	{
		Middleware.InitSpreadsheetSystem();
		Priralin.UIText.Init( Priralin.Spreadsheet.FromResourceName( "Spreadsheets/Text/GameText" ), DELanguageSetting.CurrentLanguageId );
	}

	// A new player in a fresh data dir (with these PlayerPrefs lines): named, in the home town.
	static GameProcess Town( params string[] prefs )
	{
		// Each call gets its own data dir, so no save or PlayerPrefs carries over between games.
		string dir = GameProcess.NewDataDir();
		// Written before the process starts, so the game reads these lines at launch; each line
		// has the form key, tab, type letter, tab, value.
		File.WriteAllLines( Path.Combine( dir, "PlayerPrefs.txt" ), prefs );
		GameProcess game = GameProcess.Game( dir );
		game.EnterName( "Tester" );
		// The settings icon only shows once the town is on screen, so the caller gets a game that
		// is already named and in its town; the caller disposes it.
		game.WaitForScreen( l => l.StartsWith( "icon " ) && l.EndsWith( "[icon_settings]" ) );
		return game;
	}

	static string Crystals( GameProcess game )
	{
		string[] screen = game.Screen();
		int button = Array.FindIndex( screen, l => l.StartsWith( "premiumCurrencyButton " ) );
		// The first quoted part of the first "text " line after the currency button: for `text ...
		// "500"`, Split('"') gives the value at index 1. With no button, FindIndex gives -1,
		// Skip(-1) skips nothing, and the first text line of the whole screen is read.
		return screen.Skip( button ).First( l => l.StartsWith( "text " ) ).Split( '"' )[ 1 ];
	}

	[Fact]
	public void AchievementMetIsClaimedForCrystalsAndTheVideoOneWaitsForAnAd()
	{
		// The server starts first so the new game can reach it when the name is entered.
		using( GameProcess server = GameProcess.Server() )
		using( GameProcess game = Town() )
		{
			// the badge is up: "First Steps" is claimable
			game.WaitForScreen( l => l.StartsWith( "achievementsTagExclamation " ) );
			Assert.Equal( "500", Crystals( game ) );
			game.Click( l => l.StartsWith( "icon " ) && l.EndsWith( "[icon_achievements]" ) );
			// The popup may not be drawn yet when the click returns, so if there is no title or no
			// "First Steps" row, the test waits for that row and dumps the screen again.
			string[] popup = game.Screen().SkipWhile( l => !l.StartsWith( "popup_title " ) ).ToArray();
			if( popup.Length == 0 || !popup.Any( l => l.EndsWith( "\"First Steps\"" ) ) )
			{
				game.WaitForScreen( l => l.EndsWith( "\"First Steps\"" ) );
				popup = game.Screen().SkipWhile( l => !l.StartsWith( "popup_title " ) ).ToArray();
			}

			// "Movie Buff": the ad stand-in has no video, so 0 of 1 and no claim button before "First Steps"
			int video = Array.FindIndex( popup, l => l.EndsWith( "\"Movie Buff\"" ) );
			// Lines between "Movie Buff" and "First Steps" belong to the Movie Buff row, which is
			// listed first; if the order were reversed, Take would get a negative count, yield
			// nothing, and the Contains below would fail.
			int firstSteps = Array.FindIndex( popup, l => l.EndsWith( "\"First Steps\"" ) );
			Assert.Contains( popup.Skip( video ).Take( firstSteps - video ), l => l.StartsWith( "achievement_progress_text " ) && l.EndsWith( "\"0/1\"" ) );
			Assert.DoesNotContain( popup.Skip( video ).Take( firstSteps - video ), l => l.StartsWith( "achievement_reward_button " ) );
			Assert.Contains( popup.Skip( firstSteps ), l => l.StartsWith( "reward_text " ) && l.EndsWith( "\"10 x\"" ) );
			Assert.Contains( popup, l => l.StartsWith( "achievement_description " ) && l.EndsWith( "\"Spend 100 crystals.\"" ) );
			RewardsAtTheRowsRight( popup );

			// claimed: the next step says what it asks, and the lit trophy fills a seventh of the trophy's place
			game.ClickLine( popup.Skip( firstSteps ).First( l => l.StartsWith( "button_background " ) ) );
			game.WaitForScreen( l => l.StartsWith( "achievement_description " ) && l.EndsWith( "\"Build a Barracks.\"" ) );
			popup = game.Screen();
			firstSteps = Array.FindIndex( popup, l => l.EndsWith( "\"First Steps\"" ) );
			// Take(firstSteps).Last picks the trophy icons printed last before the "First Steps"
			// title.
			float[] off = GameProcess.Control( popup.Take( firstSteps ).Last( l => l.StartsWith( "trophy_icon_off " ) ) );
			float[] on = GameProcess.Control( popup.Take( firstSteps ).Last( l => l.StartsWith( "trophy_icon_on " ) ) );
			// Same width, and the lit icon's height is a seventh of the unlit one within 1: an
			// unlit height of 70 must give 9 to 11.
			Assert.Equal( off[ 2 ], on[ 2 ] );
			Assert.Equal( off[ 3 ] / 7, on[ 3 ], 1f );
			// The 500 crystals the player starts with, plus the 10 from the claim.
			Assert.Equal( "510", Crystals( game ) );
			RewardsAtTheRowsRight( popup );
			game.WaitFor( l => l.StartsWith( "Analytics.LogEvent(Claim_First Steps,label=\"Achievements\"" ) );
			// The claim must also reach the server as an edit action, not only change the screen.
			server.WaitFor( l => l.StartsWith( "GameServer: POST edit_action" ) );
		}
	}

	// in each row the reward and its claim button stand within the row's right end, right of the title
	static void RewardsAtTheRowsRight( string[] popup )
	{
		// Row and title keep the last ones seen, so each reward line is checked against the row
		// and title printed above it; a reward line before any title would fail on a null title.
		float[] row = null, title = null;
		foreach( string line in popup )
		{
			if( line.StartsWith( "achievement_item " ) ) row = GameProcess.Control( line );
			if( line.StartsWith( "achievement_title " ) ) title = GameProcess.Control( line );
			if( line.StartsWith( "reward_text " ) || line.StartsWith( "achievement_reward_button " ) )
			{
				float[] reward = GameProcess.Control( line );
				// The reward's left edge must lie right of the title's right end, and its right
				// edge within the row's right end, with 1 unit of slack; the line is the failure
				// message.
				Assert.True( reward[ 0 ] > title[ 0 ] + title[ 2 ] && reward[ 0 ] + reward[ 2 ] <= row[ 0 ] + row[ 2 ] + 1, line );
			}
		}
	}

	[Fact]
	public void AchievementsNeedTheirGoalAndTheLikeOneAsksForASignIn()
	{
		// The default state goes through ToData and FromData, so the world is built the way a
		// loaded game is.
		DEGameState world = DEGameState.FromData( DEDefaultGameState.Create().ToData() );
		DEAchievements achievements = world.achievements;
		int crystals = world.runes;

		// no ad video: nothing to claim; logged out of the sign-in service: "I like it" gives nothing
		Assert.False( achievements.Claim( "watchVideo" ) );
		Assert.True( achievements.GetById( "ilikeit" ).CanBeClaimed() );
		Assert.False( achievements.Claim( "ilikeit" ) );
		Assert.False( achievements.Claim( "aligned" ) );
		Assert.Equal( crystals, world.runes );

		// the goal met: claimed once for its reward, then the next step waits
		int claimable = achievements.CountClaimable();
		// The claim goes through ProcessMessage, the same route a claimAchievement message takes;
		// it adds 10 runes and lowers the claimable count by one, and a second claim of the same
		// id is refused.
		Assert.True( world.ProcessMessage( Claim( "first_steps" ) ) );
		Assert.Equal( crystals + 10, world.runes );
		Assert.Equal( claimable - 1, achievements.CountClaimable() );
		Assert.False( world.ProcessMessage( Claim( "first_steps" ) ) );
	}

	/// <summary>
	/// Builds the claimAchievement message that ProcessMessage acts on.
	/// </summary>
	static DEObjectData Claim( string achievementId )
	{
		DEObjectData message = new DEObjectData();
		message.SetString( "id", "claimAchievement" );
		message.SetString( "achievementId", achievementId );
		return message;
	}

	[Fact]
	public void SettingsTurnMusicAndSoundOffAndCycleTheLanguage()
	{
		using( GameProcess server = GameProcess.Server() )
		using( GameProcess game = Town() )
		{
			game.Click( l => l.StartsWith( "icon " ) && l.EndsWith( "[icon_settings]" ) );
			string[] popup = game.Screen().SkipWhile( l => !l.StartsWith( "settingsContents " ) ).ToArray();
			// The lambdas capture the popup variable, not its contents, so after popup is
			// reassigned below they read the newer dump.
			Func<string, string> button = id => popup.SkipWhile( l => !l.StartsWith( id + " " ) ).First( l => l.StartsWith( "text " ) );
			Assert.EndsWith( "\"On\"", button( "btn_music" ) );
			Assert.EndsWith( "\"English\"", button( "btn_language" ) );
			Func<string, string> caption = id => popup.SkipWhile( l => !l.StartsWith( id + " " ) ).First( l => l.StartsWith( "caption " ) );
			Assert.EndsWith( "\"Music\"", caption( "btn_music" ) );
			Assert.EndsWith( "\"Sound effects\"", caption( "btn_sfx" ) );
			Assert.EndsWith( "\"More apps\"", caption( "btn_more_apps" ) );
			Assert.EndsWith( "\"Open\"", button( "btn_more_apps" ) );
			Assert.EndsWith( "\"Logged out\"", button( "btn_facebook" ) );
			float[] contents = GameProcess.Control( popup[ 0 ] ), row = GameProcess.Control( popup.First( l => l.StartsWith( "btn_music " ) ) );
			// The music row is centred horizontally in the settings contents, within 1 unit.
			Assert.Equal( contents[ 0 ] + contents[ 2 ] / 2, row[ 0 ] + row[ 2 ] / 2, 1f );

			game.ClickLine( button( "btn_music" ) );
			game.ClickLine( button( "btn_sfx" ) );
			// One click on the language button moves English to Português, the next language in
			// the cycle.
			game.ClickLine( button( "btn_language" ) );
			game.ClickLine( button( "btn_facebook" ) );
			game.ClickLine( button( "btn_more_apps" ) );
			// The more-apps button has no page to show and only logs that; the exact log line is
			// awaited.
			game.WaitFor( l => l == "Chartboost: no more-apps page to show at Default" );

			// Portuguese: its own name translated, the texts it lacks in English; the sign-in stand-in stays logged out
			game.WaitForScreen( l => l.EndsWith( "\"Português\"" ) );
			popup = game.Screen().SkipWhile( l => !l.StartsWith( "settingsContents " ) ).ToArray();
			Assert.EndsWith( "\"Off\"", button( "btn_music" ) );
			Assert.EndsWith( "\"Off\"", button( "btn_sfx" ) );
			Assert.EndsWith( "\"Logged out\"", button( "btn_facebook" ) );
			// After quit, WaitForExit returning true shows the process ended.
			game.Send( "quit" );
			Assert.True( game.WaitForExit() );
		}
	}

	[Fact]
	public void LanguageCyclesThroughTheSupportedOnesAndFallsBackToEnglish()
	{
		// The language pref is set to 0, English, so the cycle starts from a known place, and it
		// is set back at the end so later tests in this process see English.
		PlayerPrefs.SetInt( "game_current_language", 0 );
		// One more name than there are languages, so the last step wraps to the first again; the
		// expected array below holds six names, so it passes only when there are five languages.
		string[] names = new string[ DESupportedLanguages.count + 1 ];
		for( int i = 0; i < names.Length; i++ )
		{
			names[ i ] = DELanguageSetting.CurrentLanguageNiceName();
			if( i == 3 )
			{
				Assert.Equal( "de", DELanguageSetting.CurrentLanguageId() );
				Assert.Equal( "Logged out", Priralin.UIText.Get( "logged_out" ) );
			}
			DELanguageSetting.CycleLanguages();
		}
		PlayerPrefs.SetInt( "game_current_language", 0 );
		Assert.Equal( new[] { "English", "Português", "Español", "Deutsch", "Français", "English" }, names );
	}

	[Fact]
	public void SoundPlaysInItsGroupByTheConfigsRules()
	{
		// The groups are enabled and stopped first because AudioManager is static and earlier
		// tests in this process may have left sounds playing or a group turned off.
		AudioManager.Init( "Audio/AudioConfig" );
		foreach( string group in new[] { "music", "game", "ui" } )
		{
			AudioManager.FindGroup( group ).enabled = true;
			AudioManager.FindGroup( group ).StopAll();
		}

		// music: only if not playing; a new tune fades the rest of the group out
		int home = AudioManager.Play( "music_home" );
		// Play returns a handle above 0 when it starts a sound and -1 when the config's rules
		// refuse it.
		Assert.True( home > 0 );
		Assert.Equal( -1, AudioManager.Play( "music_home" ) );
		Assert.True( AudioManager.Play( "music_battle" ) > 0 );
		Assert.True( AudioManager.GetChannelByHandler( home ).fadeOutTime > 0f );
		Assert.NotNull( AudioManager.FindGroup( "music" ).IsClipPlaying( "music_battle" ) );

		// at most two mortar shots at once in the game group
		Assert.True( AudioManager.Play( "game_mortar_fire" ) > 0 );
		Assert.True( AudioManager.Play( "game_mortar_fire" ) > 0 );
		// The third mortar shot is refused while the first two still play.
		Assert.Equal( -1, AudioManager.Play( "game_mortar_fire" ) );
		// The limit is per clip in the game group, so a sound in the ui group still plays.
		Assert.True( AudioManager.Play( "ui_structure_build" ) > 0 );

		// a group turned off plays nothing and stops what it played
		AudioManager.FindGroup( "game" ).enabled = false;
		// Turning the group off stopped its mortar shots, so nothing is found playing; the group
		// is turned on again at the end for later tests.
		Assert.Null( AudioManager.IsClipPlaying( "game_mortar_fire" ) );
		Assert.Equal( -1, AudioManager.Play( "game_structure_destroyed" ) );
		AudioManager.FindGroup( "game" ).enabled = true;
	}

	[Fact]
	public void PausingTheHomeTownSchedulesTheComeBackReminders()
	{
		using( GameProcess server = GameProcess.Server() )
		using( GameProcess game = Town() )
		{
			// The pause command leaves the home town in the background, which schedules the
			// reminders.
			game.Send( "pause" );
			game.WaitFor( l => l.StartsWith( "Notification scheduled for " ) && l.EndsWith( "Tester, come back to your town!" ) );
			// Exactly three reminders; the awaited one carries the player's name.
			Assert.Equal( 3, game.Count( l => l.StartsWith( "Notification scheduled for " ) ) );
		}
	}

	[Fact]
	public void NotificationsAreOnePerStructureFinishingAndThreeComeBackReminders()
	{
		DEGameState world = DEGameState.FromData( DEDefaultGameState.Create().ToData() );
		DEObjectData create = new DEObjectData();
		create.SetString( "id", "create" );
		// A silver storage at (10, 10); Update starts its building, which gives it a finishing
		// time to notify.
		create.SetString( "objectTypeId", "storageSilver" );
		create.SetVector2( "pos", new Vector2( 10, 10 ) );
		Assert.True( world.ProcessMessage( create ) );
		world.Update();

		DELocalNotificationScheduler.RescheduleNotifications( world );
		// Four pending notifications: one for the storage being built and the three come-back
		// reminders.
		Assert.Equal( 4, LocalNotifications.pending.Count );
		Assert.Equal( 1, LocalNotifications.pending.Count( n => n.message.EndsWith( " is built!" ) ) );

		// rescheduling replaces what was scheduled; the high command's upgrade from level 1 is told as reaching level 2
		world = DEGameState.FromData( DEDefaultGameState.Create().ToData() );
		// 1000 Currency0 is deposited first so the high command's upgrade can be paid for and the
		// message is accepted.
		world.DepositCurrency( DECurrencyType.Currency0, 1000 );
		DEObjectData upgrade = new DEObjectData();
		upgrade.SetString( "id", "upgrade" );
		upgrade.SetInt( "objectId", world.RetrieveFirst<DEObject_HighCommand>().id );
		Assert.True( world.ProcessMessage( upgrade ) );
		DELocalNotificationScheduler.RescheduleNotifications( world );
		// Still four, not eight: rescheduling replaced the earlier list.
		Assert.Equal( 4, LocalNotifications.pending.Count );
		Assert.Contains( LocalNotifications.pending, n => n.message == "High Command reached level 2!" );
	}

	[Fact]
	public void AnalyticsLogTheScreensAndEventsOfTheGame()
	{
		using( GameProcess server = GameProcess.Server() )
		using( GameProcess game = Town() )
		{
			game.WaitFor( l => l.StartsWith( "Analytics.SetUserId(" ) );
			game.WaitFor( l => l == "Analytics.LogEvent(Screen_Home town,, False)" );
			game.Send( "quit" );
			game.WaitFor( l => l == "Analytics.Shutdown()" );
			// Exactly one end of the Session timed event by the time Shutdown is logged.
			Assert.Equal( 1, game.Count( l => l.StartsWith( "Analytics.EndTimedEvent(Session," ) ) );
		}
		// a later start hands the stored user id to the backend
		using( GameProcess server = GameProcess.Server() )
		using( GameProcess game = Town( "AnalyticsUserId\ts\tuser_42" ) )
		{
			// The id stored in the "s" (string) pref is passed to the backend as it is.
			game.WaitFor( l => l == "Analytics.SetUserId(user_42)" );
		}
	}

	// GUI controls of the last dump: "GUI.Button "text" x,y wxh"
	static string GuiButton( GameProcess game, string text )
	{
		// Screen asks for a dump that ends with "end of screen", so the latest dump is the block
		// between the last two markers; with only one marker, FindLastIndex gives -1 and the block
		// starts at 0. Returns null when no button with that text is there.
		game.Screen();
		string[] all = game.Printed();
		int end = Array.FindLastIndex( all, l => l == "end of screen" );
		int start = Array.FindLastIndex( all, end - 1, l => l == "end of screen" ) + 1;
		return all.Skip( start ).Take( end - start ).FirstOrDefault( l => l.StartsWith( "GUI.Button \"" + text + "\"" ) );
	}

	static void ClickGui( GameProcess game, string line )
	{
		// Takes what follows the last quote and its space and splits on space, comma and 'x':
		// `GUI.Button "Back" 10,20 100x30` gives 10, 20, 100, 30, and the click lands at the
		// centre, 60, 35. Invariant culture keeps '.' as the decimal point both when parsing and
		// when sending.
		string[] r = line.Substring( line.LastIndexOf( '"' ) + 2 ).Split( ' ', ',', 'x' );
		float[] n = r.Select( s => float.Parse( s, System.Globalization.CultureInfo.InvariantCulture ) ).ToArray();
		game.Send( string.Format( System.Globalization.CultureInfo.InvariantCulture, "click {0} {1}", n[ 0 ] + n[ 2 ] / 2, n[ 1 ] + n[ 3 ] / 2 ) );
		// The wait gives the game time to handle the click before the next dump.
		game.Send( "wait 10" );
	}

	[Fact]
	public void DebugMenuOptionsDoWhatTheirButtonsSay()
	{
		using( GameProcess server = GameProcess.Server() )
		using( GameProcess game = Town( "DebugMenu\ti\t1" ) )
		{
			// The DebugMenu pref shows the menu; a button that isn't found passes null here and
			// the test fails at the click.
			ClickGui( game, GuiButton( game, "DebugRender" ) );
			ClickGui( game, GuiButton( game, "Camera Info Off" ) );
			// Each toggle button's text flips to the new state, which is how the click is
			// confirmed.
			Assert.NotNull( GuiButton( game, "Camera Info On" ) );
			Assert.Contains( game.Printed(), l => l.StartsWith( "GUI.Label \"focus=" ) );

			// the overlays on the map: the navigation grid's tiles, a marker per structure (the high command and the hutch)
			ClickGui( game, GuiButton( game, "GridMarkers Off" ) );
			ClickGui( game, GuiButton( game, "Strct.Pos Off" ) );
			game.WaitForScreen( l => l.EndsWith( "[debug_marker]" ) );
			string[] map = game.Screen();
			// Two markers: one each for the high command and the hutch.
			Assert.Equal( 2, map.Count( l => l.EndsWith( "[debug_marker]" ) ) );
			Assert.Contains( map, l => l.EndsWith( "[debug_tile]" ) );
			ClickGui( game, GuiButton( game, "Back" ) );

			ClickGui( game, GuiButton( game, "Game" ) );
			ClickGui( game, GuiButton( game, "Offline mode Off" ) );
			Assert.NotNull( GuiButton( game, "Offline mode On" ) );
			ClickGui( game, GuiButton( game, "Back" ) );

			ClickGui( game, GuiButton( game, "Audio" ) );
			ClickGui( game, GuiButton( game, "Audio ON" ) );
			Assert.NotNull( GuiButton( game, "Audio OFF" ) );
		}
	}

	[Fact]
	public void ADevelopmentBuildIsToldOfANewerBuildAndAReleaseBuildAsksNothing()
	{
		// The server is told that build 154 is the latest.
		using( GameProcess server = GameProcess.Server( "buildinfo 154" ) )
		{
			// a release build (0): at the name window, connected, and the build info never asked for
			using( GameProcess release = GameProcess.Game( GameProcess.NewDataDir() ) )
			{
				release.WaitForScreen( l => l.StartsWith( "dataEntryPage " ) );
				server.WaitFor( l => l.StartsWith( "GameServer: POST new_game " ) );
			}
			// Counted after the release game has closed, so no request can still come in.
			Assert.Equal( 0, server.Count( l => l.StartsWith( "GameServer: GET /buildinfo" ) ) );

			// development build R153 against the latest R154: the good news, and its button opens the latest build's address
			using( GameProcess game = GameProcess.Game( GameProcess.NewDataDir(), "--build 153" ) )
			{
				game.WaitForScreen( l => l.StartsWith( "popup_title " ) && l.EndsWith( "\"Good news!\"" ) );
				string[] popup = game.Screen().SkipWhile( l => !l.StartsWith( "popup_title " ) ).ToArray();
				Assert.Contains( popup, l => l.StartsWith( "body " ) && l.Contains( "development build R153 while the latest available version is R154" ) );
				game.ClickLine( popup.SkipWhile( l => !l.StartsWith( "confirm_button " ) ).First( l => l.StartsWith( "text " ) ) );
				game.WaitFor( l => l == "Application.OpenURL: http://127.0.0.1:8090/latest_build" );
				// The build info was asked for exactly once.
				Assert.Equal( 1, server.Count( l => l == "GameServer: GET /buildinfo -> 200 build 154" ) );
			}
		}
	}
}
