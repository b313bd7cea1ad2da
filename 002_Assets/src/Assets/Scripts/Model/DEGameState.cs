/*
 * Holds one player's world: its game objects, premium runes, group membership, shields, points and
 * battle flags, and applies the messages that change them. Objects join and leave through queued
 * add and remove lists, which ProcessAddAndRemoveLists merges into the updateOrder-sorted object
 * list before each pass, so no loop sees the list change under it. Messages are run in key order
 * with one Update tick before each, and are sent either to a handler here or to the object named
 * by objectId. ToData and FromData turn most of this state, saved objects included, into a
 * DEObjectData tree and back, repairing duplicate ids on load. Static helpers turn destruction
 * percentage and both sides' points into a battle point change.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class DEGameState {

	/// <summary>
	/// Signature for a caller-supplied rule deciding whether a unit may be dropped at a map
	/// position.
	/// </summary>
	public delegate bool DeploymentFunc(UnityEngine.Vector2 position);
	/// <summary>
	/// When set, CanDeployUnitAt returns this delegate's answer and skips the map-edge and
	/// structure checks.
	/// </summary>
	public DeploymentFunc customDeploymentFunc;
	/// <summary>
	/// Score used by the battle point formulas; FromData falls back to 100 when the key is missing.
	/// </summary>
	public int totalPoints = 100;
	/// <summary>
	/// A negative groupId marks a player outside any group; GroupKick resets it to -1 and the
	/// promote, demote and kick handlers test for values below zero.
	/// </summary>
	public int groupId = -1;
	public int worldId = -1;
	public string groupName;
	public PlayerSummary.GroupStatus groupStatus;
	/// <summary>
	/// DateTime.MinValue acts as "never" for these timestamps, so comparisons against now treat it
	/// as long expired.
	/// </summary>
	public DateTime lastRemovableGiven = DateTime.MinValue;
	/// <summary>
	/// Frozen clock for a battle; while battleMode is set, now returns this value in place of the
	/// server time.
	/// </summary>
	public DateTime battleDateTime = DateTime.MinValue;
	/// <summary>
	/// Compared against now to get shieldTimeLeft; ToData writes it only while it is still in the
	/// future.
	/// </summary>
	public DateTime shieldExpiresOn = DateTime.MinValue;
	/// <summary>
	/// Premium currency. Outside FromData, the in-app purchase, give-currency and reset handlers,
	/// changes go through DeductRunes and GiveRunes.
	/// </summary>
	private int _runes;
	public string playerName;
	public bool battleMode;
	public bool retreatStarted;
	public bool singlePlayerMission;
	public DEGameStats gameStats = new DEGameStats();
	/// <summary>
	/// One expiry per protection type, indexed by type id; null when no shield cooldown is running.
	/// FixupShieldCooldownArraySize grows it when more protection types exist than slots.
	/// </summary>
	public DateTime[] shieldCooldownExpiries;
	public DateTime bannedFromChatUntil = DateTime.MinValue;

	public DEGameState attacker;
	/// <summary>
	/// Record of delivered in-app order ids under keys order_0, order_1, ... with no gaps; null
	/// until the first delivery.
	/// </summary>
	private DEObjectData deliveredPurchases;
	/// <summary>
	/// One entry per map tile (2500 tiles), read by IsWalkable through a tile index. FromData fills
	/// it by asking each restored structure to call UpdateNavigationGrid.
	/// </summary>
	private DEObject_Structure [] _navigationGrid = new DEObject_Structure[2500];
	private DEBattleSummary _battleSummary;
	public int flockingPointCounter;

	/// <summary>
	/// Counts completed Update passes; NPC-only updates and other queries leave it alone.
	/// </summary>
	private int _updateCount;

	public DEObject_Structure[] navigationGrid {
		get {
			return _navigationGrid;
		}
	}

	public int runes {
		get {
			return _runes;
		}
	}

	/// <summary>
	/// Zero once the shield has lapsed, so callers never see a negative span.
	/// </summary>
	public System.TimeSpan shieldTimeLeft {
		get {
			return shieldExpiresOn > now ? shieldExpiresOn.Subtract(now) : System.TimeSpan.Zero;
		}
	}

	public bool isBannedFromChat {
		get {
			return bannedFromChatUntil > now;
		}
	}

	/// <summary>
	/// Created on first access and kept, so every caller shares one running summary for the current
	/// battle.
	/// </summary>
	public DEBattleSummary battleSummary {
		get {
			if( _battleSummary == null ) {
				_battleSummary = new DEBattleSummary();
			}
			return _battleSummary;
		}
	}

	/// <summary>
	/// Fixed cost checked by HasCurrencyForAttack and taken by DeductCurrencyForAttack, in
	/// Currency0 or LifeForce depending on DE.isGC.
	/// </summary>
	public int attackCurrencyCost {
		get {
			return 200;
		}
	}

	public int updateCount {
		get {
			return _updateCount;
		}
	}

	private DEAchievements _achievements;
	/// <summary>
	/// Built lazily with this world passed in, so it exists only after the first read.
	/// </summary>
	public DEAchievements achievements {
		get {
			if( _achievements == null ) {
				_achievements = new DEAchievements( this );
			}
			return _achievements;
		}
	}

	/// <summary>
	/// Lets a caller pin now to forcedTime; battleMode still takes priority over it.
	/// </summary>
	public bool forceTime = false;
	public DateTime forcedTime = DateTime.MinValue;

	public bool unlimitedBuildings = false;

	private DEObjectData _attachedData;
	/// <summary>
	/// FromData may put null here when the saved data has no attachedData key; the getter then
	/// creates an empty one, and ToData writes it back only when it is not empty.
	/// </summary>
	public DEObjectData attachedData {
		get {
			if( _attachedData == null ) {
				_attachedData = new DEObjectData();
			}
			return _attachedData;
		}
	}

	public bool hasMadePurchases {
		get {
			// True once at least one order has been recorded, since MarkOrderAsDelivered always
			// fills order_0 first.
			return deliveredPurchases != null && deliveredPurchases.GetString( "order_0" ) != null;
		}
	}

	/// <summary>
	/// Clock used for shields, chat bans and cooldowns. Order matters: battle time first, then the
	/// forced time, then DE.serverNow, so a battle always runs on its own fixed date.
	/// </summary>
	public DateTime now {
		get {
			if( battleMode ) {
				return battleDateTime;
			}
			else if( forceTime ) {
				return forcedTime;
			}
			else {
				return DE.serverNow;
			}
		}
	}

	private DERandom _random;
	/// <summary>
	/// Created on first use and reused for every later draw.
	/// </summary>
	public DERandom random {
		get {
			if( _random == null ) {
				_random = new DERandom();
			}
			return _random;
		}
	}

	/// <summary>
	/// Flushes pending adds first so units queued this tick are also killed. Only non-friendly
	/// units still above zero hit points and not marked for removal are set to zero and sent to the
	/// Dead state.
	/// </summary>
	public void KillAttackingUnits() {
		ProcessAddAndRemoveLists();
		for( int i = 0; i < objects.Count; i++ ) {
			DEObject_Unit unit = objects[ i ] as DEObject_Unit;
			if( unit != null && !unit._markedAsRemoved ) {
				if( !unit.friendly && unit.hitPoints > 0 ) {
					unit.hitPoints = 0;
					unit.stateMachine.SetState( StateId.Dead );
				}
			}
		}
	}

	/// <summary>
	/// Same pass as Update but only NPC units are stepped, and updateCount does not advance.
	/// </summary>
	public virtual void UpdateNPCs() {
		ProcessAddAndRemoveLists();
		for( int i = 0; i < objects.Count; i++ ) {
			DEObjectBase obj = objects[ i ];

			DEObject_Unit_NPC npc = obj as DEObject_Unit_NPC;

			if( npc != null && !npc._markedAsRemoved ) {
				npc.Update();
			}
		}
	}
	
	/// <summary>
	/// Applies queued adds and removes before looping so objects created or removed by other
	/// objects during the pass land in the queues, not in the list being walked. Objects marked
	/// removed this tick are skipped but stay in the list until the next flush.
	/// </summary>
	public virtual void Update() {

		ProcessAddAndRemoveLists();
		for( int i = 0; i < objects.Count; i++ ) {
			DEObjectBase obj = objects[ i ];
			if( !obj._markedAsRemoved ) {
				obj.Update();
			}
		}

		_updateCount++;
	}

	/// <summary>
	/// Fixed ids count up from 1 and are the ones saved with the world; FromData raises this above
	/// any loaded id so new ids do not collide.
	/// </summary>
	private int lastFixedStructureId;

	/// <summary>
	/// Temporary ids count down from -1, so they never meet fixed ids and never equal 0, which
	/// AddObject treats as "no id yet".
	/// </summary>
	private int lastTemporaryObjectId;

	public int NextFixedObjectId() {
		lastFixedStructureId++;
		return lastFixedStructureId;
	}

	public int NextTemporaryObjectId() {
		lastTemporaryObjectId--;
		return lastTemporaryObjectId;
	}

	/// <summary>
	/// Checks the pending add list as well as the live list, so an object added this tick counts as
	/// present before the next flush.
	/// </summary>
	public bool HasObject( DEObjectBase o ) {
		if( addList != null && addList.Contains( o ) ) {
			return true;
		}
		return objects.Contains( o );
	}

	/// <summary>
	/// Queues the object rather than inserting it, so it joins the live list on the next
	/// ProcessAddAndRemoveLists. An object with id 0 gets a negative temporary id; structures are
	/// expected to carry a fixed id and a warning is logged when they do not.
	/// </summary>
	public void AddObject( DEObjectBase o ) {
		if( HasObject( o ) ) {
			DEDebug.LogError( "Object already added to world" );
			return;
		}
		o.world = this;
		if( o is DEObject && ( o as DEObject ).id == 0 ) {
			if( o is DEObject_Structure ) {
				DEDebug.LogWarning( "Assigning a temporary id to structure " + o );
			}
			( o as DEObject ).id = NextTemporaryObjectId();
		}
		if( addList == null ) {
			addList = new List<DEObjectBase>();
		}
		addList.Add( o );
	}

	/// <summary>
	/// Flushes pending adds first, then sends every living non-friendly unit not marked removed
	/// into the Retreat state and raises retreatStarted.
	/// </summary>
	public void StartRetreat() {
		ProcessAddAndRemoveLists();
		for( int i = 0; i < objects.Count; i++ ) {
			DEObject_Unit unit = objects[ i ] as DEObject_Unit;
			if( unit != null && !unit._markedAsRemoved ) {
				if( !unit.friendly && unit.hitPoints > 0 ) {
					unit.stateMachine.SetState( StateId.Retreat );
				}
			}
		}

		retreatStarted = true;
	}

	/// <summary>
	/// Reads attackerWon from a summary built with this world as both sides and battle id -1, which
	/// GetFinalBattleSummary accepts because only 0 is refused. Living friendly units take
	/// DeployWin when attackerWon is true and DeployLose otherwise; non-friendly units take the
	/// opposite state.
	/// </summary>
	public void SetUnitsBattleEndedState() {
		bool attackerSurvived = GetFinalBattleSummary( this, -1 ).attackerWon;

		for( int i = 0; i < objects.Count; i++ ) {
			DEObject_Unit unit = objects[ i ] as DEObject_Unit;
			if( unit != null && unit.hitPoints > 0 ) {
				if( unit.friendly ) {
					unit.stateMachine.SetState( attackerSurvived ? StateId.DeployWin : StateId.DeployLose );
				}
				else {
					unit.stateMachine.SetState( attackerSurvived ? StateId.DeployLose : StateId.DeployWin );
				}
			}
		}

	}

	/// <summary>
	/// Marks the object at once so loops skip it, but it leaves the list only when the queue is
	/// next flushed. A null argument still creates the queue but adds nothing.
	/// </summary>
	public void Remove( DEObjectBase o ) {
		if( removeList == null )
			removeList = new List<DEObjectBase>();
		if( o != null ) {
			removeList.Add( o );
			o._markedAsRemoved = true;
		}
	}

	/// <summary>
	/// Uses outer bounds, so a structure's margin counts as occupied.
	/// </summary>
	public bool HasStructures( FShape area ) {
		return GetObjectInArea<DEObject_Structure>( area, true ) != null;
	}

	/// <summary>
	/// Rule order: the custom delegate decides alone when set; a position on the map edge is always
	/// allowed; otherwise the position is refused when it falls inside the enlarged outer bounds of
	/// any non-navigable structure. Navigable structures never block.
	/// </summary>
	public bool CanDeployUnitAt( Vector2 position ) {
		if( customDeploymentFunc != null ) {
			return customDeploymentFunc( position );
		}

		if( Map.IsOnMapEdge( position ) ) {
			return true;
		}

		for( int i = 0; i < objects.Count; i++ ) {
			DEObject_Structure structure = objects[ i ] as DEObject_Structure;
			if(structure != null && !structure.isNavigable ) {
				FShape_Rect outerBounds = structure.outerBounds;
				outerBounds.size += Vector2.one * 2;
				if(outerBounds.ContainsPoint( position ) ) {
					return false;// one tile away from refinery and other buildings is not ok for deploying units.
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Compares outer bounds and ignores the structure itself, so a structure already added to the
	/// world does not count as overlapping with itself. Null input gives false.
	/// </summary>
	public bool HasOverlappingStructures( DEObject_Structure obj ) {
		if( obj == null ) {
			return false;
		}

		List<DEObject_Structure> objectsInArea = GetObjectsInArea<DEObject_Structure>( obj.outerBounds, true );
		if( objectsInArea != null ) {
			for( int i = 0; i < objectsInArea.Count; i++ ) {
				DEObject_Structure s = objectsInArea[ i ];
				if( s != obj ) {
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Linear scan in list order that returns the first match, so with several overlaps the result
	/// depends on updateOrder. Pending objects in addList are not searched.
	/// </summary>
	public T GetObjectInArea<T>( FShape area, bool useOuterBounds ) where T : DEObject {

		for( int i = 0; i < objects.Count; i++ ) {
			T s = objects[ i ] as T;
			if( s != null ) {
				FShape shape = useOuterBounds ? s.outerBounds : s.shape;
				if( shape.Collide( area ) ) {
					return s;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Returns null rather than an empty list when nothing collides, so callers must check for
	/// null. Unlike the single-object overload, outer bounds are the default here.
	/// </summary>
	public List<T> GetObjectsInArea<T>( FShape area, bool userOuterBounds = true ) where T : DEObject {
		List<T> output = null;
		for( int i = 0; i < objects.Count; i++ ) {
			DEObjectBase obj = objects[ i ];
			T obj2 = obj as T;
			if( obj2 != null ) {
				FShape shape = userOuterBounds ? obj2.outerBounds : obj2.shape;
				if( shape.Collide( area ) ) {
					if( output == null ) {
						output = new List<T>();
					}
					output.Add( obj2 );
				}
			}
		}
		return output;
	}

	/// <summary>
	/// This overload tests the plain shape, not outer bounds.
	/// </summary>
	public T GetObjectInArea<T>( FShape area ) where T : DEObject {
		return GetObjectInArea<T>( area, false );
	}

	public DEObject GetObjectInArea( FShape area ) {
		return GetObjectInArea<DEObject>( area );
	}

	/// <summary>
	/// Probes a 1 by 1 rectangle at p against outer bounds.
	/// </summary>
	public DEObject GetObjectAtPosition( UnityEngine.Vector2 p ) {
		DEObject i = GetObjectInArea<DEObject>( new FShape_Rect( p, new UnityEngine.Vector2( 1, 1 ) ), true );
		return i;
	}

	public T GetObjectAtPosition<T>( UnityEngine.Vector2 p ) where T : DEObject {
		DEObject i = (DEObject)GetObjectInArea<T>( new FShape_Rect( p, new UnityEngine.Vector2( 1, 1 ) ), true );
		return i as T;
	}

	public delegate bool FindClosestObjectCriteria<T>( DEObject o ) where T : DEObject;

	public List<T> GetObjectsAtPosition<T>( UnityEngine.Vector2 p ) where T : DEObject {
		return GetObjectsInArea<T>( new FShape_Rect( p, new UnityEngine.Vector2( 1, 1 ) ), true );
	}

	/// <summary>
	/// Skips navigable structures, then keeps the candidate whose shape's closest point is nearest
	/// p, compared by squared distance. The strict less-than keeps the earlier object on ties; null
	/// comes back when no object passes the filter.
	/// </summary>
	public T FindClosestNonConnectionObjectMatchingCriteria<T>( Vector2 p, FindClosestObjectCriteria<T> del ) where T : DEObject {

		float dist = float.MaxValue;
		T obj = null;

		for( int i = 0; i < objects.Count; i++ ) {
			T o = objects[ i ] as T;
			if( o != null ) {
				DEObject_Structure os = o as DEObject_Structure;
				if( os == null || !os.isNavigable ) {
					if( del( o ) ) {
						float d = ( o.shape.ClosestPoint( p ) - p ).sqrMagnitude;
						if( d < dist ) {
							obj = o;
							dist = d;
						}
					}
				}
			}
		}
		return obj;
	}

	public T FindClosestObject<T>( Vector2 p ) where T : DEObject {
		return FindClosestNonConnectionObjectMatchingCriteria<T>( p, ( obj ) => { return true; } );
	}

	/// <summary>
	/// knownSize -1 means the buffer starts at 2 entries when a new one is needed.
	/// </summary>
	public T[] GetObjects<T>( T[] output ) where T : DEObject {
		return GetObjects<T>( output, -1 );
	}

	/// <summary>
	/// Fills a buffer with live objects and then pending ones from addList, doubling it whenever
	/// full. The array may end with unused null slots, so callers stop at the first null. Example:
	/// no buffer and knownSize -1 gives length 2; five matches grow it to 4 and then 8, leaving
	/// slots 5 to 7 null.
	/// </summary>
	public T[] GetObjects<T>( T[] output, int knownSize ) where T : DEObject {
		if( output == null ) {
			if( knownSize > 0 ) {
				output = new T[ knownSize ];
			}
			else {
				output = new T[ 2 ];
			}
		}

		int count = 0;

		for( int i = 0; i < objects.Count; i++ ) {
			T obj = objects[ i ] as T;
			if( obj != null ) {
				if( output.Length < count + 1 ) {
					T[] newOutput = new T[ output.Length * 2 ];
					output.CopyTo( newOutput, 0 );
					output = newOutput;
				}
				output[ count ] = obj;
				count++;
			}
		}

		for( int i = 0; ( addList != null ) && ( i < addList.Count ); i++ ) {
			T obj = addList[ i ] as T;
			if( obj != null ) {
				if( output.Length < count + 1 ) {
					T[] newOutput = new T[ output.Length * 2 ];
					output.CopyTo( newOutput, 0 );
					output = newOutput;
				}
				output[ count ] = obj;
				count++;
			}
		}

		return output;
	}

	/// <summary>
	/// Shuts down each live object and starts a fresh empty list; the pending add and remove queues
	/// are not touched.
	/// </summary>
	public void Shutdown() {
		for( int i = 0; i < objects.Count; i++ ) {
			objects[ i ].Shutdown();
		}
		objects = new List<DEObjectBase>();
	}

	/// <summary>
	/// Writes scalar fields and then each object whose isSavedWithGameState is set under object0,
	/// object1, ... with no gaps, the layout FromData reads back. Flags are written only when true
	/// and dates only while still in the future, leaving the reader's defaults to cover missing
	/// keys.
	/// </summary>
	public DEObjectData ToData() {
		DEObjectData dict = new DEObjectData();
		dict.SetInt( "lastFixedStructureId", lastFixedStructureId );
		if( battleMode ) {
			dict.SetBool( "battleMode", battleMode );
		}
		if (singlePlayerMission) {
			dict.SetBool( "singlePlayerMission", true );
		}
		dict.SetInt( "runes", runes );
		dict.SetInt( "worldId", worldId );
		dict.SetString( "playerName", playerName );
		dict.SetInt( "totalPoints", totalPoints );
		dict.SetData( "deliveredPurchases", deliveredPurchases );
		dict.SetDate( "lastRemovableGiven", lastRemovableGiven );
		dict.SetInt( "groupId", groupId );
		dict.SetString( "groupName", groupName );
		dict.SetData( "gameStats", DEObjectData.ToData( gameStats ) );
		dict.SetInt( "groupStatus", (int)groupStatus );
		if( shieldExpiresOn > now ) {
			dict.SetDate( "shieldExpiresOn", shieldExpiresOn );
		}
		if( bannedFromChatUntil > now ) {
			dict.SetDate( "bannedFromChatUntil", bannedFromChatUntil );
		}
		if( battleMode ) {
			dict.SetDate( "battleDateTime", battleDateTime );
		}
		if( unlimitedBuildings ) {
			dict.SetBool( "unlimitedBuildings", unlimitedBuildings );
		}
		if( !attachedData.isEmpty ) {
			dict.SetData( "attachedData", attachedData );
		}

		// Drops the whole cooldown array when no slot lies in the future, so a state with only
		// expired cooldowns saves nothing and leaves the field null. This assignment changes the
		// live object, not just the saved copy.
		bool allShieldsCooldown = true;
		for( int i = 0; shieldCooldownExpiries != null && i < shieldCooldownExpiries.Length; i++ ) {
			if( shieldCooldownExpiries[ i ] > now ) {
				allShieldsCooldown = false;
				break;
			}
		}
		if( allShieldsCooldown ) {
			shieldCooldownExpiries = null;
		}
		if( shieldCooldownExpiries != null ) {
			dict.SetData( "shieldCooldownExpiries", DEObjectData.ToData( shieldCooldownExpiries ) );
		}

		// p counts only saved objects, so skipped objects leave no gap in the key sequence.
		int p = 0;
		for( int i = 0; i < objects.Count; i++ ) {
			DEObject obj = objects[ i ] as DEObject;
			if( obj.isSavedWithGameState ) {
				DEObjectData saveData = obj.Save();
				dict.SetData( "object" + p, saveData );
				p++;
			}
		}
		return dict;
	}

	/// <summary>
	/// Reads fields with defaults that match the constructor, then restores objects until the first
	/// missing objectN key. A null entry or an unknown objectTypeId aborts the load and returns
	/// null, while an object whose Restore fails is logged and dropped. The order at the end is
	/// required: queued objects are flushed into the live list before structures fill the
	/// navigation grid.
	/// </summary>
	public static DEGameState FromData( DEObjectData data ) {
		if( data == null ) {
			return null;
		}

		DEGameState returnValue = new DEGameState();
		returnValue.battleMode = data.GetBool( "battleMode", false );
		returnValue.singlePlayerMission = data.GetBool( "singlePlayerMission", false );
		returnValue.battleDateTime = data.GetDate( "battleDateTime" );
		returnValue.lastFixedStructureId = data.GetInt( "lastFixedStructureId" );
		returnValue._runes = data.GetInt( "runes" );
		returnValue.worldId = data.GetInt( "worldId", -1 );
		returnValue.playerName = data.GetString( "playerName", null );
		returnValue.totalPoints = data.GetInt( "totalPoints", 100 );
		returnValue.deliveredPurchases = data.GetData( "deliveredPurchases" );
		returnValue.groupId = data.GetInt( "groupId", -1 );
		returnValue.groupName = data.GetString( "groupName" );
		returnValue.groupStatus = (PlayerSummary.GroupStatus)data.GetInt( "groupStatus" );
		returnValue.lastRemovableGiven = data.GetDate( "lastRemovableGiven" );
		returnValue.bannedFromChatUntil = data.GetDate( "bannedFromChatUntil", DateTime.MinValue );
		returnValue.shieldExpiresOn = data.GetDate( "shieldExpiresOn", DateTime.MinValue );
		returnValue.unlimitedBuildings = data.GetBool( "unlimitedBuildings", false );
		returnValue._attachedData = data.GetData( "attachedData" );
		// When the key exists but cannot be read back, fresh stats are used so gameStats is never
		// left null.
		if( data.ContainsKey( "gameStats" ) ) {
			returnValue.gameStats = DEObjectData.FromData<DEGameStats>( data.GetData( "gameStats" ) );
			if( returnValue.gameStats == null ) {
				returnValue.gameStats = new DEGameStats();
			}
		}
		DEObjectData shieldCooldownsData = data.GetData( "shieldCooldownExpiries" );
		if( shieldCooldownsData != null ) {
			returnValue.shieldCooldownExpiries = DEObjectData.FromData<DateTime[]>( shieldCooldownsData );
		}
		// Tracks the largest id seen so far. A duplicate is renumbered to maxId + 1. Example: ids
		// 3, 5, 5 load as 3, 5 and 6, and lastFixedStructureId is then raised to at least 6.
		int maxId = 0;
		for( int p = 0; data.ContainsKey( "object" + p ); p++ ) {
			DEObjectData objectData = data.GetData( "object" + p );
			if( objectData == null ) {
				DEDebug.LogError( "Invalid object data (0)" );
				return null;
			}
			int id = objectData.GetInt( "id" );
			// RetrieveObject also searches addList, which is where the earlier objects of this
			// load are waiting, so duplicates within the same save are found.
			if( returnValue.RetrieveObject( id ) != null ) {
				maxId++;
				DEDebug.LogWarning( "Reassigning id for object with duplicated id=" + id + " new id=" + maxId + " gameStateId=" + returnValue.worldId );
				id = maxId;
				objectData.SetInt( "id", id );
			}
			if( id > maxId ) {
				maxId = id;
			}
			string objectTypeId = objectData.GetString( "objectTypeId" );
			DEObject obj = DEObjectFactory.Create( objectTypeId );
			if( obj == null ) {
				return null;
			}
			// The world is set before Restore so the object can reach this state while reading its
			// data.
			obj.world = returnValue;
			if( obj.Restore( objectData ) ) {
				returnValue.AddObject( obj );
			}
			else {
				DEDebug.LogError( "Invalid object data (1)" );
			}
		}

		if( returnValue.lastFixedStructureId < maxId ) {
			DEDebug.LogWarning( "Updating lastFixedStructureId to " + maxId + " gameStateId=" + returnValue.worldId );
			returnValue.lastFixedStructureId = maxId;
		}

		// Moves the restored objects from addList into the live list, which the grid loop below
		// walks.
		returnValue.ProcessAddAndRemoveLists();

		for( int i = 0; i < returnValue.ObjectCount(); i++ ) {
			DEObject_Structure structure = returnValue.GetObjectByIndex( i ) as DEObject_Structure;
			if( structure != null ) {
				structure.UpdateNavigationGrid();
			}
		}

		return returnValue;
	}

	/// <summary>
	/// Null, empty or unparsable text gives null, not an empty state.
	/// </summary>
	public static DEGameState FromString( string s ) {
		if( s != null && s.Length > 0 ) {
			DEObjectData objectData = DEObjectData.FromString( s );
			if( objectData != null ) {
				return FromData( objectData );
			}
		}
		return null;
	}

	/// <summary>
	/// Live objects kept sorted by updateOrder after every flush that added something; all update
	/// passes and most queries walk this list.
	/// </summary>
	private List<DEObjectBase> objects = new List<DEObjectBase>();

	/// <summary>
	/// Pending additions and removals; both are null when empty and are created on demand.
	/// </summary>
	private List<DEObjectBase> addList;
	private List<DEObjectBase> removeList;

	public int ObjectCount() {
		return objects.Count;
	}

	public int CountObjectsWithId( string objectTypeId ) {
		int count = 0;
		foreach( DEObjectBase o in objects ) {
			DEObject obj = o as DEObject;
			if( obj != null && obj.objectTypeId == objectTypeId ) {
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Counts only live objects, not pending ones.
	/// </summary>
	public int CountObjectsOfType<T>() where T : DEObjectBase {
		int count = 0;
		for( int i = 0; i < objects.Count; i++ ) {
			if( objects[ i ] is T ) {
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// n is zero-based over objects of type T in list order; null when fewer than n + 1 exist.
	/// </summary>
	public T GetNTHObjectOfType<T>( int n ) where T : DEObjectBase {
		int count = 0;
		for( int i = 0; i < objects.Count; i++ ) {
			T obj = objects[ i ] as T;
			if( obj != null ) {
				if( count == n ) {
					return obj;
				}
				count++;
			}
		}
		return null;
	}

	/// <summary>
	/// A negative index is not caught here and reaches the list indexer.
	/// </summary>
	public DEObjectBase GetObjectByIndex( int index ) {
		if( index < objects.Count ) {
			return objects[ index ];
		}
		DEDebug.LogError( "Invalid object index." );
		return null;
	}

	/// <summary>
	/// Adds are applied before removes, so an object added and removed in the same tick is inserted
	/// and then taken out again. Sorting happens only when something was added. List.Sort is not
	/// stable, so objects with equal updateOrder may change relative order.
	/// </summary>
	public void ProcessAddAndRemoveLists() {

		bool addedSomething = false;
		if( addList != null ) {
			for( int i = 0; i < addList.Count; i++ ) {
				DEObjectBase o = addList[ i ];
				objects.Add( o );
				addedSomething = true;
			}
			addList = null;
		}
		if( removeList != null ) {
			for( int i = 0; i < removeList.Count; i++ ) {
				DEObjectBase o = removeList[ i ];
				DoRemove( o );
			}
			removeList = null;
		}

		if( addedSomething ) {
			objects.Sort( delegate( DEObjectBase o0, DEObjectBase o1 ) { return o0.updateOrder - o1.updateOrder; } );
		}
	}

	/// <summary>
	/// Clears the object's world link so it no longer refers back to this state. An object not in
	/// the list is logged and ignored.
	/// </summary>
	void DoRemove( DEObjectBase o ) {
		if( o == null ) {
			return;
		}
		if( !objects.Contains( o ) ) {
			DEDebug.LogError( "Object not contained." );
			return;
		}
		o.world = null;
		objects.Remove( o );
	}

	public DEObject RetrieveObject( int id ) {
		return RetrieveObject<DEObject>( id );
	}

	/// <summary>
	/// Searches live objects first, then pending ones, so an object queued this tick can be found
	/// by id.
	/// </summary>
	public T RetrieveObject<T>( int id ) where T : DEObject {
		for( int i = 0; i < objects.Count; i++ ) {
			T obj = objects[ i ] as T;
			if( obj != null && obj.id == id ) {
				return obj;
			}
		}

		for( int i = 0; addList != null && i < addList.Count; i++ ) {
			T obj = addList[ i ] as T;
			if( obj != null && obj.id == id ) {
				return obj;
			}
		}
		return null;
	}

	public T RetrieveFirst<T>() where T : DEObjectBase{

		for( int i = 0; i < objects.Count; i++ ) {
			T obj = objects[ i ] as T;
			if( obj != null ) {
				return obj;
			}
		}
		return null;
	}

	/// <summary>
	/// Messages are read under keys "0", "1", ... until the first missing key. One Update tick runs
	/// before each, so the world advances once per message. Failed ones are then retried: each pass
	/// stops at the first message that now succeeds, removes it and starts again, and retrying ends
	/// after a pass in which none succeed. Example: if A fails only because B has not run yet, B's
	/// success in the first pass lets A pass in the second. Retries run without extra ticks.
	/// </summary>
	public bool ProcessMessages( DEObjectData messages ) {

		if( messages == null ) {
			return false;
		}

		List<DEObjectData> failedMessages = null;
		for( int i = 0; messages.ContainsKey( "" + i ); i++ ) {
			Update();
			DEObjectData message = messages.GetData( "" + i );
			if( !ProcessMessage( message ) ) {
				if( failedMessages == null ) {
					failedMessages = new List<DEObjectData>();
				}
				failedMessages.Add( message );
			}
		}

		bool successAtProcessingSomething = false;
		while( failedMessages != null && failedMessages.Count > 0 && !successAtProcessingSomething ) {
			DEDebug.Log( "Attempting to process failed messages. Count=" + failedMessages.Count );
			successAtProcessingSomething = true;
			for( int i = 0; i < failedMessages.Count; i++ ) {
				if( ProcessMessage( failedMessages[ i ] ) ) {
					failedMessages.RemoveAt( i );
					successAtProcessingSomething = false;
					break;
				}
			}
		}

		// True only when every message succeeded, either at first or on a retry.
		return failedMessages == null || failedMessages.Count == 0;
		
	}

	/// <summary>
	/// Dispatch by the message's id string; ids that match no case fall through to the object named
	/// by objectId. A message matching neither is logged and returns false, which makes
	/// ProcessMessages retry it.
	/// </summary>
	public bool ProcessMessage( DEObjectData message ) {

		if( message.GetString( "id" ) == "resetAchievements" ) {
			return ProcessMessage_ResetAchievements();
		}
		else if( message.GetString( "id" ) == "resetStats" ) {
			return ProcessMessage_ResetStats();
		}
		else if( message.GetString( "id" ) == "giveCurrency" ) {
			return ProcessMessage_GiveCurrency( message );
		}
		else if( message.GetString( "id" ) == "setScore" ) {
			return ProcessMessage_SetScore( message );
		}
		else if( message.GetString( "id" ) == "createRemovable" ) {
			return ProcessMessage_CreateRemovable();
		}
		else if( message.GetString( "id" ) == "progressStats" ) {
			gameStats.DebugProgress();
			return true;
		}
		else if( message.GetString( "id" ) == "upgradeAll" ) {
			return ProcessMessage_UpgradeAll( 1 );
		}
		else if( message.GetString( "id" ) == "downgradeAll" ) {
			return ProcessMessage_UpgradeAll( -1 );
		}
		else if( message.GetString( "id" ) == "resetGameState" ) {
			return ProcessMessage_ResetGameState();
		}
		else if( message.GetString( "id" ) == "unlimitedBuildingsChange" ) {
			unlimitedBuildings = !unlimitedBuildings;
			return true;
		}
		else if( message.GetString( "id" ) == "create" ) {
			return ProcessMessage_Create( message );
		}
		else if( message.GetString( "id" ) == "killAttackingUnits" ) {
			KillAttackingUnits();
			return true;
		}
		else if( message.GetString( "id" ) == "retreat" ) {
			StartRetreat();
			return true;
		}
		else if( message.GetString( "id" ) == "restoreAllStructs" ) {
			return ProcessMessage_RestoreAllStructs( message );
		}
		else if( message.GetString( "id" ) == "fillCurrencyStorage" ) {
			return ProcessMessage_FillCurrencyStorage( message );
		}
		else if( message.GetString("id") == "buySoftCurrency") {
			return ProcessMessage_BuySoftCurrency( message );
		}
		else if( message.GetString( "id" ) == "setPlayerName" ) {
			return ProcessMessage_SetPlayerName( message );
		}
		else if( message.GetString( "id" ) == "inAppPurchase" ) {
			return ProcessMessage_InAppPurchase( message );
		}
		else if( message.GetString( "id" ) == "claimAchievement" ) {
			// Result comes straight from the achievements tracker, so a failed claim counts as a
			// failed message.
			return achievements.Claim( message.GetString( "achievementId" ) );
		}
		else if( message.GetString( "id" ) == "group_promote" ) {
			return ProcessMessage_GroupPromote( message );
		}
		else if( message.GetString( "id" ) == "group_demote" ) {
			return ProcessMessage_GroupDemote( message );
		}
		else if( message.GetString( "id" ) == "group_kick" ) {
			return ProcessMessage_GroupKick( message );
		}
		else if( message.GetString( "id" ) == "receive_troops" ) {
			return ProcessMessage_ReceiveTroops( message );
		}
		else if( message.GetString( "id" ) == "purchase_shield" ) {
			return ProcessMessage_PurchaseShield( message );
		}
		else if( message.GetString( "id" ) == "join_group" ) {
			// Defaults are -1 for groupId and 0 for groupStatus when keys are missing.
			groupId = message.GetInt( "groupId", -1 );
			groupName = message.GetString( "groupName" );
			groupStatus = (PlayerSummary.GroupStatus)message.GetInt( "groupStatus", 0 );
			return true;
		}


		DEObject obj = RetrieveObject( message.GetInt( "objectId" ) );
		if( obj != null ) {
			return obj.ProcessMessage( message );
		}

		DEDebug.LogError( "Failed to process message: " + message.ToString() );
		return false;
	}

	/// <summary>
	/// Swaps in the object list of a fresh default state after shutting down the current objects,
	/// then points each new object back at this world. Runes, points, group and other fields keep
	/// their values.
	/// </summary>
	private bool ProcessMessage_ResetGameState() {
		DEGameState initialGameState = DEDefaultGameState.Create();
		this.Shutdown();
		this.objects = initialGameState.objects;
		for( int i = 0; i < objects.Count; i++ ) {
			objects[ i ].world = this;
		}
		return true;
	}

	/// <summary>
	/// Steps every structure except removables by amount and passes the level through DE.Clamp with
	/// 1 and the spreadsheet's maxLevel as bounds.
	/// </summary>
	private bool ProcessMessage_UpgradeAll( int amount ) {
		for( int i = 0; i < objects.Count; i++ ) {
			DEObject_Structure obj = objects[ i ] as DEObject_Structure;
			if( obj != null && !( obj is DEObject_Removable ) ) {
				obj.level = DE.Clamp( obj.level + amount, 1, obj.spreadsheet.maxLevel );
			}
		}
		return true;
	}

	/// <summary>
	/// Zeroes runes and empties both storage currencies along with the achievement stats;
	/// ProcessMessage_ResetStats does the same but resets all stats.
	/// </summary>
	private bool ProcessMessage_ResetAchievements() {
		_runes = 0;
		EmptyCurrencyStorages( DECurrencyType.LifeForce );
		EmptyCurrencyStorages( DECurrencyType.Currency0 );
		gameStats.ResetAchievements();
		return true;
	}

	private bool ProcessMessage_ResetStats() {
		_runes = 0;
		EmptyCurrencyStorages( DECurrencyType.LifeForce );
		EmptyCurrencyStorages( DECurrencyType.Currency0 );
		gameStats.ResetAll();
		return true;
	}

	private bool ProcessMessage_CreateRemovable() {
		DEObject_Removable.CreateRandomRemovable( this );
		return true;
	}

	/// <summary>
	/// Checks run in order: receipt validation, non-empty orderId, not already delivered, product
	/// known, non-zero rune amount. Runes are credited before the order is recorded, and the
	/// delivered record is what makes a repeated message with the same orderId fail.
	/// </summary>
	private bool ProcessMessage_InAppPurchase( DEObjectData message ) {

		if( !InAppPurchaseValidator.Validate( message, this.worldId ) ) {
			DEDebug.LogError( "Validation of in app purchase failed: " + message.ToString() );
			return false;
		}

		string orderId = message.GetString( "orderId" );
		if( orderId == null || orderId.Length == 0 ) {
			DEDebug.LogError( "Invalid order id" );
			return false;
		}

		if( HasOrderBeenDelivered( orderId ) ) {
			DEDebug.LogError( "Order has already been delivered:" + orderId );
			return false;
		}

		string productId = message.GetString( "productId" );

		DEInAppPurchases.IAPData data = DEInAppPurchases.GetData( productId );
		if( data == null ) {
			DEDebug.LogError( "Could not locate product in catalog: " + productId );
			return false;
		}

		int runesToCredit = data.runes;
		if( runesToCredit == 0 ) {
			DEDebug.LogError( "Runes to deliver = 0" );
			return false;
		}

		_runes += runesToCredit;

		MarkOrderAsDelivered( orderId );

		UserMessages.Report( Priralin.UIText.Get( "received_crystals", runesToCredit.ToString() ) );
		AudioManager.Play( "ui_spend_runes" );

		return true;
	}

	/// <summary>
	/// A player with no group is only logged; the status still goes up. Only a status already at or
	/// above _Max is refused.
	/// </summary>
	private bool ProcessMessage_GroupPromote( DEObjectData message ) {

		if( groupId < 0 || groupName == null || groupName.Length == 0 ) {
			DEDebug.LogError( "Cannot promote a player that's not in a group. gameStateId=" + this.worldId );
		}
		if( groupStatus >= PlayerSummary.GroupStatus._Max ) {
			DEDebug.LogError( "Cannot promote player further! gameStateId=" + this.worldId );
			return false;
		}
		groupStatus = groupStatus + 1;

		UserMessages.Report( Priralin.UIText.Get( "player_promoted_by", message.GetString( "otherPlayerName" ) ) );
		return true;
	}

	/// <summary>
	/// As with promotion, a missing group is only logged; only a status at or below _Min is
	/// refused.
	/// </summary>
	private bool ProcessMessage_GroupDemote( DEObjectData message ) {

		if( groupId < 0 || groupName == null || groupName.Length == 0 ) {
			DEDebug.LogError( "Cannot demote a player that's not in a group. gameStateId=" + this.worldId );
		}
		if( groupStatus <= PlayerSummary.GroupStatus._Min ) {
			DEDebug.LogError( "Cannot demote player further! gameStateId=" + this.worldId );
			return false;
		}
		groupStatus = groupStatus - 1;
		UserMessages.Report( Priralin.UIText.Get( "player_demoted_by", message.GetString( "otherPlayerName" ) ) );
		return true;
	}

	/// <summary>
	/// The message is built from the old groupName before the group fields are cleared.
	/// </summary>
	private bool ProcessMessage_GroupKick( DEObjectData message ) {

		if( groupId < 0 || groupName == null || groupName.Length == 0 ) {
			DEDebug.LogWarning( "User kicked user didn't seem to belong to a group. gameStateId=" + this.worldId );
		}

		UserMessages.Report( Priralin.UIText.Get( "kicked_got", groupName, message.GetString( "otherPlayerName" ) ) );

		groupId = -1;
		groupName = null;
		groupStatus = PlayerSummary.GroupStatus._Min;

		return true;
	}

	/// <summary>
	/// The first embassy in list order handles the message; with none, the message fails and can be
	/// retried.
	/// </summary>
	private bool ProcessMessage_ReceiveTroops( DEObjectData message ) {
		DEObject_Embassy embassy = RetrieveFirst<DEObject_Embassy>();
		if(embassy != null) {
			return embassy.ProcessMessage( message );
		}

		DEDebug.LogError( "Unable to process receive_troops message: embasy not found!" );
		return false;
	}

	/// <summary>
	/// Scans order_0, order_1, ... and stops at the first empty slot, relying on
	/// MarkOrderAsDelivered leaving no gaps.
	/// </summary>
	public bool HasOrderBeenDelivered( string orderId ) {
		int p = 0;
		while( deliveredPurchases != null ) {
			string id = deliveredPurchases.GetString( "order_" + p );

			if( id == null || id.Length == 0 ) {
				return false;
			}
			if( id == orderId ) {
				return true;
			}

			p++;
		}

		return false;
	}

	/// <summary>
	/// Writes into the first empty order_N slot, so ids stay contiguous in delivery order.
	/// </summary>
	void MarkOrderAsDelivered( string orderId ) {
		if( deliveredPurchases == null ) {
			deliveredPurchases = new DEObjectData();
		}
		int p = 0;
		while( true ) {
			string s = "order_" + p;
			string id = deliveredPurchases.GetString( s );

			if( id == null || id.Length == 0 ) {
				deliveredPurchases.SetString( s, orderId );
				break;
			}

			p++;
		}
	}

	/// <summary>
	/// Trims before checking, so surrounding spaces neither count toward the two-character minimum
	/// nor get stored. A valid name is also written to Unity's PlayerPrefs under playerName.
	/// </summary>
	private bool ProcessMessage_SetPlayerName(DEObjectData message) {
		string name = message.GetString( "playerName" );
		if(name != null) {
			name = name.Trim();
		}

		if( !IsValidName( name ) ) {
			UserMessages.ReportId( "invalid_player_name" );
			return false;
		}

		playerName = name;
		PlayerPrefs.SetString( "playerName", playerName );
		return true;
	}

	/// <summary>
	/// Needs at least two characters, no character rejected by
	/// DEObjectData.ContainsInvalidCharacters, and every character in the whitelist below.
	/// </summary>
	public static bool IsValidName( string name ) {
		if( name == null || name.Length < 2 || DEObjectData.ContainsInvalidCharacters( name ) ) {
			return false;
		}

		return AreAllCharactersValid( name );
	}

	/// <summary>
	/// Character-by-character lookup against a fixed whitelist; the comparison is case-sensitive
	/// and exact, and an empty string passes.
	/// </summary>
	public static bool AreAllCharactersValid( string name ) {
		const string validCharacters = " ¢£¨©«\u00AD®°´µ¸ÀÁÂÃÄÅÆÇÈÉÊËÌÍÎÏÐÑÒÓÔÕÖ×ØÙÚÛÜÝÞßàáâãäåæçèéêëìíîïðñòóôõö÷øùúûüýþÿ!#$%&()*+,-.0123456789:<>@ABCDEFGHIJKLMNOPQRSTUVWXYZ[]^_`abcdefghijklmnopqrstuvwxyz{|}";
		for( int i = 0; i < name.Length; i++ ) {
			bool found = false;
			for( int j = 0; j < validCharacters.Length; j++ ) {
				if( name[ i ] == validCharacters[ j ] ) {
					found = true;
					break;
				}
			}
			if( !found ) {
				return false;
			}
		}
		return true;
	}

	private bool ProcessMessage_RestoreAllStructs( DEObjectData message ) {
		RestoreStructureHitpoints();
		return true;
	}

	private bool ProcessMessage_GiveCurrency( DEObjectData message ) {

		// Adds the signed runes amount and floors the result at zero. Example: 50 runes and runes
		// = -80 give 0.
		_runes = ( _runes + message.GetInt( "runes" ) ) >= 0 ? ( _runes + message.GetInt( "runes" ) ) : 0;
		//lifeforce
		if( message.GetInt( "currencyB" ) >= 0 ) {
			DepositCurrency( DECurrencyType.LifeForce, message.GetInt( "currencyB" ) );
		}
		else {
			EmptyCurrencyStorages( DECurrencyType.LifeForce );
		}
		//silver
		if( message.GetInt( "currencyA" ) >= 0 ) {
			DepositCurrency( DECurrencyType.Currency0, message.GetInt( "currencyA" ) );
		}
		else {
			EmptyCurrencyStorages( DECurrencyType.Currency0 );
		}

		return true;
	}

	private bool ProcessMessage_SetScore( DEObjectData message ) {
		totalPoints = message.GetInt( "score" );
		return true;
	}

	/// <summary>
	/// Caps the purchase to free storage and then prices it. Example: capacity 1000 with 900 stored
	/// and a request of 300 buys 100. When the storages are full the amount becomes 0; a zero price
	/// from the calculator makes the message fail.
	/// </summary>
	private bool ProcessMessage_BuySoftCurrency(DEObjectData message) {
		DECurrencyType currencyType = message.GetCurrencyType( "currencyType" );

		if(currencyType >= DECurrencyType.Num) {
			DEDebug.LogError( "Invalid currency type" );
			return false;
		}

		int amount = message.GetInt( "amount" );
		
		if( amount <= 0 ) {
			DEDebug.LogError( "Invalid amount to buy" );
			return false;
		}

		int totalStored;
		int totalStorage;
		CalcTotalCurrency( currencyType, out totalStored, out totalStorage );

		// cap at the amount that fills all the storage
		if( amount > totalStorage - totalStored ) {
			amount = totalStorage - totalStored;
		}



		int specialCurrencyCost = DECurrencyCalculator.CurrencyToPremiumCurrency( amount, currencyType );
		if( specialCurrencyCost == 0 ) {
			DEDebug.LogError( "specialCurrencyCost = 0" );
			return false;
		}

		// Runes are checked before anything is taken, so a failure here changes nothing.
		if( runes < specialCurrencyCost ) {
			UserMessages.ReportId( "not_enough_crystals" );
			DEDebug.LogError( "Not enough special currency!!" );
			return false;
		}

		DeductRunes( specialCurrencyCost );
		DepositCurrency( currencyType, amount );

		return true;
	}

	/// <summary>
	/// Fills a fraction from 0 to 1 of the free space, priced by ComputeRunesForStorageFill. A zero
	/// amount means nothing to fill and reports storages_full; nothing is charged until both checks
	/// pass.
	/// </summary>
	private bool ProcessMessage_FillCurrencyStorage( DEObjectData message ) {
		DECurrencyType currencyType = message.GetCurrencyType( "currencyType" );
		if( currencyType >= DECurrencyType.Num ) {
			DEDebug.LogError( "Invalid currency type" );
			return false;
		}

		float percentage = message.GetFloat( "percentage" );
		if( percentage > 1 || percentage < 0 ) {
			DEDebug.LogError( "Invalid percentage to fill storage by" );
			return false;
		}

		int runeNeeded;
		int amount;
		ComputeRunesForStorageFill( currencyType, percentage, out runeNeeded, out amount );

		if(amount == 0) {
			UserMessages.ReportId( "storages_full" );
			return false;
		}
		if(runes < runeNeeded) {
			UserMessages.ReportId( "not_enough_crystals" );
			return false;
		}

		DeductRunes( runeNeeded );
		DepositCurrency( currencyType, amount );

		return true;
	}

	/// <summary>
	/// Validation runs before any charge: object type, map bounds, deploy rules for units,
	/// obstruction and quantity limits for structures, then builders, and only then the currency is
	/// deducted. So an early failure leaves nothing to refund.
	/// </summary>
	private bool ProcessMessage_Create( DEObjectData message ) {

		string objectTypeId = message.GetString( "objectTypeId" );

		DEObject obj = DEObjectFactory.Create( objectTypeId );
		if( obj == null ) {
			DEDebug.LogError( "Couldn't create object with objectTypeId='" + objectTypeId + "'" );
			return false;
		}

		// Set before the placement checks so they run with this world attached.
		obj.world = this;

		Vector2 position = message.GetVector2( "pos" );

		obj.SetPosition( position );
		obj.AlignToGrid();

		if( obj is DEObject_Structure && !Map.IsWithinBuildableBounds( obj ) ) {
			UserMessages.ReportId( "out_of_bounds" );
			return false;
		}

		if( obj is DEObject_Unit && !Map.IsWithinBounds( obj.position2D ) ) {
			UserMessages.ReportId( "out_of_bounds" );
			return false;
		}

		// Units whose spreadsheet allows deploying anywhere skip CanDeployUnitAt.
		if( obj is DEObject_Unit && !obj.spreadsheet.allowDeployAnywhere && !CanDeployUnitAt( obj.position2D ) ) {
			return false;
		}
		
		if( obj is DEObject_Structure && !( obj as DEObject_Structure ).CanExistAtCurrentPosition() ) {
			obj.Shutdown();
			UserMessages.ReportId( "cannot_create_obstructed" );
			return false;
		}

		DEObject_Structure structure = obj as DEObject_Structure;

		if( structure != null && structure.HasMaxQuantityBeenReached() ) {
			UserMessages.ReportId( "exceeded_number_of_structures" );
			return false;
		}

		// Checked before AddObject, so the new structure is not yet counted among those upgrading.
		if( structure != null && !HasBuildersToBuildOrUpgrade( structure ) ) {
			UserMessages.ReportId( "not_enough_builders" );
			return false;
		}

		if( structure != null && !DeductCurrencyForBuildOrUpgrade( structure ) ) {
			return false;
		}

		// Saved objects get the next fixed id; others get 0 here, which AddObject turns into a
		// negative temporary id.
		obj.id = obj.isSavedWithGameState ? NextFixedObjectId() : 0;
		AddObject( obj );

		if( structure != null ) {
			// Start at level 0 - hp = 0
			// Will increase as it is built.
			structure.level = 0;
			structure.RestoreHitpoints();
			structure.StartUpgrading();

			structure.SurroundWithConnectionsIfNecessary();
		}

		DEObject_Unit unit = obj as DEObject_Unit;
		if( unit != null ) {
			// Level and houseId come from the message; houseId defaults to -1 when absent.
			unit.level = message.GetInt( "level" );
			unit.houseId = message.GetInt( "houseId", -1 );
			unit.RestoreHitpoints();

			if( message.GetBool( "createEffect", false ) ) {
				RenderObjectManager.CreateUISystemEffect( unit.spreadsheet.deploymentEffect, position );
				AudioManager.Play( unit.spreadsheet.deploymentAudioId, position );
			}
		}

		return true;
	}

	// returns true if there's enough to build and deducts resources from silos;
	// otherwise, returns false and shows error message.
	public bool DeductCurrencyForBuildOrUpgrade( DEObject_Structure structure ) {
		// Takes LifeForce, then Currency0, then runes. When a later step fails, the earlier
		// deductions are deposited back and their spend stats reduced, so a failed call leaves
		// balances and stats as they were, apart from anything that does not fit back into
		// storage.
		if( structure.spreadsheet.currencyBCost > 0 ) {
			if(!DeductCurrency( DECurrencyType.LifeForce, structure.spreadsheet.currencyBCost )) {
				UserMessages.Report( Priralin.UIText.Get( "cannot_afford_structure_life_force", structure.spreadsheet.currencyBCost.ToString() ) );
				DEDebug.LogError( "Error: not enough currency A" );
				return false;
			}
		}
		if( structure.spreadsheet.currencyACost > 0 ) {
			if( !DeductCurrency( DECurrencyType.Currency0, structure.spreadsheet.currencyACost ) ) {
				DepositCurrency( DECurrencyType.LifeForce, structure.spreadsheet.currencyBCost );
				gameStats.totalCurrencyBSpend -= structure.spreadsheet.currencyBCost;
				UserMessages.Report( Priralin.UIText.Get( "cannot_afford_structure_silver", structure.spreadsheet.currencyACost.ToString() ) );
				DEDebug.LogError( "Error: not enough currency B" );
				return false;
			}
		}
		if( structure.spreadsheet.currencyPCost > 0 ) {
			if( !DeductRunes( structure.spreadsheet.currencyPCost ) ) {
				DepositCurrency( DECurrencyType.LifeForce, structure.spreadsheet.currencyBCost );
				gameStats.totalCurrencyBSpend -= structure.spreadsheet.currencyBCost;
				DepositCurrency( DECurrencyType.Currency0, structure.spreadsheet.currencyACost );
				gameStats.totalCurrencyASpend -= structure.spreadsheet.currencyACost;
				DEDebug.LogError( "Error: not enough currency P" );
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Refuses without change when the balance is short; the parameter hides the runes property,
	/// hence this.runes.
	/// </summary>
	public bool DeductRunes( int runes ) {
		if( this.runes >= runes ) {
			_runes -= runes;
			return true;
		}
		return false;
	}

	/// <summary>
	/// No cap or sign check; the amount is added as given.
	/// </summary>
	public void GiveRunes( int amount ) {
		_runes += amount;
	}

	public void RestoreStructureHitpoints() {
		for( int i = 0; i < objects.Count; i++ ) {
			DEObject_Structure structure = objects[ i ] as DEObject_Structure;
			if( structure != null ) {
				structure.RestoreHitpoints();
			}
		}
	}

	/// <summary>
	/// CurrencyP is the rune balance with an unbounded int.MaxValue capacity; other currencies are
	/// summed over all storage objects, both stored units and maximum capacity.
	/// </summary>
	public void CalcTotalCurrency( DECurrencyType currencyType, out int totalStored, out int totalStorage ) {
		if( currencyType == DECurrencyType.CurrencyP ) {
			totalStored = runes;
			totalStorage = int.MaxValue;
			return;
		}

		totalStored = 0;
		totalStorage = 0;
		for( int i = 0; i < objects.Count; i++ ) {
			DEObject_Storage storage = objects[ i ] as DEObject_Storage;
			if( storage != null ) {
				totalStored += storage.GetUnitsStored( currencyType );
				totalStorage += storage.GetMaxStorage( currencyType );
			}
		}
	}

	// considers the storages and extractors available to be looted in enemy bases.

	public void CalcTotalCurrencyAvailableForLoot(
		DECurrencyType currencyType, 
		out int totalStored, 
		out int totalStorage 
	) {
		// Same sums as CalcTotalCurrency but extractors' holdings and capacity are included, since
		// both can be looted.
		totalStored = 0;
		totalStorage = 0;
		for( int i = 0; i < objects.Count; i++ ) {
			DEObjectBase obj = objects[ i ];
			if(obj is DEObject_Storage ) {
				DEObject_Storage storage = obj as DEObject_Storage;
				if( storage != null ) {
					totalStored += storage.GetUnitsStored( currencyType );
					totalStorage += storage.GetMaxStorage( currencyType );
				}
			}
			if( obj is DEObject_Extractor) {
				DEObject_Extractor extractor = obj as DEObject_Extractor;
				if( extractor != null ) {
					totalStored += extractor.GetCurrentStorage( currencyType );
					totalStorage += extractor.GetMaxStorage( currencyType );
				}
			}
		}
	}

	/// <summary>
	/// Only checks the stored total against attackCurrencyCost; nothing is taken here.
	/// </summary>
	public bool HasCurrencyForAttack() {
		int totalStored = 0;
		int totalStorage = 0;
		if( DE.isGC ) {
			CalcTotalCurrency( DECurrencyType.Currency0, out totalStored, out totalStorage );
		}
		else {
			CalcTotalCurrency( DECurrencyType.LifeForce, out totalStored, out totalStorage );
		}
		return totalStored >= attackCurrencyCost;
	}

	/// <summary>
	/// A zero or negative amount succeeds without touching stats. Otherwise the total is checked
	/// first and storages are drained in list order. Example: 300 owed with storages holding 200
	/// and 150 takes 200 and then 100. Spend stats record the full requested amount, and only for
	/// Currency0 and LifeForce.
	/// </summary>
	public bool DeductCurrency( DECurrencyType currencyType, int amount ) {
		if( amount <= 0 ) {
			return true;
		}

		int requestedAmount = amount;
		int totalStored;
		int totalStorage;
		CalcTotalCurrency( currencyType, out totalStored, out totalStorage );
		if( totalStored >= amount ) {
			for( int i = 0; i < objects.Count; i++ ) {
				DEObject_Storage storage = objects[ i ] as DEObject_Storage;
				if( storage != null ) {
					amount -= storage.Withdraw( currencyType, amount );
					if( amount <= 0 ) {
						if( currencyType == DECurrencyType.Currency0 ) {
							gameStats.totalCurrencyASpend += requestedAmount;
						}
						if( currencyType == DECurrencyType.LifeForce ) {
							gameStats.totalCurrencyBSpend += requestedAmount;
						}
						return true;
					}
				}
			}
			// Reached only when the storages together gave less than the total promised; what was
			// withdrawn stays withdrawn and the call returns false.
			DEDebug.LogError( "Deducted currency but didn't conclude transaction!" );
		}
		return false;
	}

	/// <summary>
	/// Withdraws each storage's full holding; the return value is always true.
	/// </summary>
	public bool EmptyCurrencyStorages( DECurrencyType currencyType ) {
		for( int i = 0; i < objects.Count; i++ ) {
			DEObject_Storage storage = objects[ i ] as DEObject_Storage;
			if( storage != null ) {
				storage.Withdraw( currencyType, storage.GetUnitsStored( currencyType ) );
			}
		}
		return true;
	}

	/// <summary>
	/// Fills storages in list order and returns what did not fit. Example: 500 into silos with 300
	/// and 100 free returns 100.
	/// </summary>
	public int DepositCurrency( DECurrencyType currencyType, int amount ) {
		for( int i = 0; i < objects.Count; i++ ) {
			DEObject_Storage silo = objects[ i ] as DEObject_Storage;
			if( silo != null ) {
				amount -= silo.Deposit( currencyType, amount );
				if( amount <= 0 ) {
					break;
				}
			}
		}
		return amount;
	}

	/// <summary>
	/// Credits both looted currencies to this world; anything beyond capacity is lost.
	/// </summary>
	public bool DepositLoot( DEBattleSummary stats ) {
		if( stats != null ) {
			DepositCurrency( DECurrencyType.Currency0, stats.currencyATaken );
			DepositCurrency( DECurrencyType.LifeForce, stats.currencyBTaken );
			return true;
		}
		return false;
	}

	/// <summary>
	/// Removes loot from this world; each DeductCurrency fails as a whole when its total is short,
	/// but the result is not checked here.
	/// </summary>
	public bool ExtractLoot( DEBattleSummary stats ) {
		if( stats != null ) {
			DeductCurrency( DECurrencyType.Currency0, stats.currencyATaken );
			DeductCurrency( DECurrencyType.LifeForce, stats.currencyBTaken );
			return true;
		}
		return false;
	}

	/// <summary>
	/// For each housed unit with a valid houseId, asks the matching house to remove it and counts
	/// the removals that succeed. Missing houses, failed removals and units without a house are
	/// logged and skipped.
	/// </summary>
	public int ExtractUnits( HousedUnits housedUnits ) {

		int count = 0;

		for( int i = 0; i < housedUnits.Size(); i++ ) {
			HousedUnit housedUnit = housedUnits.GetAt( i );
			if( housedUnit != null && housedUnit.houseId >= 0 ) {
				DEDebug.Log( "Retrieving houseId=" + housedUnit.houseId + " from worldId=" + worldId );
				DEObject_UnitStorage house = RetrieveObject( housedUnit.houseId ) as DEObject_UnitStorage;
				if( house != null ) {
					if( house.HasUnit( housedUnit, true ) ) {
						count++;
					}
					else {
						DEDebug.LogError( "Unable to remove unit '" + housedUnit.ToString() + "' from house '" + house.ToString() + "'. gameStateId=" + this.worldId.ToString() );
					}
				}
				else {
					DEDebug.LogError( "House for unit couldn't be found or cast to DEObject_UnitStorage: " + housedUnit );
				}
			}
			else {
				DEDebug.LogWarning( "Unable to retrieve housed unit: " + housedUnit );
			}
		}


		return count;
	}

	/// <summary>
	/// Buffer starts at 4 and stops at the first null slot, as GetObjects leaves unused slots null.
	/// When requested and the embassy holds troops, a synthetic forcesdeployer entry stands for all
	/// of them, carrying the embassy's id and level.
	/// </summary>
	public List<HousedUnit> ListAvailableUnits(bool includeForcesDeployer) {
		List<HousedUnit> returnValue = new List<HousedUnit>();
		DEObject_UnitStorage [] storages = GetObjects<DEObject_UnitStorage>( null, 4 );

		if( storages != null ) {
			for( int i = 0; i < storages.Length && storages[i] != null; i++ ) {
				DEObject_UnitStorage storage = storages[ i ];
				if( storage.spreadsheet.allowUnitDeployment ) {
					foreach( HousedUnit housedUnit in storage.housedUnits ) {
						returnValue.Add( housedUnit );
					}
				}
			}
		}

		if( includeForcesDeployer ) {
			DEObject_Embassy embassy = RetrieveFirst<DEObject_Embassy>();
			if( embassy != null && embassy.housedUnits.totalHousingSpaceUsed > 0 ) {
				HousedUnit forcesDeployer = new HousedUnit();
				forcesDeployer.houseId = embassy.id;
				forcesDeployer.level = embassy.level;
				forcesDeployer.objectTypeId = "forcesdeployer";
				returnValue.Add( forcesDeployer );
			}
		}

		return returnValue;
	}

	public bool DeductCurrencyForAttack() {
		if( DE.isGC ) {
			return DeductCurrency( DECurrencyType.Currency0, attackCurrencyCost );
		}
		return DeductCurrency( DECurrencyType.LifeForce, attackCurrencyCost );
	}

	/// <summary>
	/// Housing buildings that allow deployment are tried first. A forcesdeployer descriptor then
	/// uses the first embassy: the first removal empties it and sets hasUsedAttack, and later calls
	/// return hasUsedAttack, so repeats report true without removing anything.
	/// </summary>
	public bool HasUnit( UnitDescriptor unit, bool removeIt ) {
		
		for( int i = 0; i < objects.Count; i++ ) {
			DEObject_UnitStorage housingBuilding = objects[ i ] as DEObject_UnitStorage;
			if( housingBuilding != null && housingBuilding.spreadsheet.allowUnitDeployment ) {
				if( housingBuilding.HasUnit( unit, removeIt ) ) {
					return true;
				}
			}
		}

		if( unit.objectTypeId == "forcesdeployer" ) {
			DEObject_Embassy embassy = RetrieveFirst<DEObject_Embassy>();
			if(embassy != null) {
				if(!embassy.hasUsedAttack && embassy.housedUnits.totalHousingSpaceUsed > 0 && removeIt) {
					embassy.hasUsedAttack = true;
					embassy.housedUnits.RemoveAll();
					return true;
				}
				else {
					return embassy.hasUsedAttack;
				}
			}
		}
		
		return false;
	}

	// deduct items bought for a battle, by retrieving the message sent to execute them
	public void DeductItemsForBattleMessage( DEObjectData command ) {

		if( command == null ) {
			DEDebug.LogError( "Couldn't process null command!" );
			return;
		}

		if( command.GetString( "id" ) == "create" ) {
			UnitDescriptor unit = new UnitDescriptor();
			unit.objectTypeId = command.GetString( "objectTypeId" );
			unit.level = command.GetInt( "level" );
			unit.houseId = command.GetInt( "houseId", -1 );
			HasUnit( unit, true );
		}
	}

	/// <summary>
	/// Any non-friendly unit counts, including units with no hit points left.
	/// </summary>
	public bool HasAttackingUnits() {
		for( int i = 0; i < objects.Count; i++ ) {
			DEObject_Unit unit = objects[ i ] as DEObject_Unit;
			if( unit != null ) {
				if( !unit.friendly ) {
					return true;
				}
			}
		}
		return false;
	}


	public int CountUpgradingBuildings() {
		int count = 0;
		foreach( DEObjectBase o in objects ) {
			DEObject_Structure structure = o as DEObject_Structure;
			if( structure != null && structure.upgrading ) {
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// A structure that does not need a builder may be placed at level 0 freely. Otherwise each
	/// hutch is one builder, and there must be fewer structures upgrading than hutches. Example: 2
	/// hutches and 2 upgrading gives false.
	/// </summary>
	public bool HasBuildersToBuildOrUpgrade( DEObject_Structure structure ) {

		if( structure == null ) {
			return false;
		}

		// may build walls, etc without builders.
		if( !structure.spreadsheet.requiresBuilderToBuild && structure.level == 0 ) {
			return true;
		}

		int builders = CountObjectsOfType<DEObject_Hutch>();
		int structuresUpgrading = CountUpgradingBuildings();

		return structuresUpgrading < builders;
	}

	/// <summary>
	/// Counts targetable structures other than walls and the share at zero hit points. When DE.isGC
	/// is set and a high command exists, that share is halved and 0.5 is added once a high command
	/// is destroyed. Example: 4 of 10 destroyed, high command among them: 0.4 × 0.5 + 0.5 = 0.7.
	/// </summary>
	public float CalcPercentageOfDestroyedStructures() {
		float total = 0;
		float destroyed = 0;

		bool couldNotFindHighCommand = false;


		bool isGC =  DE.isGC;
		bool foundHighCommand = false;

		for( int i = 0; i < objects.Count; i++ ) {
			DEObject_Structure structure = objects[ i ] as DEObject_Structure;

			// Set for any high command, even one that is not targetable and therefore not counted.
			if(structure is DEObject_HighCommand ) {
				foundHighCommand = true;
			}

			if( structure != null && !(structure is DEObject_Wall) && structure.isTargetable ) {
				total++;
				if(structure.hitPoints <= 0) {
					destroyed++;
					if(structure is DEObject_HighCommand ) {
						couldNotFindHighCommand = true;
					}
				}
			}
		}

		float p = total > 0 ? destroyed / total : 0;

		if(isGC && foundHighCommand) {
			p *= 0.5f;
			if( couldNotFindHighCommand ) {
				p += 0.5f;
			}
		}

		return p;

	}

    /// <summary>
    /// The points gap ap - dp over 400 is passed to DE.Clamp01; call the result r. A higher
    /// attacking score gives k = -20r, a lower one gives k = 20r, then loss = -20 + k and victory =
    /// loss + 40. Example: ap 500 and dp 300 with r = 0.5 gives loss -30 and victory 10; equal
    /// scores give -20 and 20.
    /// </summary>
    public static void CalcAvailablePointsForAttack(int ap, int dp, out int lossPoints, out int victoryPoints) {
        int deltaPoints = (ap - dp);
        
        const float max = 400;
        float k = 0;
        if (deltaPoints > 0) {
            k = -20 * DE.Clamp01( deltaPoints / max);
        }
        else {
            k = 20 * DE.Clamp01( -deltaPoints / max);
        }
        lossPoints = (int)(-20 + k);
        victoryPoints = lossPoints + 40;
    }

    /// <summary>
    /// Below 50% destroyed the loss is scaled by 1 - 2 × pct; from 50% up the victory is scaled by
    /// 2 × (pct - 0.5), so exactly 50% gives 0. Example with loss -20 and victory 20: 25% gives
    /// -10, 75% gives 10. Casting to int truncates toward zero.
    /// </summary>
    public static int CalcBattlePointChange(int ap, int dp, float percentageDestroyed) {
        int loss, victory;
        CalcAvailablePointsForAttack(ap, dp, out loss, out victory);
        
        int returnValue = 0;
        if( percentageDestroyed < 0.5f ) {
            float p = 1 - percentageDestroyed * 2;
            returnValue = (int)(loss * p );
        }
        else {
            float p = (percentageDestroyed - 0.5f) * 2;
            returnValue = (int)( victory * p );
        }

        return returnValue;
    }

    void TestPoints(int ap, int dp, float percentageDestroyed) {
        int loss, victory;
        CalcAvailablePointsForAttack( ap, dp, out loss, out victory );
        int change = CalcBattlePointChange( ap, dp, percentageDestroyed );
        DEDebug.Log( "ap=" + ap + " dp=" + dp + " pc=" + percentageDestroyed + " change=" + change );
    }

    /// <summary>
    /// Convenience overload that drops the victory flag.
    /// </summary>
    public static int CalcBattlePointChange( DEGameState attackerWorld, DEGameState targetWorld ) {
        bool attackerVictory;
        return CalcBattlePointChange( attackerWorld, targetWorld, out attackerVictory );
    }

    /// <summary>
    /// Limits the change so the attacking world cannot lose more points than it has, nor gain more
    /// than the target holds. Example: an attacking world with 15 points and a change of -20 gets
    /// -15. Victory means at least 50% destroyed, matching the sign switch in the formula.
    /// </summary>
    public static int CalcBattlePointChange( DEGameState attackerWorld, DEGameState targetWorld, out bool attackerVictory ) {
        float percentageDestroyed = targetWorld.CalcPercentageOfDestroyedStructures();

        int returnValue = CalcBattlePointChange( attackerWorld.totalPoints, targetWorld.totalPoints, percentageDestroyed );

        if( returnValue < 0 && attackerWorld.totalPoints + returnValue < 0 ) {
            returnValue = -attackerWorld.totalPoints;
        }
        if( returnValue > 0 && returnValue > targetWorld.totalPoints ) {
            returnValue = targetWorld.totalPoints;
        }

        attackerVictory = ( percentageDestroyed >= 0.5f );

        return returnValue;
    }
        
	public bool HasObjectsOfType<T>() where T : DEObjectBase {
		for( int i = 0; i < objects.Count; i++ ) {
			if( objects[ i ] is T ) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Fills a fraction of free capacity, truncated to an int. Example: capacity 1000, 400 stored,
	/// 0.5 gives 300. An amount of 0 costs 0 runes without calling the calculator; otherwise the
	/// price comes from the single-argument calculator overload, which takes no currency type.
	/// </summary>
	public void ComputeRunesForStorageFill(DECurrencyType currencyType, float percentage, out int runeCost, out int currencyAmount) {
		percentage = DE.Clamp01( percentage );
		int totalStored;
		int totalStorage;
		CalcTotalCurrency( currencyType, out totalStored, out totalStorage );
		int available = totalStorage - totalStored;
		int amount = (int)( percentage * (float)available );
		currencyAmount = amount;

		if( currencyAmount == 0 ) {
			runeCost = 0;
			return;
		}

		runeCost = DECurrencyCalculator.CurrencyToPremiumCurrency( currencyAmount );
	}

	/// <summary>
	/// Answers only while the home town screen is showing and leaderboard data has arrived;
	/// otherwise it returns false with -1.
	/// </summary>
	public bool GetLeaderboardPosition( out int leaderboardPosition ) {
		leaderboardPosition = -1;

		GameScreen_Town_Home home = (Game.currentScreen as GameScreen_Town_Home);
		if( home!=null && Leaderboard.HasReceivedLeaderboard() ) {
			leaderboardPosition = Leaderboard.GetPositionInLeaderboard( this.worldId );
			return true;
		}

		return false;
	}

	/// <summary>
	/// Cost rises by maxCost per 1000 points the target is ahead, or per 200 points it is behind,
	/// and DE.Clamp is applied with bounds 1 and maxCost. Example: own 1000 against 1500 gives 50,
	/// against 800 gives 100, and an equal score gives 0 before DE.Clamp.
	/// </summary>
	public int ComputeCostToAttackPlayerWithPoints( int targetsPoints ) {
		const int maxCost = 100;
		const float maxDifferenceToConsider = 1000;
		const float stepSizeWhenLosing = 200;

		float stepDifference = targetsPoints - this.totalPoints;
		float crystalsToAttack;

		if( stepDifference >= 0 ) {
			crystalsToAttack = stepDifference / maxDifferenceToConsider * maxCost;
		}
		else {
			crystalsToAttack = -( stepDifference / stepSizeWhenLosing ) * maxCost;
		}

		return (int)DE.Clamp( crystalsToAttack, 1, maxCost );
	}

	public bool IsWalkable( Vector2 position ) {
		return IsWalkable( Map.PositionToTileIndex( position ) );
	}

	/// <summary>
	/// Out-of-range indices are never walkable. A tile is walkable when empty, when its structure
	/// is navigable, or when that structure has no hit points left.
	/// </summary>
	public bool IsWalkable( int tileIndex ) {
		if(tileIndex >= navigationGrid.Length || tileIndex < 0 ) {
			return false;
		}

		return navigationGrid[ tileIndex ] == null || navigationGrid[ tileIndex ].isNavigable || navigationGrid[ tileIndex ].hitPoints <= 0;
	}

	/// <summary>
	/// Sums the space left in every barracks; GetObjects with no buffer leaves trailing nulls,
	/// which end the loop.
	/// </summary>
	public int housingSpaceAvailable {
		get {
			DEObject_Barracks[] barracks = GetObjects<DEObject_Barracks>( null );
			int housingSpace = 0;
			for( int i = 0; barracks != null && i < barracks.Length && barracks[ i ] != null; i++ ) {
				housingSpace += barracks[ i ].GetHousingSpaceLeft();
			}
			return housingSpace;
		}
	}

	/// <summary>
	/// Only battle id 0 or a null attacking world is refused, so -1 passes. The summary is rebuilt
	/// from battleSummary's data rather than handing out the lazily created instance, then stamped
	/// with the point change, destruction share and both sides' names, ids, groups and scores.
	/// </summary>
	public DEBattleSummary GetFinalBattleSummary( DEGameState attackingWorld, int battleId ) {

		if( battleId == 0 || attackingWorld == null ) {
			DEDebug.LogError( "GetFinalBattleSummary - invalid params" );
			return null;
		}

		DEBattleSummary returnValue = DEBattleSummary.FromData( battleSummary.ToData() );
		returnValue.id = battleId;
		returnValue.attackersPointChange = DEGameState.CalcBattlePointChange( attackingWorld, this );
		returnValue.percentageDestroyed = CalcPercentageOfDestroyedStructures();
		returnValue.attackerName = attackingWorld.playerName;
		returnValue.attackerId = attackingWorld.worldId;
		returnValue.attackerGroupId = attackingWorld.groupId;
		returnValue.attackerGroupName = attackingWorld.groupName;
		returnValue.attackerTotalPoints = attackingWorld.totalPoints;
		returnValue.defenderName = this.playerName;
		returnValue.defenderId = this.worldId;
		returnValue.defenderGroupId = this.groupId;
		returnValue.defenderGroupName = this.groupName;
		returnValue.defenderTotalPoints = this.totalPoints;
		return returnValue;
	}

	/// <summary>
	/// Gives each non-navigable structure its own index in list order, starting at 0.
	/// </summary>
	public void InvalidateNetworkPowerCaches() {
		int lastCacheIndex = 0;
		for( int i = 0; i < ObjectCount(); i++ ) {
			DEObject_Structure structure = GetObjectByIndex( i ) as DEObject_Structure;
			if( structure != null && !structure.isNavigable ) {
				structure.InvalidateNetworkPowerCache( lastCacheIndex++ );
			}
		}
	}

	/// <summary>
	/// Checks run in order: known type, cooldown over, runes paid. An active shield is extended
	/// from its current expiry, not from now. Example: one day left plus a two-day shield gives
	/// three days. The cooldown starts only after payment succeeds.
	/// </summary>
	private bool ProcessMessage_PurchaseShield( DEObjectData message ) {

		int shieldId = message.GetInt( "shieldId" );
		DEProtectionType protectionType = DEProtectionTypes.GetById( shieldId );
		if(protectionType == null) {
			DEDebug.LogError( "Unable to find protectionId=" + shieldId );
			return false;
		}

		if( !CanPurchaseShield( protectionType ) ) {
			DEDebug.LogError( "Can't purchase shield as it hasn't cooled down yet: " + shieldId );
			return false;
		}

		if( DeductRunes( protectionType.cost ) ) {
			if( shieldTimeLeft.TotalMinutes > 0 ) {
				shieldExpiresOn = shieldExpiresOn.AddDays( protectionType.days );
			}
			else {
				shieldExpiresOn = now.AddDays( protectionType.days );
			}
			StartShieldCooldown( protectionType );
			return true;
		}
		else {
			DEDebug.LogError( "Unable to purchase shield. Hack attempt?" );
			return false;
		}

	}

	/// <summary>
	/// The shield can be bought once no cooldown time is left.
	/// </summary>
	public bool CanPurchaseShield( DEProtectionType type ) {
		return GetShieldCoolDown( type ).TotalMinutes <= 0;
	}

	/// <summary>
	/// Grows the array first so a type id added after the array was made has a slot; new slots hold
	/// the default DateTime, which counts as expired. Null means no cooldowns, so zero is returned.
	/// </summary>
	public TimeSpan GetShieldCoolDown( DEProtectionType type ) {
		FixupShieldCooldownArraySize();
		if(shieldCooldownExpiries == null) {
			return TimeSpan.Zero;
		}
		if( shieldCooldownExpiries[type.id] > now ) {
			return shieldCooldownExpiries[ type.id ].Subtract( now );
		}
		return TimeSpan.Zero;
	}

	/// <summary>
	/// Allocates one slot per protection type on first use, then sets this type's expiry to now
	/// plus its coolDownDays.
	/// </summary>
	void StartShieldCooldown( DEProtectionType type ) {
		if( shieldCooldownExpiries == null ) {
			shieldCooldownExpiries = new DateTime[DEProtectionTypes.count];
		}
		FixupShieldCooldownArraySize();

		shieldCooldownExpiries[ type.id ] = now.AddDays( type.coolDownDays );
	}

	void FixupShieldCooldownArraySize() {
		// in case we've init'ed the array and then added a new kind of shield. e.g. purchased a shield, then we shipped an update with new shield kind and now arr is too small for it.
		if( shieldCooldownExpiries == null ) {
			return;
		}
		// Copies existing expiries into a larger array so earlier cooldowns survive growth.
		if( shieldCooldownExpiries.Length < DEProtectionTypes.count ) {
			DateTime[] copy = new DateTime[DEProtectionTypes.count];
			Array.Copy( shieldCooldownExpiries, copy, shieldCooldownExpiries.Length );
			shieldCooldownExpiries = copy;
		}
	}
}
