// Stand-in for the Unity engine (UnityEngine): Touch, one finger on the screen (screen coordinates, origin bottom-left), and TouchPhase.
namespace UnityEngine
{
    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }
}
