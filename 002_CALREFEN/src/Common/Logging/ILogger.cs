/*
 * Defines what the static Logger needs from each sink: a per-category level table, a write call
 * that can be forced past the level filter, and a way to set one level for every category.
 * LoggingCategory pairs a category name with its level and is marked for data-contract
 * serialization.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace CALREFEN.Common.Logging
{
    public interface ILogger : INotifyPropertyChanged
    {
        #region Public Properties

        LogLevel DefaultLogLevel { get; }

        Dictionary<string, LoggingCategory> LoggingCategories { get; }

        #endregion Public Properties

        #region Public Methods

        void Write(DateTime timestamp, string category, string message, LogLevel logLevel, bool force = false);
        void SetLogLevel(LogLevel logLevel);

        #endregion Public Methods
    }

    [DataContract(Name = "LoggingCategory")]
    public class LoggingCategory
    {
        #region Constructor

        /// <summary>
        /// Without an explicit level a category starts at Warning.
        /// </summary>
        public LoggingCategory(string name)
            : this(name, LogLevel.Warning)
        {
        }

        public LoggingCategory(string name, LogLevel loglevel)
        {
            LogLevel = loglevel;
            Name = name;
        }

        #endregion Constructor

        #region Public Properties

        [DataMember(Name = "Name")]
        public string Name { get; private set; }

        [DataMember(Name = "LogLevel")]
        public LogLevel LogLevel { get; set; }

        #endregion Public Properties
    }
}
