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
	}
}
