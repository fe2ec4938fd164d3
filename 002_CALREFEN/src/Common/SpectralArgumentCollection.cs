/*
 * Gives a list of spectral arguments a COM-visible class exposing the collection interface.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using CALREFEN.Common.Data;

namespace CALREFEN.Common
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class SpectralArgumentCollection : List<SpectralArgument>, ISpectralArgumentCollection
    {
    }
}
