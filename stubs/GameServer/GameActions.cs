// The game server stand-in (a plain server that lets the client run, not the product's server): the actions.
// Worlds, groups and chats are kept in memory. A world is made by DEDefaultGameState.Create() at "new_game" and changed
// by the commands of "edit_action", applied through DEGameState.ProcessMessage at the server's time.
using System;
using System.Collections.Generic;
using Priralin;

public class GameActions
{
    const int PublicChat = -1;

    Dictionary<int, DEObjectData> worlds = new Dictionary<int, DEObjectData>();
    int nextWorldId = 1;
    Dictionary<int, string> groupNames = new Dictionary<int, string>();
    Dictionary<int, int> groupLeaders = new Dictionary<int, int>();
    int nextGroupId = 1;
    Dictionary<int, List<DEChatMessage>> chats = new Dictionary<int, List<DEChatMessage>>();
    Dictionary<int, List<DEObjectData>> worldMessages = new Dictionary<int, List<DEObjectData>>();
    long lastMessageId;
    Dictionary<int, Battle> battles = new Dictionary<int, Battle>();
    Dictionary<int, int> lastTargets = new Dictionary<int, int>();

    // What server_status answers; the commands "maintenance on|off" and "version N URL" set it.
    public static bool maintenance;
    public static string version = "20";
    public static string versionUrl;

    // A battle: who attacks whom, and the commands the attacker sent ("battle_commands"), in order.
    class Battle
    {
        public int attackerId;
        public int targetId;
        public List<DEObjectData> commands = new List<DEObjectData>();
        public DEObjectData targetData;     // both worlds as the attack began, for its replay
        public DEObjectData attackerData;
        public bool revenge;                // the target's revenge for an earlier battle
        public DEBattleSummary summary;     // once battle_commands ends it: both sides' battle logs ("battleSummaries")
    }

