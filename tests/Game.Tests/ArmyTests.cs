using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The army (issue 6): train units, research their levels, house ranged units, builders. Each job run in the player against
// the server stand-in, from a new player who builds what the job needs from the market; then the rules they rest on.
public class ArmyTests
{
	public ArmyTests()
	{
		Middleware.InitSpreadsheetSystem();
		Priralin.UIText.Init( Priralin.Spreadsheet.FromResourceName( "Spreadsheets/Text/GameText" ), () => "en" );
	}

	// ---- in the player ----

	static GameProcess Town()
	{
		GameProcess game = GameProcess.Game( GameProcess.NewDataDir() );
		game.EnterName( "Armyman" );
		game.WaitForScreen( l => l.StartsWith( "icon " ) && l.EndsWith( "[icon_shop]" ) );
		return game;
	}

	static bool Text( string line, string id, string text )
	{
		return line.StartsWith( id + " " ) && line.EndsWith( "\"" + text + "\"" );
	}

	// The centre of a control line.
	static Vector2 Centre( string line )
	{
		float[] r = GameProcess.Control( line );
		return new Vector2( r[ 0 ] + r[ 2 ] / 2, r[ 1 ] + r[ 3 ] / 2 );
	}

	// Buys the structure in the market, drags it from the screen centre by (tilesX, tilesY) of its own sprite, and starts building it.
	internal static void Place( GameProcess game, string name, string objectTypeId, float tilesX, float tilesY )
	{
		game.Click( l => l.StartsWith( "icon " ) && l.EndsWith( "[icon_shop]" ) );
		game.Click( l => Text( l, "lowerText", "Structures" ) );
		game.Click( l => l.StartsWith( "lowerText " ) && l.EndsWith( "\"" + name ) );
		game.WaitForScreen( l => Text( l, "structureName", name ) );
		string[] screen = game.Screen();
		while( screen.Any( l => l.StartsWith( "game_window " ) ) )
		{
			screen = game.Screen();
		}
		string sprite = screen.Last( l => l.StartsWith( "sprite " ) && l.EndsWith( "[" + objectTypeId + "_L_1]" ) );
		Vector2 from = Centre( sprite );
		float[] r = GameProcess.Control( sprite );
		game.Send( string.Format( System.Globalization.CultureInfo.InvariantCulture, "drag {0} {1} {2} {3} 10", from.x, from.y, from.x + tilesX * r[ 2 ], from.y + tilesY * r[ 3 ] ) );
		game.Send( "wait 20" );
		game.Click( l => Text( l, "lowerText", "Build" ) );
	}

	static void Build( GameProcess game, string name, string objectTypeId, float tilesX, float tilesY )
	{
		int built = game.Count( l => l == "UserMessage: " + name + " is built!" );
		Place( game, name, objectTypeId, tilesX, tilesY );
		game.WaitFor( l => game.Count( m => m == "UserMessage: " + name + " is built!" ) > built, 90 );
	}

	// Selects a built structure by its sprite and waits for its options panel.
	static void Select( GameProcess game, string name, string objectTypeId )
	{
		game.Click( l => l.StartsWith( "sprite " ) && l.EndsWith( "[" + objectTypeId + "_L_1]" ) );
		game.WaitForScreen( l => Text( l, "structureName", name + " (Level 1)" ) );
	}

	// Dumps until a printed line of the dump (labels of several lines print one line each) matches; returns the dump.
	static string[] WaitForDump( GameProcess game, Func<string, bool> match )
	{
		System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		while( true )
		{
			game.Screen();
			string[] all = game.Printed();
			int end = Array.FindLastIndex( all, l => l == "end of screen" );
			int start = Array.FindLastIndex( all, end - 1, l => l == "end of screen" ) + 1;
			string[] dump = all.Skip( start ).Take( end - start ).ToArray();
			if( dump.Any( match ) || clock.Elapsed.TotalSeconds > 60 )
			{
				Assert.Contains( dump, l => match( l ) );
				return dump;
			}
		}
	}

