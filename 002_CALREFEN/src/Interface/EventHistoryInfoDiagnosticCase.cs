/*
 * Diagnostic case reporting how many event history entries exist and how many are still
 * unacknowledged; Clone copies both counts plus the base identity, header, state and time stamp.
 */
using System.Runtime.Serialization;

namespace CALREFEN.Interface
{
  [DataContract]
  public class EventHistoryInfoDiagnosticCase : DiagnosticCase
  {
    [DataMember]
    public int NumberOfEntries { get; set; }

    [DataMember]
    public int NumberOfUnacknowledgedEntries { get; set; }

    /// <inheritdoc />
    public override DiagnosticCase Clone()
    {
      return new EventHistoryInfoDiagnosticCase
      {
        Id = this.Id,
        Header = this.Header,
        State = this.State,
        TimeStamp = this.TimeStamp,
        NumberOfEntries = NumberOfEntries,
        NumberOfUnacknowledgedEntries = NumberOfUnacknowledgedEntries,
      };
    }
  }
}
