// Stand-in for the Unity engine (UnityEngine): GUIStyle, the look of a kind of GUI control, and GUIStyleState (its background in a state).
namespace UnityEngine
{
    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
    }

    public class GUIStyleState
    {
        public Texture2D background;
    }
}
