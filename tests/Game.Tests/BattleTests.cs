using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Battles (issue 7): attack, deploy, the battle, its end, visit. Each job run in the player against the server stand-in: the
// target is a second player started first; the attacker builds a training camp and barracks and trains its army; then the rules.
public class BattleTests
{
	public BattleTests()
	{
		Middleware.InitSpreadsheetSystem();
		Priralin.UIText.Init( Priralin.Spreadsheet.FromResourceName( "Spreadsheets/Text/GameText" ), () => "en" );
	}

	// ---- in the player ----

	internal static bool Text( string line, string id, string text )
	{
		return line.StartsWith( id + " " ) && line.EndsWith( "\"" + text + "\"" );
	}

	internal static bool Sprite( string line, string sprite )
	{
		return line.StartsWith( "sprite " ) && line.EndsWith( "[" + sprite + "]" );
	}

	internal static Vector2 Centre( string line )
	{
		float[] r = GameProcess.Control( line );
		return new Vector2( r[ 0 ] + r[ 2 ] / 2, r[ 1 ] + r[ 3 ] / 2 );
	}

	internal static void Tap( GameProcess game, Vector2 at )
	{
		game.Send( string.Format( System.Globalization.CultureInfo.InvariantCulture, "click {0} {1}", at.x, at.y ) );
		game.Send( "wait 20" );
	}

	// Clicks a control after the UI button's short real-time guard since the last click.
	internal static void Tap( GameProcess game, Func<string, bool> match )
	{
		System.Threading.Thread.Sleep( 300 );
		game.Click( match );
	}

	// A new player in its town, once the server has its name.
	internal static GameProcess Player( GameProcess server, string name, string dataDir = null )
	{
		int named = server.Count( l => l.StartsWith( "GameServer: command setPlayerName" ) );
		GameProcess game = GameProcess.Game( dataDir ?? GameProcess.NewDataDir() );
		game.EnterName( name );
		game.WaitForScreen( l => l.StartsWith( "icon " ) && l.EndsWith( "[icon_shop]" ) );
		server.WaitFor( l => server.Count( m => m.StartsWith( "GameServer: command setPlayerName" ) ) > named );
		return game;
	}

	// Buys the structure in the market, drags it from the screen centre by (tilesX, tilesY) of its sprite, builds it and waits for it.
	// The server starts building when the command queue reaches it, seconds after the player: its clock moves on by the build time.
	internal static void Build( GameProcess server, GameProcess game, string name, string objectTypeId, float tilesX, float tilesY )
	{
		int built = game.Count( l => l == "UserMessage: " + name + " is built!" );
		int created = server.Count( l => l.StartsWith( "GameServer: command create" ) );
		int advanced = server.Count( l => l.StartsWith( "GameServer: server time" ) );
		ArmyTests.Place( game, name, objectTypeId, tilesX, tilesY );
		server.WaitFor( l => server.Count( m => m.StartsWith( "GameServer: command create" ) ) > created );
		server.Send( "advance 00:00:10" );
		server.WaitFor( l => server.Count( m => m.StartsWith( "GameServer: server time" ) ) > advanced );
		game.WaitFor( l => game.Count( m => m == "UserMessage: " + name + " is built!" ) > built, 90 );
	}

	// The army: barracks and a training camp, and soldiers trained at once for crystals.
	internal static void Army( GameProcess server, GameProcess game, int soldiers )
	{
		Build( server, game, "Barracks", "barracks", 1.5f, -1.33f );
		Build( server, game, "Training Camp", "trainingCamp", 1.5f, 1f );
		game.Click( l => Sprite( l, "trainingCamp_L_1" ) );
		game.Click( l => Text( l, "lowerText", "Train" ) );
		for( int i = 1; i <= soldiers; i++ )
		{
			game.Click( l => l.StartsWith( "lowerText " ) && l.EndsWith( "\"Soldier" ) );
			game.WaitForScreen( l => Text( l, "mediumText", i + "/10" ) );
		}
		game.Click( l => l.StartsWith( "icon " ) && l.EndsWith( "[icon_close]" ) );
		game.Click( l => Text( l, "lowerText", "Finish Training" ) );
	}

	internal static void ClickBattle( GameProcess game )
	{
		Tap( game, l => l.StartsWith( "icon " ) && l.EndsWith( "[icon_battle]" ) );
	}

