using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Extensions;
using CALREFEN.Composables;
using CALREFEN.Driver.Data;
using CALREFEN.Referencing;
using CALREFEN.Toolkit.Process;

namespace CALREFEN.Toolkit.Configuration
{
    /// <summary>
    /// Provides access to the equipment parameters and devices of the process controllers.
    /// </summary>
    public class EquipmentParameterProvider : IEquipmentParameterProvider
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="EquipmentParameterProvider"/> class.
        /// </summary>
        /// <param name="applicationController">The application controller.</param>
        /// <exception cref="ArgumentNullException">If a required argument is <c>null</c>.</exception>
        public EquipmentParameterProvider(IApplicationController applicationController)
        {
            // The provider cannot work without the controller collections, so a missing controller
            // is rejected here rather than failing on first use.
            if (applicationController == null)
            {
                throw new ArgumentNullException(nameof(applicationController));
            }

            // The collection references are taken once at construction; every later lookup by
            // controller name goes through them.
            ProcessControllers = applicationController.ProcessControllers;
            ProcessPerformanceMonitors = applicationController.ProcessPerformanceMonitors;
        }

        #endregion

        #region Fields

        /// <summary>
        /// The application controller.
        /// </summary>
        protected IApplicationController ApplicationController;

        /// <summary>
        /// The controllers.
        /// </summary>
        protected IComposableCollection<IProcessController> ProcessControllers;

        /// <summary>
        /// The performance monitors.
        /// </summary>
        protected IComposableCollection<IProcessPerformanceMonitor> ProcessPerformanceMonitors;

        #endregion

        #region Methods

        /// <summary>
        /// Gets the system equipment parameters.
        /// </summary>
        /// <returns>The created system equipment parameters.</returns>
        public virtual SystemEquipmentParameter GetSystemEquipmentParameter()
        {
            // A new object is built on every call, with one group per process controller, in the
            // collection's order.
            var result = new SystemEquipmentParameter();

            // With no process controllers, the result has an empty group list.
            foreach (var processController in ProcessControllers)
            {
                result.Groups.Add(processController.GetEquipmentParameters());
            }

            return result;
        }

        /// <summary>
        /// Sets the system equipment parameter.
        /// </summary>
        /// <param name="systemEquipmentParameter">The system equipment parameter.</param>
        /// <exception cref="AggregateException">Errors during the assignment.</exception>
        public virtual void SetSystemEquipmentParameter(SystemEquipmentParameter systemEquipmentParameter)
        {
            // Errors are collected so that one failing controller does not stop the remaining
            // groups from being applied.
            var exList = new List<Exception>();

            foreach (var group in systemEquipmentParameter.Groups)
            {
                // Groups are matched to controllers by name. A group with no matching controller,
                // or whose controller is not an IProcessControllerInternal, is skipped without
                // error. With duplicate names, only the first controller receives the group.
                var internalProcessController = ProcessControllers.FirstOrDefault(x => x.Name == group.Name) as IProcessControllerInternal;

                try
                {
                    if (internalProcessController != null)
                    {
                        ((IProcessController)internalProcessController).SetEquipmentParameters(group);
                    }
                }
                catch (Exception ex)
                {
                    exList.Add(ex);
                }
            }

            // This throws only after every group has been tried. Earlier groups stay applied even
            // if later ones failed.
            if (exList.Any())
            {
                throw new AggregateException(exList);
            }
        }

        /// <summary>
        /// Initializes a device.
        /// </summary>
        /// <param name="processControllerName">Name of the process controller.</param>
        /// <param name="deviceName">Name of the device.</param>
        /// <param name="throwException">if set to <c>true</c> an exception is thrown if an error occurred during the connection.</param>
        public virtual void InitializeDevice(string processControllerName, string deviceName, bool throwException)
        {
            // First throws InvalidOperationException if no controller has the given name.
            ProcessControllers.First(x => x.Name == processControllerName).InitializeDevice(deviceName, throwException);
        }

