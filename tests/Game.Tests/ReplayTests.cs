using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Replays (issue 7): watching a battle again from its commands, and being attacked at home. In the player against the server
// stand-in (Alice attacks Bob as in BattleTests), then the rule: a replay of the recorded commands ends as the battle did.
public class ReplayTests
{
	public ReplayTests()
	{
		Middleware.InitSpreadsheetSystem();
		Priralin.UIText.Init( Priralin.Spreadsheet.FromResourceName( "Spreadsheets/Text/GameText" ), () => "en" );
	}

	// ---- in the player ----

	static bool Text( string line, string id, string text )
	{
		return BattleTests.Text( line, id, text );
	}

	// Alice, with her army, attacks Bob with one of her two soldiers; it takes Bob's high command; she ends the battle.
	static void AliceAttacksBob( GameProcess server, GameProcess alice )
	{
		BattleTests.ClickBattleWithSmallArmy( alice );
		alice.WaitForScreen( l => Text( l, "playerNames", "Alice vs Bob" ) );
		BattleTests.Deploy( alice, 1, 2 );
		alice.WaitForScreen( l => Text( l, "percentageOperational", "50% operational" ), 90 );
		BattleTests.Tap( alice, l => Text( l, "lowerText", "End" ) );
		BattleTests.Tap( alice, l => l.EndsWith( "\"Okay!\"" ) );
		alice.WaitForScreen( l => l.StartsWith( "heading " ) );
		server.WaitFor( l => l.StartsWith( "GameServer: battle 1 " ) );
	}

	[Fact]
	public void AReplayFromTheBattleLogPlaysTheBattleAgainUpTo8xAndAgainRestartsIt()
	{
		using( GameProcess server = GameProcess.Server() )
		{
			using( BattleTests.Player( server, "Bob" ) )
			{
			}
			using( GameProcess alice = BattleTests.Player( server, "Alice" ) )
			{
				BattleTests.Army( server, alice, 2 );
				AliceAttacksBob( server, alice );
				BattleTests.Tap( alice, l => Text( l, "lowerText", "Home" ) );
				BattleTests.Tap( alice, l => l.StartsWith( "icon " ) && l.EndsWith( "[icon_battle_log]" ) );
				alice.WaitForScreen( l => Text( l, "gameWindowTitle", "Battle log" ) );
				alice.WaitForScreen( l => Text( l, "playerName", "Bob" ) );
				BattleTests.Tap( alice, l => Text( l, "text", "Replay" ) );
				server.WaitFor( l => l.StartsWith( "GameServer: POST retrieve_replay world 2 -> ok" ) );
				alice.WaitForScreen( l => Text( l, "playerNames", "Alice vs Bob" ) );
				alice.WaitForScreen( l => Text( l, "percentageOperational", "100% operational" ) );
				Assert.Contains( alice.Screen(), l => BattleTests.Sprite( l, "highCommand_L_1" ) );

				// the speed button: 1x, 2x, 4x, 8x
				foreach( string speed in new[] { "1x", "2x", "4x" } )
				{
					BattleTests.Tap( alice, l => Text( l, "upperText", speed ) );
				}
				alice.WaitForScreen( l => Text( l, "upperText", "8x" ) );

				// the replay ends as the battle did: the soldier took the high command; again: from the start, without the server
				string again = alice.WaitForScreen( l => Text( l, "lowerText", "Again" ), 90 );
				Assert.DoesNotContain( alice.Screen(), l => BattleTests.Sprite( l, "highCommand_L_1" ) );
				System.Threading.Thread.Sleep( 300 );
				alice.ClickLine( again );
				alice.WaitForScreen( l => Text( l, "percentageOperational", "100% operational" ) );
				Assert.Contains( alice.Screen(), l => BattleTests.Sprite( l, "highCommand_L_1" ) );
				alice.WaitForScreen( l => Text( l, "upperText", "1x" ) );
				Assert.Equal( 1, server.Count( l => l.StartsWith( "GameServer: POST retrieve_replay " ) ) );
			}
		}
	}