    // The answer to the request, or null for an action this server doesn't know; status says how it went.
    public DEObjectData Handle( string action, DEObjectData request, out string status )
    {
        status = "ok";
        int playerWorldId = request.GetInt( "playerWorldId", -1 );
        DEObjectData response = new DEObjectData();
        switch( action )
        {
            case "new_game":
                DEGameState newWorld = DEDefaultGameState.Create();
                newWorld.worldId = nextWorldId++;
                worlds[ newWorld.worldId ] = newWorld.ToData();
                response.SetInt( "worldId", newWorld.worldId );
                response.SetString( "playerKey", RC4.CreateSecret( 32 ) );
                break;

            case "server_status":
                response.SetBool( "maintenance", maintenance );
                response.SetString( "version", version );
                response.SetString( "url_android", versionUrl );
                break;

            case "timecheck":
                response.SetDate( "serverDateTime", ServerTime.now );
                response.SetData( "gameSettings", DEObjectData.ToData( new DEGameSettings { enableIndividualRaids = true } ) );
                break;

            case "retrieve_for_editing":
                DEGameState home = DEGameState.FromData( World( request.GetInt( "worldId" ) ) );
                DEObject_Removable.GiveoutRemovables( home );
                worlds[ home.worldId ] = home.ToData();
                worldMessages.Remove( home.worldId );
                response = worlds[ home.worldId ];
                break;

            case "edit_action":
                int worldId = int.Parse( request.GetString( "worldId" ) );
                DEGameState world = DEGameState.FromData( World( worldId ) );
                for( int i = 0; request.GetData( "data" ).ContainsKey( i.ToString() ); i++ )
                {
                    Console.WriteLine( "GameServer: command " + request.GetData( "data" ).GetData( i.ToString() ).GetString( "id" ) + " world " + worldId );
                }
                if( !world.ProcessMessages( request.GetData( "data" ) ) )
                {
                    status = "some commands failed";
                }
                // the commands' new objects join the world at its next update, as on the client
                world.Update();
                worlds[ worldId ] = world.ToData();
                for( int i = 0; status == "ok" && request.GetData( "data" ).ContainsKey( i.ToString() ); i++ )
                {
                    TroopRequest( world, request.GetData( "data" ).GetData( i.ToString() ) );
                }
                break;

            case "player_name_available":
                bool available = true;
                foreach( KeyValuePair<int, DEObjectData> pair in worlds )
                {
                    if( pair.Key != playerWorldId && pair.Value.GetString( "playerName" ) == request.GetString( "playerName" ).Trim() )
                    {
                        available = false;
                    }
                }
                response.SetBool( "available", available );
                break;

            case "top_players":
                response = Players( -1, false ).ToData();
                break;

            case "request_messages":
                response.SetInt( "lastSentId", request.GetInt( "lastSentId" ) );
                response.SetDate( "toTime", ServerTime.now );
                if( worldMessages.ContainsKey( playerWorldId ) )
                {
                    DEObjectData ogsm = new DEObjectData();
                    ogsm.SetString( "messageType", "ogsm" );
                    for( int i = 0; i < worldMessages[ playerWorldId ].Count; i++ )
                    {
                        ogsm.SetData( i.ToString(), worldMessages[ playerWorldId ][ i ] );
                    }
                    response.SetData( "0", ogsm );
                    worldMessages.Remove( playerWorldId );
                }
                // the battles of the player (either side) ended since fromTime, newest first
                DEBattleSummaryList summaries = new DEBattleSummaryList();
                foreach( Battle ended in battles.Values )
                {
                    if( ended.summary != null && ( ended.attackerId == playerWorldId || ended.targetId == playerWorldId )
                        && ended.summary.lastCommandTime >= request.GetDate( "fromTime" ) )
                    {
                        summaries.InsertOrdered( ended.summary );
                    }
                }
                if( summaries.count > 0 )
                {
                    DEObjectData battleSummaries = summaries.ToData();
                    battleSummaries.SetString( "messageType", "battleSummaries" );
                    response.SetData( response.ContainsKey( "0" ) ? "1" : "0", battleSummaries );
                }
                break;

            case "get_public_messages":
                AddMessages( response, PublicChat, request.GetLong( "lastId", -1 ) );
                break;

            case "get_group_messages":
                int groupId = World( playerWorldId ).GetInt( "groupId", -1 );
                if( groupId < 0 )
                {
                    response.SetBool( "kicked", true );
                }
                else
                {
                    AddMessages( response, groupId, request.GetLong( "lastId", -1 ) );
                }
                break;

            case "post_public_message":
            case "post_group_message":
                DEChatMessage message = DEChatMessage.FromData( request.GetData( "message" ) );
                if( action == "post_group_message" && message.groupId < 0 )
                {
                    status = "not in a group";
                    break;
                }
                Post( action == "post_public_message" ? PublicChat : message.groupId, message );
                if( message.chatMessageType == DEChatMessage.ChatMessageType.RequestToJoinUpdate && message.messageData.GetBool( "accepted" ) )
                {
                    DEObjectData join = new DEObjectData();
                    join.SetString( "id", "join_group" );
                    join.SetInt( "groupId", message.groupId );
                    join.SetString( "groupName", message.groupName );
                    Tell( message.messageData.GetInt( "gameStateIdA" ), join );
                }
                break;

            case "group_promote":
            case "group_demote":
            case "group_kick":
                DEObjectData groupMessage = new DEObjectData();
                groupMessage.SetString( "id", action );
                groupMessage.SetString( "otherPlayerName", World( playerWorldId ).GetString( "playerName" ) );
                Tell( request.GetInt( "playerId" ), groupMessage );
                break;

            case "create_group":
                int newGroupId = -1;
                DEGameState founder = DEGameState.FromData( World( playerWorldId ) );
                DEObject_Embassy embassy = founder.RetrieveFirst<DEObject_Embassy>();
                if( !groupNames.ContainsValue( request.GetString( "groupName" ) ) && embassy != null && embassy.DeductCurrencyForGroupCreation() )
                {
                    worlds[ playerWorldId ] = founder.ToData();
                    newGroupId = CreateGroup( playerWorldId, request.GetString( "groupName" ), false );
                }
                response.SetInt( "groupId", newGroupId );
                break;

            case "top_groups":
                DataItemList<GroupSummary> groups = new DataItemList<GroupSummary>();
                foreach( KeyValuePair<int, string> pair in groupNames )
                {
                    GroupSummary group = new GroupSummary();
                    group.id = pair.Key;
                    group.name = pair.Value;
                    group.leaderName = World( groupLeaders[ pair.Key ] ).GetString( "playerName" );
                    foreach( PlayerSummary member in Players( pair.Key, true ).list )
                    {
                        group.totalPoints += member.totalPoints;
                    }
                    groups.Add( group );
                }
                groups.list.Sort( ( a, b ) => b.totalPoints.CompareTo( a.totalPoints ) );
                response = groups.ToData();
                break;

            case "group_members":
                response = Players( request.GetInt( "groupId" ), true ).ToData();
                break;

            case "retrieve":
                response = Now( request.GetInt( "worldId_Visit" ) ).ToData();
                break;

            case "gamestate_has_active_shield":
                DEGameState shielded = DEGameState.FromData( World( request.GetInt( "gameStateId" ) ) );
                response.SetBool( "hasShield", Shielded( shielded ) );
                response.SetTimeSpan( "shieldLeft", shielded.shieldTimeLeft );
                break;

            case "battle_revenge":
            case "battle_direct":
            case "new_battle":
                int attackerId = request.GetInt( "attackerId" );
                int targetId = action == "new_battle" ? Target( attackerId ) : action == "battle_direct" ? request.GetInt( "targetId" ) : Revenge( attackerId, request.GetInt( "battleId" ) );
                if( action == "battle_direct" && Shielded( DEGameState.FromData( World( targetId ) ) ) )
                {
                    targetId = -1;
                }
                if( targetId < 0 )
                {
                    response.SetBool( "noValidTarget", true );
                    Console.WriteLine( "GameServer: no target for world " + attackerId );
                    break;
                }
                DEGameState target = Now( targetId );
                target.battleMode = true;
                target.battleDateTime = ServerTime.now;
                Battle battle = new Battle();
                battle.attackerId = attackerId;
                battle.targetId = targetId;
                battle.revenge = action == "battle_revenge";
                int battleId = battles.Count + 1;
                battles[ battleId ] = battle;
                response.SetInt( "battleId", battleId );
                response.SetData( "targetWorld", target.ToData() );
                DEGameState attacker = Now( attackerId );
                // an attack ends the attacker's protection, as the client's confirm says
                attacker.shieldExpiresOn = DateTime.MinValue;
                if( action == "battle_direct" )
                {
                    // the crystals the client took for choosing its target
                    attacker.DeductRunes( attacker.ComputeCostToAttackPlayerWithPoints( target.totalPoints ) );
                }
                worlds[ attackerId ] = attacker.ToData();
                response.SetData( "attackerWorld", attacker.ToData() );
                battle.targetData = response.GetData( "targetWorld" );
                battle.attackerData = response.GetData( "attackerWorld" );
                Console.WriteLine( "GameServer: battle " + battleId + ": world " + attackerId + " with " + attacker.ListAvailableUnits( true ).Count
                    + " units attacks world " + targetId );
                break;

            case "battle_commands":
                Battle fought = battles[ int.Parse( request.GetString( "battleId" ) ) ];
                for( int i = 0; request.GetData( "data" ).ContainsKey( i.ToString() ); i++ )
                {
                    DEObjectData command = request.GetData( "data" ).GetData( i.ToString() );
                    fought.commands.Add( command );
                    if( command.ContainsKey( "battleSummary" ) )
                    {
                        fought.summary = DEBattleSummary.FromData( command.GetData( "battleSummary" ) );
                        fought.summary.lastCommandTime = ServerTime.now;
                        fought.summary.isRevenge = fought.revenge;
                        fought.summary.replayAvailable = true;
                        ApplyBattleSummary( fought, fought.summary );
                    }
                }
                break;

            case "retrieve_replay":
                Replay( response, request.GetInt( "battleId" ) );
                break;

            case "retrieve_last_replay":
                // the last battle the world fought as the attacker (attackerId) or as the target (targetId)
                int lastBattleId = -1;
                foreach( KeyValuePair<int, Battle> pair in battles )
                {
                    if( pair.Value.attackerId == request.GetInt( "attackerId", -1 ) || pair.Value.targetId == request.GetInt( "targetId", -1 ) )
                    {
                        lastBattleId = Math.Max( lastBattleId, pair.Key );
                    }
                }
                Replay( response, lastBattleId );
                break;

            default:
                status = "unknown action";
                return null;
        }
        return response;
    }

