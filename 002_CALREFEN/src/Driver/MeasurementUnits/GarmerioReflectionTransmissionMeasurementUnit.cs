/*
 * Defines a composable measurement unit with reflection, transmission and bypass spectral
 * channels, registered under two compatible names. It exposes a hidden reference-standard setting
 * and several file-backed certificate and correction properties for the editor. After subcomponent
 * initialization it requires at least one channel of each spectral type. It also marks a scan
 * invalid when the operation behavior does not match whether glass is present.
 */
using System;
using System.Linq;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using CALREFEN.Driver.Data;

namespace CALREFEN.Driver.MeasurementUnits
{
  [ComposableType(ComposableKind.MeasurementUnit, "Garmerio R/T", "PelbeVel R/T Unit", CompatibleNames = new[] { "Garmerio R/T", "PelbeVel R/T" })]
  public class GarmerioReflectionTransmissionMeasurementUnit : GarmerioSpectralMeasurementUnitBase, IReflectionMeasurementUnit
  {
    #region IReflectionMeasurementUnit

    // Defaults to Mirror and is flagged not visible, so it keeps its default unless set some other
    // way.
    [Property("ReferenceStandardType", "Reference Standard", "General", "ReferenceStandardType_Description", ReferenceStandardType.Mirror, IsVisible = false)]
    public ReferenceStandardType ReferenceStandardType { get; set; }


    // Certificate and correction files are stored as NamedByteData and are picked through a file
    // editor filtered to dat and csv. SortOrder fixes their place in the editor.
    [Property("RfbCertificateData", "Rfb certificate", "Compensation", "RfbCertificate_Description", null,
        EditorType = EditorType.File, FileExtensions = new[] { "Spectral Files", "dat;csv" }, SortOrder = 12)]
    public override NamedByteData RfbCertificateData { get; set; }

    [Property("AdditionalCorrectionDataR", "Additional correction (R)", "Compensation", "AdditionalCorrection_DescriptionR", null,
      EditorType = EditorType.File, FileExtensions = new[] { "Spectral Files", "dat;csv" }, SortOrder = 13)]
    public override NamedByteData AdditionalCorrectionDataR { get; set; }

    // Both accessors only forward to the base property; the override exists to attach this class's
    // Property attribute, which hides it and flags it as possibly changing other properties.
    [Property("IgnoresMinimumReferenceForNormalization", "Ignore minimum reference", "ExternalReferenceCategory", "ExtMinRef_Description", false, SortOrder = 312, IsVisible = false, MayAffectOtherProperties = true)]
    public override bool IgnoresMinimumReferenceForNormalization { get => base.IgnoresMinimumReferenceForNormalization; set => base.IgnoresMinimumReferenceForNormalization = value; }


    [Property("MinimumCertificateData", "Minimum certificate", "ExternalReferenceCategory", "MinimumCertificate_Description", null,
      EditorType = EditorType.File, FileExtensions = new[] { "Spectral Files", "dat;csv" }, SortOrder = 390)]
    public override NamedByteData MinimumCertificateData { get; set; }


    [Property("MaximumCertificateData", "Maximum certificate", "ExternalReferenceCategory", "MaximumCertificate_Description", null,
       EditorType = EditorType.File, FileExtensions = new[] { "Spectral Files", "dat;csv" }, SortOrder = 391)]
    public override NamedByteData MaximumCertificateData { get; set; }

    #endregion

    #region Measurement unit implementation


    // The channel checks run only when the base initialization succeeded; a false result from the
    // base is returned unchanged without checking. A missing channel type throws instead of
    // returning false, so the first absent type, in bypass, transmission, reflection order, is the
    // one reported.
    public override bool PostSubcomponentsInit()
    {
      var baseResult = base.PostSubcomponentsInit();
      if (baseResult)
      {
        if (BypassChannels.Count < 1)
        {
          throw new ComposableException(UniqueID, $"No spectrum sources of spectral type 'Bypass' configured", Name);
        }
        if (TransmissionChannels.Count < 1)
        {
          throw new ComposableException(UniqueID, $"No spectrum sources of spectral type 'Transmission' configured", Name);
        }
        if (ReflectionChannels.Count < 1)
        {
          throw new ComposableException(UniqueID, $"No spectrum sources of spectral type 'Reflection' configured", Name);
        }
      }
      return baseResult;
    }


    // Only two combinations are invalid: reflection behavior without glass and optical-density
    // behavior with glass. For example, reflection with hasGlass true, or any other behavior,
    // returns Valid.
    protected override ScanValidity GetValidityForOperationBehavior(SpectralOperationBehavior spectralOperationBehavior, bool hasGlass)
    {
      if(spectralOperationBehavior == SpectralOperationBehavior.ReflectionMeasurementUnit && hasGlass == false)
      {
        Logger.Trace(Name, $"GetValidityForOperationBehavior returning {ScanValidity.Invalid} for {spectralOperationBehavior} and hasGlass=false...");
        return ScanValidity.Invalid;
      }
      if (spectralOperationBehavior == SpectralOperationBehavior.OpticalDensityMeasurementUnit && hasGlass == true)
      {
        Logger.Trace(Name, $"GetValidityForOperationBehavior returning {ScanValidity.Invalid} for {spectralOperationBehavior} and hasGlass=true...");
        return ScanValidity.Invalid;
      }
      return ScanValidity.Valid;
    }
    #endregion
  }
}
