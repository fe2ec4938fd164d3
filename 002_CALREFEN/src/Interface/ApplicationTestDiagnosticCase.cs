/*
 * Diagnostic case holding an optional byte estimate and a collection time in milliseconds, both
 * nullable so that null means no value.
 */
using System.Runtime.Serialization;

namespace CALREFEN.Interface
{
  [DataContract]
  public class ApplicationTestDiagnosticCase : DiagnosticCase
  {
    [DataMember]
    public long? EstimatedBytes { get; set; }

    [DataMember]
    public long? CollectTimeMs { get; set; }

    /// <inheritdoc />
    public override DiagnosticCase Clone()
    {
      // Besides the base identity, header, state and time stamp, Clone also copies Category.
      return new ApplicationTestDiagnosticCase
      {
        Id = this.Id,
        Header = this.Header,
        State = this.State,
        TimeStamp = this.TimeStamp,
        Category = this.Category,
        EstimatedBytes = this.EstimatedBytes,
        CollectTimeMs = this.CollectTimeMs
      };
    }
  }
}
