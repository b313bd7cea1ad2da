// Stand-in for the Unity engine (UnityEngine): Debug, the log (one line to standard output per message).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log( object message )
        {
            Console.WriteLine( message );
        }

        public static void LogWarning( object message )
        {
            Console.WriteLine( "Warning: " + message );
        }

        public static void LogError( object message )
        {
            Console.WriteLine( "Error: " + message );
        }
    }
}
