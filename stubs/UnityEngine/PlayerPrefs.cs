// Stand-in for the Unity engine (UnityEngine): PlayerPrefs, the saved settings, kept in <Application.persistentDataPath>/PlayerPrefs.txt.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    // The file holds one line per key: key<TAB>i|f|s<TAB>value, with backslash, tab, newline and
    // carriage return in keys and values written as \\, \t, \n and \r.
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;

        static string FilePath
        {
            get { return Path.Combine( Application.persistentDataPath, "PlayerPrefs.txt" ); }
        }

        static Dictionary<string, object> Values
        {
            get
            {
                if( values == null )
                {
                    values = new Dictionary<string, object>();
                    if( File.Exists( FilePath ) )
                    {
                        foreach( string line in File.ReadAllLines( FilePath ) )
                        {
                            string[] parts = line.Split( '\t' );
                            if( parts.Length != 3 )
                            {
                                continue;
                            }
                            string value = Unescape( parts[ 2 ] );
                            switch( parts[ 1 ] )
                            {
                                case "i": values[ Unescape( parts[ 0 ] ) ] = int.Parse( value, CultureInfo.InvariantCulture ); break;
                                case "f": values[ Unescape( parts[ 0 ] ) ] = float.Parse( value, CultureInfo.InvariantCulture ); break;
                                case "s": values[ Unescape( parts[ 0 ] ) ] = value; break;
                            }
                        }
                    }
                }
                return values;
            }
        }

        // As in Unity, a key holding another type than asked for reads as the default.
        public static int GetInt( string key, int defaultValue = 0 )
        {
            object value;
            return Values.TryGetValue( key, out value ) && value is int ? (int)value : defaultValue;
        }

        public static float GetFloat( string key, float defaultValue = 0f )
        {
            object value;
            return Values.TryGetValue( key, out value ) && value is float ? (float)value : defaultValue;
        }

        public static string GetString( string key, string defaultValue = "" )
        {
            object value;
            return Values.TryGetValue( key, out value ) && value is string ? (string)value : defaultValue;
        }

        public static void SetInt( string key, int value )
        {
            // Unity keeps a change in memory until Save is called or the application quits, but
            // this stub rewrites the whole file on every SetInt, SetFloat, SetString and
            // DeleteKey.
            Values[ key ] = value;
            Save();
        }

        public static void SetFloat( string key, float value )
        {
            Values[ key ] = value;
            Save();
        }

        public static void SetString( string key, string value )
        {
            Values[ key ] = value;
            Save();
        }

        public static bool HasKey( string key )
        {
            return Values.ContainsKey( key );
        }

        public static void DeleteKey( string key )
        {
            Values.Remove( key );
            Save();
        }

        public static void Save()
        {
            StringBuilder sb = new StringBuilder();
            foreach( KeyValuePair<string, object> pair in Values )
            {
                string type = pair.Value is int ? "i" : pair.Value is float ? "f" : "s";
                string value = pair.Value is float ? ( (float)pair.Value ).ToString( "R", CultureInfo.InvariantCulture ) : System.Convert.ToString( pair.Value, CultureInfo.InvariantCulture );
                sb.Append( Escape( pair.Key ) ).Append( '\t' ).Append( type ).Append( '\t' ).Append( Escape( value ) ).Append( '\n' );
            }
            File.WriteAllText( FilePath, sb.ToString() );
        }

        // Forgets what is in memory, so that the next access reads the file of the current folder (tests change folders).
        internal static void Reset()
        {
            values = null;
        }

        static string Escape( string s )
        {
            return s.Replace( "\\", "\\\\" ).Replace( "\t", "\\t" ).Replace( "\n", "\\n" ).Replace( "\r", "\\r" );
        }

        static string Unescape( string s )
        {
            StringBuilder sb = new StringBuilder();
            for( int i = 0; i < s.Length; i++ )
            {
                if( s[ i ] == '\\' && i + 1 < s.Length )
                {
                    i++;
                    switch( s[ i ] )
                    {
                        case 't': sb.Append( '\t' ); break;
                        case 'n': sb.Append( '\n' ); break;
                        case 'r': sb.Append( '\r' ); break;
                        default: sb.Append( s[ i ] ); break;
                    }
                }
                else
                {
                    sb.Append( s[ i ] );
                }
            }
            return sb.ToString();
        }
    }
}
