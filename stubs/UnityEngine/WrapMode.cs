// Stand-in for the Unity engine (UnityEngine): WrapMode, what an animation does at the end of its clip (Unity's numbering).
namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        ClampForever = 8
    }
}
