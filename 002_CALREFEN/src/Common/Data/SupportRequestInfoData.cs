/*
 * Carries the data of one support request as a data contract, with its run configuration nested as
 * a contract of its own; only members marked DataMember are written.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using CALREFEN.Common.Configuration;


namespace CALREFEN.Common.Data
{
  /// <summary>
  /// Support request info.
  /// </summary>
  [DataContract]
  public class SupportRequestInfoData
  {
    [DataMember]
    public Guid Id { get; set; }

    [DataMember]
    public DateTime Timestamp { get; set; }

    [DataMember]
    public string RequestName { get; set; }

    [DataMember]
    public string ApplicationName { get; set; }

    [DataMember]
    public string ApplicationVersion { get; set; }

    [DataMember]
    public string SapNumber { get; set; }

    [DataMember]
    public string IssueNumber { get; set; }

    [DataMember]
    public string UserComment { get; set; }

    /// <summary>
    /// The initializers give new instances empty lists and a run configuration, but
    /// DataContractSerializer does not run them when reading, so members missing from the data come
    /// back null.
    /// </summary>
    [DataMember]
    public IList<string> Tags { get; set; } = new List<string>();

    [DataMember]
    public SupportRequestRunConfigurationData RunConfig { get; set; } = new SupportRequestRunConfigurationData();

    [DataMember]
    public IList<string> History { get; set; } = new List<string>();
  }
}
