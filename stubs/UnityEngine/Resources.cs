// Stand-in for the Unity engine (UnityEngine): Resources, loading of the files under <Application.dataPath>/Resources.
//
// Resources.Load( "A/B" ) finds the file A/B.<ext> and makes by its extension:
//   .txt .xml .json .csv .bytes  TextAsset (text, bytes).
//   .png                         Texture2D, its width and height read from the PNG header.
//   .mat                         Material, a text file of key=value lines:
//                                  shader=<shader name>
//                                  mainTexture=<Resources path of a png>
//                                  color=r,g,b,a            (0..1)
//   .wav                         AudioClip, its length from the RIFF header (fmt and data chunks).
//   .ogg                         AudioClip, its length from the last page's granule position and the Vorbis sample rate.
//   .anim                        AnimationClip, a text file of key=value lines: wrapMode=<WrapMode name> (optional).
//   .prefab                      a GameObject template, a text file of lines:
//                                  name=<name of the object>    (optional; else the file name)
//                                  <component type name>        (one a line, a MonoBehaviour or engine component)
//                                Object.Instantiate makes a scene copy with those components.
// A loaded asset is kept and handed out again until UnloadUnusedAssets.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        static Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static Object Load( string path )
        {
            Object asset;
            if( !loaded.TryGetValue( path, out asset ) )
            {
                string file = FindFile( path );
                asset = file == null ? null : LoadFile( file );
                if( asset != null )
                {
                    asset.name = asset.name.Length > 0 ? asset.name : Path.GetFileNameWithoutExtension( file );
                    loaded[ path ] = asset;
                }
            }
            return asset;
        }

        public static void UnloadUnusedAssets()
        {
            loaded.Clear();
        }

        static string FindFile( string path )
        {
            string full = Path.Combine( Application.dataPath, "Resources", path );
            string dir = Path.GetDirectoryName( full );
            if( !Directory.Exists( dir ) )
            {
                return null;
            }
            foreach( string file in Directory.GetFiles( dir, Path.GetFileName( full ) + ".*" ) )
            {
                if( Path.GetFileNameWithoutExtension( file ) == Path.GetFileName( full ) && !file.EndsWith( ".meta" ) )
                {
                    return file;
                }
            }
            return null;
        }

        static Object LoadFile( string file )
        {
            byte[] bytes = File.ReadAllBytes( file );
            switch( Path.GetExtension( file ).ToLowerInvariant() )
            {
                case ".txt":
                case ".xml":
                case ".json":
                case ".csv":
                case ".bytes":
                    return new TextAsset( bytes );
                case ".png":
                    Texture2D texture = new Texture2D( 0, 0 );
                    return texture.LoadImage( bytes ) ? texture : null;
                case ".mat":
                    return LoadMaterial( Lines( bytes ) );
                case ".wav":
                    return new AudioClip( WavLength( bytes ) );
                case ".ogg":
                    return new AudioClip( OggLength( bytes ) );
                case ".anim":
                    return LoadAnimationClip( Lines( bytes ) );
                case ".prefab":
                    return LoadPrefab( Lines( bytes ), Path.GetFileNameWithoutExtension( file ) );
            }
            return null;
        }

        static string[] Lines( byte[] bytes )
        {
            return Encoding.UTF8.GetString( bytes ).Split( new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries );
        }

        static Material LoadMaterial( string[] lines )
        {
            Material m = new Material();
            foreach( string line in lines )
            {
                int eq = line.IndexOf( '=' );
                string value = line.Substring( eq + 1 ).Trim();
                switch( line.Substring( 0, eq ).Trim() )
                {
                    case "shader":
                        m.shader = Shader.Find( value );
                        break;
                    case "mainTexture":
                        m.mainTexture = Load( value ) as Texture;
                        break;
                    case "color":
                        string[] c = value.Split( ',' );
                        m.color = new Color( ParseFloat( c[ 0 ] ), ParseFloat( c[ 1 ] ), ParseFloat( c[ 2 ] ), ParseFloat( c[ 3 ] ) );
                        break;
                }
            }
            return m;
        }

        static AnimationClip LoadAnimationClip( string[] lines )
        {
            AnimationClip clip = new AnimationClip();
            foreach( string line in lines )
            {
                if( line.StartsWith( "wrapMode=" ) )
                {
                    clip.wrapMode = (WrapMode)Enum.Parse( typeof( WrapMode ), line.Substring( "wrapMode=".Length ).Trim() );
                }
            }
            return clip;
        }

        static GameObject LoadPrefab( string[] lines, string fileName )
        {
            GameObject go = new GameObject( fileName, true );
            foreach( string line in lines )
            {
                string l = line.Trim();
                if( l.StartsWith( "name=" ) )
                {
                    go.name = l.Substring( "name=".Length ).Trim();
                }
                else
                {
                    go.AddComponent( FindType( l ) );
                }
            }
            return go;
        }

        // A component type by its name (with or without namespace) in the loaded assemblies.
        static Type FindType( string typeName )
        {
            foreach( Assembly a in AppDomain.CurrentDomain.GetAssemblies() )
            {
                foreach( Type t in a.GetTypes() )
                {
                    if( ( t.FullName == typeName || t.Name == typeName ) && typeof( Component ).IsAssignableFrom( t ) )
                    {
                        return t;
                    }
                }
            }
            throw new TypeLoadException( "No component type " + typeName + " for a prefab" );
        }

        static float ParseFloat( string s )
        {
            return float.Parse( s.Trim(), CultureInfo.InvariantCulture );
        }

        // RIFF: the "fmt " chunk gives channels, sample rate and bits per sample; the "data" chunk holds the samples.
        static float WavLength( byte[] b )
        {
            int channels = 1, rate = 1, bits = 8, dataSize = 0;
            for( int pos = 12; pos + 8 <= b.Length; )
            {
                string id = Encoding.ASCII.GetString( b, pos, 4 );
                int size = BitConverter.ToInt32( b, pos + 4 );
                if( id == "fmt " )
                {
                    channels = BitConverter.ToInt16( b, pos + 10 );
                    rate = BitConverter.ToInt32( b, pos + 12 );
                    bits = BitConverter.ToInt16( b, pos + 22 );
                }
                else if( id == "data" )
                {
                    dataSize = size;
                }
                pos += 8 + size + ( size & 1 );
            }
            return (float)dataSize / ( rate * channels * ( bits / 8 ) );
        }

        // Ogg Vorbis: the sample rate is in the identification header (first page), the sample count is
        // the granule position of the last page.
        static float OggLength( byte[] b )
        {
            int rate = BitConverter.ToInt32( b, 27 + b[ 26 ] + 12 );
            long samples = 0;
            for( int pos = b.Length - 14; pos >= 0; pos-- )
            {
                if( b[ pos ] == 'O' && b[ pos + 1 ] == 'g' && b[ pos + 2 ] == 'g' && b[ pos + 3 ] == 'S' )
                {
                    samples = BitConverter.ToInt64( b, pos + 6 );
                    break;
                }
            }
            return (float)samples / rate;
        }
    }
}