    // A new group led by the world; told to the world (as its own join when it sent create_group) when tellLeader.
    public int CreateGroup( int leaderWorldId, string groupName, bool tellLeader )
    {
        int groupId = nextGroupId++;
        groupNames[ groupId ] = groupName;
        groupLeaders[ groupId ] = leaderWorldId;
        if( tellLeader )
        {
            DEObjectData join = new DEObjectData();
            join.SetString( "id", "join_group" );
            join.SetInt( "groupId", groupId );
            join.SetString( "groupName", groupName );
            join.SetInt( "groupStatus", (int)PlayerSummary.GroupStatus.Leader );
            Tell( leaderWorldId, join );
        }
        return groupId;
    }

    // A troop request is posted to the group chat; a donation to it is handed to the requester as "receive_troops" and counted
    // on the request, which the group chat updates.
    void TroopRequest( DEGameState world, DEObjectData command )
    {
        if( command.GetString( "id" ) == "request_troops" )
        {
            DEChatMessage message = DEChatMessage.Create( world.playerName, command.GetString( "requestText" ), null, world.worldId, world.groupId, world.groupName,
                world.totalPoints, ServerTime.now, DEChatMessage.ChatMessageType.TroopRequest, world.groupStatus, world.shieldExpiresOn );
            message.troopRequestData = new DETroopRequestData();
            message.troopRequestData.troopRequestId = (int)lastMessageId + 1;
            message.troopRequestData.housingSpace = world.RetrieveFirst<DEObject_Embassy>().GetHousingSpaceLeft();
            Post( world.groupId, message );
            Console.WriteLine( "GameServer: troop request " + message.troopRequestData.troopRequestId + " of world " + world.worldId + " for " + message.troopRequestData.housingSpace );
        }
        else if( command.GetString( "id" ) == "dispatch_units" && chats.ContainsKey( world.groupId ) )
        {
            DEChatMessage request = chats[ world.groupId ].Find( m => m.chatMessageType == DEChatMessage.ChatMessageType.TroopRequest
                && m.troopRequestData.troopRequestId == command.GetInt( "troopRequestId" ) );
            DEObjectData receive = new DEObjectData();
            receive.SetString( "id", "receive_troops" );
            receive.SetString( "sender", world.playerName );
            for( int i = 0; command.ContainsKey( i.ToString() ); i++ )
            {
                receive.SetData( i.ToString(), command.GetData( i.ToString() ) );
                request.troopRequestData.totalTroopsDonated += UnitDescriptor.FromData( command.GetData( i.ToString() ) ).Instantiate().spreadsheet.housingSpace;
            }
            Tell( request.gameStateId, receive );
            Console.WriteLine( "GameServer: world " + world.worldId + " has " + world.ListAvailableUnits( false ).Count + " units left, the embassy of world " + request.gameStateId
                + " houses " + DEGameState.FromData( World( request.gameStateId ) ).RetrieveFirst<DEObject_Embassy>().usedHousingSpace );
            DEChatMessage update = DEChatMessage.FromData( request.ToData() );
            update.chatMessageType = DEChatMessage.ChatMessageType.TroopRequestUpdate;
            update.timeStamp = ServerTime.now;
            Post( world.groupId, update );
        }
    }

