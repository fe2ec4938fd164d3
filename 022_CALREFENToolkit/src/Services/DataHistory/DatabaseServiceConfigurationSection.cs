/*
 * Serializable configuration section for database services, adding a ConnectionString data member
 * to the base service section.
 */
using System;
using System.Runtime.Serialization;

namespace CALREFEN.Toolkit.Services.DataHistory
{
    [DataContract]
    public class DatabaseServiceConfigurationSection : ServiceConfigurationSection, IDatabaseServiceProperties
    {
        public DatabaseServiceConfigurationSection(Guid sourceId, Boolean isStarted) :
            base(sourceId, isStarted)
        {
        }

        [DataMember]
        public string ConnectionString { get; set; }
    }
}
