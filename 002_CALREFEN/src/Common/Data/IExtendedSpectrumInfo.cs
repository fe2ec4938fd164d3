using CALREFEN.Babel;
using CALREFEN.Common.Constants;
using CALREFEN.Driver;
using System;
namespace CALREFEN.Common.Data {
  /// <summary>
  /// Combines status flags, trigger information and cloning for a measured spectrum; a clone is
  /// returned as IExtendedSpectrumInfo through the generic interface and as object through
  /// ICloneable.
  /// </summary>
  public interface IExtendedSpectrumInfo : IExtendedStatusInfo, ICloneable<IExtendedSpectrumInfo>, ICloneable, ITriggerInfo {
    #region PROPERTIES (12) 

    /// <summary>
    /// Gets / sets CycleId of load if available
    /// </summary>
    int CycleId { get; set; }

    /// <summary>
    /// Gets / Sets the serial number of the device that created/processed the spectrum 
    /// If this spectrum is part of a load, it contains the LoadSerialNo
    /// </summary>
    string DeviceSerialNo { get; set; }

    /// <summary>
    /// Gets / Sets the measured Distance in mm
    /// </summary>
    int DistanceInMm { get; set; }

    /// <summary>
    /// Gets the counter of the digital input 1-4, if any
    /// </summary>
    uint?[] DigInCounter { get; }

    /// <summary>
    /// Gets / Sets the Execution step of the relatedModuleCompensationParameter
    /// </summary>
    ModuleCompensationFlags ExecutionStep { get; set; }

    /// <summary>
    /// Gets / sets IsInvalid flag of spectrum
    /// </summary>
    bool IsInvalid { get; set; }

    /// <summary>
    /// Gets / Sets IsUnsafe flag of spectrum
    /// </summary>
    bool IsUnsafe { get; set; }

    /// <summary>
    /// Gets / Sets the measured / forced temperature for temperature compensations
    /// </summary>
    float Temperature { get; set; }

    /// <summary>
    /// Gets / Sets the description of the overall measurement quality
    /// </summary>
    SpectralStatusFlags StatusFlags { get; set; }

    /// <summary>
    /// Gets / Sets OperationBehaviour according to statusFlags
    /// </summary>
    SpectralOperationBehavior OperationBehaviour { get; set; }

    /// <summary>
    /// Gets / Sets SourceType according to statusFlags
    /// </summary>
    SpectralMeasurementChannelType SourceType { get; set; }

    /// <summary>
    /// Gets / sets MetaInfo
    /// </summary>
    MetaInfoSpectrum MetaData { get; set; } 

    #endregion PROPERTIES
  }

  /// <summary>
  /// Holds the unsafe and invalid reasons of a spectrum as keyed flag collections, with methods to
  /// set, clear, render and import them.
  /// </summary>
  public interface IExtendedStatusInfo {
    /// <summary>
    /// Gets flags building the reason why the spectrum is unsafe
    /// </summary>
    KeyedSpectralStatusFlagCollection UnsafeFlags { get; }

    /// <summary>
    /// Gets flags building the reason why the spectrum is invalid
    /// </summary>
    KeyedSpectralStatusFlagCollection InvalidFlags { get; }

    /// <summary>
    /// Returns the StatusFlags as a short string to be shown in localized environments as "Flag1 - Flag2 - ..."
    /// </summary>
    string StatusToLocalizedString();

    /// <summary>
    /// Returns a string with either one of "OK" or all reasons why the spectrum is valid or invalid separated by " - "
    /// </summary>
    string BuildValidityInfoLong();

    /// <summary>
    /// Creates a LocalizedString based on the current spectrum flags. 
    /// </summary>
    LocalizableText GetReasonsFromSpectrumFlags();

    /// <summary>
    /// Sets a specified unsafe flag
    /// </summary>
    /// <param name="opBeh">SpectralOperationBehavior to be set/cleared. ALL, or exactly one of the three</param>
    /// <param name="flags">flag to be set</param>
    void SetUnsafeFlag(SpectralOperationBehavior opBeh, SpectralStatusFlags flags);
    /// <summary>
    /// Clears a specified unsafe flag
    /// </summary>
    /// <param name="opBeh">SpectralOperationBehavior to be set/cleared. ALL, or exactly one of the three</param>
    /// <param name="flags">flag to be cleared</param>
    void ClearUnsafeFlag(SpectralOperationBehavior opBeh, SpectralStatusFlags flags);
    /// <summary>
    /// Sets a specified invalid flag
    /// </summary>
    /// <param name="opBeh">SpectralOperationBehavior to be set/cleared. ALL, or exactly one of the three</param>
    /// <param name="flags">flag to be set</param>
    void SetInvalidFlag(SpectralOperationBehavior opBeh, SpectralStatusFlags flags);
    /// <summary>
    /// Clears a specified invalid flag
    /// </summary>
    /// <param name="opBeh">SpectralOperationBehavior to be set/cleared. ALL, or exactly one of the three</param>
    /// <param name="flags">flag to be cleared</param>
    void ClearInvalidFlag(SpectralOperationBehavior opBeh, SpectralStatusFlags flags);

    /// <summary>
    /// Restores the unsafe and invalid flags from the short and long validity strings, as produced
    /// by StatusToLocalizedString and BuildValidityInfoLong.
    /// </summary>
    void ImportFlagsFromValidityInfo(string infoShort, string infoLong);
  }
}