	static string Crystals( GameProcess game )
	{
		System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		string[] screen;
		do
		{
			screen = game.Screen();
		}
		while( !screen.Any( l => l.StartsWith( "premiumCurrencyButton " ) ) && clock.Elapsed.TotalSeconds < 60 );
		int button = Array.FindIndex( screen, l => l.StartsWith( "premiumCurrencyButton " ) );
		return screen.Skip( button ).First( l => l.StartsWith( "text " ) ).Split( '"' )[ 1 ];
	}

	static string Command( GameProcess server, string id )
	{
		return server.WaitFor( l => l.StartsWith( "GameServer: command " + id + " world" ) );
	}

	[Fact]
	public void TrainingInACampFillsTheQueueAndFinishesNowForCrystals()
	{
		using( GameProcess server = GameProcess.Server() )
		using( GameProcess game = Town() )
		{
			Build( game, "Training Camp", "trainingCamp", 1.5f, 1f );
			Build( game, "Barracks", "barracks", 1.5f, -1.33f );
			Select( game, "Training Camp", "trainingCamp" );
			game.Click( l => Text( l, "lowerText", "Train" ) );

			// one button per unit type at the workshop's level (no workshop: level 1), with its cost; the queue is empty
			game.WaitForScreen( l => Text( l, "gameWindowTitle", "Train units" ) );
			game.WaitForScreen( l => Text( l, "mediumText", "0/10" ) );
			Assert.Equal( 8, WaitForDump( game, l => l == "Level 1\"" ).Count( l => l == "Level 1\"" ) );
			for( int i = 1; i <= 5; i++ )
			{
				game.Click( l => l.StartsWith( "lowerText " ) && l.EndsWith( "\"Soldier" ) );
				game.WaitForScreen( l => Text( l, "mediumText", i + "/10" ) );
			}
			server.WaitFor( l => server.Count( m => m.StartsWith( "GameServer: command train world" ) ) == 5 );

			// the options panel offers to finish the queue (25 s) for crystals: the units are made at once
			game.Click( l => l.StartsWith( "icon " ) && l.EndsWith( "[icon_close]" ) );
			game.Click( l => Text( l, "lowerText", "Finish Training" ) );
			game.Click( l => Text( l, "lowerText", "Train" ) );
			game.WaitForScreen( l => Text( l, "mediumText", "0/10" ), 10 );
			Command( server, "finishTrainingNow" );
			Assert.DoesNotContain( server.Printed(), l => l.Contains( "some commands failed" ) );
			game.Click( l => l.StartsWith( "icon " ) && l.EndsWith( "[icon_close]" ) );
			System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
			while( Crystals( game ) == "500" && clock.Elapsed.TotalSeconds < 30 )
			{
			}
			Assert.NotEqual( "500", Crystals( game ) );
		}
	}

	[Fact]
	public void ResearchInTheWorkshopRunsOnTimeAndFinishesNowForCrystals()
	{
		using( GameProcess server = GameProcess.Server() )
		using( GameProcess game = Town() )
		{
			Build( game, "Workshop", "workshop", 1.5f, 1f );
			Select( game, "Workshop", "workshop" );
			game.Click( l => Text( l, "lowerText", "Research" ) );
			game.WaitForScreen( l => Text( l, "gameWindowTitle", "R&D" ) );
			game.Click( l => l.StartsWith( "lowerText " ) && l.EndsWith( "\"Soldier" ) );
			game.WaitForScreen( l => Text( l, "popup_title", "Upgrade Soldier to level 2" ) );
			game.Click( l => l.StartsWith( "upgrade_button " ) );
			Command( server, "researchTech" );

			// the running research and its time left
			Select( game, "Workshop", "workshop" );
			game.Click( l => Text( l, "lowerText", "Research" ) );
			game.WaitForScreen( l => l.StartsWith( "mediumText " ) && l.EndsWith( "\"Research in progress" ) );
			WaitForDump( game, l => l == "Soldier level 2" );
			WaitForDump( game, l => l.StartsWith( "Time left: " ) );
			game.Click( l => l.StartsWith( "icon " ) && l.EndsWith( "[icon_close]" ) );

			// finish now: the soldier's next research is level 3, which needs workshop level 2
			game.Click( l => Text( l, "lowerText", "Finish" ) );
			Command( server, "finishResearch" );
			game.WaitFor( l => l == "UserMessage: Research complete" );
			game.WaitForScreen( l => Text( l, "lowerText", "Research" ) );
			game.Click( l => Text( l, "lowerText", "Research" ) );
			game.WaitForScreen( l => Text( l, "gameWindowTitle", "R&D" ) );
			WaitForDump( game, l => l == "Level 3\"" );
			game.WaitForScreen( l => l.EndsWith( "\"Workshop level 2 required\"" ) );
			Assert.DoesNotContain( server.Printed(), l => l.Contains( "some commands failed" ) );
		}
	}

