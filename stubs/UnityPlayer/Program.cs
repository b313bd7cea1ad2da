// Stand-in for the Unity player (UnityPlayer): the command line of the player.
//
//   UnityPlayer [--script FILE|-] [--frames N] [--size WxH] [--build N]
//
// --script  the input script, one command a line (see Player.cs); "-" reads it from standard input.
// --frames  stop after N frames (OnApplicationQuit is called); without it the player runs until the script's quit.
// --size    the screen size in pixels, 1024x768 when not given.
// --build   the number a development build carries (BuildInfo.localVersion, set by the build machine); 0, a release build, when not given.
using System;
using System.IO;

public static class Program
{
    public static int Main( string[] args )
    {
        TextReader script = null;
        int frames = -1;
        int width = 1024;
        int height = 768;
        for( int i = 0; i < args.Length; i++ )
        {
            switch( args[ i ] )
            {
                case "--script":
                    script = args[ ++i ] == "-" ? Console.In : new StreamReader( args[ i ] );
                    break;
                case "--frames":
                    frames = int.Parse( args[ ++i ] );
                    break;
                case "--size":
                    string[] size = args[ ++i ].Split( 'x' );
                    width = int.Parse( size[ 0 ] );
                    height = int.Parse( size[ 1 ] );
                    break;
                case "--build":
                    Priralin.BuildInfo.localVersion = int.Parse( args[ ++i ] );
                    break;
                default:
                    Console.Error.WriteLine( "usage: UnityPlayer [--script FILE|-] [--frames N] [--size WxH] [--build N]" );
                    return 2;
            }
        }
        new Player( width, height ).Run( script, frames );
        return 0;
    }
}
