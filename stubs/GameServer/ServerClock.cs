// The game server stand-in (a plain server that lets the client run, not the product's server): the server's clock.
// It runs with the machine's clock, and "advance" moves it forward (tests use it to pass construction time).
using System;

public static class ServerClock
{
    static TimeSpan offset = TimeSpan.Zero;
    static readonly object clockLock = new object();

    public static DateTime now
    {
        get
        {
            lock( clockLock )
            {
                return DateTime.UtcNow + offset;
            }
        }
    }

    public static void Advance( TimeSpan time )
    {
        lock( clockLock )
        {
            offset += time;
        }
    }
}