        /// <summary>
        /// Deinitializes a device.
        /// </summary>
        /// <param name="processControllerName">Name of the process controller.</param>
        /// <param name="deviceName">Name of the device.</param>
        /// <param name="mayTurnOffLamp">If set to <c>true</c>, the user is asked if the lamp, if any, may be turned off.</param>
        /// <exception cref="ToolkitException">Device is not found in current parameters, please save it before.</exception>
        public virtual void DeinitializeDevice(string processControllerName, string deviceName, bool mayTurnOffLamp)
        {
            var processController = ProcessControllers.First(x => x.Name == processControllerName);
            // The parameters are read fresh from all controllers, not only the named one. First
            // throws if the controller's group or the device is missing.
            var unitParameters = GetSystemEquipmentParameter().Groups.First(x => x.Name == processControllerName).UnitParameters;
            var deviceParameters = unitParameters.First(x => x.DeviceName == deviceName);
            // Without a prompt, the caller's flag is passed through unchanged.
            var mustTurnOffLamp = mayTurnOffLamp;

            // The user is only asked when the device has spectral unit parameters. For other
            // devices, mayTurnOffLamp is used as given.
            if (mayTurnOffLamp && (deviceParameters.ToSpectralUnitParameter() != null))
            {
                // This blocks for up to 60 seconds. The token comes from a new source that is
                // never cancelled, so only the timeout ends the wait early.
                var response = ServiceLocator.Get<IInputRequestManager>()
                    .RequestAndWaitForResponse(
                        new DialogRequest(
                            title: "TITLE_ASK_FOR_LAMP_OFF_ON_SHUTDOWN".ToLocalizableText(),
                            message: "MSG_ASK_FOR_LAMP_OFF_ON_SHUTDOWN".ToLocalizableText(),
                            scope: InputRequestScope.Access,
                            buttons: new[] { "BTN_ON_ASK_FOR_LAMP_OFF_ON_SHUTDOWN".ToLocalizableText(), "BTN_OFF_ASK_FOR_LAMP_OFF_ON_SHUTDOWN".ToLocalizableText() }),
                        TimeSpan.FromSeconds(60),
                        new System.Threading.CancellationTokenSource().Token) as DialogResponse;

                // Only button index 1 turns the lamp off. Index 0, a timeout, a null response or a
                // response of another type all give false, so the lamp stays on.
                mustTurnOffLamp = response?.ButtonIndex == 1;
            }

            processController.DeinitializeDevice(deviceName, mustTurnOffLamp);
        }

        /// <summary>
        /// Changes the device profile.
        /// </summary>
        /// <param name="processControllerName">Name of the process controller.</param>
        /// <param name="deviceName">Name of the device.</param>
        /// <param name="profileName">Name of the profile.</param>
        /// <exception cref="ToolkitException">
        /// Device is not found in current parameters, please save it before.
        /// or
        /// Profile '{profileName}' is not found.
        /// </exception>
        public virtual void ChangeDeviceProfile(string processControllerName, string deviceName, string profileName)
        {
            // First throws InvalidOperationException if no controller has the given name.
            var processController = ProcessControllers.First(x => x.Name == processControllerName);

            processController.ChangeDeviceProfile(deviceName, profileName);
        }

        /// <summary>
        /// Gets if automatic referencing is possible for this measurement unit and the given reference measurement type.
        /// </summary>
        /// <param name="processControllerName">Name of the process controller.</param>
        /// <param name="measurementUnitName">
        /// Name of the measurement unit.
        /// The measurement unit this process controller should control. It has to be unique within the hierarchy of this process controller. If <c>null</c> or an empty string it will be replaced by the name of the measurement unit.
        /// </param>
        /// <param name="referenceMeasurementType">Type of the reference measurement.</param>
        /// <returns>Flag indicating if referencing is supported.</returns>
        public bool SupportsAutomaticReferenceMeasurement(string processControllerName, string measurementUnitName, ReferenceMeasurementType referenceMeasurementType)
        {
            // First throws InvalidOperationException if no controller has the given name.
            var processController = ProcessControllers.First(x => x.Name == processControllerName);

            return processController.ReferencingService
                .CheckIfAutomaticReferencingIsSupported(measurementUnitName, referenceMeasurementType);
        }