	// Attacks from home with a small army: the warning asks first.
	internal static void ClickBattleWithSmallArmy( GameProcess game )
	{
		ClickBattle( game );
		game.WaitForScreen( l => l.EndsWith( "\"Your army is small. Attack anyway?\"" ) );
		Tap( game, l => l.EndsWith( "\"Okay!\"" ) );
	}

	// A target (Bob) and an attacker (Alice) with soldiers, scouting Bob's town.
	internal static GameProcess Attack( GameProcess server, int soldiers )
	{
		using( Player( server, "Bob" ) )
		{
		}
		GameProcess game = Player( server, "Alice" );
		Army( server, game, soldiers );
		ClickBattleWithSmallArmy( game );
		game.WaitForScreen( l => Text( l, "playerNames", "Alice vs Bob" ) );
		return game;
	}

	// Chooses the soldier in the units panel and deploys soldiers one by one at a free place beside the high command.
	internal static void Deploy( GameProcess game, int count, int of )
	{
		game.Click( l => Sprite( l, "icon_soldier" ) );
		string hq = game.WaitForScreen( l => Sprite( l, "highCommand_L_1" ) );
		float[] r = GameProcess.Control( hq );
		for( int left = of - 1; left >= of - count; left-- )
		{
			Tap( game, Centre( hq ) + new Vector2( 1.5f * r[ 2 ], -0.5f * r[ 3 ] ) );
			if( left > 0 )
			{
				game.WaitForScreen( l => Text( l, "lowerText", left + "/" + of ) );
			}
		}
		if( count == of )
		{
			// the panel goes with the last unit
			System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
			while( game.Screen().Any( l => l.StartsWith( "unit_selection_panel " ) ) )
			{
				Assert.True( clock.Elapsed.TotalSeconds < 30 );
			}
		}
	}

	[Fact]
	public void AttackNeedsAnArmyFindsNoTargetThenScoutsATargetAndNextLoadsAnother()
	{
		using( GameProcess server = GameProcess.Server() )
		using( GameProcess game = Player( server, "Alice" ) )
		{
			ClickBattle( game );
			game.WaitFor( l => l == "UserMessage: You need an army" );
			Assert.Equal( 0, server.Count( l => l.StartsWith( "GameServer: POST new_battle" ) ) );

			// alone on the server: no target, back home
			Army( server, game, 2 );
			int homes = game.Count( l => l.Contains( "Screen_Home town" ) );
			ClickBattleWithSmallArmy( game );
			server.WaitFor( l => l.StartsWith( "GameServer: no target for world" ) );
			game.WaitFor( l => game.Count( m => m.Contains( "Screen_Home town" ) ) > homes );

			using( Player( server, "Bob" ) )
			{
			}
			using( Player( server, "Carol" ) )
			{
			}
			ClickBattleWithSmallArmy( game );
			string first = game.WaitForScreen( l => l.StartsWith( "playerNames " ) ).Split( '"' )[ 1 ];
			server.WaitFor( l => l.StartsWith( "GameServer: battle 1: world" ) && l.Contains( " with 2 units " ) );

			// the red scouting countdown runs
			string timer = game.WaitForScreen( l => l.StartsWith( "mediumText " ) && l.Contains( "\"00:" ) );
			game.WaitForScreen( l => l.StartsWith( "mediumText " ) && l.Contains( "\"00:" ) && string.CompareOrdinal( l.Split( '"' )[ 1 ], timer.Split( '"' )[ 1 ] ) < 0 );

			// next: another town
			Tap( game, l => Text( l, "upperText", "Next" ) );
			server.WaitFor( l => l.StartsWith( "GameServer: battle 2: world" ) );
			string second = first == "Alice vs Bob" ? "Alice vs Carol" : "Alice vs Bob";
			game.WaitForScreen( l => Text( l, "playerNames", second ) );
		}
	}

