namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
  using CALREFEN.Composables;

  /// <summary>CORONA 7 C pure spectrometer.</summary>
  [ComposableType(ComposableKind.Device, "Spectrometer.CORONA 7.C", "Spectrometer.CORONA 7.CORONA 7 C")]
  public class Corona7CType : Corona7BaseType
  {
    #region Public Methods and Operators

    /// <summary>Create the needed child algorithm components.</summary>
    public override void CreateChildComponents()
    {
      // Grid of 380 to 970 nm in 2 nm steps: 296 points.
      this.PopulateMeasurementUnit(380.0, 970.0, 2);
    }

    #endregion
  }
}
