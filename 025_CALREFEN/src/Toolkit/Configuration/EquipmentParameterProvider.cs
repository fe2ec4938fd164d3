namespace CALREFEN.Toolkit.Configuration
{
    using Composables;
    using Data;
    using Driver.Data;
    using Extensions;
    using Process;
    using Process.Referencing;
    using Product;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Media;
    using Common;
    using Common.Data;
    using Driver;
    using Common.Extensions;

    /// <summary>
    /// Equipment parameter provider providing access to system equipment parameters.
    /// </summary>
    public class EquipmentParameterProvider : IEquipmentParameterProvider
    {
        /// <summary>
        /// The application controller.
        /// </summary>
        protected IApplicationController ApplicationController;

        /// <summary>
        /// The process controllers.
        /// </summary>
        protected IComposableCollection<IProcessController> ProcessControllers;

        /// <summary>
        /// The process performance monitors.
        /// </summary>
        protected IComposableCollection<IProcessPerformanceMonitor> ProcessPerformanceMonitors;

        /// <summary>
        /// Initializes a new instance of the <see cref="EquipmentParameterProvider"/> class.
        /// </summary>
        /// <param name="applicationController">The application controller.</param>
        /// <exception cref="ArgumentNullException">The parameter <paramref name="applicationController"/> cannot be null.</exception>
        public EquipmentParameterProvider(IApplicationController applicationController)
        {
            // A null controller is rejected here rather than failing later inside the collection
            // accessors.
            if (applicationController == null)
                throw new ArgumentNullException("applicationController");
            // Both collections are captured once at construction, and every later lookup uses
            // them.
            ProcessControllers = applicationController.ProcessControllers;
            ProcessPerformanceMonitors = applicationController.ProcessPerformanceMonitors;
        }

        /// <summary>
        /// Gets the system equipment parameters.
        /// </summary>
        /// <returns></returns>
        public virtual SystemEquipmentParameter GetSystemEquipmentParameter()
        {
            // A new object is built on every call, with one group per process controller in
            // enumeration order.
            var parameters = new SystemEquipmentParameter();
            foreach (var controller in ProcessControllers)
            {
                parameters.Groups.Add(controller.GetEquipmentParameters());
            }
            return parameters;
        }

        /// <summary>
        /// Sets the system equipment parameters.
        /// </summary>
        /// <param name="systemEquipmentParameter">The system equipment parameters.</param>
        /// <exception cref="AggregateException"></exception>
        public virtual void SetSystemEquipmentParameter(SystemEquipmentParameter systemEquipmentParameter)
        {
            // Failures are collected rather than thrown at once, so every group is tried. They are
            // then raised together as one AggregateException.
            var exceptions = new List<Exception>();
            foreach (var group in systemEquipmentParameter.Groups)
            {
                // A group is skipped silently if no controller has its name or the controller is
                // not an IProcessControllerInternal.
                var controller = ProcessControllers.FirstOrDefault(x => x.Name == group.Name) as IProcessControllerInternal;
                try
                {
                    controller?.SetEquipmentParameters(group);
                }
                catch (Exception ex)
                {
                    exceptions.Add(ex);
                }
            }
            if (exceptions.Any())
                throw new AggregateException(exceptions);
        }

        /// <summary>
        /// Initializes a device.
        /// </summary>
        /// <param name="processControllerName">Name of the process controller.</param>
        /// <param name="deviceName">Name of the device.</param>
        public virtual void InitializeDevice(string processControllerName, string deviceName)
        {
            // First throws InvalidOperationException when no controller has the given name. The
            // same applies to the other lookups by name below.
            var controller = ProcessControllers.First(x => x.Name == processControllerName);
            controller.InitializeDevice(deviceName);
        }

        /// <summary>
        /// Deinitializes a device.
        /// </summary>
        /// <param name="processControllerName">Name of the process controller.</param>
        /// <param name="deviceName">Name of the device.</param>
        /// <param name="mayTurnOffLamp">If true it shows a dialog asking the user if the lamp may be turn off</param>
        public virtual void DeinitializeDevice(string processControllerName, string deviceName, bool mayTurnOffLamp)
        {
            var controller = ProcessControllers.First(x => x.Name == processControllerName);

            // The parameters are gathered fresh rather than taken from any cache. This throws if
            // the group or device name is not found.
            var unit =
                GetSystemEquipmentParameter().Groups.First(x => x.Name == processControllerName)
                    .UnitParameters.First(x => x.DeviceName == deviceName);


            // When mayTurnOffLamp is false, no dialog is shown and false is passed on.
            var deinit = mayTurnOffLamp;
            // The user is asked only about units that convert to a spectral unit parameter.
            if (mayTurnOffLamp && unit.ToSpectralUnitParameter() != null)
            {
                var response = ServiceLocator.Get<IInputRequestManager>().RequestAndWaitForResponse(new DialogRequest(title: "TITLE_ASK_FOR_LAMP_ON_DEVICE_DEINIT".ToLocalizableText(),
                    message: "MSG_ASK_FOR_LAMP_ON_DEVICE_DEINIT".ToLocalizableText())
                {
                    ShowCancelButton = true,
                    ShowOkButton = true,
                }, TimeSpan.FromSeconds(60), new CancellationTokenSource().Token);

                // Only an answered, non-cancelled dialog gives true. A null response or a cancel
                // gives false. For example, OK gives true, while Cancel or no answer within 60
                // seconds gives false.
                deinit = response != null && !response.IsCancelled;
            }

            controller.DeinitializeDevice(deviceName, deinit);
        }

        /// <summary>
        /// Changes a device profile.
        /// </summary>
        /// <param name="processControllerName">Name of the process controller.</param>
        /// <param name="deviceName">Name of the device.</param>
        /// <param name="profileName">Name of the profile.</param>
        public virtual void ChangeDeviceProfile(string processControllerName, string deviceName, string profileName)
        {
            var controller = ProcessControllers.First(x => x.Name == processControllerName);
            controller.ChangeDeviceProfile(deviceName, profileName);
        }

        /// <summary>
        /// Gets the information about the lamp used in the given measuring unit
        /// </summary>
        /// <param name="processControllerName">The name of the process controller</param>
        /// <param name="measurementUnitName">The name of the measurement unit</param>
        /// <returns>the lamp information</returns>
        public IEnumerable<LampInformation> GetLampInformation(string processControllerName, string measurementUnitName)
        {
            var controller = ProcessControllers.First(x => x.Name == processControllerName);
            return controller.ReferencingService.GetLampInformation(measurementUnitName);
        }

        /// <summary>
        /// Checks if the measurement unit supports the given reference measurement type
        /// </summary>
        /// <param name="processControllerName">The name of the process controller</param>
        /// <param name="measurementUnitName">The name of the measurement unit</param>
        /// <param name="referenceMeasurementType">The reference measurement type to be checked</param>
        /// <returns>true if it's available</returns>
        public bool SupportsAutomaticReferenceMeasurement(string processControllerName, string measurementUnitName, ReferenceMeasurementType referenceMeasurementType)
        {
            var controller = ProcessControllers.First(x => x.Name == processControllerName);
            return controller.ReferencingService.CheckIfAutomaticReferencingIsSupported(measurementUnitName, referenceMeasurementType);
        }

        /// <summary>
        /// Gets the supported reference measurement types of the given measurement units.
        /// Note that this information must not be cached so it is not suitable for the cached configuration provider
        /// </summary>
        /// <param name="processControllerName">The name of the process controller</param>
        /// <param name="measurementUnitNames">The measurement unit names</param>
        /// <returns>The available reference measurement types</returns>
        public IEnumerable<ReferenceMeasurementTypeInfo> GetSupportedReferenceMeasurementTypes(
            string processControllerName, string[] measurementUnitNames)
        {
            var controller = this.ProcessControllers.First(x => x.Name == processControllerName);
            return controller.ReferencingService.GetSupportedReferenceMeasurementTypes(measurementUnitNames);
        }

        /// <summary>
        /// Determines if a lamp power on counter can be reset
        /// </summary>
        /// <param name="processControllerName">Name of the process controller</param>
        /// <param name="measurementUnitName">Name of the measurement unit</param>
        /// <param name="lampId">The id of the lamp</param>
        /// <returns></returns>
        public bool CanResetLampHours(string processControllerName, string measurementUnitName, Guid lampId)
        {
            // The as cast gives null for controllers that are not internal, which makes the result
            // false.
            var processController = this.ProcessControllers.First(x => x.Name == processControllerName) as IProcessControllerInternal;
            var measurementUnit = processController?.GetMeasurementUnit(measurementUnitName);

            // The lamp must implement ILampPowerOn and have exactly this UniqueID. If there is no
            // unit or no match, the result is false.
            var component = measurementUnit?.AllComposables().Where(x => x is ILampPowerOn).FirstOrDefault(x => x.UniqueID == lampId);
            return component != null;
        }

        /// <summary>
        /// Resets the power on counter on the lamp
        /// </summary>
        /// <param name="processControllerName">Name of the process controller</param>
        /// <param name="measurementUnitName">Name of the measurement unit</param>
        /// <param name="lampId">The id of the lamp</param>
        public void ResetLampHours(string processControllerName, string measurementUnitName, Guid lampId)
        {
            var processController = this.ProcessControllers.First(x => x.Name == processControllerName) as IProcessControllerInternal;
            var measurementUnit = processController?.GetMeasurementUnit(measurementUnitName);

            // This does nothing when the controller, unit or lamp is not found. A match has its
            // counter set to 0 hours.
            var component = measurementUnit?.AllComposables().Where(x => x is ILampPowerOn).FirstOrDefault(x => x.UniqueID == lampId);
            (component as ILampPowerOn)?.SetPowerOnTimeInHours(0);
        }
    }

}
