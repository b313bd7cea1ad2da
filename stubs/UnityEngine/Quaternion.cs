// Stand-in for the Unity engine (UnityEngine): Quaternion, a rotation (Euler angles in degrees, axis-angle, composition, rotating a Vector3).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public static Quaternion identity { get { return new Quaternion( 0f, 0f, 0f, 1f ); } }

        public Quaternion( float x, float y, float z, float w )
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion AngleAxis( float angle, Vector3 axis )
        {
            float half = angle * Mathf.PI / 360f;
            float s = (float)Math.Sin( half ) / (float)Math.Sqrt( axis.x * axis.x + axis.y * axis.y + axis.z * axis.z );
            return new Quaternion( axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos( half ) );
        }

        // As in Unity: a rotation of z degrees about the z axis, then x about the x axis, then y about the y axis.
        public static Quaternion Euler( float x, float y, float z )
        {
            return AngleAxis( y, new Vector3( 0f, 1f, 0f ) ) * AngleAxis( x, new Vector3( 1f, 0f, 0f ) ) * AngleAxis( z, new Vector3( 0f, 0f, 1f ) );
        }

        public static Quaternion Euler( Vector3 euler )
        {
            return Euler( euler.x, euler.y, euler.z );
        }

        public static Quaternion Inverse( Quaternion q )
        {
            float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            return new Quaternion( -q.x / n, -q.y / n, -q.z / n, q.w / n );
        }

        public static Quaternion operator *( Quaternion a, Quaternion b )
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z );
        }

        // Rotates the point by the rotation: v' = q v q^-1 for a unit quaternion.
        public static Vector3 operator *( Quaternion q, Vector3 v )
        {
            Vector3 u = new Vector3( q.x, q.y, q.z );
            Vector3 t = Cross( u, v ) * 2f;
            return v + t * q.w + Cross( u, t );
        }

        static Vector3 Cross( Vector3 a, Vector3 b )
        {
            return new Vector3( a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x );
        }

        public override string ToString()
        {
            return string.Format( "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w );
        }
    }
}
