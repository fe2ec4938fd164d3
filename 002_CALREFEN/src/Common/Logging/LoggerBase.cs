/*
 * Shared base for sinks: it keeps a per-category level table and filters each Write before passing
 * the message to the subclass's WriteInternal. Categories are created on first use at the sink's
 * current DefaultLogLevel, and SetLogLevel overwrites both DefaultLogLevel and every existing
 * category. The table starts with the default category at Warning and is guarded by locking the
 * dictionary itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace CALREFEN.Common.Logging
{
    public abstract class LoggerBase : ILogger
    {
        #region Fields

        readonly LoggingCategory _defaultCategory = new LoggingCategory(Logger.DefaultLoggingCategory, LogLevel.Warning);
        readonly Dictionary<string, LoggingCategory> _loggingCategories = new Dictionary<string, LoggingCategory>();

        #endregion Fields

        #region Constructor

        protected LoggerBase()
        {
            DefaultLogLevel = LogLevel.Warning;
            _loggingCategories.Add(_defaultCategory.Name, _defaultCategory);
        }

        #endregion Constructor

        #region Public Properties

        public LogLevel DefaultLogLevel { get; private set; }

        /// <summary>
        /// The copy is taken under the lock, but the LoggingCategory objects are shared, so setting
        /// LogLevel on one changes this sink's filtering.
        /// </summary>
        public Dictionary<string, LoggingCategory> LoggingCategories
        {
            get
            {
                lock (_loggingCategories)
                {
                    return new Dictionary<string, LoggingCategory>(_loggingCategories);
                }
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// force skips the level check; otherwise the message is written only when logLevel
        /// compares at or above the category's level in LogLevel's ordering. An exception from the
        /// lookup or from the subclass is swallowed; a null category makes the dictionary throw
        /// inside the try, so that message is dropped.
        /// </summary>
        public virtual void Write(DateTime timestamp, string category, string message, LogLevel logLevel,
            bool force = false)
        {
            try
            {
                var loggingCategory = GetOrCreateLoggingCategory(category);
                if (force || logLevel >= loggingCategory.LogLevel)
                {
                    WriteInternal(timestamp, category, message, logLevel);
                }
            }
            catch (Exception)
            {
            }
        }

        public void SetLogLevel(LogLevel logLevel)
        {
            DefaultLogLevel = logLevel;
            lock (_loggingCategories)
            {
                foreach (var kvp in _loggingCategories)
                {
                    kvp.Value.LogLevel = logLevel;
                }
            }
        }

        public LoggingCategory GetOrCreateLoggingCategory(string category)
        {
            lock (_loggingCategories)
            {
                if (!_loggingCategories.ContainsKey(category))
                {
                    // A new category takes the current DefaultLogLevel, not Warning, and its
                    // creation raises PropertyChanged.
                    _loggingCategories.Add(category, new LoggingCategory(category, DefaultLogLevel));
                    OnPropertyChanged("LoggingCategories");
                }

                return _loggingCategories[category];
            }
        }

        #endregion Public Methods

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(null, new PropertyChangedEventArgs(propertyName));
        }

        #endregion Events

        #region Protected Methods

        protected abstract void WriteInternal(DateTime timestamp, string category, string message, LogLevel logLevel);

        #endregion Protected Methods
    }
}
