using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The battle in full (issue 7 job 3): the target's defences and traps against the attacking units, walls in their path, and the
// other unit types. In the player: Bob's guard tower and mine kill Alice's soldiers; then the rules, stepping the game's own worlds.
public class BattleDefenceTests
{
	public BattleDefenceTests()
	{
		Middleware.InitSpreadsheetSystem();
		RenderObjectManager.enabled = false;
	}

	// ---- in the player ----

	// Bob builds a guard tower beside his high command and a mine out of its reach. Alice's first soldier, sent at the tower, is
	// shot dead before it brings the tower down; her second, sent onto the hidden mine, is blown up by it. Nothing destroyed,
	// nothing taken: the battle ends by itself, lost.
	[Fact]
	public void BobsGuardTowerShootsAlicesSoldierAndHisMineBlowsUpTheNext()
	{
		using( GameProcess server = GameProcess.Server() )
		{
			Vector2 mine;
			using( GameProcess bob = BattleTests.Player( server, "Bob" ) )
			{
				BattleTests.Build( server, bob, "Guard Tower", "guardtower", 1.5f, -0.5f );
				BattleTests.Build( server, bob, "Mine", "trap_mine", -1.5f, -2f );

				// the mine's place (a control's x,y is its map point) beside the next one offered, from the high command
				System.Diagnostics.Stopwatch shown = System.Diagnostics.Stopwatch.StartNew();
				string[] town = bob.Screen();
				while( town.Count( l => l.StartsWith( "trap_mine " ) ) < 2 && shown.Elapsed.TotalSeconds < 30 )
				{
					town = bob.Screen();
				}
				Vector2[] mines = town.Where( l => l.StartsWith( "trap_mine " ) ).Select( l => new Vector2( GameProcess.Control( l )[ 0 ], GameProcess.Control( l )[ 1 ] ) ).ToArray();
				Assert.Equal( 2, mines.Length );
				mine = ( mines[ 0 ] + mines[ 1 ] ) / 2 - BattleTests.Centre( town.First( l => BattleTests.Sprite( l, "highCommand_L_1" ) ) );
			}
			using( GameProcess game = BattleTests.Player( server, "Alice" ) )
			{
				BattleTests.Army( server, game, 2 );
				BattleTests.ClickBattleWithSmallArmy( game );
				game.WaitForScreen( l => BattleTests.Text( l, "playerNames", "Alice vs Bob" ) );
				string[] scouted = game.Screen();
				Assert.Contains( scouted, l => BattleTests.Sprite( l, "guardtower_L_1" ) );
				Assert.DoesNotContain( scouted, l => l.StartsWith( "trap_mine " ) );
				BattleTests.Deploy( game, 1, 2 );
				game.WaitForScreen( l => l.StartsWith( "spriteAnimTemplate " ) );

				// the soldier falls and is gone; the tower stands
				System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
				string[] screen;
				do
				{
					Assert.True( clock.Elapsed.TotalSeconds < 60 );
					screen = game.Screen();
				}
				while( screen.Any( l => l.StartsWith( "spriteAnimTemplate " ) ) );
				Assert.Contains( screen, l => BattleTests.Sprite( l, "guardtower_L_1" ) );
				Assert.Contains( screen, l => BattleTests.Text( l, "percentageOperational", "100% operational" ) );

				// the last soldier onto the mine: no unit left, the battle ends
				game.Click( l => BattleTests.Sprite( l, "icon_soldier" ) );
				BattleTests.Tap( game, BattleTests.Centre( game.Screen().First( l => BattleTests.Sprite( l, "highCommand_L_1" ) ) ) + mine );
				game.WaitForScreen( l => BattleTests.Text( l, "heading", "Battle lost" ), 30 );
				string[] summary = game.Screen();
				Assert.Contains( summary, l => BattleTests.Text( l, "silver_taken", "Silver plundered: 0" ) );
				Assert.Contains( summary, l => BattleTests.Text( l, "percentage_destroyed", "0% destroyed" ) );
				server.WaitFor( l => l.StartsWith( "GameServer: battle 1 lost by world" ) && l.EndsWith( ", loot 0/0, points -20, 0 units left" ) );
			}
		}
	}

	// ---- the rules ----

	// Bob's default town (high command at 25,25) loaded for a battle.
	static DEGameState Target()
	{
		DEGameState target = BattleTests.Town( 2 );
		target.attacker = BattleTests.Town( 1 );
		target.battleMode = true;
		target.battleDateTime = new DateTime( 2026, 1, 1 );
		return target;
	}

	// A structure built to level 1, as FinishUpgrade leaves it (traps armed).
	static T Structure<T>( DEGameState world, string objectTypeId, Vector2 position ) where T : DEObject_Structure
	{
		T structure = DEObjectFactory.Create<T>( objectTypeId );
		structure.world = world;
		structure.SetPosition( position );
		structure.AlignToGrid();
		structure.level = 1;
		structure.hitPoints = structure.CalcMaxHitPoints();
		structure.id = world.NextFixedObjectId();
		world.AddObject( structure );
		world.ProcessAddAndRemoveLists();
		return structure;
	}