	[Fact]
	public void DeployingRefusesTheNoDeployAreaAndCountsTheArmyDown()
	{
		using( GameProcess server = GameProcess.Server() )
		using( GameProcess game = Attack( server, 3 ) )
		{
			// on the high command: refused, the red area shows where
			game.Click( l => Sprite( l, "icon_soldier" ) );
			game.ClickLine( game.WaitForScreen( l => Sprite( l, "highCommand_L_1" ) ) );
			game.WaitFor( l => l == "UserMessage: You can't deploy units here." );
			game.WaitForScreen( l => l.StartsWith( "deployableArea " ) );
			game.WaitForScreen( l => Text( l, "lowerText", "3/3" ) );
			Deploy( game, 1, 3 );

			// held down beside it: the two left go one after the other, and the panel with them
			float[] hq = GameProcess.Control( game.WaitForScreen( l => Sprite( l, "highCommand_L_1" ) ) );
			game.Send( string.Format( System.Globalization.CultureInfo.InvariantCulture, "drag {0} {1} {0} {1} 40", hq[ 0 ] + 2 * hq[ 2 ], hq[ 1 ] ) );
			System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
			while( game.Screen().Any( l => l.StartsWith( "unit_selection_panel " ) ) )
			{
				Assert.True( clock.Elapsed.TotalSeconds < 30 );
			}
			game.WaitForScreen( l => l.StartsWith( "mediumText " ) && l.Contains( "\"02:" ) );
			Assert.DoesNotContain( game.Screen(), l => Text( l, "upperText", "Next" ) );
			server.WaitFor( l => l.StartsWith( "GameServer: POST battle_commands" ) );
		}
	}

	[Fact]
	public void TheSoldiersWalkToTheHighCommandAndDestroyItForItsLoot()
	{
		using( GameProcess server = GameProcess.Server() )
		using( GameProcess game = Attack( server, 2 ) )
		{
			string[] before = game.Screen();
			Assert.Contains( before, l => Text( l, "percentageOperational", "100% operational" ) );
			Assert.DoesNotContain( before, l => l.StartsWith( "progressBarDrawCall " ) );
			Deploy( game, 1, 2 );
			Vector2 hq = Centre( game.WaitForScreen( l => Sprite( l, "highCommand_L_1" ) ) );
			Vector2 deployed = Centre( game.WaitForScreen( l => l.StartsWith( "spriteAnimTemplate " ) ) );
			game.WaitForScreen( l => l.StartsWith( "spriteAnimTemplate " ) && ( Centre( l ) - hq ).magnitude < ( deployed - hq ).magnitude - 50 );

			// hit, the high command shows its health bar
			game.WaitForScreen( l => l.StartsWith( "progressBarDrawCall " ) && Math.Abs( Centre( l ).x - hq.x ) < 80 );

			// the high command falls: half the town destroyed, its silver and life force taken
			game.WaitForScreen( l => Text( l, "percentageOperational", "50% operational" ), 90 );
			game.WaitForScreen( l => Text( l, "value", "0" ) );
		}
	}

	[Fact]
	public void EndingTheBattleShowsTheSummaryAndBothWorldsKeepTheResult()
	{
		using( GameProcess server = GameProcess.Server() )
		{
			string bob = GameProcess.NewDataDir();
			using( Player( server, "Bob", bob ) )
			{
			}
			using( GameProcess game = Player( server, "Alice" ) )
			{
				Army( server, game, 2 );
				ClickBattleWithSmallArmy( game );
				game.WaitForScreen( l => Text( l, "playerNames", "Alice vs Bob" ) );
				Deploy( game, 1, 2 );

				// the end button asks first; nothing destroyed yet: lost
				Tap( game, l => Text( l, "lowerText", "End" ) );
				Tap( game, l => l.EndsWith( "\"Okay!\"" ) );
				game.WaitForScreen( l => Text( l, "heading", "Battle lost" ) );
				string[] summary = game.Screen();
				Assert.Contains( summary, l => Text( l, "silver_taken", "Silver plundered: 0" ) );
				Assert.Contains( summary, l => Text( l, "percentage_destroyed", "0% destroyed" ) );
				Assert.Contains( summary, l => Text( l, "honor_conquered", "Honor lost: 20" ) );
				server.WaitFor( l => l.StartsWith( "GameServer: battle 1 lost by world" ) && l.Contains( "points -20, 1 units left" ) );

				// home: the points and the attack's life force are gone
				Tap( game, l => Text( l, "lowerText", "Home" ) );
				game.WaitForScreen( l => Text( l, "totalPoints", "80" ) );
				Assert.Contains( game.Screen(), l => Text( l, "value", "360" ) );
			}
			using( GameProcess game = GameProcess.Game( bob ) )
			{
				game.WaitForScreen( l => Text( l, "playerName", "Bob" ) );
				game.WaitForScreen( l => Text( l, "totalPoints", "120" ) );
			}
		}
	}

