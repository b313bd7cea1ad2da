using System;
using System.Linq;
using Xunit;

// Social (issue 8): public chat, group chat, server messages, leaderboard, alliances. Each job run in the player against the
// server stand-in, with two players where it takes two; the first player made is world 1, the second world 2.
public class SocialTests
{
	public SocialTests()
	{
		Middleware.InitSpreadsheetSystem();
		Priralin.UIText.Init( Priralin.Spreadsheet.FromResourceName( "Spreadsheets/Text/GameText" ), () => "en" );
	}

	// ---- in the player ----

	// A new player in the town, once the server has the name.
	internal static GameProcess Town( GameProcess server, string name )
	{
		int named = server.Count( l => l.StartsWith( "GameServer: command setPlayerName " ) );
		GameProcess game = GameProcess.Game( GameProcess.NewDataDir() );
		game.EnterName( name );
		game.WaitForScreen( l => l.StartsWith( "icon " ) && l.EndsWith( "[icon_medal]" ) );
		server.WaitFor( l => server.Count( m => m.StartsWith( "GameServer: command setPlayerName " ) ) > named );
		return game;
	}

	// The player's name line once it is shown anew (it is written when shown: opening and closing the chat hides and shows it).
	internal static string PlayerInfo( GameProcess game )
	{
		OpenChat( game );
		Tap( game, l => l.StartsWith( "openCloseButton " ) );
		return game.WaitForScreen( l => l.StartsWith( "playerName 8," ) );
	}

	// Waits until the player's town is in the group (its group chat is polled) and shows it.
	internal static void WaitForGroup( GameProcess server, GameProcess game, int worldId, string groupName )
	{
		int before = Posts( server, "get_group_messages", worldId );
		server.WaitFor( l => Posts( server, "get_group_messages", worldId ) > before );
		Assert.Contains( "[" + groupName + "]", PlayerInfo( game ) );
	}

	// Clicks the control once the UI button's guard against quick clicks (a quarter second of real time) has passed.
	internal static void Tap( GameProcess game, Func<string, bool> match )
	{
		System.Threading.Thread.Sleep( 300 );
		game.Click( match );
	}

	internal static bool Text( string line, string id, string text )
	{
		return line.StartsWith( id + " " ) && line.EndsWith( "\"" + text + "\"" );
	}

	internal static int Posts( GameProcess server, string action, int worldId )
	{
		return server.Count( l => l.StartsWith( "GameServer: POST " + action + " world " + worldId + " " ) );
	}

	// Waits until the player has asked the server for an action twice more than it had (so one answer came after now).
	internal static void WaitForPolls( GameProcess server, string action, int worldId )
	{
		int before = Posts( server, action, worldId );
		server.WaitFor( l => Posts( server, action, worldId ) >= before + 2, 60 );
	}

	internal static void OpenChat( GameProcess game )
	{
		Tap( game, l => l.StartsWith( "openCloseButton " ) );
		game.WaitForScreen( l => l.StartsWith( "chat_input " ) );
	}

	internal static void Say( GameProcess game, string text )
	{
		Tap( game, l => l.StartsWith( "chat_input " ) );
		game.Send( "type " + text );
		game.Send( "wait 5" );
		game.Send( "key Return" );
		game.Send( "wait 20" );
	}

	// The player joins the group that world 1 (leader) leads: a join request from the leaderboard's alliance view, accepted in chat.
	internal static void JoinTheLeadersAlliance( GameProcess server, GameProcess leader, string leaderName, GameProcess player, string groupName )
	{
		Tap( player, l => l.StartsWith( "icon " ) && l.EndsWith( "[icon_medal]" ) );
		Tap( player, l => Text( l, "playerName", leaderName ) );
		Tap( player, l => Text( l, "text", "View alliance" ) );
		player.WaitForScreen( l => Text( l, "gameWindowTitle", groupName ) );
		Tap( player, l => Text( l, "text", "Join alliance" ) );
		player.WaitFor( l => l == "UserMessage: Your request to join was sent." );
		server.WaitFor( l => l.StartsWith( "GameServer: POST post_group_message world 2 " ) );

		OpenChat( leader );
		Tap( leader, l => Text( l, "text", "Group chat" ) );
		leader.WaitForScreen( l => Text( l, "message", "Asks to join " + groupName + "." ) );
		Tap( leader, l => Text( l, "text", "Accept" ) );
		server.WaitFor( l => l.StartsWith( "GameServer: world message join_group for world 2" ) );
		Tap( player, l => l.StartsWith( "icon " ) && l.EndsWith( "[icon_close]" ) );
		WaitForGroup( server, player, 2, groupName );
		Tap( leader, l => l.StartsWith( "openCloseButton " ) );
	}

