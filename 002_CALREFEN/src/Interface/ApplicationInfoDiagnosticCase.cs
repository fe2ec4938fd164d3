/*
 * Diagnostic case that carries an application version and a start time; Clone copies both along
 * with the base identity, header, state and time stamp.
 */
using System;
using System.Runtime.Serialization;

namespace CALREFEN.Interface
{
  [DataContract]
  public class ApplicationInfoDiagnosticCase : DiagnosticCase
  {
    [DataMember]
    public string ApplicationVersion { get; set; }

    [DataMember]
    public DateTime StartTimeUtc { get; set; }

    /// <inheritdoc />
    public override DiagnosticCase Clone()
    {
      return new ApplicationInfoDiagnosticCase
      {
        Id = this.Id,
        Header = this.Header,
        State = this.State,
        TimeStamp = this.TimeStamp,
        ApplicationVersion = ApplicationVersion,
        StartTimeUtc = StartTimeUtc
      };
    }
  }
}
