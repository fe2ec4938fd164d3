/*
 * Serializable configuration snapshot of a service, carrying its DoStart flag and the running
 * state passed in when the section is created.
 */
using System;
using System.Runtime.Serialization;
using CALREFEN.Common.Reflection;
using CALREFEN.Toolkit.Configuration;

namespace CALREFEN.Toolkit.Services
{
	[DataContract]
	[ReflectionKnownType]
	public class ServiceConfigurationSection : ConfigurationSection, IServiceProperties
	{
		[DataMember]
		public bool DoStart { get; set; }
        [DataMember]
        public bool IsStarted { get; private set; }

        public ServiceConfigurationSection(Guid sourceId, bool isStarted) : base(sourceId)
		{
            IsStarted = isStarted;
        }
	}
}
