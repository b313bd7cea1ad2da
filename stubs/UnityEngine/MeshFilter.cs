// Stand-in for the Unity engine (UnityEngine): MeshFilter, the component holding a GameObject's mesh.
namespace UnityEngine
{
    public class MeshFilter : Component
    {
        Mesh _mesh;

        // As in Unity, the first read makes the filter's own mesh.
        public Mesh mesh
        {
            get
            {
                if( _mesh == null )
                {
                    _mesh = new Mesh();
                }
                return _mesh;
            }
        }
    }
}
