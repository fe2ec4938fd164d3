/*
 * Diagnostic case for one device, identified by DeviceId, that holds a list of check-list entries.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace CALREFEN.Interface
{
  [DataContract]
  public class DeviceTestDiagnosticCase : DiagnosticCase
  {
    [DataMember]
    public CheckListEntryCollection Entries { get; set; }

    [DataMember]
    public Guid DeviceId { get; set; }

    /// <inheritdoc />
    public override DiagnosticCase Clone()
    {
      return
        new DeviceTestDiagnosticCase
        {
          Id = this.Id,
          Header = this.Header,
          State = this.State,
          TimeStamp = this.TimeStamp,
          Entries = Entries != null ? new CheckListEntryCollection(Entries.Select(x => x.Clone())) : null,
          DeviceId = DeviceId
        };
    }
  }
}
