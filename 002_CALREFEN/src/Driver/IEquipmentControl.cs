using System;
using System.Collections.Generic;

namespace CALREFEN.Driver
{
    /// <summary>
    /// Combines control of units, digital and numerical channels and traverse for the whole
    /// equipment.
    /// </summary>
    public interface IEquipmentControl : IUnitControl, IDigitalChannelControl, INumericalChannelControl, ITraverseControl
    {
        /// <summary>
        /// Returns the errors collected during initialization instead of throwing on the first one.
        /// </summary>
        List<Exception> Init();

        /// <summary>
        /// Releases what Init set up.
        /// </summary>
        void Deinit(); // DO NOT CALL Dispose directly. use DisposableComponent.DestroyComposableAndPotentialChildren()

        // Functions for device level control, e.g. single modules
        IDeviceControl CreateDeviceControl(int unitIndex);
    }
}
