// Stand-in for the maker's logging library VALVAVEL.Core.Diagnostics.LoggingV4, which some files also
// name HMG.Core.Diagnostics.LoggingV4 (one library under two names). A thin layer that hands every
// call on to NLog 5.3.4; only the members the projects call.
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace VALVAVEL.Core.Diagnostics.LoggingV4
{
    public enum LogLevel { Trace, Debug, Info, Warn, Error, Fatal }

    public enum Category { Generic }

    public class Logger
    {
        private readonly NLog.Logger _log;

        protected internal Logger(string name) { _log = NLog.LogManager.GetLogger(name); }

        public string Name => _log.Name;
        public bool IsDebugEnabled => _log.IsDebugEnabled;
        public bool IsTraceEnabled => _log.IsTraceEnabled;

        private static NLog.LogLevel Map(LogLevel level) => NLog.LogLevel.FromOrdinal((int)level);

        public void Log(LogLevel level, string message) => _log.Log(Map(level), message);
        public void Log(LogLevel level, Exception ex, string message) => _log.Log(Map(level), ex, message);
        public void Log(LogLevel level, Category category, string message) => _log.Log(Map(level), message);
        public void Log(LogLevel level, Category category, Exception ex, string message) => _log.Log(Map(level), ex, message);

        public void Trace(string message, params object[] args) => _log.Trace(message, args);
        public void Trace(Exception ex, string message) => _log.Trace(ex, message);
        public void Trace(Exception ex) => _log.Trace(ex);
        public void Debug(string message, params object[] args) => _log.Debug(message, args);
        public void Debug(Exception ex, string message) => _log.Debug(ex, message);
        public void Debug(Exception ex) => _log.Debug(ex);
        public void Info(string message, params object[] args) => _log.Info(message, args);
        public void Info(Exception ex, string message) => _log.Info(ex, message);
        public void Info(Exception ex) => _log.Info(ex);
        public void Warn(string message, params object[] args) => _log.Warn(message, args);
        public void Warn(Exception ex, string message) => _log.Warn(ex, message);
        public void Warn(Exception ex) => _log.Warn(ex);
        public void Error(string message, params object[] args) => _log.Error(message, args);
        public void Error(Exception ex, string message) => _log.Error(ex, message);
        public void Error(Exception ex) => _log.Error(ex);
        public void Fatal(string message, params object[] args) => _log.Fatal(message, args);
        public void Fatal(Exception ex, string message) => _log.Fatal(ex, message);
        public void Fatal(Exception ex) => _log.Fatal(ex);
    }

    public static class LogManager
    {
        /// <summary>Logger named after the calling class, as NLog names its own.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Logger GetCurrentClassLogger() => new Logger(CallerName());

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string CallerName() => new StackFrame(2, false).GetMethod()?.DeclaringType?.FullName ?? "Default";
    }
}

namespace HMG.Core.Diagnostics.LoggingV4
{
    using V = VALVAVEL.Core.Diagnostics.LoggingV4;

    public enum LogLevel { Trace, Debug, Info, Warn, Error, Fatal }

    public class Logger : V.Logger
    {
        internal Logger(string name) : base(name) { }

        public void Log(LogLevel level, string message) => Log((V.LogLevel)level, message);
    }

    public static class LogManager
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Logger GetCurrentClassLogger() => new Logger(V.LogManager.CallerName());
    }
}
