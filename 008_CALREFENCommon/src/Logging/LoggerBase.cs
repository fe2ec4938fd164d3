/*
 * Shared filtering for concrete loggers. Each logger keeps its own map of named categories, each
 * with its own level. Write hands a message to the subclass's WriteInternal only when it is forced
 * or when its level is at least the category's level. A category is created on first use at the
 * logger's current default level, and SetLogLevel overwrites the level of every known category.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;

namespace CALREFEN.Common.Logging
{
    public abstract class LoggerBase : ILogger
    {
        /// <summary>
        /// The default category starts at Warning and is registered in the constructor, so it
        /// exists before any write.
        /// </summary>
        private readonly LoggingCategory _defaultCategory = new LoggingCategory(Logger.DefaultLoggingCategory, LogLevel.Warning);
        private readonly Dictionary<string, LoggingCategory> _loggingCategories = new Dictionary<string, LoggingCategory>();

        protected LoggerBase()
        {
            DefaultLogLevel = LogLevel.Warning;
            _loggingCategories.Add(_defaultCategory.Name, _defaultCategory);
        }

        public LogLevel DefaultLogLevel { get; private set; }

        public Dictionary<string, LoggingCategory> LoggingCategories
        {
            get
            {
                lock (_loggingCategories)
                {
                    // Returns a copy, so callers can enumerate it while other threads add
                    // categories.
                    return new Dictionary<string, LoggingCategory>(_loggingCategories);
                }
            }
        }

        public virtual void Write(DateTime timestamp, string category, string message, LogLevel logLevel, bool force = false)
        {
            try
            {
                // Any exception, including the one a null category raises in the dictionary
                // lookup, is swallowed and the message is lost.
                var loggingCategory = GetOrCreateLoggingCategory(category);

                if (force || logLevel >= loggingCategory.LogLevel)
                {
                    WriteInternal(timestamp, category, message, logLevel);
                }
            }
            catch (Exception)
            { }
        }

        public void SetLogLevel(LogLevel logLevel)
        {
            DefaultLogLevel = logLevel;
            lock (_loggingCategories)
            {
                foreach (var context in _loggingCategories)
                {
                    context.Value.LogLevel = logLevel;
                }
            }
        }

        public LoggingCategory GetOrCreateLoggingCategory(string category)
        {
            lock (_loggingCategories)
            {
                if (!_loggingCategories.ContainsKey(category))
                {
                    _loggingCategories.Add(category, new LoggingCategory(category, DefaultLogLevel));
                    // PropertyChanged fires only when a new category is added, and it runs while
                    // the lock is held.
                    OnPropertyChanged("LoggingCategories");
                }

                return _loggingCategories[category];
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(null, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected abstract void WriteInternal(DateTime timestamp, string category, string message, LogLevel logLevel);
    }
}
