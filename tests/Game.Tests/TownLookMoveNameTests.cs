using System;
using System.Linq;
using Xunit;

// Issue #5 jobs 1, 2 and 9 in the player against the server stand-in: see the town, select and move a structure, choose a name.
public class TownLookMoveNameTests
{
	static bool Continue( string l )
	{
		return l.StartsWith( "text " ) && l.EndsWith( "\"Continue\"" );
	}

	// Types into the name window's keyboard (opening it by a tap on the field when it is down), closes it and waits for the window to settle.
	static void Enter( GameProcess game, string text, bool openKeyboard, int erase = 0 )
	{
		game.WaitForScreen( l => l.StartsWith( "dataEntryPage " ) );
		game.Send( "wait 30" );
		if( openKeyboard )
		{
			game.Click( l => l.StartsWith( "inputText " ) );
		}
		for( int i = 0; i < erase; i++ )
		{
			game.Send( "key Backspace" );
		}
		game.Send( "type " + text );
		game.Send( "wait 5" );
		game.Send( "key Return" );
		game.Send( "wait 60" );
	}

	[Fact]
	public void ANewPlayerGetsAFreeValidNameAndKeepsIt()
	{
		using( GameProcess server = GameProcess.Server() )
		{
			using( GameProcess first = GameProcess.Game( GameProcess.NewDataDir() ) )
			{
				first.EnterName( "Alice" );
				server.WaitFor( l => l == "GameServer: command setPlayerName world 1" );
			}
			string dir = GameProcess.NewDataDir();
			using( GameProcess game = GameProcess.Game( dir ) )
			{
				// a name another player holds, with a space in front: asked, refused, and the window comes back
				Enter( game, " Alice", false );
				game.Click( Continue );
				server.WaitFor( l => l == "GameServer: POST player_name_available world 2 -> ok" );
				game.WaitFor( l => l == "UserMessage: Player name taken" );

				// a name with a character names may not hold: shown wrong, Continue does nothing
				Enter( game, "Bo~b", false );
				game.WaitForScreen( l => l.StartsWith( "error " ) && l.Contains( "invalid characters" ) );
				game.Click( Continue );
				game.Screen();
				Assert.Equal( 1, game.Count( l => l == "UserMessage: Checking name availability" ) );

				Enter( game, "Bob", true, 4 );
				game.Click( Continue );
				server.WaitFor( l => l == "GameServer: command setPlayerName world 2" );
				game.WaitFor( l => l == "UserMessage: Your name is now Bob." );
			}
			using( GameProcess again = GameProcess.Game( dir ) )
			{
				again.WaitForScreen( l => l.StartsWith( "playerName " ) && l.EndsWith( "\"Bob\"" ) );
				Assert.DoesNotContain( again.Screen(), l => l.StartsWith( "dataEntryPage " ) );
			}
		}
	}

	static float[] Centre( string line )
	{
		float[] r = GameProcess.Control( line );
		return new float[] { r[ 0 ] + r[ 2 ] / 2, r[ 1 ] + r[ 3 ] / 2 };
	}

	static string Sprite( GameProcess game, string spriteId )
	{
		return game.WaitForScreen( l => l.StartsWith( "sprite " ) && l.EndsWith( "[" + spriteId + "]" ) );
	}

	static string Say( string format, params object[] args )
	{
		return string.Format( System.Globalization.CultureInfo.InvariantCulture, format, args );
	}

	static float Seconds( string line )
	{
		return float.Parse( line.Split( '"' )[ 1 ].TrimEnd( 's' ), System.Globalization.CultureInfo.InvariantCulture );
	}

	static bool TimeLeft( string line )
	{
		return System.Text.RegularExpressions.Regex.IsMatch( line, "^text .* \"\\d+s\"$" );
	}