    // Adds the message to the chat under the next message id.
    void Post( int chat, DEChatMessage message )
    {
        message.id = ++lastMessageId;
        if( !chats.ContainsKey( chat ) )
        {
            chats[ chat ] = new List<DEChatMessage>();
        }
        chats[ chat ].Add( message );
    }

    // Applies a world message to the stored world and keeps it for the player's next request_messages ("ogsm").
    void Tell( int worldId, DEObjectData message )
    {
        DEGameState world = DEGameState.FromData( World( worldId ) );
        if( world.ProcessMessage( message ) )
        {
            worlds[ worldId ] = world.ToData();
        }
        if( !worldMessages.ContainsKey( worldId ) )
        {
            worldMessages[ worldId ] = new List<DEObjectData>();
        }
        worldMessages[ worldId ].Add( message );
        Console.WriteLine( "GameServer: world message " + message.GetString( "id" ) + " for world " + worldId );
    }

    // The stored world brought up to the server's time (its training, construction and extraction done), and stored so:
    // the first update finishes what is due, the second lets what it finished take part (new barracks house trained units).
    DEGameState Now( int worldId )
    {
        DEGameState world = DEGameState.FromData( World( worldId ) );
        world.Update();
        world.Update();
        worlds[ worldId ] = world.ToData();
        return world;
    }

    // The attacker of the battle in which the world was the target, once per battle; -1 when its revenge was taken.
    int Revenge( int worldId, int battleId )
    {
        DEBattleSummary summary = battles[ battleId ].summary;
        if( summary.defenderId != worldId || summary.revengeTaken )
        {
            return -1;
        }
        summary.revengeTaken = true;
        return summary.attackerId;
    }

    // A stored world for the attacker to fight, not its own nor a shielded one; "next" gives another one than the last when there is one;
    // -1 for none.
    int Target( int attackerId )
    {
        int target = -1;
        foreach( int worldId in worlds.Keys )
        {
            if( worldId != attackerId && ( target < 0 || !lastTargets.ContainsKey( attackerId ) || target == lastTargets[ attackerId ] )
                && !Shielded( DEGameState.FromData( World( worldId ) ) ) )
            {
                target = worldId;
            }
        }
        lastTargets[ attackerId ] = target;
        return target;
    }

    // Whether the world's shield has not yet expired at the server's time.
    static bool Shielded( DEGameState world )
    {
        return world.shieldTimeLeft.TotalMinutes > 0;
    }

