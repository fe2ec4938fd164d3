using CALREFEN.Composables;

namespace CALREFEN.Driver
{
    /// <summary>
    /// Marks a composable that is the communication interface of a spectrometer.
    /// </summary>
    public interface ISpectrometerInterface : IComposable
    {
    }
}
