// Stand-in for the Unity engine (UnityEngine): Screen, the size of the game's window (the player sets it) and its sleep setting.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; private set; } = 1024;
        public static int height { get; private set; } = 768;

        // Seconds of no input before the device dims its screen, or a SleepTimeout value.
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        internal static void SetSize( int w, int h )
        {
            width = w;
            height = h;
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }
}
