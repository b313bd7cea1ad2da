using System;
using System.Linq;
using Xunit;

// Direct attacks (issue 7 job 5): a player chosen in the leaderboard's player popup, for crystals; a shielded one refused, and
// never found by the battle button (issue 14).
// And a second attack after a battle that left units at home. In the player against the server stand-in.
public class BattleDirectTests
{
	public BattleDirectTests()
	{
		Middleware.InitSpreadsheetSystem();
	}

	static bool Text( string line, string id, string text )
	{
		return BattleTests.Text( line, id, text );
	}

	// The crystals the meter shows ("1,500" -> 1500).
	static int Crystals( GameProcess game )
	{
		string[] screen = game.Screen();
		int meter = Array.FindIndex( screen, l => l.StartsWith( "premiumCurrencyButton " ) );
		string text = screen.Skip( meter ).First( l => l.StartsWith( "text " ) );
		return int.Parse( text.Substring( text.IndexOf( '"' ) + 1 ).TrimEnd( '"' ).Replace( ",", "" ) );
	}

	// Opens the player's popup in the leaderboard, clicks its attack button and confirms; returns the crystal cost it showed.
	static int AttackFromLeaderboard( GameProcess game, string name )
	{
		if( !game.Screen().Any( l => Text( l, "playerName", name ) ) )
		{
			BattleTests.Tap( game, l => l.StartsWith( "icon " ) && l.EndsWith( "[icon_medal]" ) );
		}
		game.WaitForScreen( l => Text( l, "playerName", name ) );
		string[] board = game.Screen();
		System.Threading.Thread.Sleep( 300 );
		game.ClickLine( board.Skip( Array.FindIndex( board, l => Text( l, "playerName", name ) ) ).First( l => l.StartsWith( "pop_up_button " ) ) );
		// the honour to win and to lose, and the crystals it costs
		game.WaitForScreen( l => l.StartsWith( "mainText " ) && l.Contains( "\"Attack V:#00FF00FF20 #FFFFFFFFL:#FF0000FF-20\"" ) );
		string[] popup = game.Screen();
		int cost = int.Parse( popup.First( l => l.StartsWith( "currencyText " ) ).Split( '"' )[ 1 ] );
		BattleTests.Tap( game, l => l.StartsWith( "textCurrencyButton " ) );
		game.WaitForScreen( l => l.Contains( name + "#FFFFFFFF?" ) );
		BattleTests.Tap( game, l => l.EndsWith( "\"Okay!\"" ) );
		game.WaitForScreen( l => l.EndsWith( "\"Your army is small. Attack anyway?\"" ) );
		BattleTests.Tap( game, l => l.EndsWith( "\"Okay!\"" ) );
		return cost;
	}

