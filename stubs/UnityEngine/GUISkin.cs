// Stand-in for the Unity engine (UnityEngine): GUISkin, the styles of the GUI controls.
namespace UnityEngine
{
    public class GUISkin
    {
        public GUIStyle box = new GUIStyle();
    }
}
