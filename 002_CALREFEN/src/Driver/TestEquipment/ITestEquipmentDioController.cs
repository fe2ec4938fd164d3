using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Composables;

namespace CALREFEN.Driver.TestEquipment
{
    /// <summary>
    /// DIO (form of the type 'TestEquipment') from vendor conrad-electronic.
    /// Handles digital input and output.
    /// Interface is expected to support multiple assembly installations on Windows PC.
    /// </summary>
    public interface ITestEquipmentDioController : ITestEquipmentController, IInitializableComposable
    {
        /// <summary>
        /// The digital interface configuration
        /// </summary>
        DigitalInConfiguration DigitalInCfg
        {
            // Getter only, so the controller owns the input configuration object.
            get;
        }

        /// <summary>
        /// The digital interface configuration
        /// </summary>
        DigitalOutConfiguration DigitalOutCfg
        {
            // Output counterpart of DigitalInCfg, also getter only.
            get;
        }
    }
}