	[Fact]
	public void ADirectAttackPaysItsCrystalsForTheChosenPlayerAndNoAttackFindsAShieldedOne()
	{
		using( GameProcess server = GameProcess.Server() )
		{
			// Carol buys a day's protection in the shop
			using( GameProcess carol = BattleTests.Player( server, "Carol" ) )
			{
				BattleTests.Tap( carol, l => l.StartsWith( "icon " ) && l.EndsWith( "[icon_shop]" ) );
				carol.WaitForScreen( l => Text( l, "lowerText", "Protection menu" ) );
				string[] shop = carol.Screen();
				carol.ClickLine( shop.Take( Array.FindIndex( shop, l => Text( l, "lowerText", "Protection menu" ) ) ).Last( l => l.StartsWith( "imageButton " ) ) );
				carol.WaitForScreen( l => l.StartsWith( "lowerText " ) && l.Contains( "\"1 day protection" ) );
				shop = carol.Screen();
				System.Threading.Thread.Sleep( 300 );
				carol.ClickLine( shop.Take( Array.FindIndex( shop, l => l.StartsWith( "lowerText " ) && l.Contains( "\"1 day protection" ) ) ).Last( l => l.StartsWith( "imageButton " ) ) );
				BattleTests.Tap( carol, l => l.StartsWith( "text " ) && ( l.EndsWith( "\"Okay\"" ) || l.EndsWith( "\"Okay!\"" ) ) );
				server.WaitFor( l => l.StartsWith( "GameServer: command purchase_shield" ) );
			}
			using( BattleTests.Player( server, "Bob" ) )
			{
			}
			using( GameProcess game = BattleTests.Player( server, "Alice" ) )
			{
				BattleTests.Army( server, game, 2 );

				// Carol is protected: refused with its message, no battle
				AttackFromLeaderboard( game, "Carol" );
				server.WaitFor( l => l.StartsWith( "GameServer: POST gamestate_has_active_shield" ) );
				game.WaitForScreen( l => l.Contains( "Carol is protected for " ) );
				BattleTests.Tap( game, l => l.EndsWith( "\"Okay!\"" ) );
				Assert.Equal( 0, server.Count( l => l.StartsWith( "GameServer: POST battle_direct" ) ) );

				// Bob: the crystals the popup showed are paid, and the battle is with Bob, with no "next"
				int crystals = Crystals( game );
				int cost = AttackFromLeaderboard( game, "Bob" );
				Assert.Equal( 1, cost );
				server.WaitFor( l => l.StartsWith( "GameServer: POST battle_direct" ) );
				game.WaitForScreen( l => Text( l, "playerNames", "Alice vs Bob" ) );
				Assert.DoesNotContain( game.Screen(), l => Text( l, "upperText", "Next" ) );
				Assert.Equal( 0, server.Count( l => l.StartsWith( "GameServer: POST new_battle" ) ) );

				// no unit deployed: home when the scouting time is up, the crystals paid on the server too
				game.WaitForScreen( l => l.StartsWith( "icon " ) && l.EndsWith( "[icon_shop]" ), 90 );
				Assert.Equal( crystals - cost, Crystals( game ) );

				// the battle button finds Bob, and "next" Bob again: never Carol (world 1)
				BattleTests.ClickBattleWithSmallArmy( game );
				game.WaitForScreen( l => Text( l, "playerNames", "Alice vs Bob" ) );
				BattleTests.Tap( game, l => Text( l, "upperText", "Next" ) );
				server.WaitFor( l => l.StartsWith( "GameServer: battle 3: world" ) );
				Assert.Equal( 0, server.Count( l => l.EndsWith( " attacks world 1" ) ) );
			}
		}
	}

	[Fact]
	public void AfterABattleThatLeftUnitsAtHomeTheNextStartAttacksAgain()
	{
		using( GameProcess server = GameProcess.Server() )
		{
			using( BattleTests.Player( server, "Bob" ) )
			{
			}
			string alice = GameProcess.NewDataDir();
			using( GameProcess game = BattleTests.Player( server, "Alice", alice ) )
			{
				BattleLogTests.AliceAttacksBob( server, game );
				server.WaitFor( l => l.StartsWith( "GameServer: battle 1 lost by world" ) && l.Contains( ", 1 units left" ) );
				BattleTests.Tap( game, l => Text( l, "lowerText", "Home" ) );
				game.WaitForScreen( l => l.StartsWith( "icon " ) && l.EndsWith( "[icon_shop]" ) );
			}

			// the next start: the soldier left at home attacks again
			using( GameProcess game = GameProcess.Game( alice ) )
			{
				game.WaitForScreen( l => Text( l, "playerName", "Alice" ) );
				BattleTests.ClickBattleWithSmallArmy( game );
				server.WaitFor( l => l.StartsWith( "GameServer: battle 2: world" ) && l.Contains( " with 1 units " ) );
				game.WaitForScreen( l => Text( l, "playerNames", "Alice vs Bob" ) );
				Assert.DoesNotContain( game.Printed(), l => l == "UserMessage: You need an army" );
			}
		}
	}

	// ---- the rule ----

	[Fact]
	public void ADirectAttackCostsMoreCrystalsTheFurtherTheTargetsPointsAreFromOnesOwn()
	{
		DEGameState attacker = BattleTests.Town( 1 );
		attacker.totalPoints = 1000;
		Assert.Equal( 1, attacker.ComputeCostToAttackPlayerWithPoints( 1000 ) );
		// stronger: 100 crystals for 1000 points more
		Assert.Equal( 50, attacker.ComputeCostToAttackPlayerWithPoints( 1500 ) );
		Assert.Equal( 100, attacker.ComputeCostToAttackPlayerWithPoints( 3000 ) );
		// weaker: 100 crystals for 200 points less
		Assert.Equal( 50, attacker.ComputeCostToAttackPlayerWithPoints( 900 ) );
		Assert.Equal( 100, attacker.ComputeCostToAttackPlayerWithPoints( 0 ) );
	}
}
