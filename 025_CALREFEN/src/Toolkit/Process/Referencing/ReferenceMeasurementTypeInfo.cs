using System.Runtime.Serialization;
using CALREFEN.Driver;

namespace CALREFEN.Toolkit.Process.Referencing
{
 /// <summary>
 /// Containing information of the current reference measurement.
 /// Could be used to display the current state, progress, information, etc.
 /// </summary>
 [DataContract]
  public class ReferenceMeasurementTypeInfo
  {
    [DataMember]
    public ReferenceMeasurementType Type { get; set; }
    [DataMember]
    public bool Automatic { get; set; }
    [DataMember]
    public string MeasurementUnitName { get; set; }
    [DataMember]
    public string ReferenceMeasurementName { get; set; }

    /// <summary>
    /// Only the members marked DataMember are serialized; the constructor just fills them in one
    /// step.
    /// </summary>
    public ReferenceMeasurementTypeInfo( ReferenceMeasurementType referenceMeasurementType, string measurementUnitName, string referenceMeasurementName, bool automatic )
    {
      Type = referenceMeasurementType;
      MeasurementUnitName = measurementUnitName;
      ReferenceMeasurementName = referenceMeasurementName;
      Automatic = automatic;
    }
  }
}
