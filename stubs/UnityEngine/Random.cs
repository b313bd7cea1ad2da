// Stand-in for the Unity engine (UnityEngine): Random, the engine's shared random number generator.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random generator = new System.Random();

        // From 0 to 1, both included.
        public static float value
        {
            get { return generator.Next( 0x1000001 ) / (float)0x1000000; }
        }

        // From min included to max excluded (min when max <= min), as Unity's int overload.
        public static int Range( int min, int max )
        {
            return max > min ? generator.Next( min, max ) : min;
        }
    }
}
