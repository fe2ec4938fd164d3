/*
 * General-purpose diagnostic case with free-form information text and an optional list of
 * check-list entries.
 */
using System.Linq;
using System.Runtime.Serialization;

namespace CALREFEN.Interface
{
  [DataContract]
  public class SimpleDiagnosticCase : DiagnosticCase
  {
    [DataMember]
    public string Information { get; set; }

    [DataMember]
    public CheckListEntryCollection Entries { get; set; }

    /// <inheritdoc />
    public override DiagnosticCase Clone()
    {
      return new SimpleDiagnosticCase
      {
        Id = this.Id,
        Header = this.Header,
        State = this.State,
        TimeStamp = this.TimeStamp,
        Information = Information,
        Entries = Entries != null ? new CheckListEntryCollection(Entries.Select(x => x.Clone())) : null
      };
    }
  }
}
