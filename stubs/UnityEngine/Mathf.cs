// Stand-in for the Unity engine (UnityEngine): Mathf, the float maths helpers.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Rad2Deg = 57.29578f;

        public static float Sin( float f ) { return (float)Math.Sin( f ); }
        public static float Cos( float f ) { return (float)Math.Cos( f ); }
        public static float Atan2( float y, float x ) { return (float)Math.Atan2( y, x ); }
        public static float Sqrt( float f ) { return (float)Math.Sqrt( f ); }

        public static float Abs( float f ) { return Math.Abs( f ); }
        public static int Abs( int value ) { return Math.Abs( value ); }

        public static float Min( float a, float b ) { return a < b ? a : b; }
        public static float Max( float a, float b ) { return a > b ? a : b; }
        public static int Max( int a, int b ) { return a > b ? a : b; }

        public static float Ceil( float f ) { return (float)Math.Ceiling( f ); }
        public static float Floor( float f ) { return (float)Math.Floor( f ); }
        public static int CeilToInt( float f ) { return (int)Math.Ceiling( f ); }
        public static int FloorToInt( float f ) { return (int)Math.Floor( f ); }

        // Halves go to the even integer, as Unity's (Math.Round) does.
        public static int RoundToInt( float f ) { return (int)Math.Round( f ); }

        public static int Clamp( int value, int min, int max )
        {
            if( value < min )
            {
                value = min;
            }
            else if( value > max )
            {
                value = max;
            }
            return value;
        }

        public static float Clamp( float value, float min, float max )
        {
            if( value < min )
            {
                value = min;
            }
            else if( value > max )
            {
                value = max;
            }
            return value;
        }

        public static float Clamp01( float value )
        {
            if( value < 0f )
            {
                return 0f;
            }
            return value > 1f ? 1f : value;
        }

        // Moves current towards target by at most maxDelta degrees, going the short way round.
        public static float MoveTowardsAngle( float current, float target, float maxDelta )
        {
            float delta = ( target - current ) - (float)Math.Floor( ( target - current ) / 360f ) * 360f;
            if( delta > 180f )
            {
                delta -= 360f;
            }
            if( -maxDelta < delta && delta < maxDelta )
            {
                return target;
            }
            return current + Math.Sign( delta ) * maxDelta;
        }

        // Perlin's gradient noise in the plane, from 0 to 1 (0.5 on every integer point), repeating every 256 units.
        public static float PerlinNoise( float x, float y )
        {
            int xi = (int)Math.Floor( x ) & 255;
            int yi = (int)Math.Floor( y ) & 255;
            float xf = x - (float)Math.Floor( x );
            float yf = y - (float)Math.Floor( y );
            float u = Fade( xf );
            float v = Fade( yf );
            int aa = permutation[ ( permutation[ xi ] + yi ) & 255 ];
            int ab = permutation[ ( permutation[ xi ] + yi + 1 ) & 255 ];
            int ba = permutation[ ( permutation[ ( xi + 1 ) & 255 ] + yi ) & 255 ];
            int bb = permutation[ ( permutation[ ( xi + 1 ) & 255 ] + yi + 1 ) & 255 ];
            float x1 = Lerp( Grad( aa, xf, yf ), Grad( ba, xf - 1f, yf ), u );
            float x2 = Lerp( Grad( ab, xf, yf - 1f ), Grad( bb, xf - 1f, yf - 1f ), u );
            float n = Lerp( x1, x2, v );
            // Unity's PerlinNoise can return values slightly below 0 or above 1, but this stub
            // clamps its result to the range 0 to 1.
            return Clamp01( ( n + 1f ) / 2f );
        }

        static float Fade( float t )
        {
            return t * t * t * ( t * ( t * 6f - 15f ) + 10f );
        }

        static float Lerp( float a, float b, float t )
        {
            return a + ( b - a ) * t;
        }

        static float Grad( int hash, float x, float y )
        {
            switch( hash & 7 )
            {
                case 0: return x + y;
                case 1: return -x + y;
                case 2: return x - y;
                case 3: return -x - y;
                case 4: return x;
                case 5: return -x;
                case 6: return y;
                default: return -y;
            }
        }

        static readonly int[] permutation = MakePermutation();

        static int[] MakePermutation()
        {
            int[] p = new int[ 256 ];
            for( int i = 0; i < 256; i++ )
            {
                p[ i ] = i;
            }
            System.Random shuffle = new System.Random( 0 );
            for( int i = 255; i > 0; i-- )
            {
                int j = shuffle.Next( i + 1 );
                int t = p[ i ];
                p[ i ] = p[ j ];
                p[ j ] = t;
            }
            return p;
        }
    }
}