	[Fact]
	public void TheTownShowsItsStructuresMetersAndBuildingSitesAndPansAndZooms()
	{
		using( GameProcess server = GameProcess.Server() )
		using( GameProcess game = BattleTests.Player( server, "Looker" ) )
		{
			string hq = Sprite( game, "highCommand_L_1" );
			Sprite( game, "hutch_L_1" );
			string[] screen = game.Screen();
			Assert.Contains( screen, l => l.EndsWith( "[grass_carpet]" ) );
			Assert.Contains( screen, l => l.StartsWith( "playerName " ) && l.EndsWith( "\"Looker\"" ) );
			Assert.Contains( screen, l => l.StartsWith( "maxCurrencyAText " ) && l.EndsWith( "\"Max: 5,000\"" ) );
			Assert.Contains( screen, l => l.StartsWith( "maxCurrencyBText " ) && l.EndsWith( "\"Max: 5,000\"" ) );
			Assert.Contains( screen, l => l.StartsWith( "value " ) && l.EndsWith( "\"1,000\"" ) );

			// a hutch placed from the market stands as a site under a scaffold, with a filling bar and the time left over it
			ArmyTests.Place( game, "Builder's Hutch", "hutch", 1.5f, -1.33f );
			float[] site = GameProcess.Control( Sprite( game, "hutch_L_0" ) );
			string[] building = game.Screen();
			float[] scaffold = Centre( building.First( l => l.EndsWith( "[scaffold0]" ) ) );
			Assert.InRange( scaffold[ 0 ], site[ 0 ], site[ 0 ] + site[ 2 ] );
			Assert.InRange( scaffold[ 1 ], site[ 1 ], site[ 1 ] + site[ 3 ] );
			float[] bar = GameProcess.Control( building.First( l => l.StartsWith( "progressBarDrawCall " ) ) );
			Assert.InRange( bar[ 0 ] + bar[ 2 ] / 2, site[ 0 ], site[ 0 ] + site[ 2 ] );
			Assert.InRange( bar[ 1 ], site[ 1 ] - bar[ 3 ] * 2, site[ 1 ] + site[ 3 ] / 2 );
			float filled = GameProcess.Control( building.First( l => l.StartsWith( "progressBar_inner " ) ) )[ 2 ];
			float left = Seconds( building.First( TimeLeft ) );
			Assert.InRange( left, 1, 10 );
			game.WaitForScreen( l => l.StartsWith( "progressBar_inner " ) && GameProcess.Control( l )[ 2 ] > filled );
			game.WaitForScreen( l => TimeLeft( l ) && Seconds( l ) < left );

			// built: the hutch at its level, and the scaffold, bar and time gone
			game.WaitFor( l => l == "UserMessage: Builder's Hutch is built!", 30 );
			game.WaitForScreen( l => l.StartsWith( "sprite " ) && l.EndsWith( "[hutch_L_1]" ) && GameProcess.Control( l ).SequenceEqual( site ) );
			System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
			while( game.Screen().Any( l => l.EndsWith( "[scaffold0]" ) || l.StartsWith( "progressBarDrawCall " ) || TimeLeft( l ) ) )
			{
				Assert.True( clock.Elapsed.TotalSeconds < 10 );
			}

			// a drag on the ground pans the map with it
			float[] at = Centre( hq );
			float[] from = Centre( game.WaitForScreen( l => l.StartsWith( "highCommand " ) ) );
			game.Send( Say( "drag {0} {1} {2} {3} 20", at[ 0 ] + 150, at[ 1 ] - 100, at[ 0 ] + 250, at[ 1 ] - 50 ) );
			game.Send( "wait 60" );
			float[] panned = Centre( game.WaitForScreen( l => l.StartsWith( "highCommand " ) ) );
			Assert.True( panned[ 0 ] > from[ 0 ] + 50 && panned[ 1 ] > from[ 1 ] + 25, string.Join( ",", panned ) );

			// the wheel zooms in about the centre of the screen: the map's corner moves away from it by the zoom
			float[] corner = GameProcess.Control( game.WaitForScreen( l => l.StartsWith( "mapRoot " ) ) );
			game.Send( "scroll 0.2" );
			game.Send( "wait 10" );
			float[] zoomed = GameProcess.Control( game.WaitForScreen( l => l.StartsWith( "mapRoot " ) ) );
			Assert.InRange( zoomed[ 0 ], 512 - ( 512 - corner[ 0 ] ) * 1.1f - 2, 512 - ( 512 - corner[ 0 ] ) * 1.1f + 2 );
			Assert.InRange( zoomed[ 1 ], 384 - ( 384 - corner[ 1 ] ) * 1.1f - 2, 384 - ( 384 - corner[ 1 ] ) * 1.1f + 2 );
		}
	}