	// An attacking unit deployed as the battle's create command does it.
	static T Deploy<T>( DEGameState world, string objectTypeId, Vector2 position ) where T : DEObject_Unit
	{
		int before = world.CountObjectsOfType<T>();
		DEObjectData create = new DEObjectData();
		create.SetString( "id", "create" );
		create.SetString( "objectTypeId", objectTypeId );
		create.SetInt( "level", 1 );
		create.SetVector2( "pos", position );
		create.SetInt( "houseId", -1 );
		Assert.True( world.ProcessMessage( create ) );
		world.ProcessAddAndRemoveLists();
		return world.GetNTHObjectOfType<T>( before );
	}

	static void Run( DEGameState world, int cycles, Func<bool> until = null )
	{
		for( int cycle = 0; cycle < cycles && ( until == null || !until() ); cycle++ )
		{
			world.Update();
		}
	}

	// A world in battle with only a builder's hutch at (25,25) to attack.
	static DEGameState Hutch( out DEObject_Hutch hutch )
	{
		DEGameState target = new DEGameState();
		target.attacker = BattleTests.Town( 1 );
		target.battleMode = true;
		target.battleDateTime = new DateTime( 2026, 1, 1 );
		hutch = Structure<DEObject_Hutch>( target, "hutch", new Vector2( 25, 25 ) );
		target.Update();
		return target;
	}

	[Fact]
	public void AGuardTowerShootsAUnitInItsRangeAndNotOneOutOfIt()
	{
		DEGameState target = Target();
		DEObject_GuardTower tower = Structure<DEObject_GuardTower>( target, "guardtower", new Vector2( 10, 10 ) );
		DEObject_Unit_Soldier far = Deploy<DEObject_Unit_Soldier>( target, "soldier", new Vector2( 10, 1 ) );
		Run( target, 30 );
		Assert.Null( tower.target );
		Assert.True( far.IsHealthFull() );

		DEObject_Unit_Soldier near = Deploy<DEObject_Unit_Soldier>( target, "soldier", new Vector2( 14, 10 ) );
		Run( target, 200, () => !near.IsHealthFull() );
		Assert.Same( near, tower.target );
		Assert.False( near.IsHealthFull() );
	}

	[Fact]
	public void AMortarShellsAUnitFarOffAndNotOneTooCloseToIt()
	{
		DEObject_Hutch hutch;
		DEGameState target = Hutch( out hutch );
		DEObject_Mortar mortar = Structure<DEObject_Mortar>( target, "mortar", new Vector2( 25, 15 ) );
		DEObject_Unit_Soldier close = Deploy<DEObject_Unit_Soldier>( target, "soldier", new Vector2( 28.5f, 15.5f ) );
		DEObject_Unit_Soldier far = Deploy<DEObject_Unit_Soldier>( target, "soldier", new Vector2( 25.5f, 21.5f ) );
		Run( target, 600, () => mortar.shotThisFrame );
		Assert.Same( far, mortar.target );

		// the shell lands where the unit stands shooting at the hutch: three seconds' damage
		Run( target, 120, () => !far.IsHealthFull() );
		Assert.Equal( far.CalcMaxHitPoints() - 3 * mortar.spreadsheet.damagePerSecond, far.hitPoints, 1 );
		Assert.True( close.IsHealthFull() );
	}

	[Fact]
	public void AMineSpringsOnceUnderTheFirstUnitAndJawsBiteTheNext()
	{
		DEObject_Hutch hutch;
		DEGameState target = Hutch( out hutch );
		DEObject_Trap_Mine mine = Structure<DEObject_Trap_Mine>( target, "trap_mine", new Vector2( 25.5f, 20.5f ) );
		DEObject_Trap_Jaws jaws = Structure<DEObject_Trap_Jaws>( target, "trap_jaws", new Vector2( 25.5f, 22.5f ) );
		DEObject_Unit_Soldier first = Deploy<DEObject_Unit_Soldier>( target, "soldier", new Vector2( 25.5f, 14.5f ) );
		Run( target, 1200, () => first.hitPoints <= 0 );
		Assert.Equal( 0, mine.hitPoints );
		Assert.Equal( 0, first.hitPoints );
		Assert.True( hutch.IsHealthFull() );

		// sprung: the next unit walks over it unharmed, and the jaws by the hutch bite it
		DEObject_Unit_Soldier second = Deploy<DEObject_Unit_Soldier>( target, "soldier", new Vector2( 25.5f, 14.5f ) );
		Run( target, 1200, () => second.position2D.y > 21 );
		Assert.True( second.IsHealthFull() );
		Assert.Equal( 0, mine.hitPoints );
		Run( target, 1200, () => second.hitPoints <= 0 );
		Assert.Equal( 0, second.hitPoints );
		Assert.Equal( 0, jaws.hitPoints );
		Assert.True( hutch.IsHealthFull() );
	}

