using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Building and upgrading in the home town (issue 5, jobs 3 and 4): the rules of the town's commands, then each job run in the player.
public class TownBuildTests
{
	public TownBuildTests()
	{
		Middleware.InitSpreadsheetSystem();
		Priralin.UIText.Init( Priralin.Spreadsheet.FromResourceName( "Spreadsheets/Text/GameText" ), () => "en" );
	}

	// the command is refused, and the player told why
	static void Refused( DEGameState world, DEObjectData message, string textId, params object[] args )
	{
		while( UserMessages.GetNext() != null )
		{
		}
		Assert.False( world.ProcessMessage( message ) );
		Assert.Equal( Priralin.UIText.Get( textId, args ), UserMessages.GetNext() );
	}

	// a new player's town at a fixed time
	static DEGameState NewTown( DateTime time )
	{
		DEGameState world = DEGameState.FromData( DEDefaultGameState.Create().ToData() );
		world.forceTime = true;
		world.forcedTime = time;
		world.Update();
		return world;
	}

	static DEObjectData Create( string objectTypeId, float x, float y )
	{
		DEObjectData message = new DEObjectData();
		message.SetString( "id", "create" );
		message.SetString( "objectTypeId", objectTypeId );
		message.SetVector2( "pos", new Vector2( x, y ) );
		return message;
	}

	static DEObjectData Command( string id, DEObject_Structure structure )
	{
		DEObjectData message = new DEObjectData();
		message.SetString( "id", id );
		message.SetInt( "objectId", structure.id );
		return message;
	}

	static int Silver( DEGameState world )
	{
		int stored, storage;
		world.CalcTotalCurrency( DECurrencyType.Currency0, out stored, out storage );
		return stored;
	}

	[Fact]
	public void CreatePlacesOnFreeBuildableGroundUpToTheHighCommandsCount()
	{
		DEGameState world = NewTown( new DateTime( 2026, 1, 1 ) );
		DEObject_HighCommand hq = world.RetrieveFirst<DEObject_HighCommand>();

		// on the high command, or off the buildable map: refused, nothing paid
		Refused( world, Create( "hutch", hq.position2D.x, hq.position2D.y ), "cannot_create_obstructed" );
		Refused( world, Create( "hutch", 0.5f, 0.5f ), "out_of_bounds" );
		Assert.Equal( 1000, Silver( world ) );

		// a second hutch is allowed at high command level 1, a third is not
		Assert.True( world.ProcessMessage( Create( "hutch", 10, 10 ) ) );
		world.Update();
		Assert.Equal( 750, Silver( world ) );
		Assert.Equal( 2, world.CountObjectsOfType<DEObject_Hutch>() );
		Refused( world, Create( "hutch", 14, 10 ), "exceeded_number_of_structures" );
		Assert.Equal( 750, Silver( world ) );
	}

	[Fact]
	public void BuildingTakesABuilderAndItsCostUntilItsTimeHasPassed()
	{
		DateTime start = new DateTime( 2026, 1, 1 );
		DEGameState world = NewTown( start );

		// a storage needs a builder (the one hutch) and life force: the second must wait for a builder
		Assert.True( world.ProcessMessage( Create( "storageSilver", 10, 10 ) ) );
		world.Update();
		DEObject_Structure storage = world.GetObjectsAtPosition<DEObject_Structure>( new Vector2( 10.5f, 10.5f ) ).Single();
		Assert.True( storage.upgrading );
		Assert.Equal( 0, storage.level );
		Refused( world, Create( "storageSilver", 14, 10 ), "not_enough_builders" );

		// walls need no builder, until silver runs out (50 a wall, 1000 to spend)
		for( int i = 0; i < 20; i++ )
		{
			Assert.True( world.ProcessMessage( Create( "wall", 5 + i, 20 ) ) );
		}
		Assert.Equal( 0, Silver( world ) );
		Refused( world, Create( "wall", 5, 21 ), "cannot_afford_structure_silver", 50 );

		// the building time passes: the storage stands at level 1 and the builder is free again
		world.forcedTime = start.Add( storage.GetUpgradeTime( 1 ) );
		world.Update();
		Assert.False( storage.upgrading );
		Assert.Equal( 1, storage.level );
		Assert.True( world.ProcessMessage( Create( "storageSilver", 14, 10 ) ) );
	}