	[Fact]
	public void ABunkerTakesRangedUnitsAndGivesThemBack()
	{
		using( GameProcess server = GameProcess.Server() )
		using( GameProcess game = Town() )
		{
			Build( game, "Training Camp", "trainingCamp", 1.5f, 1f );
			Build( game, "Barracks", "barracks", 1.5f, -1.33f );
			Build( game, "Bunker", "bunker", -1.5f, -1.33f );
			Select( game, "Training Camp", "trainingCamp" );
			game.Click( l => Text( l, "lowerText", "Train" ) );
			game.Click( l => l.StartsWith( "lowerText " ) && l.EndsWith( "\"Soldier" ) );
			game.WaitForScreen( l => Text( l, "mediumText", "1/10" ) );
			game.Click( l => l.StartsWith( "lowerText " ) && l.EndsWith( "\"Warrior" ) );
			game.WaitForScreen( l => Text( l, "mediumText", "2/10" ) );
			game.Click( l => l.StartsWith( "icon " ) && l.EndsWith( "[icon_close]" ) );
			game.Click( l => Text( l, "lowerText", "Finish Training" ) );
			Command( server, "finishTrainingNow" );

			// the bunker's panel lists the units in the barracks; the soldier goes in, the warrior (melee) is refused
			Select( game, "Bunker", "bunker" );
			game.Click( l => Text( l, "lowerText", "Populate" ) );
			game.WaitForScreen( l => l.StartsWith( "unit_selection_panel " ) );
			game.Click( l => l.StartsWith( "sprite " ) && l.EndsWith( "[icon_soldier]" ) );
			Command( server, "populate" );
			game.Click( l => l.StartsWith( "sprite " ) && l.EndsWith( "[icon_warrior]" ) );
			game.WaitFor( l => l == "UserMessage: Ranged attack unit required" );
			Assert.Equal( 1, server.Count( l => l.StartsWith( "GameServer: command populate world" ) ) );

			// back to the barracks: a tap on the ground below the hutch closes the panel, then the bunker's options
			string hutch = game.WaitForScreen( l => l.StartsWith( "sprite " ) && l.EndsWith( "[hutch_L_1]" ) );
			game.Send( string.Format( System.Globalization.CultureInfo.InvariantCulture, "click {0} {1}", Centre( hutch ).x, Centre( hutch ).y + 1.4f * GameProcess.Control( hutch )[ 3 ] ) );
			game.Send( "wait 20" );
			Select( game, "Bunker", "bunker" );
			game.Click( l => Text( l, "lowerText", "Disperse" ) );
			Command( server, "empty" );
			Assert.DoesNotContain( server.Printed(), l => l.Contains( "some commands failed" ) );
		}
	}

	[Fact]
	public void ABuilderWalksFromTheHutchAndOneHutchBuildsOneAtATime()
	{
		using( GameProcess server = GameProcess.Server() )
		using( GameProcess game = Town() )
		{
			Place( game, "Training Camp", "trainingCamp", 1.5f, 1f );
			Command( server, "create" );
			Vector2 camp = Centre( game.WaitForScreen( l => l.StartsWith( "sprite " ) && l.EndsWith( "[trainingCamp_L_0]" ) ) );

			// the builder leaves the hutch and comes nearer to the camp
			Vector2 first = Centre( game.WaitForScreen( l => l.StartsWith( "spriteAnimTemplate " ) ) );
			game.WaitForScreen( l => l.StartsWith( "spriteAnimTemplate " ) && ( Centre( l ) - camp ).magnitude < ( first - camp ).magnitude - 20 );

			// the one hutch is busy: a second structure is refused until the camp is built
			Place( game, "Barracks", "barracks", 1.5f, -1.33f );
			game.WaitFor( l => l == "UserMessage: Not enough builders" );
			game.WaitFor( l => l == "UserMessage: Training Camp is built!", 60 );
			Assert.Equal( 1, server.Count( l => l.StartsWith( "GameServer: command create world" ) ) );
		}
	}

