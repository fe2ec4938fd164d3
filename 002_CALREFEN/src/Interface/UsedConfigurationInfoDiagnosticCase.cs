/*
 * Diagnostic case holding a file name; Clone copies FileName along with the base identity, header,
 * state and time stamp.
 */
using System.Runtime.Serialization;

namespace CALREFEN.Interface
{
  [DataContract]
  public class UsedConfigurationInfoDiagnosticCase : DiagnosticCase
  {
    [DataMember]
    public string FileName { get; set; }

    /// <inheritdoc />
    public override DiagnosticCase Clone()
    {
      return new UsedConfigurationInfoDiagnosticCase
      {
        Id = this.Id,
        Header = this.Header,
        State = this.State,
        TimeStamp = this.TimeStamp,
        FileName = FileName,
      };
    }
  }
}
