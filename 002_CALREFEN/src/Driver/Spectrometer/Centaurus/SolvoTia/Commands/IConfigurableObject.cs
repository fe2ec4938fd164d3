namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands
{
    /// <summary>
    /// An object whose settings are described by its <c>Property</c> attributes, so that they can be
    /// shown and edited (the device commands).
    /// </summary>
    public interface IConfigurableObject
    {
    }
}