	// ---- the rules ----

	static DEGameState NewTown( DateTime time )
	{
		DEGameState world = DEGameState.FromData( DEDefaultGameState.Create().ToData() );
		world.forceTime = true;
		world.forcedTime = time;
		world.DepositCurrency( DECurrencyType.LifeForce, 4000 );
		world.Update();
		return world;
	}

	// a structure finished at level 1 at (x, y)
	static T Add<T>( DEGameState world, string objectTypeId, float x, float y ) where T : DEObject_Structure
	{
		DEObjectData create = new DEObjectData();
		create.SetString( "id", "create" );
		create.SetString( "objectTypeId", objectTypeId );
		create.SetVector2( "pos", new Vector2( x, y ) );
		Assert.True( world.ProcessMessage( create ) );
		world.Update();
		T structure = world.GetObjectsAtPosition<T>( new Vector2( x + 0.5f, y + 0.5f ) ).Single();
		world.forcedTime = world.forcedTime.Add( structure.GetUpgradeTime( 1 ) );
		world.Update();
		Assert.Equal( 1, structure.level );
		return structure;
	}

	static DEObject_Unit Unit( string objectTypeId )
	{
		DEObject_Unit unit = DEObjectFactory.Create<DEObject_Unit>( objectTypeId );
		unit.level = 1;
		return unit;
	}

	static bool Send( DEGameState world, string id, DEObject_Structure structure, string objectTypeId = null )
	{
		DEObjectData message = new DEObjectData();
		message.SetString( "id", id );
		message.SetInt( "objectId", structure.id );
		if( objectTypeId != null )
		{
			message.SetString( "objectTypeId", objectTypeId );
		}
		return world.ProcessMessage( message );
	}

	[Fact]
	public void TheQueueTrainsOneUnitAfterAnotherAndAFullBarracksHoldsIt()
	{
		DEGameState world = NewTown( new DateTime( 2026, 1, 1 ) );
		DEObject_TrainingCamp camp = Add<DEObject_TrainingCamp>( world, "trainingCamp", 10, 10 );
		DEObject_Barracks barracks = Add<DEObject_Barracks>( world, "barracks", 15, 10 );

		// 10 places in the camp: the eleventh soldier is refused
		for( int i = 0; i < 10; i++ )
		{
			Assert.True( Send( world, "train", camp, "soldier" ) );
		}
		Assert.False( Send( world, "train", camp, "soldier" ) );
		Assert.Equal( 10, camp.capacityUsed );

		// 5 s a soldier: after 12 s two are in the barracks
		world.forcedTime = world.forcedTime.AddSeconds( 12 );
		world.Update();
		Assert.Equal( 2, barracks.usedHousingSpace );
		Assert.Equal( 18, world.housingSpaceAvailable );
		Assert.Equal( 8, camp.capacityUsed );
		Assert.Equal( TimeSpan.FromSeconds( 3 ), camp.timeLeftNextItem );

		// the barracks holds 20: fill it to 19, then one more unit is made and the rest wait however long it takes
		for( int i = 0; i < 17; i++ )
		{
			barracks.HouseUnit( Unit( "soldier" ) );
		}
		world.forcedTime = world.forcedTime.AddHours( 1 );
		world.Update();
		Assert.Equal( 20, barracks.usedHousingSpace );
		Assert.Equal( 7, camp.capacityUsed );
		Assert.False( camp.IsTrainingComplete() );

		// no room: finishing now costs nothing (no button) and is refused, the crystals kept
		int runes = world.runes;
		Assert.Equal( 0, camp.CalcRunesToFinishTrainingNow() );
		Assert.False( Send( world, "finishTrainingNow", camp ) );
		Assert.Equal( runes, world.runes );
	}