    // The battle's end as the game's summary says: the target loses the loot, its killed housed units and the points the
    // attacker wins, its structures are mended and its sprung traps stay sprung; the attacker pays the attack, loses the units it deployed and
    // gains the loot and the points.
    void ApplyBattleSummary( Battle battle, DEBattleSummary summary )
    {
        DEGameState target = DEGameState.FromData( World( battle.targetId ) );
        target.ExtractLoot( summary );
        target.ExtractUnits( summary.killedDefendingHousedUnits );
        summary.UpdateStructureHitpoints( target );
        target.RestoreStructureHitpoints();
        target.totalPoints += summary.defendersPointChange;
        worlds[ battle.targetId ] = target.ToData();

        DEGameState attacker = DEGameState.FromData( World( battle.attackerId ) );
        attacker.DeductCurrencyForAttack();
        int lastCycle = -1;
        int n = 0;
        foreach( DEObjectData command in battle.commands )
        {
            if( command.ContainsKey( "lastCycleCommandSent" ) )
            {
                // the commands of one cycle are numbered "<cycle>_0", "<cycle>_1", ... in the order they were sent
                int cycle = command.GetInt( "lastCycleCommandSent" );
                n = cycle == lastCycle ? n + 1 : 0;
                lastCycle = cycle;
                attacker.DeductItemsForBattleMessage( command.GetData( cycle + "_" + n ) );
            }
        }
        attacker.DepositLoot( summary );
        attacker.totalPoints += summary.attackersPointChange;
        worlds[ battle.attackerId ] = attacker.ToData();
        Console.WriteLine( "GameServer: battle " + summary.id + " " + ( summary.attackerWon ? "won" : "lost" ) + " by world " + battle.attackerId
            + " against world " + battle.targetId + ", loot " + summary.currencyATaken + "/" + summary.currencyBTaken + ", points " + summary.attackersPointChange
            + ", " + attacker.ListAvailableUnits( true ).Count + " units left" );
    }

    // A battle's replay as the replay screen reads it: both worlds as the attack began, and the commands sent merged into one
    // battleData ("preBattleUpdates", "<cycle>_<n>", "lastCycleCommandSent", "battleSummary").
    void Replay( DEObjectData response, int battleId )
    {
        Battle battle = battles[ battleId ];
        DEObjectData battleData = new DEObjectData();
        foreach( DEObjectData command in battle.commands )
        {
            battleData.MergeWith( command, false );
        }
        response.SetData( "attackerData", battle.attackerData );
        response.SetData( "targetData", battle.targetData );
        response.SetData( "battleData", battleData );
        Console.WriteLine( "GameServer: replay of battle " + battleId + ", " + battle.commands.Count + " commands" );
    }

    // The stored world; a world id this server hasn't made (the client keeps its id from an earlier server) gets a new town.
    DEObjectData World( int worldId )
    {
        if( !worlds.ContainsKey( worldId ) )
        {
            DEGameState world = DEDefaultGameState.Create();
            world.worldId = worldId;
            worlds[ worldId ] = world.ToData();
            nextWorldId = Math.Max( nextWorldId, worldId + 1 );
            Console.WriteLine( "GameServer: world " + worldId + " was not known, made a new town for it" );
        }
        return worlds[ worldId ];
    }

    // The players, most points first; only the members of groupId when inGroup.
    DataItemList<PlayerSummary> Players( int groupId, bool inGroup )
    {
        DataItemList<PlayerSummary> players = new DataItemList<PlayerSummary>();
        foreach( DEObjectData world in worlds.Values )
        {
            if( !inGroup || world.GetInt( "groupId", -1 ) == groupId )
            {
                PlayerSummary player = new PlayerSummary();
                player.id = world.GetInt( "worldId" );
                player.playerName = world.GetString( "playerName" );
                player.groupId = world.GetInt( "groupId", -1 );
                player.groupName = world.GetString( "groupName" );
                player.totalPoints = world.GetInt( "totalPoints", 100 );
                players.Add( player );
            }
        }
        players.list.Sort( ( a, b ) => b.totalPoints.CompareTo( a.totalPoints ) );
        return players;
    }

    // The messages of the chat newer than lastId, as "0".."n".
    void AddMessages( DEObjectData response, int chat, long lastId )
    {
        int n = 0;
        if( chats.ContainsKey( chat ) )
        {
            foreach( DEChatMessage message in chats[ chat ] )
            {
                if( message.id > lastId )
                {
                    response.SetData( ( n++ ).ToString(), message.ToData() );
                }
            }
        }
    }
}
