// Stand-in for the Unity engine (UnityEngine): SystemLanguage, the languages of the operating system that the game tells apart (Unity's numbering).
namespace UnityEngine
{
    public enum SystemLanguage
    {
        English = 10,
        French = 14,
        German = 15,
        Portuguese = 28,
        Spanish = 34,
        Unknown = 42
    }
}
