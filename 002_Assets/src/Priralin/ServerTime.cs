/*
 * Anchors the server time to the local UTC clock at the moment InitServerDateTime is called.
 * Update recomputes now from that anchor, so now stays fixed between calls, and it holds
 * default(DateTime) until the first init.
 */
using System;
using System.Globalization;

namespace Priralin
{
    // The server's clock, advanced by the local time elapsed since the server told us its time.
    public static class ServerTime
    {
        static DateTime serverTimeAtInit;
        static DateTime localTimeAtInit;
        static bool _hasTime;
        static DateTime _now;

        public static bool hasTime
        {
            get { return _hasTime; }
        }

        public static DateTime now
        {
            get { return _now; }
        }

        public static void InitServerDateTime(DateTime serverDateTime)
        {
            serverTimeAtInit = serverDateTime;
            // Uses UtcNow so local time-zone changes don't shift the elapsed time.
            localTimeAtInit = DateTime.UtcNow;
            _hasTime = true;
            _now = serverDateTime;
        }

        public static void Update()
        {
            if(_hasTime)
            {
                // For example, server 12:00:00 at init and 90 seconds of local time since gives
                // 12:01:30.
                _now = serverTimeAtInit.Add(DateTime.UtcNow.Subtract(localTimeAtInit));
            }
        }

        public static string DateTimeToString(DateTime dateTime)
        {
            // The "o" format round-trips the value, including its Kind.
            return dateTime.ToString("o", CultureInfo.InvariantCulture);
        }

        public static bool ParseDateTimeFromString(string s, out DateTime dateTime)
        {
            // Returns false on text that doesn't parse; RoundtripKind restores the Kind that "o"
            // wrote.
            return DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out dateTime);
        }
    }
}
