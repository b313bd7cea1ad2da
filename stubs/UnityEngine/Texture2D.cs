// Stand-in for the Unity engine (UnityEngine): Texture2D, an image with its pixels and its PNG form (LoadImage, SetPixel/Apply, EncodeToPNG).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        Color[] pixels;
        byte[] png; // the image as last applied or loaded

        public Texture2D( int width, int height )
        {
            widthField = width;
            heightField = height;
            pixels = new Color[ width * height ];
        }

        public void SetPixel( int x, int y, Color color )
        {
            // Unity clamps or repeats coordinates outside the texture according to its wrap mode.
            // Here they index the array directly, so with width 4, SetPixel(5, 0) lands on (1, 1).
            pixels[ y * widthField + x ] = color;
        }

        // Commits the pixels set since the last Apply: the texture's PNG form is made from them.
        public void Apply()
        {
            png = Encode( pixels, widthField, heightField );
        }

        public byte[] EncodeToPNG()
        {
            return png ?? Encode( pixels, widthField, heightField );
        }

        // Takes a PNG file: the size is read from its header and the file becomes the texture's image.
        public bool LoadImage( byte[] data )
        {
            // Only PNG is accepted here, unlike Unity, which also loads JPG.
            if( data == null || data.Length < 24 || data[ 1 ] != 'P' || data[ 2 ] != 'N' || data[ 3 ] != 'G' )
            {
                return false;
            }
            widthField = ReadBigEndian( data, 16 );
            heightField = ReadBigEndian( data, 20 );
            // The file is not decoded, unlike in Unity. The pixels start blank, so SetPixel then
            // Apply encodes the new pixels over a blank image, not over the loaded one.
            pixels = new Color[ widthField * heightField ];
            png = data;
            return true;
        }

        static int ReadBigEndian( byte[] data, int offset )
        {
            return ( data[ offset ] << 24 ) | ( data[ offset + 1 ] << 16 ) | ( data[ offset + 2 ] << 8 ) | data[ offset + 3 ];
        }

        // PNG, 8-bit RGBA, rows from the top (Unity's pixel rows start at the bottom).
        static byte[] Encode( Color[] pixels, int width, int height )
        {
            MemoryStream raw = new MemoryStream();
            for( int y = height - 1; y >= 0; y-- )
            {
                raw.WriteByte( 0 );
                for( int x = 0; x < width; x++ )
                {
                    Color c = pixels[ y * width + x ];
                    raw.WriteByte( ToByte( c.r ) );
                    raw.WriteByte( ToByte( c.g ) );
                    raw.WriteByte( ToByte( c.b ) );
                    raw.WriteByte( ToByte( c.a ) );
                }
            }
            MemoryStream idat = new MemoryStream();
            using( ZLibStream z = new ZLibStream( idat, CompressionLevel.Optimal, true ) )
            {
                raw.WriteTo( z );
            }
            byte[] header = new byte[ 13 ];
            WriteBigEndian( header, 0, width );
            WriteBigEndian( header, 4, height );
            header[ 8 ] = 8; // bit depth
            header[ 9 ] = 6; // RGBA
            MemoryStream file = new MemoryStream();
            file.Write( new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8 );
            WriteChunk( file, "IHDR", header );
            WriteChunk( file, "IDAT", idat.ToArray() );
            WriteChunk( file, "IEND", new byte[ 0 ] );
            return file.ToArray();
        }

        static byte ToByte( float f )
        {
            return (byte)Math.Round( Math.Clamp( f, 0f, 1f ) * 255f );
        }

        static void WriteBigEndian( byte[] data, int offset, int value )
        {
            data[ offset ] = (byte)( value >> 24 );
            data[ offset + 1 ] = (byte)( value >> 16 );
            data[ offset + 2 ] = (byte)( value >> 8 );
            data[ offset + 3 ] = (byte)value;
        }

        static void WriteChunk( Stream s, string type, byte[] data )
        {
            byte[] b = new byte[ 4 ];
            WriteBigEndian( b, 0, data.Length );
            s.Write( b, 0, 4 );
            byte[] typeAndData = new byte[ 4 + data.Length ];
            for( int i = 0; i < 4; i++ )
            {
                typeAndData[ i ] = (byte)type[ i ];
            }
            Array.Copy( data, 0, typeAndData, 4, data.Length );
            s.Write( typeAndData, 0, typeAndData.Length );
            WriteBigEndian( b, 0, (int)Crc32( typeAndData ) );
            s.Write( b, 0, 4 );
        }

        static uint Crc32( byte[] data )
        {
            uint crc = 0xFFFFFFFF;
            foreach( byte d in data )
            {
                crc ^= d;
                for( int k = 0; k < 8; k++ )
                {
                    crc = ( crc & 1 ) != 0 ? ( crc >> 1 ) ^ 0xEDB88320 : crc >> 1;
                }
            }
            return ~crc;
        }
    }
}