	[Fact]
	public void AStructureIsSelectedShownAndMovedToAFreePlaceOnly()
	{
		using( GameProcess server = GameProcess.Server() )
		using( GameProcess game = GameProcess.Game( GameProcess.NewDataDir() ) )
		{
			game.EnterName( "Mover" );
			game.ClickLine( Sprite( game, "highCommand_L_1" ) );
			game.WaitForScreen( l => l.StartsWith( "structureName " ) && l.EndsWith( "\"High Command (Level 1)\"" ) );
			game.Click( l => l.StartsWith( "lowerText " ) && l.EndsWith( "\"Info\"" ) );
			game.WaitForScreen( l => l.StartsWith( "popup_title " ) && l.EndsWith( "\"High Command Level 1\"" ) );
			Assert.Contains( game.Screen(), l => l.StartsWith( "smallCleanText " ) && l.EndsWith( "\"Hit points\"" ) );
			game.Click( l => l.EndsWith( "[icon_close]" ) );
			game.Send( "wait 60" );
			Assert.DoesNotContain( game.Screen(), l => l.StartsWith( "popUpWindow " ) );

			// the market, opened and closed while it is merely selected, leaves it selected
			game.Click( l => l.StartsWith( "lowerText " ) && l.EndsWith( "\"Market\"" ) );
			game.Click( l => l.EndsWith( "[icon_close]" ) );
			game.WaitForScreen( l => l.StartsWith( "structureName " ) && l.EndsWith( "\"High Command (Level 1)\"" ), 10 );

			// drag it a sprite's width to the right, then tap where it stood: it stays there and the server is told
			string hq = Sprite( game, "highCommand_L_1" );
			float[] at = Centre( hq );
			float width = GameProcess.Control( hq )[ 2 ];
			game.ClickLine( hq );
			game.WaitForScreen( l => l.StartsWith( "selectionArrows " ) );
			game.Send( Say( "drag {0} {1} {2} {3} 30", at[ 0 ], at[ 1 ], at[ 0 ] + width, at[ 1 ] ) );
			game.Send( "wait 30" );
			game.Send( Say( "click {0} {1}", at[ 0 ], at[ 1 ] ) );
			server.WaitFor( l => l.StartsWith( "GameServer: command moveStructure world " ) );
			float[] moved = Centre( Sprite( game, "highCommand_L_1" ) );
			Assert.True( moved[ 0 ] > at[ 0 ] + width / 2, string.Join( ",", moved ) );

			// onto the hutch: refused, and it goes back
			game.Send( "wait 30" );
			game.ClickLine( Sprite( game, "highCommand_L_1" ) );
			game.WaitForScreen( l => l.StartsWith( "selectionArrows " ) );
			float[] hutch = Centre( Sprite( game, "hutch_L_1" ) );
			game.Send( Say( "drag {0} {1} {2} {3} 30", moved[ 0 ], moved[ 1 ], hutch[ 0 ], hutch[ 1 ] ) );
			game.Send( "wait 30" );
			game.Send( Say( "click {0} {1}", moved[ 0 ], moved[ 1 ] ) );
			game.WaitFor( l => l == "Error: Structure can't exist at location!" );
			game.WaitForScreen( l => l.StartsWith( "sprite " ) && l.EndsWith( "[highCommand_L_1]" ) && Centre( l )[ 0 ] == moved[ 0 ] && Centre( l )[ 1 ] == moved[ 1 ] );
			game.Screen();
			Assert.Equal( 1, server.Count( l => l.StartsWith( "GameServer: command moveStructure" ) ) );
		}
	}

	// The name window lets 2 to 20 characters of the names' set through; the town takes the same names.
	[Fact]
	public void TheTownTakesTheNamesTheNameWindowLetsThrough()
	{
		Assert.True( DEGameState.IsValidName( "Jo" ) );
		Assert.True( DEGameState.IsValidName( "Élodie 2" ) );
		Assert.False( DEGameState.IsValidName( "J" ) );
		Assert.False( DEGameState.IsValidName( "Bo~b" ) );
		Assert.False( DEGameState.IsValidName( null ) );
	}
}
