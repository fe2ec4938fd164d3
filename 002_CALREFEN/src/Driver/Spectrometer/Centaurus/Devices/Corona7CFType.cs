namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
  using CALREFEN.Composables;

  /// <summary>CORONA 7 CF pure spectrometer.</summary>
  [ComposableType(ComposableKind.Device, "Spectrometer.CORONA 7.CF", "Spectrometer.CORONA 7.CORONA 7 CF")]
  public class Corona7CFType : Corona7BaseType
  {
    #region Public Methods and Operators

    /// <summary>Create the needed child algorithm components.</summary>
    public override void CreateChildComponents()
    {
      // Interpolation grid of 360 to 970 nm in 2 nm steps: 306 points.
      this.PopulateMeasurementUnit(360.0, 970.0, 2);
    }

    #endregion
  }
}
