/*
 * Category name paired with the minimum level at which LoggerBase writes that category's messages.
 * It is serializable as a data contract, the name is fixed after construction, and the level
 * defaults to Warning.
 */
using System.Runtime.Serialization;

namespace CALREFEN.Common.Logging
{
    [DataContract(Name = "LoggingCategory")]
    public class LoggingCategory
    {
        public LoggingCategory(string name) : this(name, LogLevel.Warning)
        { }

        public LoggingCategory(string name, LogLevel loglevel)
        {
            LogLevel = loglevel;
            Name = name;
        }

        [DataMember(Name = "Name")]
        public string Name { get; private set; }

        [DataMember(Name = "LogLevel")]
        public LogLevel LogLevel { get; set; }
    }
}
