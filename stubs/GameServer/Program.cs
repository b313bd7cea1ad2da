// The game server stand-in (a plain server that lets the client run, not the product's server): the command line.
// It serves the port that Config/Config names, and reads commands from standard input:
//   advance [d.]hh:mm:ss    move the server's clock forward
//   group <worldId> <name>  a new group led by the world, as if it had paid for it at its embassy
//   buildinfo <N>           the latest build's number that GET /buildinfo answers (Config's buildinfo_url_*)
//   maintenance on|off      server_status answers that the server is (or is no longer) under maintenance
//   version <N> <url>       the game's version that server_status answers (the client is "20"), and the url_android it names
using System;
using System.Threading;
using Priralin;

public static class Program
{
    static GameServer server;

    public static int Main( string[] args )
    {
        ConfigFileContents config = ConfigFileParser.ParseTextResource( "Config/Config" );
        string serverPrefix = config.GetString( "default_server_prefix" );
        Uri serverUrl = new Uri( config.GetString( serverPrefix + "_server_url" ) );

        Middleware.InitSpreadsheetSystem();
        // the server draws nothing and plays nothing: commands that show effects (a trap rearmed) or sounds (a unit trained) make none here
        RenderObjectManager.enabled = false;
        AudioManager.enabled = false;
        UIText.Init( Spreadsheet.FromResourceName( "Spreadsheets/Text/GameText" ), () => "en" );

        server = new GameServer( serverUrl.Port );
        Thread commands = new Thread( ReadCommands );
        commands.IsBackground = true;
        commands.Start();
        server.Run();
        return 0;
    }

    static void ReadCommands()
    {
        string line;
        while( ( line = Console.ReadLine() ) != null )
        {
            string[] words = line.Trim().Split( ' ', StringSplitOptions.RemoveEmptyEntries );
            TimeSpan time;
            if( words.Length == 2 && words[ 0 ] == "advance" && TimeSpan.TryParse( words[ 1 ], out time ) )
            {
                ServerClock.Advance( time );
                Console.WriteLine( "GameServer: server time " + ServerClock.now.ToString( "u" ) );
            }
            else if( words.Length == 3 && words[ 0 ] == "group" )
            {
                Console.WriteLine( "GameServer: group " + server.CreateGroup( int.Parse( words[ 1 ] ), words[ 2 ] ) + " " + words[ 2 ] );
            }
            else if( words.Length == 2 && words[ 0 ] == "buildinfo" )
            {
                server.latestBuild = int.Parse( words[ 1 ] );
                Console.WriteLine( "GameServer: latest build " + server.latestBuild );
            }
            else if( words.Length == 2 && words[ 0 ] == "maintenance" )
            {
                GameActions.maintenance = words[ 1 ] == "on";
                Console.WriteLine( "GameServer: maintenance " + ( GameActions.maintenance ? "on" : "off" ) );
            }
            else if( words.Length == 3 && words[ 0 ] == "version" )
            {
                GameActions.version = words[ 1 ];
                GameActions.versionUrl = words[ 2 ];
                Console.WriteLine( "GameServer: version " + GameActions.version + ", url_android " + GameActions.versionUrl );
            }
            else if( words.Length > 0 )
            {
                Console.WriteLine( "GameServer: unknown command: " + line );
            }
        }
    }
}
