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
		game.WaitForScreen( l => Is( l, "lowerText", name ) );
		string[] screen = game.Screen();
		int text = Array.FindIndex( screen, l => Is( l, "lowerText", name ) );
		game.ClickLine( screen.Take( text ).Last( l => l.StartsWith( "imageButton " ) ) );
	}

	static void OpenShopPage( GameProcess game, string page )
	{
		game.Click( l => Is( l, "lowerText", "Market" ) );
		game.WaitForScreen( l => Is( l, "lowerText", "Structures" ) );
		ClickShopButton( game, page );
	}

	// buys a structure from the shop's structures page, drags it from the screen's centre by dx,dy and builds it there
	static void Build( GameProcess game, GameProcess server, string name, string objectTypeId, int dx, int dy )
	{
		OpenShopPage( game, "Structures" );
		ClickShopButton( game, name );
		game.WaitForScreen( l => l.StartsWith( "structureName " ) && l.Contains( name ) );
		// the placed structure is between its selection arrows
		game.WaitForScreen( l => l.StartsWith( "ne " ) && l.EndsWith( "[arrow]" ) );
		float[][] arrows = game.Screen().Where( l => l.EndsWith( "[arrow]" ) ).Select( l => GameProcess.Control( l ) ).ToArray();
		float x = arrows.Average( a => a[ 0 ] + a[ 2 ] / 2 ), y = arrows.Average( a => a[ 1 ] + a[ 3 ] / 2 );
		game.Send( string.Format( System.Globalization.CultureInfo.InvariantCulture, "drag {0} {1} {2} {3} 20", x, y, x + dx, y + dy ) );
		game.Send( "wait 20" );
		int edits = Edits( server );
		game.Click( l => Is( l, "lowerText", "Build" ) );
		WaitForEdit( server, edits );
	}

	// quits the game and starts it again from its data dir, after the server's command (e.g. moving its clock)
	static GameProcess Restart( GameProcess game, GameProcess server, string dir, string serverCommand )
	{
		game.Send( "quit" );
		game.WaitForExit();
		game.Dispose();
		Func<string, bool> done = l => l.StartsWith( "GameServer: server time" );
		int before = server.Count( done );
		server.Send( serverCommand );
		server.WaitFor( l => server.Count( done ) > before );
		GameProcess next = GameProcess.Game( dir );
		next.WaitForScreen( l => l.StartsWith( "playerName " ) );
		return next;
	}

	// clicks where a control of the map is placed (a map object's control is placed at the object's position, its picture around it)
	static void ClickAt( GameProcess game, string line )
	{
		float[] r = GameProcess.Control( line );
		game.Send( string.Format( System.Globalization.CultureInfo.InvariantCulture, "click {0} {1}", r[ 0 ], r[ 1 ] ) );
		game.Send( "wait 20" );
	}

	static void Select( GameProcess game, string line )
	{
		ClickAt( game, line );
		game.WaitForScreen( l => l.StartsWith( "structureName " ) );
	}

	static void ClickPanelButton( GameProcess game, GameProcess server, string text )
	{
		int edits = Edits( server );
		game.Click( l => l.StartsWith( "lowerText " ) && l.EndsWith( "\"" + text + "\"" ) );
		WaitForEdit( server, edits );
	}

	[Fact]
	public void CollectFromAnExtractorByItsPanelAndItsBubbleIntoTheStoragesUntilTheyAreFull()
	{
		string dir = GameProcess.NewDataDir();
		using( GameProcess server = GameProcess.Server() )
		{
			GameProcess game = GameProcess.Game( dir );
			try
			{
				game.EnterName( "Collector" );
				Build( game, server, "Silver Mine", "extractorSilver", 144, 88 );
				game.WaitFor( l => l == "UserMessage: Silver Mine is built!" );

				// three hours later the mine is full (500): the panel collects it
				game = Restart( game, server, dir, "advance 03:00:00" );
				game.WaitForScreen( l => l.StartsWith( "extractorPopUpDrawCall " ) );
				Assert.Equal( 1000, Silver( game ) );
				Select( game, game.WaitForScreen( l => l.StartsWith( "extractorSilver " ) ) );
				ClickPanelButton( game, server, "Collect currency" );
				game.WaitForScreen( l => Is( l, "value", "1,500" ) );
				WaitForScreenWithout( game, l => l.StartsWith( "extractorPopUpDrawCall " ) );

				// full again: the bubble collects it
				game = Restart( game, server, dir, "advance 03:00:00" );
				int edits = Edits( server );
				ClickAt( game, game.WaitForScreen( l => l.StartsWith( "extractorPopUpDrawCall " ) ) );
				WaitForEdit( server, edits );
				game.WaitForScreen( l => Is( l, "value", "2,000" ) );

				// full once more, but so are the storages: refused, the silver stays in the mine
				game = Restart( game, server, dir, "advance 03:00:00" );
				OpenShopPage( game, "Resources" );
				edits = Edits( server );
				game.Click( l => l.Contains( "[icon_silver_fill_100pc]" ) );
				WaitForEdit( server, edits );
				game.Click( l => l.Contains( "[icon_close]" ) );
				game.WaitForScreen( l => Is( l, "value", "5,000" ) );
				ClickAt( game, game.WaitForScreen( l => l.StartsWith( "extractorPopUpDrawCall " ) ) );
				game.WaitForScreen( l => Is( l, "text", "Not enough storage" ) );
				game.WaitForScreen( l => l.StartsWith( "extractorPopUpDrawCall " ) );
			}
			finally
			{
				game.Dispose();
			}
		}
	}

	[Fact]
	public void ObstaclesAreGivenOutOverTimeAndRemovedByABuilder()
	{
		string dir = GameProcess.NewDataDir();
		using( GameProcess server = GameProcess.Server() )
		{
			GameProcess game = GameProcess.Game( dir );
			try
			{
				game.EnterName( "Remover" );
				Assert.DoesNotContain( game.Screen(), l => l.StartsWith( "removable " ) );

				// one every 12 hours
				game = Restart( game, server, dir, "advance 1.01:00:00" );
				game.WaitForScreen( l => l.StartsWith( "removable " ) );
				string[] removables = game.Screen().Where( l => l.StartsWith( "removable " ) ).ToArray();
				Assert.Equal( 2, removables.Length );

				string removable = BringIntoView( game, removables[ 0 ] );
				Select( game, removable );
				game.WaitForScreen( l => Is( l, "lowerText", "Remove" ) );
				Assert.DoesNotContain( game.Screen(), l => l.Contains( "[icon_upgrade]" ) );
				ClickPanelButton( game, server, "Remove" );
				Assert.Equal( 900, Silver( game ) );
				int crystals = Crystals( game );

				// the builder takes it away, and may find crystals
				string found = game.WaitForScreen( l => Is( l, "text", "Removing Rubble you found " ) || Is( l, "text", "Rubble removed." ), 90 );
				Assert.Equal( 1, game.Screen().Count( l => l.StartsWith( "removable " ) ) );
				int foundCrystals = found.Contains( "found" ) ? int.Parse( found.Split( "found " )[ 1 ].Split( ' ' )[ 0 ] ) : 0;
				Assert.Equal( crystals + foundCrystals, Crystals( game ) );
			}
			finally
			{
				game.Dispose();
			}
		}
	}

	// clicks Okay (or Okay!) in the confirm popup
	static void Confirm( GameProcess game )
	{
		game.Click( l => l.StartsWith( "text " ) && ( l.EndsWith( "\"Okay\"" ) || l.EndsWith( "\"Okay!\"" ) ) );
	}

	[Fact]
	public void PayWithCrystalsForAFillOrAShortfallAndGetMoreWhenTheyAreShort()
	{
		using( GameProcess server = GameProcess.Server() )
		{
			using( GameProcess game = GameProcess.Game( GameProcess.NewDataDir() ) )
			{
				game.EnterName( "Payer" );

				// a mortar (600 silver) leaves 400; the second is offered for crystals: 200 silver bought for 2
				Build( game, server, "Mortar", "mortar", 144, 88 );
				game.WaitForScreen( l => Is( l, "value", "400" ) );
				OpenShopPage( game, "Structures" );
				ClickShopButton( game, "Mortar" );
				game.WaitForScreen( l => l.Contains( "\"You need 200 more" ) );
				Assert.Contains( game.Printed(), l => l.Contains( "Buy it for 2 crystals?" ) );
				int edits = Edits( server );
				Confirm( game );
				WaitForEdit( server, edits );
				game.WaitForScreen( l => l.StartsWith( "structureName " ) && l.Contains( "Mortar" ) );
				game.Click( l => Is( l, "lowerText", "Cancel" ) );
				game.WaitForScreen( l => Is( l, "value", "600" ) );
				Assert.Equal( 498, Crystals( game ) );

				// a tenth of the free silver storage (440 of 4,400) for 5 crystals
				OpenShopPage( game, "Resources" );
				edits = Edits( server );
				game.Click( l => l.Contains( "[icon_silver_fill_10pc]" ) );
				WaitForEdit( server, edits );
				game.Click( l => l.Contains( "[icon_close]" ) );
				game.WaitForScreen( l => Is( l, "value", "1,040" ) );
				Assert.Equal( 493, Crystals( game ) );
			}

			// another player spends all his crystals on shields: the silver they would buy sends him to the shop's crystal page
			using( GameProcess game = GameProcess.Game( GameProcess.NewDataDir() ) )
			{
				game.EnterName( "Broke" );
				Build( game, server, "Mortar", "mortar", 144, 88 );
				BuyShield( game, server, "1 week protection" );
				BuyShield( game, server, "2 days protection" );
				BuyShield( game, server, "1 day protection" );
				Assert.Equal( 0, Crystals( game ) );
				OpenShopPage( game, "Structures" );
				ClickShopButton( game, "Mortar" );
				game.WaitForScreen( l => l.Contains( "\"You need 200 more" ) );
				Confirm( game );
				game.WaitForScreen( l => l.Contains( "\"You need 2 more crystals" ) );
				Confirm( game );
				game.WaitForScreen( l => l.Contains( "[icon_silver_fill_10pc]" ) );
			}
		}
	}

	static void BuyShield( GameProcess game, GameProcess server, string name )
	{
		OpenShopPage( game, "Protection menu" );
		ClickShopButton( game, name );
		int edits = Edits( server );
		Confirm( game );
		WaitForEdit( server, edits );
		game.Click( l => l.Contains( "[icon_close]" ) );
		game.WaitForScreen( l => Is( l, "lowerText", "Market" ) );
	}

	[Fact]
	public void AShieldIsBoughtFromTheProtectionPageAndCoolsDown()
	{
		using( GameProcess server = GameProcess.Server() )
		using( GameProcess game = GameProcess.Game( GameProcess.NewDataDir() ) )
		{
			game.EnterName( "Shielded" );
			OpenShopPage( game, "Protection menu" );
			game.WaitForScreen( l => Is( l, "lowerText", "1 day protection" ) );
			Assert.Contains( game.Printed(), l => l.Contains( "Cooldown time: 5d" ) );
			game.Click( l => l.Contains( "[icon_close]" ) );
			game.WaitForScreen( l => Is( l, "lowerText", "Market" ) );
			BuyShield( game, server, "1 day protection" );
			Assert.Equal( 400, Crystals( game ) );

			// its cooldown is shown, and its button no longer buys it
			OpenShopPage( game, "Protection menu" );
			game.WaitForScreen( l => Is( l, "lowerText", "2 days protection" ) );
			game.WaitForScreen( l => Is( l, "lowerText", "1 day protection" ) );
			Assert.Contains( game.Printed().TakeLast( 400 ), l => l.Contains( "Cooldown time left" ) );
			ClickShopButton( game, "1 day protection" );
			game.Click( l => l.Contains( "[icon_close]" ) );
			game.WaitForScreen( l => Is( l, "lowerText", "Market" ) );
			BuyShield( game, server, "2 days protection" );
			Assert.Equal( 250, Crystals( game ) );
		}
	}

	// Bob's two mines, from his high command: the map point of each (a map control's x,y) less the high command's centre
	static UnityEngine.Vector2[] Mines( string[] town )
	{
		UnityEngine.Vector2 hq = BattleTests.Centre( town.First( l => BattleTests.Sprite( l, "highCommand_L_1" ) ) );
		return town.Where( l => l.StartsWith( "trap_mine " ) ).Select( l => new UnityEngine.Vector2( GameProcess.Control( l )[ 0 ], GameProcess.Control( l )[ 1 ] ) - hq ).ToArray();
	}

	// Bob's two mines are sprung by Alice's attack; on his next start he rearms one, then all
	[Fact]
	public void SprungTrapsAreRearmedOneAndAll()
	{
		string dir = GameProcess.NewDataDir();
		using( GameProcess server = GameProcess.Server() )
		{
			UnityEngine.Vector2[] mines;
			using( GameProcess bob = BattleTests.Player( server, "Bob", dir ) )
			{
				BattleTests.Build( server, bob, "Mine", "trap_mine", -1.5f, -2f );
				BattleTests.Build( server, bob, "Mine", "trap_mine", 1.5f, -0.5f );

				// no third one: the next mine offered is cancelled
				BattleTests.Tap( bob, l => BattleTests.Text( l, "lowerText", "Cancel" ) );
				WaitForScreenWithout( bob, l => l.StartsWith( "structureOptionsPanel " ) );
				mines = Mines( bob.Screen() );
			}
			Assert.Equal( 2, mines.Length );

			// Alice's two soldiers, one deployed onto each hidden mine: both blown up, the battle ends by itself, lost
			using( GameProcess alice = BattleTests.Player( server, "Alice" ) )
			{
				BattleTests.Army( server, alice, 2 );
				BattleTests.ClickBattleWithSmallArmy( alice );
				alice.WaitForScreen( l => BattleTests.Text( l, "playerNames", "Alice vs Bob" ) );
				foreach( UnityEngine.Vector2 mine in mines )
				{
					BattleTests.Tap( alice, l => BattleTests.Sprite( l, "icon_soldier" ) );
					BattleTests.Tap( alice, BattleTests.Centre( alice.WaitForScreen( l => BattleTests.Sprite( l, "highCommand_L_1" ) ) ) + mine );
					alice.WaitForScreen( l => l.StartsWith( "spriteAnimTemplate " ) );
					WaitForScreenWithout( alice, l => l.StartsWith( "spriteAnimTemplate " ) );
				}
				alice.WaitForScreen( l => BattleTests.Text( l, "heading", "Battle lost" ), 30 );
				server.WaitFor( l => l.StartsWith( "GameServer: battle 1 lost by world" ) && l.EndsWith( ", loot 0/0, points -20, 0 units left" ) );
			}

			// Bob's next start, minutes later (no longer the attack of the moment): both sprung
			int advanced = server.Count( l => l.StartsWith( "GameServer: server time" ) );
			server.Send( "advance 00:03:00" );
			server.WaitFor( l => server.Count( m => m.StartsWith( "GameServer: server time" ) ) > advanced );
			using( GameProcess game = GameProcess.Game( dir ) )
			{
				game.WaitForScreen( l => Is( l, "value", "800" ) );
				WaitForScreenWithout( game, l => l.StartsWith( "splashScreen " ) );
				string[] traps = game.Screen().Where( l => l.StartsWith( "trap_mine " ) ).ToArray();
				Assert.Equal( 2, traps.Length );
				Assert.Equal( 2, game.Screen().Count( l => BattleTests.Sprite( l, "floor_destroyed" ) ) );

				Select( game, traps[ 0 ] );
				game.WaitForScreen( l => Is( l, "lowerText", "Rearm all" ) );
				ClickPanelButton( game, server, "Rearm" );
				game.WaitForScreen( l => Is( l, "value", "750" ) );

				Select( game, traps[ 1 ] );
				ClickPanelButton( game, server, "Rearm all" );
				game.WaitForScreen( l => Is( l, "value", "700" ) );

				// armed again: nothing left to rearm
				Select( game, traps[ 0 ] );
				WaitForScreenWithout( game, l => l.StartsWith( "lowerText " ) && l.Contains( "\"Rearm" ) );
			}
		}
	}

	// drags the map until the control of the line is well inside the screen, right of the chat window's open/close
	// button (x 461-522 in the middle of the left) and left of the buttons down the right; returns its line then
	static string BringIntoView( GameProcess game, string line )
	{
		string id = line.Substring( 0, line.IndexOf( ' ' ) );
		for( int i = 0; i < 10; ++i )
		{
			float[] r = GameProcess.Control( line );
			float dx = Math.Clamp( 700 - r[ 0 ], -300, 300 ), dy = Math.Clamp( 384 - r[ 1 ], -250, 250 );
			if( Math.Abs( dx ) < 150 && Math.Abs( dy ) < 150 )
			{
				return line;
			}
			game.Send( string.Format( System.Globalization.CultureInfo.InvariantCulture, "drag {0} {1} {2} {3} 20", 700 - dx / 2, 384 - dy / 2, 700 + dx / 2, 384 + dy / 2 ) );
			game.Send( "wait 20" );
			float x = r[ 0 ] + dx, y = r[ 1 ] + dy;
			line = game.Screen().Where( l => l.StartsWith( id + " " ) ).OrderBy( l => Math.Abs( GameProcess.Control( l )[ 0 ] - x ) + Math.Abs( GameProcess.Control( l )[ 1 ] - y ) ).First();
		}
		return line;
	}
}
