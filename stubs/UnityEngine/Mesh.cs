// Stand-in for the Unity engine (UnityEngine): Mesh, the arrays of a mesh (kept, never drawn).
namespace UnityEngine
{
    public class Mesh : Object
    {
        /// <summary>
        /// Unity's mesh properties return copies and check triangle indices when set, but these
        /// fields share the array itself and check nothing.
        /// </summary>
        public Vector3[] vertices = new Vector3[ 0 ];
        public Vector2[] uv = new Vector2[ 0 ];
        public int[] triangles = new int[ 0 ];
        public Color[] colors = new Color[ 0 ];

        internal Vector3 boundsMin;
        internal Vector3 boundsMax;

        public void Clear()
        {
            vertices = new Vector3[ 0 ];
            uv = new Vector2[ 0 ];
            triangles = new int[ 0 ];
            colors = new Color[ 0 ];
        }

        // The box around the vertices.
        public void RecalculateBounds()
        {
            boundsMin = vertices.Length > 0 ? vertices[ 0 ] : Vector3.zero;
            boundsMax = boundsMin;
            foreach( Vector3 v in vertices )
            {
                boundsMin = new Vector3( Mathf.Min( boundsMin.x, v.x ), Mathf.Min( boundsMin.y, v.y ), Mathf.Min( boundsMin.z, v.z ) );
                boundsMax = new Vector3( Mathf.Max( boundsMax.x, v.x ), Mathf.Max( boundsMax.y, v.y ), Mathf.Max( boundsMax.z, v.z ) );
            }
        }
    }
}
