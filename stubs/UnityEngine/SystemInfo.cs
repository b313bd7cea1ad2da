// Stand-in for the Unity engine (UnityEngine): SystemInfo, what the game reads about the device it runs on.
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceName { get { return Environment.MachineName; } }
        public static string deviceModel { get { return RuntimeInformation.OSDescription; } }
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }

        // As Unity's on a desktop: a SHA-1 in hex of what identifies the machine, the same on every run.
        public static string deviceUniqueIdentifier
        {
            get
            {
                byte[] hash = SHA1.HashData( Encoding.UTF8.GetBytes( Environment.MachineName + "/" + Environment.UserName ) );
                return Convert.ToHexString( hash ).ToLowerInvariant();
            }
        }
    }

    public enum DeviceType
    {
        Unknown = 0,
        Handheld = 1,
        Console = 2,
        Desktop = 3
    }
}