	[Fact]
	public void UpgradeIsLimitedByTheHighCommandAndFinishesNowForCrystals()
	{
		DEGameState world = NewTown( new DateTime( 2026, 1, 1 ) );
		DEObject_HighCommand hq = world.RetrieveFirst<DEObject_HighCommand>();
		DEObject_Hutch hutch = world.RetrieveFirst<DEObject_Hutch>();

		// at high command level 1 a hutch may not pass level 1; the high command costs 2000 silver for level 2
		Refused( world, Command( "upgrade", hutch ), "high_command_upgrade_required" );
		Refused( world, Command( "upgrade", hq ), "cannot_afford_structure_silver", 2000 );
		world.DepositCurrency( DECurrencyType.Currency0, 1000 );
		Assert.True( world.ProcessMessage( Command( "upgrade", hq ) ) );
		Assert.Equal( 0, Silver( world ) );
		Assert.True( hq.upgrading );

		// finished now: the crystals its time left is worth
		int crystals = hq.ComputeRunesForFinishingUpgradeNow();
		Assert.True( crystals > 0 );
		Assert.True( world.ProcessMessage( Command( "finishUpgrade", hq ) ) );
		Assert.Equal( 500 - crystals, world.runes );
		Assert.Equal( 2, hq.level );
		Assert.False( hq.upgrading );

		// finished already: a second finish (say, sent as the time ran out) takes no crystals
		Assert.False( world.ProcessMessage( Command( "finishUpgrade", hq ) ) );
		Assert.Equal( 500 - crystals, world.runes );
	}

	// ---- in the player, against the server stand-in

	static bool Is( string line, string id, string text )
	{
		return line.StartsWith( id + " " ) && line.Contains( "\"" + text );
	}

	static int Edits( GameProcess server )
	{
		return server.Count( l => l.StartsWith( "GameServer: POST edit_action " ) && l.EndsWith( "-> ok" ) );
	}

	// clicks a structure of the map where it stands (its control's corner is its position)
	static void ClickStructure( GameProcess game, string objectTypeId )
	{
		float[] r = GameProcess.Control( game.WaitForScreen( l => l.StartsWith( objectTypeId + " " ) ) );
		game.Send( string.Format( System.Globalization.CultureInfo.InvariantCulture, "click {0} {1}", r[ 0 ], r[ 1 ] ) );
		game.Send( "wait 20" );
	}

	internal static void OpenMarketPage( GameProcess game, string icon )
	{
		game.Click( l => Is( l, "lowerText", "Market" ) );
		game.Click( l => l.Contains( "[" + icon + "]" ) );
	}

	// the second line of a shop button's lower text (a dump prints it on a line of its own): the count ("1/2"), or why none is sold
	static string ShopButtonCount( GameProcess game, string name )
	{
		game.WaitForScreen( l => Is( l, "lowerText", name ) );
		string[] printed = game.Printed();
		int at = Array.FindLastIndex( printed, l => Is( l, "lowerText", name ) );
		return printed[ at + 1 ].TrimEnd( '"' );
	}

	// the last control of a shop button before its name that matches: its cost, its "i"
	static string ShopButtonPart( GameProcess game, string name, Func<string, bool> part )
	{
		string[] screen = game.Screen();
		return screen.Take( Array.FindIndex( screen, l => Is( l, "lowerText", name ) ) ).Last( part );
	}

	// the cost a shop button shows over the name
	static string ShopButtonCost( GameProcess game, string name )
	{
		string cost = ShopButtonPart( game, name, l => l.StartsWith( "upperText " ) );
		return cost.Substring( cost.IndexOf( '"' ) ).Trim( '"' );
	}

	// the structure being placed (the last of its type drawn) is dragged from the screen's centre onto free ground, then built
	static void PlaceAndBuild( GameProcess game, string objectTypeId, int dx, int dy )
	{
		game.WaitForScreen( l => l.StartsWith( objectTypeId + " " ) );
		float[] r = GameProcess.Control( game.Screen().Last( l => l.StartsWith( objectTypeId + " " ) ) );
		game.Send( string.Format( System.Globalization.CultureInfo.InvariantCulture, "drag {0} {1} {2} {3} 20", r[ 0 ], r[ 1 ], r[ 0 ] + dx, r[ 1 ] + dy ) );
		game.Send( "wait 20" );
		game.Click( l => l.Contains( "[icon_build]" ) );
	}

