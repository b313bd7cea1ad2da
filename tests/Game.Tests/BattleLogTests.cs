using System;
using System.Linq;
using Xunit;

// The battle log (issue 8 jobs 4 and 5) and revenge from it (issue 7 job 5): Bob (world 1) is attacked by Alice (world 2), who ends
// the battle with the End button; the server keeps its summary for both sides and hands it out through request_messages.
public class BattleLogTests
{
	static bool Text( string line, string id, string text )
	{
		return BattleTests.Text( line, id, text );
	}

	// Alice attacks Bob with one of her two soldiers and ends the battle at once: lost, Bob wins 20 points.
	internal static void AliceAttacksBob( GameProcess server, GameProcess alice )
	{
		BattleTests.Army( server, alice, 2 );
		BattleTests.ClickBattleWithSmallArmy( alice );
		alice.WaitForScreen( l => Text( l, "playerNames", "Alice vs Bob" ) );
		BattleTests.Deploy( alice, 1, 2 );
		BattleTests.Tap( alice, l => Text( l, "lowerText", "End" ) );
		BattleTests.Tap( alice, l => l.EndsWith( "\"Okay!\"" ) );
		alice.WaitForScreen( l => Text( l, "heading", "Battle lost" ) );
		server.WaitFor( l => l.StartsWith( "GameServer: battle 1 lost by world 2" ) );
	}

	static void OpenBattleLog( GameProcess game )
	{
		BattleTests.Tap( game, l => l.StartsWith( "icon " ) && l.EndsWith( "[icon_battle_log]" ) );
		game.WaitForScreen( l => Text( l, "gameWindowTitle", "Battle log" ) );
	}

	[Fact]
	public void TheBattleLogShowsTheBattleToBothSidesAndItsReplayIsSharedOnceIn20Minutes()
	{
		using( GameProcess server = GameProcess.Server() )
		{
			string bob = GameProcess.NewDataDir();
			using( BattleTests.Player( server, "Bob", bob ) )
			{
			}
			using( GameProcess alice = BattleTests.Player( server, "Alice" ) )
			{
				AliceAttacksBob( server, alice );
				BattleTests.Tap( alice, l => Text( l, "lowerText", "Home" ) );
				OpenBattleLog( alice );

				// her attack: outgoing, against Bob, 20 points lost, nothing plundered (its time: see Bob's, whose clock was set after the
				// server's clock moved on for the builds)
				alice.WaitForScreen( l => Text( l, "playerName", "Bob" ) );
				string[] log = alice.Screen();
				Assert.Contains( log, l => l.StartsWith( "battleDirection " ) && l.EndsWith( "[icon_battleoutgoing]" ) );
				Assert.Contains( log, l => Text( l, "totalPoints", "-20" ) );
				Assert.Contains( log, l => Text( l, "currencyA", "0" ) );
				Assert.DoesNotContain( log, l => Text( l, "text", "Revenge" ) );

				// shared to the public chat; a second share within 20 minutes is refused
				BattleTests.Tap( alice, l => Text( l, "text", "Share" ) );
				BattleTests.Tap( alice, l => Text( l, "text", "Public chat" ) );
				alice.WaitFor( l => l == "UserMessage: Replay shared in the public chat." );
				server.WaitFor( l => l.StartsWith( "GameServer: POST post_public_message world 2 " ) );
				BattleTests.Tap( alice, l => Text( l, "text", "Share" ) );
				BattleTests.Tap( alice, l => Text( l, "text", "Public chat" ) );
				alice.WaitFor( l => l.StartsWith( "UserMessage: Share again in " ) );
				Assert.Equal( 1, server.Count( l => l.StartsWith( "GameServer: POST post_public_message " ) ) );
			}

			// Bob's next start, minutes later: his defence, Alice's 20 points won, with revenge; the shared replay in the chat
			server.Send( "advance 00:05:00" );
			using( GameProcess game = GameProcess.Game( bob ) )
			{
				game.WaitForScreen( l => Text( l, "playerName", "Bob" ) );
				OpenBattleLog( game );
				game.WaitForScreen( l => Text( l, "playerName", "Alice" ) );
				string[] log = game.Screen();
				Assert.Contains( log, l => l.StartsWith( "battleDirection " ) && l.EndsWith( "[icon_battleincoming]" ) );
				Assert.Contains( log, l => Text( l, "totalPoints", "+20" ) );
				Assert.Contains( log, l => l.StartsWith( "battleTime " ) && l.Contains( "\"5m " ) && l.EndsWith( "s ago\"" ) );
				Assert.Contains( log, l => Text( l, "text", "Revenge" ) );

				BattleTests.Tap( game, l => l.StartsWith( "icon " ) && l.EndsWith( "[icon_close]" ) );
				SocialTests.OpenChat( game );
				game.WaitForScreen( l => Text( l, "message", "Alice vs Bob" ) );
				Assert.Contains( game.Screen(), l => Text( l, "text", "Replay" ) );
			}
		}
	}

