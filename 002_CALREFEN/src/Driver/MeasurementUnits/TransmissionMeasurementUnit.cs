/*
 * Spectral measurement unit restricted to transmission: it rejects reflection sources and rewrites
 * relative and combined sources to transmission. After initialization it also requires at least
 * one transmission channel and no reflection channel, and it drops NonDestructive from the offered
 * operation behaviors.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using CALREFEN.Driver.Spectrometer;

namespace CALREFEN.Driver.MeasurementUnits
{
  [ComposableType(ComposableKind.MeasurementUnit, "Transmission", "Generic Transmission")]
  public class TransmissionMeasurementUnit : SpectralMeasurementUnitBase
  {
    /// <summary>
    /// Reflection sources are rejected. Relative and Both (TransmissionReflectance) sources are
    /// rewritten to Transmission before the base check runs.
    /// </summary>
    protected override void CheckSpectrumSourceTypes()
    {
      foreach (var entity in SpectrumSources)
      {
        if (entity.SpectralType == SpectralMeasurementChannelType.Reflection)
          throw new ComposableException(entity.UniqueID,
            string.Format("Spectral type '{0}' does not fit".Localize(), entity.SpectralType), entity.Name);
        if (entity.SpectralType == SpectralMeasurementChannelType.Relative ||
            entity.SpectralType == SpectralMeasurementChannelType.TransmissionReflectance)
          entity.SpectralType = SpectralMeasurementChannelType.Transmission;
      }

      base.CheckSpectrumSourceTypes();
    }

    public override bool PostSubcomponentsInit()
    {
      var result = base.PostSubcomponentsInit();
      // These checks throw instead of returning false, so a misconfigured unit fails
      // initialization with a message.
      if (result)
      {
        if (TransmissionChannels.Count < 1)
          throw new ComposableException(UniqueID, "No spectrum sources of spectral type 'Transmission' configured",
            Name);
        if (ReflectionChannels.Count > 0)
          throw new ComposableException(UniqueID, "Spectrum sources of spectral type 'Reflection' not allowed", Name);
      }

      return result;
    }

    public override OperationBehaviorCollection AvailableOperationBehavior
    {
      get
      {
        // NonDestructive is removed from the list returned by the base property before it is
        // handed out.
        var resultList = base.AvailableOperationBehavior;
        if (resultList.Contains(SpectralOperationBehavior.NonDestructive))
          resultList.Remove(SpectralOperationBehavior.NonDestructive);
        return resultList;
      }
    }
  }
}