	[Fact]
	public void TheQueuesTimeLeftCountsFromTheFirstUnitsStart()
	{
		DEGameState world = NewTown( new DateTime( 2026, 1, 1 ) );
		TrainingQueue queue = new TrainingQueue();
		for( int i = 0; i < 2; i++ )
		{
			TrainingQueueItem item = new TrainingQueueItem();
			item.objectTypeId = "soldier";
			item.level = 1;
			item.dateTimeStarted = world.now.AddSeconds( -2 );
			queue.Add( item );
		}

		// 5 s a soldier, the first 2 s along
		Assert.Equal( TimeSpan.FromSeconds( 8 ), queue.CalcTimeLeftForAllQueuedUnits( world ) );
	}

	[Fact]
	public void ResearchNeedsTheWorkshopLevelAndTrainsUnitsAtTheResearchedLevel()
	{
		DEGameState world = NewTown( new DateTime( 2026, 1, 1 ) );
		DEObject_Workshop workshop = Add<DEObject_Workshop>( world, "workshop", 10, 10 );
		DEObject_TrainingCamp camp = Add<DEObject_TrainingCamp>( world, "trainingCamp", 15, 10 );
		Add<DEObject_Barracks>( world, "barracks", 20, 10 );

		// level 2 for 500 life force, one research at a time, a minute long
		Assert.True( Send( world, "researchTech", workshop, "soldier" ) );
		Assert.False( Send( world, "researchTech", workshop, "warrior" ) );
		Assert.Equal( TimeSpan.FromMinutes( 1 ), workshop.researchTimeLeft );
		world.forcedTime = world.forcedTime.AddSeconds( 59 );
		world.Update();
		Assert.True( workshop.researching );
		world.forcedTime = world.forcedTime.AddSeconds( 1 );
		world.Update();
		Assert.False( workshop.researching );
		Assert.Equal( 2, workshop.GetCurrentTechLevelForObjectType( "soldier" ) );

		// level 3 needs workshop level 2
		Assert.Equal( 2, workshop.GetRequiredWorkshopLevelForNextResearch( "soldier" ) );
		Assert.False( Send( world, "researchTech", workshop, "soldier" ) );

		// a soldier trained now comes at level 2
		Assert.True( Send( world, "train", camp, "soldier" ) );
		world.forcedTime = world.forcedTime.AddMinutes( 1 );
		world.Update();
		Assert.Equal( 2, world.ListAvailableUnits( false ).Single().level );
	}

	[Fact]
	public void ABunkerHousesRangedUnitsWhileItHasSpace()
	{
		DEGameState world = NewTown( new DateTime( 2026, 1, 1 ) );
		DEObject_Barracks barracks = Add<DEObject_Barracks>( world, "barracks", 10, 10 );
		DEObject_Bunker bunker = Add<DEObject_Bunker>( world, "bunker", 15, 10 );
		for( int i = 0; i < 11; i++ )
		{
			barracks.HouseUnit( Unit( "soldier" ) );
		}
		barracks.HouseUnit( Unit( "warrior" ) );
		world.Update();

		DEObjectData populate = new DEObjectData();
		populate.SetString( "id", "populate" );
		populate.SetInt( "objectId", bunker.id );
		UnitDescriptor soldier = new UnitDescriptor();
		soldier.objectTypeId = "soldier";
		soldier.level = 1;
		populate.SetData( "unitDescriptor", soldier.ToData() );
		UnitDescriptor warrior = new UnitDescriptor();
		warrior.objectTypeId = "warrior";
		warrior.level = 1;
		DEObjectData populateWarrior = new DEObjectData();
		populateWarrior.SetString( "id", "populate" );
		populateWarrior.SetInt( "objectId", bunker.id );
		populateWarrior.SetData( "unitDescriptor", warrior.ToData() );

		// the melee warrior is refused; ten soldiers fill the bunker's 10 places, the eleventh is refused
		Assert.False( world.ProcessMessage( populateWarrior ) );
		for( int i = 0; i < 10; i++ )
		{
			Assert.True( world.ProcessMessage( populate ) );
		}
		Assert.False( world.ProcessMessage( populate ) );
		Assert.Equal( 10, bunker.usedHousingSpace );
		Assert.Equal( 2, barracks.usedHousingSpace );

		// empty sends one back to the barracks
		Assert.True( Send( world, "empty", bunker ) );
		Assert.Equal( 9, bunker.usedHousingSpace );
		Assert.Equal( 3, barracks.usedHousingSpace );
	}
}
