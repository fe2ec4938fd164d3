using System.Runtime.Serialization;

namespace CALREFEN.Common.Data
{
  /// <summary>
  /// Describes the triggers an instrument process can generate.
  /// </summary>
  [DataContract]
  public enum ProcessControllerStartTriggerType
  {
    /// <summary>
    /// Nothing.
    /// </summary>
    [EnumMember]
    None,

    /// <summary>
    /// Digital input.
    /// </summary>
    [EnumMember]
    DigitalIn,

    /// <summary>
    /// Photo eye.
    /// </summary>
    [EnumMember]
    PhotoEye,

    /// <summary>
    /// Spectrometer controller board firmware (like FI barcode trigger)
    /// </summary>
    [EnumMember]
    SpectrometerFirmware,

    /// <summary>
    /// From OPC.
    /// </summary>
    [EnumMember]
    OPC,

    /// <summary>
    /// From User interface.
    /// </summary>
    [EnumMember]
    UserInterface,

    /// <summary>
    /// LoadId received by Loader.DoMeasurement2(string spectrQualifier, string loadId).
    /// </summary>
    [EnumMember]
    LoadId
  }
}