	[Fact]
	public void RevengeFromADefenceRowAttacksTheAttackerOnceForThatBattle()
	{
		using( GameProcess server = GameProcess.Server() )
		{
			string bob = GameProcess.NewDataDir();
			using( BattleTests.Player( server, "Bob", bob ) )
			{
			}
			using( GameProcess alice = BattleTests.Player( server, "Alice" ) )
			{
				AliceAttacksBob( server, alice );
			}
			server.Send( "advance 00:05:00" );
			using( GameProcess game = GameProcess.Game( bob ) )
			{
				game.WaitForScreen( l => Text( l, "playerName", "Bob" ) );
				BattleTests.Army( server, game, 2 );
				OpenBattleLog( game );
				BattleTests.Tap( game, l => Text( l, "text", "Revenge" ) );
				game.WaitForScreen( l => l.EndsWith( "\"Your army is small. Attack anyway?\"" ) );
				BattleTests.Tap( game, l => l.EndsWith( "\"Okay!\"" ) );

				// Alice's town is the target, with no "next"
				server.WaitFor( l => l.StartsWith( "GameServer: POST battle_revenge world 1 " ) );
				server.WaitFor( l => l.StartsWith( "GameServer: battle 2: world 1 with 2 units attacks world 2" ) );
				game.WaitForScreen( l => Text( l, "playerNames", "Bob vs Alice" ) );
				Assert.DoesNotContain( game.Screen(), l => Text( l, "upperText", "Next" ) );
				BattleTests.Deploy( game, 1, 2 );
				BattleTests.Tap( game, l => Text( l, "lowerText", "End" ) );
				BattleTests.Tap( game, l => l.EndsWith( "\"Okay!\"" ) );
				game.WaitForScreen( l => Text( l, "heading", "Battle lost" ) );
				server.WaitFor( l => l.StartsWith( "GameServer: battle 2 lost by world 1 against world 2" ) );

				// home: the revenge is in the log, and the defence row offers no second one
				BattleTests.Tap( game, l => Text( l, "lowerText", "Home" ) );
				OpenBattleLog( game );
				game.WaitForScreen( l => l.StartsWith( "battleDirection " ) && l.EndsWith( "[icon_battleoutgoing]" ) );
				Assert.Equal( 2, game.Screen().Count( l => Text( l, "playerName", "Alice" ) ) );
				Assert.DoesNotContain( game.Screen(), l => Text( l, "text", "Revenge" ) );
			}

			// nor after the next start: the server keeps that the revenge was taken
			using( GameProcess game = GameProcess.Game( bob ) )
			{
				game.WaitForScreen( l => Text( l, "playerName", "Bob" ) );
				OpenBattleLog( game );
				game.WaitForScreen( l => l.StartsWith( "battleDirection " ) && l.EndsWith( "[icon_battleoutgoing]" ) );
				Assert.Equal( 2, game.Screen().Count( l => Text( l, "playerName", "Alice" ) ) );
				Assert.DoesNotContain( game.Screen(), l => Text( l, "text", "Revenge" ) );
			}
		}
	}

	// ---- the rule ----

	static DEObjectData Summaries( params int[] ids )
	{
		DEBattleSummaryList list = new DEBattleSummaryList();
		foreach( int id in ids )
		{
			DEBattleSummary summary = new DEBattleSummary();
			summary.id = id;
			list.Add( summary );
		}
		return list.ToData();
	}

	[Fact]
	public void EachPollsBattlesJoinTheLogNewestFirstAndABattleSentAgainStaysOnce()
	{
		BattleLog.ReceiveBattleLog( Summaries( 9002, 9001 ) );
		BattleLog.ReceiveBattleLog( Summaries( 9003, 9002 ) );
		DEBattleSummaryList log = BattleLog.Get();
		int[] ids = Enumerable.Range( 0, log.count ).Select( i => log.GetAt( i ).id ).Where( id => id > 9000 ).ToArray();
		Assert.Equal( new[] { 9003, 9002, 9001 }, ids );
	}
}
