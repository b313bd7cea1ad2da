// Stand-in for the Unity engine (UnityEngine): GUIContent, the text shown by an immediate-mode GUI control.
namespace UnityEngine
{
    public class GUIContent
    {
        public static GUIContent none = new GUIContent( string.Empty );

        public string text;

        public GUIContent( string text )
        {
            this.text = text;
        }
    }
}