	[Fact]
	public void PublicChatShowsOthersFilteredMessagesUntilTheSenderIsMuted()
	{
		using( GameProcess server = GameProcess.Server() )
		using( GameProcess alice = Town( server, "Alice" ) )
		using( GameProcess bob = Town( server, "Bob" ) )
		{
			// a group line of Alice, in no alliance, is refused; only her public line reaches Bob's public chat
			OpenChat( alice );
			Tap( alice, l => Text( l, "text", "Group chat" ) );
			Say( alice, "wolves only" );
			server.WaitFor( l => l == "GameServer: POST post_group_message world 1 -> not in a group" );
			Tap( alice, l => Text( l, "text", "Public chat" ) );
			Say( alice, "hello damn world" );
			server.WaitFor( l => l.StartsWith( "GameServer: POST post_public_message world 1 " ) );
			alice.WaitForScreen( l => Text( l, "message", "hello **** world" ) );

			OpenChat( bob );
			bob.WaitForScreen( l => Text( l, "message", "hello **** world" ) );
			Assert.DoesNotContain( bob.Screen(), l => Text( l, "message", "wolves only" ) );
			Assert.Contains( bob.Screen(), l => Text( l, "playerName", "Alice" ) );

			// Bob mutes Alice from her name: her next message doesn't reach him, though it reaches the server
			Tap( bob, l => l.StartsWith( "pop_up_button " ) );
			Tap( bob, l => Text( l, "text", "Mute" ) );
			Say( alice, "are you there" );
			server.WaitFor( l => Posts( server, "post_public_message", 1 ) == 2 );
			WaitForPolls( server, "get_public_messages", 2 );
			Assert.DoesNotContain( bob.Screen(), l => Text( l, "message", "are you there" ) );
			Assert.Contains( alice.Screen(), l => Text( l, "message", "are you there" ) );
		}
	}

	[Fact]
	public void GroupChatReachesTheMembersShowsUnreadAndIsClearedWhenKicked()
	{
		using( GameProcess server = GameProcess.Server() )
		using( GameProcess alice = Town( server, "Alice" ) )
		{
			server.Send( "group 1 Wolves" );
			WaitForGroup( server, alice, 1, "Wolves" );
			using GameProcess bob = Town( server, "Bob" );
			JoinTheLeadersAlliance( server, alice, "Alice", bob, "Wolves" );

			// the group tab of Bob's closed chat marks Alice's message as unread; opening it shows the message
			OpenChat( alice );
			Tap( alice, l => Text( l, "text", "Group chat" ) );
			Say( alice, "welcome wolf" );
			server.WaitFor( l => l.StartsWith( "GameServer: POST post_group_message world 1 " ) );
			bob.WaitForScreen( l => l.StartsWith( "unreadTag " ), 90 );
			OpenChat( bob );
			Tap( bob, l => Text( l, "text", "Group chat" ) );
			bob.WaitForScreen( l => Text( l, "message", "welcome wolf" ) );

			// Alice kicks Bob from the alliance's member list: Bob's group chat is emptied
			Tap( alice, l => l.StartsWith( "openCloseButton " ) );
			Tap( alice, l => l.StartsWith( "icon " ) && l.EndsWith( "[icon_medal]" ) );
			Tap( alice, l => Text( l, "text", "Top alliances" ) );
			Tap( alice, l => Text( l, "name", "Wolves" ) );
			Tap( alice, l => Text( l, "playerName", "Bob" ) );
			Tap( alice, l => Text( l, "text", "Kick" ) );
			bob.WaitFor( l => l == "UserMessage: You were kicked from Wolves." );
			if( !bob.Screen().Any( l => l.StartsWith( "chat_input " ) ) )
			{
				OpenChat( bob );
			}
			Tap( bob, l => Text( l, "text", "Group chat" ) );
			bob.WaitForScreen( l => l.StartsWith( "messages " ) );
			Assert.DoesNotContain( bob.Screen(), l => Text( l, "message", "welcome wolf" ) );
			Tap( bob, l => l.StartsWith( "openCloseButton " ) );
			Assert.DoesNotContain( "[Wolves]", bob.WaitForScreen( l => l.StartsWith( "playerName 8," ) ) );
		}
	}