	[Fact]
	public void VisitingAPlayerFromTheLeaderboardShowsTheTownAndGoesHome()
	{
		using( GameProcess server = GameProcess.Server() )
		{
			using( Player( server, "Bob" ) )
			{
			}
			using( GameProcess game = Player( server, "Alice" ) )
			{
				game.Click( l => l.StartsWith( "icon " ) && l.EndsWith( "[icon_medal]" ) );
				game.WaitForScreen( l => Text( l, "playerName", "Bob" ) );
				string[] board = game.Screen();
				System.Threading.Thread.Sleep( 300 );
				game.ClickLine( board.Skip( Array.FindIndex( board, l => Text( l, "playerName", "Bob" ) ) ).First( l => l.StartsWith( "pop_up_button " ) ) );
				Tap( game, l => l.EndsWith( "\"Scout\"" ) );
				server.WaitFor( l => l.StartsWith( "GameServer: POST retrieve world" ) );
				game.WaitForScreen( l => Text( l, "playerName", "Bob" ) );
				Assert.DoesNotContain( game.Screen(), l => l.StartsWith( "icon " ) && l.EndsWith( "[icon_shop]" ) );

				Tap( game, l => Text( l, "lowerText", "Home" ) );
				game.WaitForScreen( l => Text( l, "playerName", "Alice" ) );
				game.WaitForScreen( l => l.StartsWith( "icon " ) && l.EndsWith( "[icon_shop]" ) );
			}
		}
	}

	// ---- the rules ----

	internal static DEGameState Town( int worldId )
	{
		DEGameState world = DEGameState.FromData( DEDefaultGameState.Create().ToData() );
		world.worldId = worldId;
		return world;
	}

	[Fact]
	public void AnAttackNeedsAnArmyAndTheLifeForceItCosts()
	{
		DEGameState world = Town( 1 );
		Assert.False( GameScreen_Town_Battle_Attack.AttackValidationWithMessages( world ) );

		DEObject_Barracks barracks = DEObjectFactory.Create<DEObject_Barracks>( "barracks" );
		barracks.SetPosition( new Vector2( 30, 20 ) );
		barracks.level = 1;
		barracks.world = world;
		world.AddObject( barracks );
		world.ProcessAddAndRemoveLists();
		DEObject_Unit soldier = DEObjectFactory.Create<DEObject_Unit>( "soldier" );
		soldier.level = 1;
		Assert.True( barracks.HouseUnit( soldier ) );
		Assert.True( GameScreen_Town_Battle_Attack.AttackValidationWithMessages( world ) );

		// 200 life force an attack
		int lifeForce;
		int storage;
		world.CalcTotalCurrency( DECurrencyType.LifeForce, out lifeForce, out storage );
		Assert.True( world.DeductCurrency( DECurrencyType.LifeForce, lifeForce - 199 ) );
		Assert.False( GameScreen_Town_Battle_Attack.AttackValidationWithMessages( world ) );
	}

	[Fact]
	public void ASoldierTakesTheHighCommandsLootAndHalfTheTownDestroyedWinsNoPoints()
	{
		DEGameState attacker = Town( 1 );
		DEGameState target = Town( 2 );
		target.battleMode = true;
		target.battleDateTime = new DateTime( 2026, 1, 1 );
		int silver;
		int storage;
		target.CalcTotalCurrencyAvailableForLoot( DECurrencyType.Currency0, out silver, out storage );
		Assert.True( silver > 0 );

		DEObjectData create = new DEObjectData();
		create.SetString( "id", "create" );
		create.SetString( "objectTypeId", "soldier" );
		create.SetInt( "level", 1 );
		create.SetVector2( "pos", new Vector2( 36, 30 ) );
		create.SetInt( "houseId", -1 );
		Assert.True( target.ProcessMessage( create ) );
		target.ProcessAddAndRemoveLists();
		Assert.True( target.HasAttackingUnits() );

		for( int cycle = 0; cycle < 10800 && target.CalcPercentageOfDestroyedStructures() < 0.5f; cycle++ )
		{
			target.Update();
		}
		DEBattleSummary summary = target.GetFinalBattleSummary( attacker, 1 );
		Assert.True( summary.attackerWon );
		Assert.Equal( 0.5f, summary.percentageDestroyed );
		Assert.Equal( silver, summary.currencyATaken );
		Assert.Equal( 0, summary.attackersPointChange );
	}
}
