using System;
using System.Diagnostics;
using System.Threading;

namespace Lannetra.Components.Telemetry
{
    /// <summary>
    /// Serializes access to the telemetry file through a named mutex (also between processes) and catches
    /// errors, so telemetry never disturbs its caller. The mutex is re-entrant: the same thread may nest it.
    /// </summary>
    internal static class Wrapper
    {
        private static readonly System.Threading.Mutex _mutex = new System.Threading.Mutex(false, "Lannetra.Components.Telemetry");

        public static T Mutex<T>(Func<T> func)
        {
            try
            {
                _mutex.WaitOne();
            }
            catch (AbandonedMutexException)
            {
                // The mutex now belongs to this thread.
            }
            try
            {
                return func();
            }
            finally
            {
                _mutex.ReleaseMutex();
            }
        }

        public static void Mutex(Action action)
        {
            Mutex<object>(() =>
            {
                action();
                return null;
            });
        }

        public static T Try<T>(Func<T> func, T defaultValue)
        {
            try
            {
                return func();
            }
            catch (Exception e)
            {
                Trace.TraceWarning("Telemetry: " + e.Message);
                return defaultValue;
            }
        }

        public static void Try(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Trace.TraceWarning("Telemetry: " + e.Message);
            }
        }
    }
}
