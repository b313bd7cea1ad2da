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
    long lastMessageId;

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
                response.SetBool( "maintenance", false );
                response.SetString( "version", "20" );
                break;

            case "timecheck":
                response.SetDate( "serverDateTime", ServerTime.now );
                response.SetData( "gameSettings", DEObjectData.ToData( new DEGameSettings() ) );
                break;

            case "retrieve_for_editing":
                DEGameState home = DEGameState.FromData( World( request.GetInt( "worldId" ) ) );
                DEObject_Removable.GiveoutRemovables( home );
                worlds[ home.worldId ] = home.ToData();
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
                worlds[ worldId ] = world.ToData();
                break;

            case "player_name_available":
                bool available = true;
                foreach( KeyValuePair<int, DEObjectData> pair in worlds )
                {
                    if( pair.Key != playerWorldId && pair.Value.GetString( "playerName" ) == request.GetString( "playerName" ) )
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
                message.id = ++lastMessageId;
                int chat = action == "post_public_message" ? PublicChat : message.groupId;
                if( !chats.ContainsKey( chat ) )
                {
                    chats[ chat ] = new List<DEChatMessage>();
                }
                chats[ chat ].Add( message );
                break;

            case "create_group":
                int newGroupId = -1;
                if( !groupNames.ContainsValue( request.GetString( "groupName" ) ) )
                {
                    newGroupId = nextGroupId++;
                    groupNames[ newGroupId ] = request.GetString( "groupName" );
                    groupLeaders[ newGroupId ] = playerWorldId;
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

            default:
                status = "unknown action";
                return null;
        }
        return response;
    }

    // Springs the traps of every stored world, as an attack that walked over them would; returns how many.
    public int SpringTraps()
    {
        int sprung = 0;
        foreach( int worldId in new List<int>( worlds.Keys ) )
        {
            DEGameState world = DEGameState.FromData( worlds[ worldId ] );
            foreach( DEObject_Trap trap in world.GetObjects<DEObject_Trap>( null ) )
            {
                if( trap != null && trap.hitPoints > 0 )
                {
                    trap.hitPoints = 0;
                    sprung++;
                }
            }
            worlds[ worldId ] = world.ToData();
        }
        return sprung;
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
