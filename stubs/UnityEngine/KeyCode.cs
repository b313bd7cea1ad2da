// Stand-in for the Unity engine (UnityEngine): KeyCode, the keys the game and the player use (Unity's values).
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Return = 13,
        Escape = 27
    }
}