	[Fact]
	public void ASoldierBreaksThroughTheWallsAroundItsTargetAndStrikesItOnceASecond()
	{
		DEObject_Hutch hutch;
		DEGameState target = Hutch( out hutch );
		System.Collections.Generic.List<DEObject_Wall> walls = new System.Collections.Generic.List<DEObject_Wall>();
		for( int tile = 51; tile < 2449; tile++ )
		{
			int x = tile % 50;
			int y = tile / 50;
			bool beside = Enumerable.Range( -1, 3 ).Any( dx => Enumerable.Range( -1, 3 ).Any( dy => target.navigationGrid[ ( y + dy ) * 50 + x + dx ] == hutch ) );
			if( target.navigationGrid[ tile ] == null && beside )
			{
				walls.Add( Structure<DEObject_Wall>( target, "wall", new Vector2( x + 0.5f, y + 0.5f ) ) );
			}
		}
		target.Update();
		Assert.Equal( 12, walls.Count );

		DEObject_Unit_Soldier soldier = Deploy<DEObject_Unit_Soldier>( target, "soldier", new Vector2( 25.5f, 14.5f ) );
		Run( target, 3600, () => !hutch.IsHealthFull() );
		Assert.False( hutch.IsHealthFull() );
		Assert.Single( walls, w => w.hitPoints <= 0 );

		// a strike a second: in 60 frames the damage its info shows a second (its damage per attack)
		float struck = hutch.hitPoints;
		Run( target, 60 );
		Assert.Equal( soldier.spreadsheet.damagePerAttack, struck - hutch.hitPoints );
	}

	[Fact]
	public void AMedicFollowsAWoundedSoldierAndHealsIt()
	{
		DEObject_Hutch hutch;
		DEGameState target = Hutch( out hutch );
		DEObject_Unit_Soldier soldier = Deploy<DEObject_Unit_Soldier>( target, "soldier", new Vector2( 25.5f, 14.5f ) );
		soldier.hitPoints = 20;
		DEObject_Unit_Medic medic = Deploy<DEObject_Unit_Medic>( target, "medic", new Vector2( 30.5f, 10.5f ) );
		Run( target, 3600, () => soldier.IsHealthFull() );
		Assert.True( soldier.IsHealthFull() );
		Assert.Same( soldier, medic.targetObject );
	}

	[Fact]
	public void ASniperPicksOffADefendingUnitBeforeACloserStructure()
	{
		DEObject_Hutch hutch;
		DEGameState target = Hutch( out hutch );
		DEObject_Unit_Soldier defender = Deploy<DEObject_Unit_Soldier>( target, "soldier", new Vector2( 31.5f, 14.5f ) );
		defender.friendly = true;
		defender.hitPoints = 10;
		DEObject_Unit_Sniper sniper = Deploy<DEObject_Unit_Sniper>( target, "sniper", new Vector2( 25.5f, 19.5f ) );
		Run( target, 120, () => sniper.targetObject != null );
		Assert.Same( defender, sniper.targetObject );
		Run( target, 1200, () => defender.hitPoints <= 0 );
		Assert.Equal( 0, defender.hitPoints );
		Assert.True( hutch.IsHealthFull() );
		Run( target, 1200, () => !hutch.IsHealthFull() );
		Assert.Same( hutch, sniper.targetObject );
	}

	[Fact]
	public void AGrenadesBlastHurtsTheWallBesideItsTarget()
	{
		DEObject_Hutch hutch;
		DEGameState target = Hutch( out hutch );
		DEObject_Wall wall = Structure<DEObject_Wall>( target, "wall", new Vector2( 26.5f, 25.5f ) );
		DEObject_Unit_Grenadier grenadier = Deploy<DEObject_Unit_Grenadier>( target, "grenadier", new Vector2( 25.5f, 14.5f ) );
		Run( target, 1800, () => !hutch.IsHealthFull() );
		Assert.Same( hutch, grenadier.targetObject );
		Assert.False( hutch.IsHealthFull() );
		Assert.False( wall.IsHealthFull() );
	}

	[Fact]
	public void TheDemolitionExpertPlantsItsBombTakesCoverAndFightsOnAsASoldier()
	{
		DEObject_Hutch hutch;
		DEGameState target = Hutch( out hutch );
		DEObject_Hutch next = Structure<DEObject_Hutch>( target, "hutch", new Vector2( 31, 25 ) );
		DEObject_Unit_DemExp demExp = Deploy<DEObject_Unit_DemExp>( target, "demexp", new Vector2( 25.5f, 14.5f ) );
		Run( target, 1800, () => target.CountObjectsOfType<DEObject_C4Bomb>() > 0 );
		Assert.Equal( StateId.TakeCover, demExp.stateMachine.currentStateId );
		Assert.True( hutch.IsHealthFull() );

		// the bomb goes off on the hutch while its planter runs back along its path
		Run( target, 600, () => !hutch.IsHealthFull() );
		Assert.Equal( 0, hutch.hitPoints );
		Run( target, 3, null );
		Assert.Equal( 50, demExp.hitPoints );
		Run( target, 1800, () => !next.IsHealthFull() );
		Assert.Same( next, demExp.targetObject );
		Assert.Equal( StateId.EffectiveAttack, demExp.stateMachine.currentStateId );
		Assert.Equal( 0, target.CountObjectsOfType<DEObject_C4Bomb>() );
	}
}
