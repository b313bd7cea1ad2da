// Stand-in for the Unity engine (UnityEngine): Profiler, named nested samples; the time spent in each name is added up.
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
    public static class Profiler
    {
        static Stack<KeyValuePair<string, long>> open = new Stack<KeyValuePair<string, long>>();

        // Seconds spent in the samples of each name since the start.
        internal static Dictionary<string, double> totals = new Dictionary<string, double>();

        public static void BeginSample( string name )
        {
            open.Push( new KeyValuePair<string, long>( name, Stopwatch.GetTimestamp() ) );
        }

        public static void EndSample()
        {
            KeyValuePair<string, long> sample = open.Pop();
            double seconds = (double)( Stopwatch.GetTimestamp() - sample.Value ) / Stopwatch.Frequency;
            double total;
            totals.TryGetValue( sample.Key, out total );
            totals[ sample.Key ] = total + seconds;
        }
    }
}