        /// <summary>
        /// Gets the supported reference measurement types.
        /// </summary>
        /// <param name="processControllerName">Name of the process controller.</param>
        /// <param name="measurementUnitNames">The names of the involved measurement units (mandatory for spectrum converters).</param>
        /// <returns> Enumeration of supported reference measurement types. </returns>
        public IEnumerable<ReferenceMeasurementTypeInfo> GetSupportedReferenceMeasurementTypes(string processControllerName, string[] measurementUnitNames)
        {
            // First throws InvalidOperationException if no controller has the given name.
            var processController = ProcessControllers.First(x => x.Name == processControllerName);

            return processController.ReferencingService.GetSupportedReferenceMeasurementTypes(measurementUnitNames);
        }

        /// <summary>
        /// Gets the supported reference measurement types.
        /// </summary>
        /// <param name="processControllerName">Name of the process controller.</param>
        /// <param name="sourceId">The source identifier the spectrometer is using for measurements.</param>
        /// <returns>Enumeration of ReferenceMeasurementTypeInfos.</returns>
        public IEnumerable<ReferenceMeasurementTypeInfo> GetSupportedReferenceMeasurementTypes2(string processControllerName, Guid sourceId)
        {
            // First throws InvalidOperationException if no controller has the given name.
            var processController = ProcessControllers.First(x => x.Name == processControllerName);

            return processController.ReferencingService.GetSupportedReferenceMeasurementTypes(sourceId);
        }

        /// <summary>Returns true if the lamp hours can be reset. These are all units with all their children supporting this and one spectrometer in the hierarchy having this enabled.</summary>
        /// <param name="processControllerName">Name of the process controller.</param>
        /// <param name="measurementUnitName">The measurement unit name.</param>
        /// <param name="lampId">The lamp identifier.</param>
        /// <returns>Flag if this is possible or not.</returns>
        public bool CanResetLampHours(string processControllerName, string measurementUnitName, Guid lampId)
        {
            // This is null when the controller is not an IProcessControllerInternal or the unit is
            // not found.
            var unit = (ProcessControllers.First(x => x.Name == processControllerName) as IProcessControllerInternal)?.GetMeasurementUnit(measurementUnitName);
            // This finds the first composable under the unit whose unique ID is the lamp ID and
            // that implements ILampOperatingHours.
            var unitAndChildren = unit?.AllComposables().Where(x => x is ILampOperatingHours).FirstOrDefault(x => x.UniqueID == lampId);
            var parentSpectrometers = unit.FindParentComponentsOfTypeRecursive<Driver.ISpectrometerDevice>();

            // All returns true for an empty sequence. So when no parent spectrometer exists, only
            // the lamp match decides.
            return unitAndChildren != null && parentSpectrometers.All(x => x.AllowLampOperatingHoursReset);
        }

        /// <summary>Resets the lamp hours. This is possible only if <see cref="CanResetLampHours"/> returns true.</summary>
        /// <param name="processControllerName">Name of the process controller.</param>
        /// <param name="measurementUnitName">The measurement unit name.</param>
        /// <param name="lampId">The lamp identifier.</param>
        public void ResetLampHours(string processControllerName, string measurementUnitName, Guid lampId)
        {
            // This uses the same lookup as CanResetLampHours, but no spectrometer permission is
            // checked here. The caller is expected to check CanResetLampHours first.
            var unit = (ProcessControllers.First(x => x.Name == processControllerName) as IProcessControllerInternal)?.GetMeasurementUnit(measurementUnitName);
            // When no matching lamp is found, the reset below does nothing, silently.
            var unitAndChildren = unit?.AllComposables().Where(x => x is ILampOperatingHours).FirstOrDefault(x => x.UniqueID == lampId);

            (unitAndChildren as ILampOperatingHours)?.SetPowerOnTimeInHours(0);
        }

        #endregion
    }
}
