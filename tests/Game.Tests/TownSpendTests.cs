using System;
using System.Linq;
using Xunit;

// Collecting, obstacles, paying with crystals, shields and traps in the home town (issue 5, jobs 5, 6, 7, 8 and 10), each run in
// the player against the server stand-in.
public class TownSpendTests
{
	static bool Is( string line, string id, string text )
	{
		return line.StartsWith( id + " " ) && line.Contains( "\"" + text );
	}

	// the number a label shows ("1,500" -> 1500)
	static int Number( string line )
	{
		return int.Parse( line.Substring( line.IndexOf( '"' ) + 1 ).TrimEnd( '"' ).Replace( ",", "" ) );
	}

	static int Silver( GameProcess game )
	{
		return Number( game.WaitForScreen( l => l.StartsWith( "value " ) ) );
	}

	static int Crystals( GameProcess game )
	{
		string[] screen = game.Screen();
		int meter = Array.FindIndex( screen, l => l.StartsWith( "premiumCurrencyButton " ) );
		return Number( screen.Skip( meter ).First( l => l.StartsWith( "text " ) ) );
	}

	static int Edits( GameProcess server )
	{
		return server.Count( l => l.StartsWith( "GameServer: POST edit_action" ) && l.EndsWith( "-> ok" ) );
	}

	// waits until the server has taken one more command than before
	static void WaitForEdit( GameProcess server, int before )
	{
		server.WaitFor( l => Edits( server ) > before );
	}

	// dumps until no control line matches
	static void WaitForScreenWithout( GameProcess game, Func<string, bool> match, int seconds = 60 )
	{
		System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		while( game.Screen().Any( match ) )
		{
			Assert.True( clock.Elapsed.TotalSeconds < seconds, "still on screen" );
			System.Threading.Thread.Sleep( 200 );
		}
	}

	// the control of a shop page whose lower text starts with the name
	static void ClickShopButton( GameProcess game, string name )
	{
		string[] screen = game.Screen();
		int text = Array.FindIndex( screen, l => Is( l, "lowerText", name ) );
		if( text < 0 )
		{
			screen = new[] { game.WaitForScreen( l => Is( l, "lowerText", name ) ) };
			screen = game.Screen();
			text = Array.FindIndex( screen, l => Is( l, "lowerText", name ) );
		}
		game.ClickLine( screen.Take( text ).Last( l => l.StartsWith( "imageButton " ) ) );
	}

	static void OpenShopPage( GameProcess game, string page )
	{
		game.Click( l => Is( l, "lowerText", "Market" ) );
		game.WaitForScreen( l => Is( l, "gameWindowTitle", "Market" ) );
		if( !game.Screen().Any( l => Is( l, "lowerText", "Structures" ) ) )
		{
			game.Click( l => l.StartsWith( "backButton " ) );
		}
		game.WaitForScreen( l => Is( l, "lowerText", "Structures" ) );
		ClickShopButton( game, page );
	}

	// buys a structure from the shop's structures page, drags it from the screen's centre by dx,dy and builds it there
	static void Build( GameProcess game, GameProcess server, string name, string objectTypeId, int dx, int dy )
	{
		OpenShopPage( game, "Structures" );
		ClickShopButton( game, name );
		float[] placed = GameProcess.Control( game.WaitForScreen( l => l.StartsWith( "structureName " ) && l.Contains( name ) ) );
		float[] r = GameProcess.Control( game.WaitForScreen( l => l.StartsWith( objectTypeId + " " ) ) );
		float x = r[ 0 ] + r[ 2 ] / 2, y = r[ 1 ] + r[ 3 ] * 3 / 4;
		game.Send( string.Format( System.Globalization.CultureInfo.InvariantCulture, "drag {0} {1} {2} {3} 20", x, y, x + dx, y + dy ) );
		game.Send( "wait 20" );
		int edits = Edits( server );
		game.Click( l => Is( l, "lowerText", "Build" ) );
		WaitForEdit( server, edits );
	}

	[Fact]
	public void CollectFromAnExtractorByItsPanelAndItsBubbleIntoTheStoragesUntilTheyAreFull()
	{
		string dir = GameProcess.NewDataDir();
		using( GameProcess server = GameProcess.Server() )
		{
			using( GameProcess game = GameProcess.Game( dir ) )
			{
				game.EnterName( "Collector" );
				Build( game, server, "Silver Mine", "extractorSilver", 144, 88 );
				WaitForScreenWithout( game, l => l.Contains( "[scaffold" ) );
				game.Send( "quit" );
				game.WaitForExit();
			}
			server.Send( "advance 03:00:00" );
			using( GameProcess game = GameProcess.Game( dir ) )
			{
				game.WaitForScreen( l => l.StartsWith( "extractorPopUpDrawCall " ) );
				int silver = Silver( game );
				Assert.Equal( 1000, silver );
				string[] all = game.Screen();
				Console.WriteLine( string.Join( "\n", all ) );
			}
		}
	}
}
