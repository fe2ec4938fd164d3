using System;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Data;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Configuration;
using CALREFEN.Interface;
using CALREFEN.Referencing;
using CALREFEN.Toolkit.Process.Referencing;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit.Process
{
    /// <summary>
    /// Provides methods to control the processing of one product.
    /// </summary>
    public interface IProcessController : IInitializable, IIsInitialized, IComposable, IUnique, IDisposable, IConfigurable, IDiagnosticCaseProvider
    {
        #region Methods

        /// <summary>
        /// Starts or resumes the product process.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops the product process.
        /// </summary>
        void Stop();

        /// <summary>
        /// Gets the equipment parameters.
        /// </summary>
        /// <returns></returns>
        GroupedEquipmentParameters GetEquipmentParameters();

        /// <summary>
        /// Sets the equipment parameters.
        /// </summary>
        /// <param name="groupedEquipmentParameters">The new equipment parameters.</param>
        void SetEquipmentParameters(GroupedEquipmentParameters groupedEquipmentParameters);

        /// <summary>
        /// Gets the output result definitions of all measurement units.
        /// </summary>
        /// <returns></returns>
        OutputResultDefinitionCollection GetOutputResultDefinitions();

        /// <summary>
        /// Gets the output result definitions of a certain measurement unit.
        /// </summary>
        /// <param name="measurementUnitName">The name of the measurement unit.</param>
        /// <returns></returns>
        OutputResultDefinitionCollection GetOutputResultDefinitions(String measurementUnitName);

        /// <summary>
        /// Gets the output result definitions of a measurement unit for a numerical channel type.
        /// </summary>
        /// <param name="measurementUnitName">The name of the measurement unit.</param>
        /// <param name="numericalMeasurementChannelType">The numerical channel type.</param>
        /// <returns></returns>
        OutputResultDefinitionCollection GetOutputResultDefinitionsForNumericalChannelType(String measurementUnitName, NumericalMeasurementType numericalMeasurementChannelType);

        /// <summary>
        /// Gets the output result definitions of a measurement unit for a spectral channel type.
        /// </summary>
        /// <param name="measurementUnitName">The name of the measurement unit.</param>
        /// <param name="spectralMeasurementChannelType">The spectral channel type.</param>
        /// <returns></returns>
        OutputResultDefinitionCollection GetOutputResultDefinitionsForSpectralChannelType(String measurementUnitName, SpectralMeasurementChannelType spectralMeasurementChannelType);

        #endregion

        #region Properties

        /// <summary>
        /// True while the product process is running.
        /// </summary>
        Boolean IsRunning { get; }

        /// <summary>
        /// The name shown for this process controller.
        /// </summary>
        String DisplayName { get; }

        /// <summary>
        /// The state is exposed as a string.
        /// </summary>
        String State { get; }

        /// <summary>
        /// Describes the product currently processed by this controller.
        /// </summary>
        IProductDescription ProductDescription { get; }

        /// <summary>
        /// The referencing service that belongs to this controller.
        /// </summary>
        IReferencingService ReferencingService { get; }

        /// <summary>
        /// The equipment controller that belongs to this controller.
        /// </summary>
        IEquipmentControl EquipmentController { get; }

        /// <summary>
        /// IsStarting and IsStopping are true while a start or stop is in progress. IsInTransition
        /// covers either case.
        /// </summary>
        Boolean IsStarting { get; }

        Boolean IsStopping { get; }

        /// <summary>
        /// True while the controller is starting or stopping.
        /// </summary>
        Boolean IsInTransition { get; }

        #endregion

        #region Hardware

        /// <summary>
        /// Updates the spectral settings of the supplied <see cref="UnitParameter"/>.
        /// </summary>
        /// <returns>The updated unit parameter.</returns>
        UnitParameter UpdateSpectralUnitParameter(UnitParameter unitParameter, UInt32[] sampleAveragesOverride);

        /// <summary>
        /// Refreshes the state of the hardware.
        /// </summary>
        void RefreshHardware();

        /// <summary>
        /// Returns the name of the active profile of the named device.
        /// </summary>
        String GetDeviceProfile(String deviceName);

        /// <summary>
        /// Switches the named device to the named profile.
        /// </summary>
        Boolean ChangeDeviceProfile(String deviceName, String profileName);

        /// <summary>
        /// Initializes the named device.
        /// </summary>
        void InitializeDevice(String deviceName, Boolean throwException = false);

        /// <summary>
        /// When turnOffLamp is true, the lamp is switched off as part of deinitializing the device.
        /// </summary>
        void DeinitializeDevice(String deviceName, Boolean turnOffLamp);

        /// <summary>
        /// Check this before calling ExecuteReading with the same unit names.
        /// </summary>
        Boolean CanExecuteReading(params String[] measurementUnitNames);

        /// <summary>
        /// Takes one reading from each named unit.
        /// </summary>
        ChannelScanCollection ExecuteReading(params String[] measurementUnitNames);

        /// <summary>
        /// True switches the lamps off and false switches them on.
        /// </summary>
        void SwitchLamps(Boolean off);

        /// <summary>
        /// Stops the product process and waits the given time for it to finish gently.
        /// </summary>
        /// <param name="waitGentlyTimeoutMs"></param>
        void Stop(Int32 waitGentlyTimeoutMs);

        #endregion
    }
}
