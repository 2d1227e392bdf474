/*
 * Stand-in for the outside CSI.Core library (logging, property bag, activity registry and small
 * helpers) that AM.Utilities calls. Only the members AM.Utilities calls are here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CSI.Core.Interface;

namespace CSI.Core
{
    public static class Constants
    {
        public const string PROPERTY_CSI_MEDIAPATH = "CSI.MediaPath";
    }

    /// <summary>
    /// Writes each message as one line, "LEVEL message", to Writer (nothing by default).
    /// </summary>
    public static class Log
    {
        private static readonly object Sync = new object();

        public static TextWriter Writer { get; set; } = TextWriter.Null;

        public static LoggerCategories Category { get; } = new LoggerCategories();

        internal static void Write(string level, string message)
        {
            lock (Sync)
            {
                Writer.WriteLine(level + " " + message);
            }
        }

        public static void Verbose(string message) => Write("VERBOSE", message);

        public static void Verbose(string format, params object[] args) => Write("VERBOSE", string.Format(format, args));

        public static void Error(string message) => Write("ERROR", message);

        public static void Error(string format, params object[] args) => Write("ERROR", string.Format(format, args));

        public static void Error(Exception exception) => Write("ERROR", exception.ToString());

        public static void Warning(string message) => Write("WARNING", message);
    }

    public class LoggerCategories
    {
        private readonly Dictionary<string, LoggerImpl> _loggers = new Dictionary<string, LoggerImpl>();

        public LoggerImpl this[string name]
        {
            get
            {
                lock (_loggers)
                {
                    if (!_loggers.TryGetValue(name, out var logger))
                    {
                        _loggers[name] = logger = new LoggerImpl(name);
                    }
                    return logger;
                }
            }
        }
    }

    /// <summary>
    /// A named logger; its lines go to Log.Writer prefixed with the name.
    /// </summary>
    public class LoggerImpl
    {
        private readonly string _name;

        public LoggerImpl(string name)
        {
            _name = name;
        }

        public void Error(Exception exception) => Log.Write("ERROR", "[" + _name + "] " + exception);

        public void Warning(string message) => Log.Write("WARNING", "[" + _name + "] " + message);
    }

    /// <summary>
    /// Logs entering a scope when made and leaving it when disposed.
    /// </summary>
    public class ScopeLogger : IDisposable
    {
        private readonly string _scopeName;

        public ScopeLogger(string scopeName)
        {
            _scopeName = scopeName;
            Log.Verbose("Entering " + scopeName);
        }

        public void Dispose() => Log.Verbose("Leaving " + _scopeName);
    }

    /// <summary>
    /// String properties by key; a missing key reads as null.
    /// </summary>
    public class PropertyDictionary
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public string this[string key]
        {
            get => _values.TryGetValue(key, out var value) ? value : null;
            set => _values[key] = value;
        }

        public bool TryGetValue(string key, ref string value)
        {
            if (!_values.TryGetValue(key, out var found))
            {
                return false;
            }
            value = found;
            return true;
        }
    }

    public class PropertyBag
    {
        public static PropertyBag Instance { get; } = new PropertyBag();

        public PropertyDictionary Properties { get; } = new PropertyDictionary();
    }

    public class ActivityRegistry
    {
        public static ActivityRegistry Instance { get; } = new ActivityRegistry();

        public IDictionary<string, IActivityManifest> Activities { get; } = new Dictionary<string, IActivityManifest>();
    }

    public static class BooleanString
    {
        /// <summary>
        /// True for "true", "yes" or "1" (any case, blanks trimmed); false otherwise and for null.
        /// </summary>
        public static bool StringToBool(string value)
        {
            switch (value?.Trim().ToLowerInvariant())
            {
                case "true":
                case "yes":
                case "1":
                    return true;
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// Hands out up to totalRetries equal waits that together span totalInterval.
    /// </summary>
    public class RetryInterval
    {
        private readonly int _totalRetries;
        private readonly TimeSpan _wait;
        private int _retriesGiven;

        public RetryInterval(int totalRetries, TimeSpan totalInterval)
        {
            _totalRetries = totalRetries;
            _wait = totalRetries > 0 ? TimeSpan.FromTicks(totalInterval.Ticks / totalRetries) : TimeSpan.Zero;
        }

        public bool NextRetry(out TimeSpan wait)
        {
            if (_retriesGiven >= _totalRetries)
            {
                wait = TimeSpan.Zero;
                return false;
            }
            _retriesGiven++;
            wait = _wait;
            return true;
        }
    }
}
