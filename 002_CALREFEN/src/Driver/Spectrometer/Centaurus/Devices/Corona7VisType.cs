namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
  using CALREFEN.Composables;

  /// <summary>CORONA 7 VIS pure spectrometer.
  /// </summary>
  [ComposableType(ComposableKind.Device, "Spectrometer.CORONA 7.VIS", "Spectrometer.CORONA 7.CORONA 7 vis")]
  public class Corona7VisType : Corona7BaseType
  {
    #region Public Methods and Operators

    /// <summary>Create the needed child algorithm components.</summary>
    public override void CreateChildComponents()
    {
      // Grid of 380 to 1050 nm in 2 nm steps: 336 points.
      this.PopulateMeasurementUnit(380.0, 1050.0, 2);
    }

    #endregion
  }
}
