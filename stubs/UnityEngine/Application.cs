// Stand-in for the Unity engine (UnityEngine): Application, the running program's platform, folders, language and settings.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        static string _dataPath;
        static string _persistentDataPath;

        // The desktop editor: the branch the game has for a desktop with a mouse.
        public static RuntimePlatform platform { get { return RuntimePlatform.WindowsEditor; } }

        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        // The project's Assets folder: 002_Assets/src/Assets of the repository holding the current directory or the program.
        public static string dataPath
        {
            get
            {
                if( _dataPath == null )
                {
                    _dataPath = Path.Combine( RepositoryRoot, "002_Assets", "src", "Assets" );
                }
                return _dataPath;
            }
            internal set { _dataPath = value; }
        }

        // The folder of saved data (PlayerPrefs): GAME_DATA_DIR when set, else .data at the repository's root; made when missing.
        public static string persistentDataPath
        {
            get
            {
                if( _persistentDataPath == null )
                {
                    _persistentDataPath = Environment.GetEnvironmentVariable( "GAME_DATA_DIR" );
                    if( string.IsNullOrEmpty( _persistentDataPath ) )
                    {
                        _persistentDataPath = Path.Combine( RepositoryRoot, ".data" );
                    }
                }
                Directory.CreateDirectory( _persistentDataPath );
                return _persistentDataPath;
            }
            internal set { _persistentDataPath = value; }
        }

        public static SystemLanguage systemLanguage
        {
            get
            {
                switch( CultureInfo.CurrentUICulture.TwoLetterISOLanguageName )
                {
                    case "en": return SystemLanguage.English;
                    case "fr": return SystemLanguage.French;
                    case "de": return SystemLanguage.German;
                    case "pt": return SystemLanguage.Portuguese;
                    case "es": return SystemLanguage.Spanish;
                    default: return SystemLanguage.Unknown;
                }
            }
        }

        // There is no browser to hand the address to: the request is logged.
        public static void OpenURL( string url )
        {
            Console.WriteLine( "Application.OpenURL: " + url );
        }

        // The first folder holding 002_Assets/src/Assets, going up from the current directory, then from the program's.
        static string RepositoryRoot
        {
            get { return FindRepository( Directory.GetCurrentDirectory() ) ?? FindRepository( AppContext.BaseDirectory ); }
        }

        static string FindRepository( string start )
        {
            for( DirectoryInfo dir = new DirectoryInfo( start ); dir != null; dir = dir.Parent )
            {
                if( Directory.Exists( Path.Combine( dir.FullName, "002_Assets", "src", "Assets" ) ) )
                {
                    return dir.FullName;
                }
            }
            return null;
        }
    }
}
