// Stand-in for the Unity engine (UnityEngine): LayerMask, the names of the project's object layers.
namespace UnityEngine
{
    public struct LayerMask
    {
        // Unity's built-in layers (the project adds none): the index of a name, or -1.
        static readonly string[] layerNames = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        public static int NameToLayer( string layerName )
        {
            return System.Array.IndexOf( layerNames, layerName );
        }
    }
}
