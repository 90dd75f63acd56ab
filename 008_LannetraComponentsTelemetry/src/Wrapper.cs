using System;
using System.Diagnostics;
using System.Threading;

namespace Lannetra.Components.Telemetry
{
    /// <summary>
    /// Serialisiert den Zugriff auf die Telemetrie-Datei über einen benannten Mutex (auch zwischen Prozessen)
    /// und fängt Fehler ab, damit die Telemetrie den Aufrufer nie stört. Der Mutex ist wiedereintrittsfähig:
    /// derselbe Thread darf ihn verschachtelt nehmen.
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
                // Der Mutex gehört jetzt diesem Thread.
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
