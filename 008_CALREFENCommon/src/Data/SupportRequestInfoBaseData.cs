using System;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Provides information about one support request.
    /// </summary>
    [DataContract]
    public class SupportRequestInfoData
    {
        /// <summary>
        /// Id used for identification of the support request.
        /// </summary>
        [DataMember]
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the timestamp (local time).
        /// </summary>
        [DataMember]
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Gets or sets the name of the request.
        /// </summary>
        [DataMember]
        public string RequestName { get; set; }

        /// <summary>
        /// Gets or sets the name of the application.
        /// </summary>
        [DataMember]
        public string ApplicationName { get; set; }

        /// <summary>
        /// Gets or sets the version of the application.
        /// </summary>
        [DataMember]
        public string ApplicationVersion { get; set; }

        /// <summary>
        /// Gets or sets the SAP number of the system.
        /// </summary>
        [DataMember]
        public string SapNumber { get; set; }

        /// <summary>
        /// Gets or sets the optional issue number.
        /// </summary>
        [DataMember]
        public string IssueNumber { get; set; }

        /// <summary>
        /// Gets or sets the optional user comment.
        /// </summary>
        [DataMember]
        public string UserComment { get; set; }

        /// <summary>
        /// Gets or sets the process linker version
        /// </summary>
        [DataMember]
        public string ProcessLinkerVersion { get; set; }

        /// <summary>
        /// Gets or sets the system volume id
        /// </summary>
        [DataMember]
        public string SystemVolumeId { get; set; }

        /// <summary>
        /// Gets or sets the tags.
        /// </summary>
        [DataMember]
        public IList<string> Tags { get; set; } = new List<string>();

        /// <summary>
        /// Gets or sets the run configuration.
        /// </summary>
        [DataMember]
        public SupportRequestRunConfigurationData RunConfig { get; set; } = new SupportRequestRunConfigurationData();

        /// <summary>
        /// Gets or sets the history.
        /// </summary>
        [DataMember]
        public IList<string> History { get; set; } = new List<string>();
    }

    /// <summary>
    /// Provides information about the run of a support request.
    /// </summary>
    [DataContract]
    public class SupportRequestRunConfigurationData
    {
        /// <summary>
        /// Gets or sets the arguments.
        /// </summary>
        [DataMember]
        public string Args { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether simulation config was used during the run.
        /// </summary>
        [DataMember]
        public bool UseSimConfig { get; set; }

        /// <summary>
        /// Returns a System.String that represents the current System.Object.
        /// </summary>
        /// <returns>System.String</returns>
        public override string ToString()
        {
            // Args is wrapped in quotes so an empty or space-only argument string stays visible in
            // logs; a null Args prints as two adjacent quotes.
            return $"Args: \"{this.Args}\", UseSimConfig: {this.UseSimConfig}";
        }
    }
}
