/*
 * Tests that call the game's model code in this process, without game or server processes:
 * DEObjectData written to bytes and base64 and read back, ProtoBuf and DEBitConverter round trips,
 * merging of dispatch messages, the high command's marks on the navigation grid, currency in
 * storages and loot, a soldier's state changes, and ContentLoader against a local listener that
 * answers once. Most tests build the default state through ToData and FromData, as a loaded game
 * gets it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

// The game's model through its own code: data written and read back, currency, units' states.
public class GameModelTests
{
	// as Game.Start does: the object types' spreadsheets
	public GameModelTests()
	{
		// Object types read their spreadsheets, so these are set up before every test.
		Middleware.InitSpreadsheetSystem();
	}

	[Fact]
	public void ObjectDataRoundTripsThroughItsBytesAndBase64()
	{
		DEObjectData inner = new DEObjectData();
		inner.SetString( "name", "Übung \u4e16" );
		inner.SetFloat( "speed", 1.5f );
		DEObjectData data = new DEObjectData();
		data.SetInt( "count", -7 );
		// 1L << 40 does not fit in 32 bits, so this shows the long is kept whole.
		data.SetLong( "big", 1L << 40 );
		data.SetBool( "ok", true );
		data.SetVector2( "at", new UnityEngine.Vector2( 3, -4 ) );
		data.SetBytes( "raw", new byte[] { 0, 255, 9 } );
		data.SetDate( "when", new DateTime( 2026, 12, 18, 10, 30, 0 ) );
		data.SetData( "inner", inner );

		// Both routes, raw bytes and the base64 string, must give back every value, including the
		// nested data and its non-ASCII name.
		foreach( DEObjectData back in new[] { DEObjectData.FromBytes( data.ToBytes() ), DEObjectData.FromString( data.ToString() ) } )
		{
			Assert.Equal( -7, back.GetInt( "count" ) );
			Assert.Equal( 1L << 40, back.GetLong( "big" ) );
			Assert.True( back.GetBool( "ok" ) );
			Assert.Equal( new UnityEngine.Vector2( 3, -4 ), back.GetVector2( "at" ) );
			Assert.Equal( new byte[] { 0, 255, 9 }, back.GetBytes( "raw" ) );
			Assert.Equal( new DateTime( 2026, 12, 18, 10, 30, 0 ), back.GetDate( "when" ) );
			Assert.Equal( "Übung \u4e16", back.GetData( "inner" ).GetString( "name" ) );
			Assert.Equal( 1.5f, back.GetData( "inner" ).GetFloat( "speed" ) );
			// A key that was never set gives the default passed in.
			Assert.Equal( 42, back.GetInt( "missing", 42 ) );
		}
	}

	[Fact]
	public void NewsTextAndDatesRoundTripThroughTheirSerializers()
	{
		DELocalizedString text = new DELocalizedString();
		text.Set( "en", "Season two" );
		System.IO.MemoryStream stream = new System.IO.MemoryStream();
		ProtoBuf.Serializer.Serialize( stream, new DENewsItem( text, "news.png", 40 ) );
		// The stream is rewound, or Deserialize would start reading at its end.
		stream.Position = 0;
		Assert.Equal( "Season two", ProtoBuf.Serializer.Deserialize<DENewsItem>( stream ).text.Get( "en" ) );

		DateTime when = new DateTime( 2026, 12, 3, 10, 30, 0, 250, DateTimeKind.Utc );
		DateTime back = DEBitConverter.FromBytes<DateTime>( DEBitConverter.ToBytes( when ) );
		Assert.Equal( when, back );
		// The milliseconds and the UTC kind come back as well as the time.
		Assert.Equal( DateTimeKind.Utc, back.Kind );
	}

	[Fact]
	public void DispatchMessagesInARowAreJoinedWithAllTheirUnits()
	{
		DEObjectData messages = new DEObjectData();
		for( int i = 0; i < 2; i++ )
		{
			DEObjectData dispatch = new DEObjectData();
			dispatch.SetString( "id", "dispatch_units" );
			for( int unit = 0; unit <= i; unit++ )
			{
				dispatch.SetData( unit.ToString(), new UnitDescriptor { objectTypeId = "soldier", level = unit + 1 }.ToData() );
			}
			messages.SetData( i.ToString(), dispatch );
		}
		// Message "0" has one level-1 unit and "1" has levels 1 and 2; grouping from index 0 moves
		// "1"'s units into "0" as keys "1" and "2", so key "2" holds the level-2 unit and "1" is
		// gone.
		DEObject_Embassy.GroupDispatchUnitsMessages( messages, 0 );
		Assert.False( messages.ContainsKey( "1" ) );
		Assert.Equal( 2, messages.GetData( "0" ).GetData( "2" ).GetInt( "level" ) );
		DEObjectData other = messages.GetData( "0" ).GetCopy();
		// The same units with another troopRequestId are not merged, so "1" stays.
		other.SetInt( "troopRequestId", 2 );
		messages.SetData( "1", other );
		DEObject_Embassy.GroupDispatchUnitsMessages( messages, 0 );
		Assert.True( messages.ContainsKey( "1" ) );
	}

	// the high command of the 6x6 footprint, as the GC build has it
	class HighCommand6x6 : DEObject_HighCommand
	{
		/// <summary>
		/// Only the footprint differs from the base high command.
		/// </summary>
		public override UnityEngine.Vector2 gridArea
		{
			get { return new UnityEngine.Vector2( 6, 6 ); }
		}
	}

	[Fact]
	public void HighCommandMarksItsPatternOnTheNavigationGridOfEitherFootprint()
	{
		foreach( DEObject_HighCommand hq in new DEObject_HighCommand[] { new DEObject_HighCommand(), new HighCommand6x6() } )
		{
			DEGameState world = new DEGameState();
			hq.world = world;
			hq.SetPosition( new UnityEngine.Vector2( 25, 25 ) );
			hq.AlignToGrid();
			// The world is new for each high command, so only its own marks are counted.
			hq.UpdateNavigationGrid( true );

			// the pattern's 3x3 middle and the cell below it
			Assert.Equal( 10, Array.FindAll( world.navigationGrid, s => s == hq ).Length );
		}
	}

	[Fact]
	public void CurrencyIsDepositedWithdrawnAndLootedThroughTheStorages()
	{
		DEGameState home = DEDefaultGameState.Create();
		DEObject_HighCommand hq = home.RetrieveFirst<DEObject_HighCommand>();
		// The default town's high command holds 1000 of each currency used here.
		Assert.Equal( 1000, hq.GetUnitsStored( DECurrencyType.Currency0 ) );

		// what the storages can't hold comes back; a withdrawal is all or nothing
		Assert.Equal( 1000, home.DepositCurrency( DECurrencyType.Currency0, 5000 ) );
		Assert.Equal( 5000, hq.GetUnitsStored( DECurrencyType.Currency0 ) );
		// 1001 is more than the 1000 held, so nothing is taken; 400 leaves 600.
		Assert.False( home.DeductCurrency( DECurrencyType.LifeForce, 1001 ) );
		Assert.True( home.DeductCurrency( DECurrencyType.LifeForce, 400 ) );
		Assert.Equal( 600, hq.GetUnitsStored( DECurrencyType.LifeForce ) );

		// the target world as a battle loads it: a hit that takes a quarter of the hitpoints takes a quarter of the currency
		DEGameState target = DEGameState.FromData( DEDefaultGameState.Create().ToData() );
		DEObject_HighCommand targetHq = target.RetrieveFirst<DEObject_HighCommand>();
		// A quarter of the hit points takes 250 of the 1000 held of each currency, leaving 750.
		targetHq.TakeHit( targetHq.hitPoints / 4, UnityEngine.Vector2.one, null );
		Assert.Equal( 750, targetHq.GetUnitsStored( DECurrencyType.Currency0 ) );
		Assert.Equal( 250, target.battleSummary.currencyATaken );
		Assert.Equal( 250, target.battleSummary.currencyBTaken );
		Assert.True( home.DepositLoot( target.battleSummary ) );
		// The 250 taken is added to the 600 left: 850.
		Assert.Equal( 850, hq.GetUnitsStored( DECurrencyType.LifeForce ) );
	}

	[Fact]
	public void UnitSwitchesStatesInOrderAsTheBattleDrivesIt()
	{
		DEGameState world = DEGameState.FromData( DEDefaultGameState.Create().ToData() );
		DEObjectData create = new DEObjectData();
		create.SetString( "id", "create" );
		create.SetString( "objectTypeId", "soldier" );
		create.SetInt( "level", 1 );
		create.SetVector2( "pos", new UnityEngine.Vector2( 2.5f, 2.5f ) );
		create.SetInt( "houseId", 7 );
		Assert.True( world.ProcessMessage( create ) );
		// The new object joins the world only here, so RetrieveFirst can find it.
		world.ProcessAddAndRemoveLists();
		DEObject_Unit_Soldier soldier = world.RetrieveFirst<DEObject_Unit_Soldier>();
		Assert.Equal( StateId.Idle, soldier.stateMachine.currentStateId );

		// with no house to move about in, IdleMove's start switches back to Idle: the switch made on entering wins
		soldier.stateMachine.SetState( StateId.IdleMove );
		Assert.Equal( StateId.Idle, soldier.stateMachine.currentStateId );

		// A retreat moves the attacking soldier to Retreat, and killing attackers moves it to Dead
		// and counts it as a housed attacker killed.
		world.StartRetreat();
		Assert.Equal( StateId.Retreat, soldier.stateMachine.currentStateId );
		world.KillAttackingUnits();
		Assert.Equal( StateId.Dead, soldier.stateMachine.currentStateId );
		Assert.Equal( 1, world.battleSummary.killedAttackingHousedUnits.Size() );
	}

	// the content server's list (data.json) names no files: the content is up to date
	[Fact]
	public void ContentLoaderCompletesWhenTheServerListsNoFiles()
	{
		// Port 0 gets a free port from the system; the task answers one request with the two-byte
		// body "[]".
		TcpListener server = new TcpListener( IPAddress.Loopback, 0 );
		server.Start();
		Task.Run( () =>
		{
			using( TcpClient client = server.AcceptTcpClient() )
			{
				NetworkStream stream = client.GetStream();
				stream.Read( new byte[ 4096 ], 0, 4096 );
				byte[] answer = Encoding.ASCII.GetBytes( "HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\n[]" );
				stream.Write( answer, 0, answer.Length );
			}
		} );
		string dataPath = UnityEngine.Application.persistentDataPath;
		// Pointed at a fresh dir so the loader writes nowhere else; the old path and the listener
		// are restored in finally even when an assert fails.
		UnityEngine.Application.persistentDataPath = GameProcess.NewDataDir();
		try
		{
			ContentLoader loader = new ContentLoader( "http://127.0.0.1:" + ( (IPEndPoint)server.LocalEndpoint ).Port );
			// Update is polled up to 500 times, 20 ms apart, about 10 seconds, until the loader
			// completes or fails.
			for( int i = 0; i < 500 && loader.GetState() != ContentLoader.State.Complete && loader.GetState() != ContentLoader.State.Failed; i++ )
			{
				loader.Update();
				Thread.Sleep( 20 );
			}
			Assert.Equal( ContentLoader.State.Complete, loader.GetState() );
			Assert.Equal( 1, loader.GetProgress() );
		}
		finally
		{
			UnityEngine.Application.persistentDataPath = dataPath;
			server.Stop();
		}
	}
}
