/*
 * Abstract, empty base joining the parameterizable base with the spectrometer interface contract.
 */
using CALREFEN.Composables;

namespace CALREFEN.Driver.Core
{
    public abstract class SpectralInterfaceBase : ParameterizableBase, ISpectrometerInterface
    {
        protected SpectralInterfaceBase()
        {

        }


    }
}
