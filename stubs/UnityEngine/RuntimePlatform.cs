// Stand-in for the Unity engine (UnityEngine): RuntimePlatform, the platforms the game tells apart (Unity's numbering).
namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        WP8Player = 26
    }
}
