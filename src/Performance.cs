/*
 * Timing and trace calls that do nothing. Every method body is empty except two: StartTiming
 * always returns -1, and MarkAndRemoveTiming only forwards to two other empty methods.
 */
using System;
using Microsoft.Phone.InteropServices;

namespace DlnaApplication
{
    public static class Performance
    {
        // not used anymore
        public static int StartTiming(string startLog, bool createNew = false)
        {
            // Callers get -1 as their index, and passing it on to MarkTiming or RemoveAt has no
            // effect.
            return -1;
        }

        public static void MarkTiming( string format, params object[] args)
        {
        }

        public static void MarkTiming(int index, string format, params object[] args)
        {
        }

        public static void MarkTiming()
        {
        }
        public static void Remove()
        {
        }

        public static void MarkAndRemoveTiming(int index, string format, params object[] args)
        {
            Performance.MarkTiming(index, format, args);
            Performance.RemoveAt(index);
        }

        public static void RemoveAt(int index)
        {
        }

        public static void StartPerformanceTrace()
        {
        }

        public static void StopPerformanceTrace()
        {
        }

        private static void PerformanceTraceCallback(Object state)
        {
        }
    }
}