	[Fact]
	public void ServerMessagesArePolledAndAppliedToTheHomeTown()
	{
		using( GameProcess server = GameProcess.Server() )
		using( GameProcess alice = Town( server, "Alice" ) )
		{
			server.WaitFor( l => l.StartsWith( "GameServer: POST request_messages world 1 " ) );
			server.Send( "group 1 Wolves" );
			server.WaitFor( l => l == "GameServer: world message join_group for world 1" );
			WaitForGroup( server, alice, 1, "Wolves" );
		}
	}

	[Fact]
	public void TheMedalOpensTheTopPlayers()
	{
		using( GameProcess server = GameProcess.Server() )
		using( GameProcess alice = Town( server, "Alice" ) )
		using( GameProcess bob = Town( server, "Bob" ) )
		{
			server.WaitFor( l => l.StartsWith( "GameServer: POST top_players world 2 " ) );
			Tap( bob, l => l.StartsWith( "icon " ) && l.EndsWith( "[icon_medal]" ) );
			bob.WaitForScreen( l => Text( l, "gameWindowTitle", "Top players" ) );
			bob.WaitForScreen( l => Text( l, "playerName", "Alice" ) );
			Assert.Equal( 2, bob.Screen().Count( l => l.StartsWith( "leaderboard_item " ) ) );
			Assert.Contains( bob.Screen(), l => Text( l, "text", "Top alliances" ) );
		}
	}

	[Fact]
	public void AJoinRequestAcceptedInChatMakesAMemberWhomTheLeaderPromotes()
	{
		using( GameProcess server = GameProcess.Server() )
		using( GameProcess alice = Town( server, "Alice" ) )
		{
			server.Send( "group 1 Wolves" );
			WaitForGroup( server, alice, 1, "Wolves" );
			using GameProcess bob = Town( server, "Bob" );
			JoinTheLeadersAlliance( server, alice, "Alice", bob, "Wolves" );

			// the top alliances list Wolves; its members are Alice and Bob; the leader promotes Bob
			Tap( alice, l => l.StartsWith( "icon " ) && l.EndsWith( "[icon_medal]" ) );
			Tap( alice, l => Text( l, "text", "Top alliances" ) );
			alice.WaitForScreen( l => Text( l, "leaderName", "Alice" ) );
			Tap( alice, l => Text( l, "name", "Wolves" ) );
			alice.WaitForScreen( l => Text( l, "playerName", "Bob" ) );
			Tap( alice, l => Text( l, "playerName", "Bob" ) );
			Tap( alice, l => Text( l, "text", "Promote" ) );
			server.WaitFor( l => l.StartsWith( "GameServer: POST group_promote world 1 " ) );
			bob.WaitFor( l => l == "UserMessage: You were promoted by Alice." );

			// Bob leaves: the server's copy of his town has no alliance
			Tap( bob, l => l.StartsWith( "icon " ) && l.EndsWith( "[icon_medal]" ) );
			Tap( bob, l => Text( l, "playerName", "Alice" ) );
			Tap( bob, l => Text( l, "text", "View alliance" ) );
			Tap( bob, l => Text( l, "text", "Leave alliance" ) );
			bob.WaitForScreen( l => Text( l, "body", "Leave Wolves?" ) );
			Tap( bob, l => l.StartsWith( "text " ) && l.EndsWith( "\"Okay!\"" ) );
			server.WaitFor( l => l == "GameServer: command join_group world 2" );
			bob.WaitForScreen( l => Text( l, "text", "Create alliance" ) );
			Tap( bob, l => l.StartsWith( "icon " ) && l.EndsWith( "[icon_close]" ) );
			Assert.DoesNotContain( "[Wolves]", PlayerInfo( bob ) );
		}
	}

