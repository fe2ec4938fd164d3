/*
 * Delegate returning devices from an oscx file, optionally with disabled ones, and the root
 * composable through out.
 */
using CALREFEN.Composables;
using System.Collections.Generic;

namespace CALREFEN.Driver
{
    public delegate IList<ISpectrometerDevice> GetSpectrometerDevices(string oscxFile, bool includeDisabledDevices, out IComposable rootComposable);
}
