// The game server stand-in (a plain server that lets the client run, not the product's server): the command line.
// It serves the port that Config/Config names, and reads commands from standard input:
//   advance [d.]hh:mm:ss    move the server's clock forward
using System;
using System.Threading;
using Priralin;

public static class Program
{
    public static int Main( string[] args )
    {
        ConfigFileContents config = ConfigFileParser.ParseTextResource( "Config/Config" );
        string serverPrefix = config.GetString( "default_server_prefix" );
        Uri serverUrl = new Uri( config.GetString( serverPrefix + "_server_url" ) );

        Middleware.InitSpreadsheetSystem();

        Thread commands = new Thread( ReadCommands );
        commands.IsBackground = true;
        commands.Start();

        new GameServer( serverUrl.Port ).Run();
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
            else if( words.Length > 0 )
            {
                Console.WriteLine( "GameServer: unknown command: " + line );
            }
        }
    }
}