	// Upgrades the structure that shows the sprite, paying what it lacks with crystals when asked, and finishes it at once for a crystal.
	static void Upgrade( GameProcess game, string sprite )
	{
		Tap( game, l => BattleTests.Sprite( l, sprite ) );
		Tap( game, l => l.EndsWith( "[icon_upgrade]" ) );
		Tap( game, l => l.StartsWith( "upgrade_button " ) );
		int done = game.Count( l => l.StartsWith( "UserMessage: " ) && l.Contains( " reached level " ) );
		if( game.WaitForScreen( l => l.StartsWith( "confirm_button " ) || Text( l, "lowerText", "Finish" ) ).StartsWith( "confirm_button " ) )
		{
			Tap( game, l => l.StartsWith( "confirm_button " ) );
		}
		Tap( game, l => Text( l, "lowerText", "Finish" ) );
		game.WaitFor( l => game.Count( m => m.StartsWith( "UserMessage: " ) && m.Contains( " reached level " ) ) > done );
	}

	[Fact]
	public void AnAllianceCreatedRightAfterASilverFillIsPaidOnTheServer()
	{
		using( GameProcess server = GameProcess.Server() )
		using( GameProcess game = Town( server, "Founder" ) )
		{
			// an alliance takes an embassy and 40,000 silver, which the high command and two silver storages hold at level 3;
			// crystals (with First Steps' reward) buy what is short and finish the upgrades
			Tap( game, l => l.EndsWith( "[icon_achievements]" ) );
			game.WaitForScreen( l => l.EndsWith( "\"First Steps\"" ) );
			game.ClickLine( game.Screen().SkipWhile( l => !l.EndsWith( "\"First Steps\"" ) ).First( l => l.StartsWith( "button_background " ) ) );
			Tap( game, l => l.EndsWith( "[icon_close]" ) );
			BattleTests.Build( server, game, "Embassy", "embassy", -1.5f, -1.33f );
			BattleTests.Build( server, game, "Silver Storage", "storageSilver", 1.5f, -1.33f );
			BattleTests.Build( server, game, "Silver Storage", "storageSilver", 1.5f, 1f );
			foreach( string sprite in new[] { "highCommand_L_1", "highCommand_L_2", "storageSilver_L_1", "storageSilver_L_1", "storageSilver_L_2", "storageSilver_L_2" } )
			{
				Upgrade( game, sprite );
			}

			// the fill still waits in the town's command queue when the alliance is created
			TownBuildTests.OpenMarketPage( game, "icon_resources" );
			game.Click( l => l.Contains( "[icon_silver_fill_100pc]" ) );
			game.Click( l => l.Contains( "[icon_close]" ) );
			game.Click( l => BattleTests.Sprite( l, "embassy_L_1" ) );
			game.Click( l => Text( l, "lowerText", "Alliance" ) );
			game.Send( "type Wolves" );
			game.Click( l => l.StartsWith( "createButton " ) );
			game.WaitForScreen( l => Text( l, "gameWindowTitle", "Wolves" ) );
		}
	}

	// ---- rules ----

	[Fact]
	public void CreatingAnAllianceCostsTheEmbassysSilverAndANewTownCannotPay()
	{
		DEGameState world = DEDefaultGameState.Create();
		DEObject_Embassy embassy = DEObjectFactory.Create<DEObject_Embassy>( "embassy" );
		world.AddObject( embassy );
		int silver;
		int storage;
		world.CalcTotalCurrency( DECurrencyType.Currency0, out silver, out storage );
		Assert.True( silver < DEObject_Embassy.requiredCurrency );
		Assert.False( embassy.DeductCurrencyForGroupCreation() );
		world.CalcTotalCurrency( DECurrencyType.Currency0, out int after, out storage );
		Assert.Equal( silver, after );
	}

	[Fact]
	public void JoiningAGroupSetsTheStatusItWasGivenAndLeavingResetsIt()
	{
		DEGameState world = DEDefaultGameState.Create();
		DEObjectData join = new DEObjectData();
		join.SetString( "id", "join_group" );
		join.SetInt( "groupId", 3 );
		join.SetString( "groupName", "Wolves" );
		join.SetInt( "groupStatus", (int)PlayerSummary.GroupStatus.Leader );
		Assert.True( world.ProcessMessage( join ) );
		Assert.Equal( PlayerSummary.GroupStatus.Leader, world.groupStatus );

		DEObjectData leave = new DEObjectData();
		leave.SetString( "id", "join_group" );
		leave.SetInt( "groupId", -1 );
		Assert.True( world.ProcessMessage( leave ) );
		Assert.Equal( -1, world.groupId );
		Assert.Equal( PlayerSummary.GroupStatus.Member, world.groupStatus );
	}
}
