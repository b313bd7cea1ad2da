using System.IO;
using System.Linq;
using Xunit;

// The start (issue #4): Game started by the player against the server stand-in, as the README runs them.
public class GameStartTests
{
	/// <summary>
	/// The space after the action keeps "new_game" from also matching any longer action name that
	/// begins with it.
	/// </summary>
	static bool Posted( string line, string action )
	{
		return line.StartsWith( "GameServer: POST " + action + " " );
	}

	/// <summary>
	/// The town counts as shown once a dump lists a control whose id is highCommand.
	/// </summary>
	static bool HomeTown( string line )
	{
		return line.StartsWith( "highCommand " );
	}

	[Fact]
	public void FirstStartMakesANewPlayerAndTheSecondLoadsTheSameWorld()
	{
		string dir = GameProcess.NewDataDir();
		using( GameProcess server = GameProcess.Server() )
		{
			using( GameProcess game = GameProcess.Game( dir ) )
			{
				server.WaitFor( l => Posted( l, "retrieve_for_editing" ) );
				game.WaitForScreen( HomeTown );
				Assert.Contains( game.Screen(), l => l.StartsWith( "hutch " ) );
				game.Send( "quit" );
				Assert.True( game.WaitForExit() );
			}
			using( GameProcess game = GameProcess.Game( dir ) )
			{
				game.WaitForScreen( HomeTown );
				// One new_game over both starts means the second start reused the player kept in
				// dir; each start retrieves world 1, so the count is 2.
				Assert.Equal( 1, server.Count( l => Posted( l, "new_game" ) ) );
				Assert.Equal( 2, server.Count( l => l.StartsWith( "GameServer: POST retrieve_for_editing world 1 " ) ) );
			}
		}
	}

	[Fact]
	public void AnEditInTheTownReachesTheServerAndIsThereOnTheNextStart()
	{
		string dir = GameProcess.NewDataDir();
		using( GameProcess server = GameProcess.Server() )
		{
			using( GameProcess game = GameProcess.Game( dir ) )
			{
				game.EnterName( "Edith" );
				// Waiting for the edit_action post before quitting ensures the name is on the
				// server before the second start reads the world.
				server.WaitFor( l => Posted( l, "edit_action" ) );
				game.Send( "quit" );
				game.WaitForExit();
			}
			using( GameProcess game = GameProcess.Game( dir ) )
			{
				game.WaitForScreen( l => l.StartsWith( "playerName " ) && l.Contains( "\"Edith\"" ) );
				// A returning player skips the name window.
				Assert.DoesNotContain( game.Screen(), l => l.StartsWith( "dataEntryPage " ) );
			}
		}
	}

	[Fact]
	public void WithoutTheServerTheErrorPopupLeadsBackToBootWhichThenConnects()
	{
		using( GameProcess game = GameProcess.Game( GameProcess.NewDataDir() ) )
		{
			game.WaitForScreen( l => l.Contains( "\"Unable to reach the server.\"" ) );
			// The server starts only after the error popup, so the boot that Okay triggers is the
			// first to reach it.
			using( GameProcess server = GameProcess.Server() )
			{
				game.Click( l => l.StartsWith( "confirm_button " ) );
				server.WaitFor( l => Posted( l, "new_game" ) );
				game.WaitForScreen( HomeTown );
			}
		}
	}

	[Fact]
	public void TheBootStopsAtTheServersMaintenancePopupAndAtItsNewVersionPopupWhichOpensItsAddress()
	{
		using( GameProcess server = GameProcess.Server( "maintenance on" ) )
		using( GameProcess game = GameProcess.Game( GameProcess.NewDataDir() ) )
		{
			game.WaitForScreen( l => l.StartsWith( "popup_title " ) && l.EndsWith( "\"Maintenance\"" ) );

			// maintenance over, a new version out: Okay boots again, into the new version's popup; its Okay opens the address and boots again
			server.Send( "maintenance off" );
			server.Send( "version 21 http://127.0.0.1:8090/store" );
			// Waiting for the server's echo of the version command ensures the reboot sees the new
			// version.
			server.WaitFor( l => l.StartsWith( "GameServer: version 21" ) );
			game.Click( l => l.StartsWith( "confirm_button " ) );
			game.WaitForScreen( l => l.StartsWith( "popup_title " ) && l.EndsWith( "\"New version\"" ) );
			game.Click( l => l.StartsWith( "confirm_button " ) );
			game.WaitFor( l => l == "Application.OpenURL: http://127.0.0.1:8090/store" );
			// Three status posts: the first boot, the reboot after Maintenance and the reboot
			// after New version; no retrieve_for_editing shows no boot went past the status check.
			server.WaitFor( l => server.Count( m => Posted( m, "server_status" ) ) == 3 );
			Assert.DoesNotContain( server.Printed(), l => Posted( l, "retrieve_for_editing" ) );
		}
	}

	[Fact]
	public void OfflineModeStartsIntoATownBuiltLocally()
	{
		string dir = GameProcess.NewDataDir();
		// No server runs here; the prefs file turns offline mode on.
		File.WriteAllText( Path.Combine( dir, "PlayerPrefs.txt" ), "gameOfflineMode\ti\t1\n" );
		using( GameProcess game = GameProcess.Game( dir ) )
		{
			game.WaitForScreen( HomeTown );
			Assert.DoesNotContain( game.Printed(), l => l.Contains( "Unable to reach" ) || l.Contains( "Obtained server address" ) );
		}
	}

	[Fact]
	public void QuittingSendsTheCommandsStillQueued()
	{
		string dir = GameProcess.NewDataDir();
		using( GameProcess server = GameProcess.Server() )
		{
			using( GameProcess game = GameProcess.Game( dir ) )
			{
				game.EnterName( "Quincy" );
				game.WaitFor( l => l == "UserMessage: Your name is now Quincy." );
				game.Send( "quit" );
				Assert.True( game.WaitForExit() );
				// Checked only after the game exits, since the queued edit may be posted while it
				// quits.
				server.WaitFor( l => Posted( l, "edit_action" ) );
			}
			using( GameProcess game = GameProcess.Game( dir ) )
			{
				game.WaitForScreen( l => l.StartsWith( "playerName " ) && l.Contains( "\"Quincy\"" ) );
			}
		}
	}
}
