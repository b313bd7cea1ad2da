// Stand-in for the Unity engine (UnityEngine): Time, the frame time that the player loop advances.
namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }

        // Called once per frame by the player loop.
        internal static void Advance( float dt )
        {
            deltaTime = dt;
            time += dt;
        }
    }
}