	[Fact]
	public void BobAtHomeIsToldOfAlicesAttackAndWatchesIt()
	{
		using( GameProcess server = GameProcess.Server() )
		using( GameProcess alice = BattleTests.Player( server, "Alice" ) )
		{
			BattleTests.Army( server, alice, 2 );
			using( GameProcess bob = BattleTests.Player( server, "Bob" ) )
			{
				AliceAttacksBob( server, alice );

				// at home: the alert, then the attack plays by itself, without the speed button or "again"
				bob.WaitForScreen( l => Text( l, "text", "You are being attacked by Alice!" ) );
				server.WaitFor( l => l.StartsWith( "GameServer: POST retrieve_replay world 2 -> ok" ) );
				bob.WaitForScreen( l => Text( l, "playerNames", "Alice vs Bob" ) );
				bob.WaitForScreen( l => Text( l, "percentageOperational", "50% operational" ), 90 );
				Assert.DoesNotContain( bob.Screen(), l => Text( l, "upperText", "1x" ) );
				bob.WaitForScreen( l => l.StartsWith( "icon " ) && l.EndsWith( "[icon_home]" ) );
				Assert.DoesNotContain( bob.Screen(), l => Text( l, "lowerText", "Again" ) );
			}
		}
	}

	// ---- the rules ----

	// A command of the battle as the attack screen queues it: "<cycle>_<n>" and lastCycleCommandSent, merged into battleData
	// as the server hands it to the replay.
	static void Record( DEObjectData battleData, int cycle, int n, DEObjectData command )
	{
		battleData.SetData( cycle + "_" + n, command );
		battleData.SetInt( "lastCycleCommandSent", cycle );
	}

	static DEObjectData Soldier( Vector2 at )
	{
		DEObjectData create = new DEObjectData();
		create.SetString( "id", "create" );
		create.SetString( "objectTypeId", "soldier" );
		create.SetInt( "level", 1 );
		create.SetVector2( "pos", at );
		create.SetInt( "houseId", -1 );
		return create;
	}

	[Fact]
	public void AReplayOfTheRecordedCommandsEndsAsTheBattleDid()
	{
		DEGameState attacker = BattleTests.Town( 1 );
		DEGameState town = BattleTests.Town( 2 );
		town.battleMode = true;
		town.battleDateTime = new DateTime( 2026, 1, 1 );
		DEObjectData targetData = town.ToData();

		// the battle as the attack screen runs it: scouting updates, then each cycle an update and the player's commands
		DEGameState world = DEGameState.FromData( targetData );
		world.attacker = attacker;
		world.ProcessAddAndRemoveLists();
		DEObjectData battleData = new DEObjectData();
		int preBattleUpdates = 0;
		for( ; preBattleUpdates < 90; preBattleUpdates++ )
		{
			world.Update();
			world.UpdateNPCs();
		}
		battleData.SetInt( "preBattleUpdates", preBattleUpdates );
		int cycle = 0;
		Assert.True( world.ProcessMessage( Soldier( new Vector2( 36, 30 ) ) ) );
		Record( battleData, cycle, 0, Soldier( new Vector2( 36, 30 ) ) );
		while( cycle < 3600 )
		{
			world.Update();
			cycle++;
			if( cycle == 200 || cycle == 201 )
			{
				Assert.True( world.ProcessMessage( Soldier( new Vector2( 14, 20 ) ) ) );
				Record( battleData, cycle, 0, Soldier( new Vector2( 14, 20 ) ) );
			}
		}
		DEObjectData kill = new DEObjectData();
		kill.SetString( "id", "killAttackingUnits" );
		Assert.True( world.ProcessMessage( kill ) );
		Record( battleData, cycle, 0, kill );
		DEBattleSummary battle = world.GetFinalBattleSummary( attacker, 1 );
		battle.lastCycle = cycle;
		battleData.SetData( "battleSummary", battle.ToData() );
		Assert.True( battle.percentageDestroyed >= 0.5f );
		Assert.True( battle.currencyATaken > 0 );

		// the replay: the town as the battle began, the same commands
		int lastCycle;
		DEGameState replay = DEBattleSimulator.Simulate( 1, targetData, battleData, attacker, out lastCycle );
		DEBattleSummary replayed = replay.GetFinalBattleSummary( attacker, 1 );
		Assert.True( battle.VerboseCompareAgainstServersSummary( replayed ) );
		Assert.Equal( battle.percentageDestroyed, replayed.percentageDestroyed );
		Assert.Equal( battle.currencyATaken, replayed.currencyATaken );
		Assert.Equal( battle.currencyBTaken, replayed.currencyBTaken );
		Assert.Equal( battle.attackerWon, replayed.attackerWon );
	}
}
