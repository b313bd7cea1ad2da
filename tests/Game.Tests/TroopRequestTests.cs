using System;
using System.Linq;
using Xunit;

// Troop requests (issue 8 job 3): a member asks for troops from the embassy, another donates from the request in the group chat,
// and the requester's embassy houses them. Alice (world 1) leads the alliance; Bob (world 2) has soldiers; each has an embassy.
public class TroopRequestTests
{
	public TroopRequestTests()
	{
		Middleware.InitSpreadsheetSystem();
		Priralin.UIText.Init( Priralin.Spreadsheet.FromResourceName( "Spreadsheets/Text/GameText" ), () => "en" );
	}

	// ---- in the player ----

	[Fact]
	public void ARequestFromTheEmbassyIsDonatedToInChatAndTheTroopsAreHousedThere()
	{
		using( GameProcess server = GameProcess.Server() )
		using( GameProcess alice = SocialTests.Town( server, "Alice" ) )
		{
			server.Send( "group 1 Wolves" );
			SocialTests.WaitForGroup( server, alice, 1, "Wolves" );
			BattleTests.Build( server, alice, "Embassy", "embassy", 1.5f, -1.33f );
			using GameProcess bob = SocialTests.Town( server, "Bob" );
			BattleTests.Army( server, bob, 2 );
			BattleTests.Build( server, bob, "Embassy", "embassy", -1.5f, -1.33f );
			SocialTests.JoinTheLeadersAlliance( server, alice, "Alice", bob, "Wolves" );

			// Alice asks from her embassy: the first request is free and reaches the group chat
			SocialTests.Tap( alice, l => BattleTests.Sprite( l, "embassy_L_1" ) );
			SocialTests.Tap( alice, l => SocialTests.Text( l, "lowerText", "Request troops" ) );
			SocialTests.Tap( alice, l => l.StartsWith( "text " ) && l.EndsWith( "\"Okay!\"" ) );
			server.WaitFor( l => l == "GameServer: command request_troops world 1" );
			server.WaitFor( l => l.StartsWith( "GameServer: troop request " ) && l.EndsWith( " of world 1 for 10" ) );

			// Bob donates a soldier from the request in his group chat
			SocialTests.OpenChat( bob );
			SocialTests.Tap( bob, l => SocialTests.Text( l, "text", "Group chat" ) );
			bob.WaitForScreen( l => SocialTests.Text( l, "message", "Please send me troops!" ) );
			SocialTests.Tap( bob, l => SocialTests.Text( l, "text", "Send troops" ) );
			bob.WaitForScreen( l => SocialTests.Text( l, "donate_text", "Select troops to send to Alice." ) );
			string[] popup = bob.Screen().SkipWhile( l => !l.StartsWith( "popup_contents_donate " ) ).ToArray();
			float[] bar = GameProcess.Control( popup.First( l => l.StartsWith( "troops " ) ) );
			Assert.True( GameProcess.Control( popup.First( l => l.StartsWith( "imageButton " ) ) )[ 1 ] >= bar[ 1 ] + bar[ 3 ] );
			SocialTests.Tap( bob, l => l.StartsWith( "soldier " ) );
			server.WaitFor( l => l == "GameServer: command dispatch_units world 2" );
			server.WaitFor( l => l == "GameServer: world message receive_troops for world 1" );
			server.WaitFor( l => l == "GameServer: world 2 has 1 units left, the embassy of world 1 houses 1" );

			// Alice receives it: her embassy houses it, and her request counts it
			alice.WaitFor( l => l == "UserMessage: Received Soldier from Bob." );
			SocialTests.OpenChat( alice );
			SocialTests.Tap( alice, l => SocialTests.Text( l, "text", "Group chat" ) );
			alice.WaitForScreen( l => SocialTests.Text( l, "troops_text", "1/10" ) );
			bob.WaitForScreen( l => SocialTests.Text( l, "troops_text", "1/10" ) );
			SocialTests.Tap( alice, l => l.StartsWith( "openCloseButton " ) );
			SocialTests.Tap( alice, l => BattleTests.Sprite( l, "embassy_L_1" ) );
			alice.WaitForScreen( l => SocialTests.Text( l, "lowerText", "Disperse" ) );

			// asked again at once it costs 2 crystals for each of the 9 free places
			string[] panel = alice.Screen();
			Assert.Contains( panel, l => SocialTests.Text( l, "upperText", "18" ) );
			SocialTests.Tap( alice, l => SocialTests.Text( l, "lowerText", "Request troops" ) );
			alice.WaitForScreen( l => l.EndsWith( "\"Request troops now for 18 crystals?\"" ) );
			SocialTests.Tap( alice, l => l.StartsWith( "text " ) && l.EndsWith( "\"Okay!\"" ) );
			alice.WaitForScreen( l => l.EndsWith( "\"Tell your alliance what you need:\"" ) );
			System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
			while( alice.Screen().Any( l => l.EndsWith( "\"Request troops now for 18 crystals?\"" ) ) )
			{
				Assert.True( clock.Elapsed.TotalSeconds < 30 );
			}
			SocialTests.Tap( alice, l => l.StartsWith( "text " ) && l.EndsWith( "\"Okay!\"" ) );
			server.WaitFor( l => l.StartsWith( "GameServer: troop request " ) && l.EndsWith( " of world 1 for 9" ) );
		}
	}

	// ---- the rule ----

	static bool Request( DEGameState world, DEObject_Embassy embassy )
	{
		DEObjectData message = new DEObjectData();
		message.SetString( "id", "request_troops" );
		message.SetInt( "objectId", embassy.id );
		message.SetString( "requestText", "troops please" );
		return world.ProcessMessage( message );
	}

	[Fact]
	public void ARequestIsFreeEveryThirtyMinutesElseTwoCrystalsAPlaceAndOnlyInAnAlliance()
	{
		DEGameState world = BattleTests.Town( 1 );
		world.forceTime = true;
		world.forcedTime = new DateTime( 2026, 1, 1 );
		DEObject_Embassy embassy = DEObjectFactory.Create<DEObject_Embassy>( "embassy" );
		embassy.SetPosition( new UnityEngine.Vector2( 30, 20 ) );
		embassy.level = 1;
		embassy.world = world;
		world.AddObject( embassy );
		world.ProcessAddAndRemoveLists();
		int crystals = world.runes;

		// outside an alliance: refused
		Assert.False( Request( world, embassy ) );
		world.groupId = 1;

		// the first is free; at once again it costs 2 crystals for each of the 10 free places
		Assert.Equal( 0, embassy.totalCostToRequestNow );
		Assert.True( Request( world, embassy ) );
		Assert.Equal( crystals, world.runes );
		Assert.Equal( 20, embassy.totalCostToRequestNow );
		Assert.True( Request( world, embassy ) );
		Assert.Equal( crystals - 20, world.runes );

		// 29 minutes on it still costs; at 30 it is free again
		world.forcedTime = world.forcedTime.AddMinutes( 29 );
		Assert.Equal( 20, embassy.totalCostToRequestNow );
		world.forcedTime = world.forcedTime.AddMinutes( 1 );
		Assert.Equal( 0, embassy.totalCostToRequestNow );
		Assert.True( Request( world, embassy ) );
		Assert.Equal( crystals - 20, world.runes );

		// without the crystals: refused
		world.DeductRunes( world.runes - 19 );
		Assert.False( Request( world, embassy ) );
		Assert.Equal( 19, world.runes );
	}
}