	[Fact]
	public void ShopBuildsAHutchUpToItsCountAndWallsInARowWhichCompleteByTheServersClock()
	{
		string dir = GameProcess.NewDataDir();
		using( GameProcess server = GameProcess.Server() )
		{
			using( GameProcess game = GameProcess.Game( dir ) )
			{
				game.EnterName( "Mason" );
				OpenMarketPage( game, "icon_structures" );
				Assert.Equal( "250", ShopButtonCost( game, "Builder's Hutch" ) );
				Assert.Equal( "1/2", ShopButtonCount( game, "Builder's Hutch" ) );
				Assert.Equal( "50", ShopButtonCost( game, "Wall" ) );

				// the "i" at a button's corner (this one in the second row) tells of its structure, over the market
				game.ClickLine( ShopButtonPart( game, "Guard Tower", l => l.EndsWith( "[icon_info]" ) ) );
				game.WaitForScreen( l => Is( l, "popup_title", "Guard Tower" ) );
				game.ClickLine( game.Screen().Last( l => l.Contains( "[icon_close]" ) ) );
				game.Click( l => Is( l, "lowerText", "Builder's Hutch" ) );
				game.WaitForScreen( l => Is( l, "structureName", "Builder's Hutch" ) );
				int edits = Edits( server );
				PlaceAndBuild( game, "hutch", 192, 96 );
				server.WaitFor( l => Edits( server ) > edits );

				// the second hutch is the last one the high command allows: its button says so and no longer buys
				OpenMarketPage( game, "icon_structures" );
				Assert.Equal( "High Command level 2 required.", ShopButtonCount( game, "Builder's Hutch" ) );
				game.Click( l => Is( l, "lowerText", "Builder's Hutch" ) );
				game.Send( "wait 30" );
				Assert.DoesNotContain( game.Screen(), l => l.StartsWith( "structureName " ) );

				// a wall, and the next one offered beside it
				game.Click( l => Is( l, "lowerText", "Wall" ) );
				PlaceAndBuild( game, "wall", -96, 144 );
				game.WaitForScreen( l => Is( l, "structureName", "Wall" ) );
				game.Click( l => l.Contains( "[icon_build]" ) );
				game.WaitForScreen( l => Is( l, "structureName", "Wall" ) );
				edits = Edits( server );
				game.Click( l => l.Contains( "[icon_close]" ) );
				server.WaitFor( l => Edits( server ) > edits );
				game.Send( "quit" );
				Assert.True( game.WaitForExit() );
			}
			server.Send( "advance 01:00:00" );
			using( GameProcess game = GameProcess.Game( dir ) )
			{
				game.WaitForScreen( l => Is( l, "playerName", "Mason" ) );
				string[] town = game.Screen();
				Assert.Equal( 2, town.Count( l => l.Contains( "[hutch_L_1]" ) ) );
				Assert.Equal( 2, town.Count( l => l.Contains( "[wall_" ) && l.Contains( "L_1]" ) ) );
				Assert.Contains( town, l => Is( l, "value", "650" ) );
			}
			Assert.Equal( 0, server.Count( l => l.Contains( "failed" ) ) );
		}
	}

	[Fact]
	public void UpgradeStopsAtTheHighCommandsLevelFinishesNowAndUpgradesAllSelectedWalls()
	{
		using( GameProcess server = GameProcess.Server() )
		using( GameProcess game = GameProcess.Game( GameProcess.NewDataDir() ) )
		{
			game.EnterName( "Ward" );
			OpenMarketPage( game, "icon_resources" );
			game.Click( l => l.Contains( "[icon_silver_fill_100pc]" ) );
			game.Click( l => l.Contains( "[icon_close]" ) );
			game.WaitForScreen( l => Is( l, "value", "5,000" ) );

			// the hutch may not pass the high command's level
			ClickStructure( game, "hutch" );
			game.Click( l => l.Contains( "[icon_upgrade]" ) );
			game.WaitForScreen( l => Is( l, "text", "Requires high command upgrade" ) );
			Assert.DoesNotContain( game.Screen(), l => l.StartsWith( "upgrade_button " ) );
			game.Click( l => l.Contains( "[icon_close]" ) );

			// the high command upgrades, and finishes now for a crystal
			ClickStructure( game, "highCommand" );
			game.Click( l => l.Contains( "[icon_upgrade]" ) );
			game.Click( l => l.StartsWith( "upgrade_button " ) );
			game.WaitForScreen( l => l.Contains( "[scaffold" ) );
			int edits = Edits( server );
			ClickStructure( game, "highCommand" );
			game.Click( l => l.Contains( "[icon_finish]" ) );
			game.WaitForScreen( l => l.Contains( "[highCommand_L_2]" ) );
			server.WaitFor( l => Edits( server ) > edits );

			// two walls, then both selected and upgraded: the one builder takes the first, the second is refused
			OpenMarketPage( game, "icon_structures" );
			game.Click( l => Is( l, "lowerText", "Wall" ) );
			PlaceAndBuild( game, "wall", -96, 144 );
			game.WaitForScreen( l => Is( l, "structureName", "Wall" ) );
			game.Click( l => l.Contains( "[icon_build]" ) );
			game.WaitForScreen( l => Is( l, "structureName", "Wall" ) );
			game.Click( l => l.Contains( "[icon_close]" ) );
			game.WaitFor( l => game.Count( m => m == "UserMessage: Wall is built!" ) == 2 );
			ClickStructure( game, "wall" );
			game.Click( l => l.Contains( "[icon_multipleselect_" ) );
			game.Click( l => Is( l, "lowerText", "Upgrade all" ) );
			game.Click( l => l.StartsWith( "confirm_button " ) );
			game.WaitFor( l => l == "UserMessage: Not enough builders" );
			edits = Edits( server );
			server.WaitFor( l => Edits( server ) > edits );
			Assert.Equal( 0, server.Count( l => l.Contains( "failed" ) ) );
		}
	}
}
