/*
 * WCF contract for the system equipment parameters and for device work addressed by process
 * controller name plus device or measurement unit name. It covers initializing and deinitializing
 * devices, changing device profiles, asking which reference measurement types are supported, and
 * checking and resetting lamp hours for a lamp identified by Guid.
 */
namespace CALREFEN.Toolkit.Configuration
{
    using CALREFEN.Exceptions;
    using CALREFEN.Referencing;

    using System;
    using System.Collections.Generic;
    using System.ServiceModel;

    [ServiceContract]
    public interface IEquipmentParameterProvider
    {
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        SystemEquipmentParameter GetSystemEquipmentParameter();

        /// <summary>
        /// Declares AggregateException as its fault type, not ApplicationControllerException as the
        /// other operations here do.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AggregateException))]
        void SetSystemEquipmentParameter(SystemEquipmentParameter systemEquipmentParameter);

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void InitializeDevice(string processControllerName, string deviceName, bool throwException);

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void DeinitializeDevice(string processControllerName, string deviceName, bool mayTurnOffLamp);

        /// <summary>
        /// Selects a profile by name for one device of one process controller.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void ChangeDeviceProfile(string processControllerName, string deviceName, string profileName);

        /// <summary>
        /// Asks about one measurement unit and one reference measurement type at a time.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        bool SupportsAutomaticReferenceMeasurement(string processControllerName, string measurementUnitName, ReferenceMeasurementType referenceMeasurementType);

        /// <summary>
        /// Returns supported types for several measurement units in one call.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        IEnumerable<ReferenceMeasurementTypeInfo> GetSupportedReferenceMeasurementTypes(string processControllerName, string[] measurementUnitNames);

        /// <summary>
        /// Variant that selects by a source id Guid rather than by measurement unit names.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        IEnumerable<ReferenceMeasurementTypeInfo> GetSupportedReferenceMeasurementTypes2(string processControllerName, Guid sourceId);

        /// <summary>
        /// Takes the same controller, unit and lamp id arguments as ResetLampHours.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        bool CanResetLampHours(string processControllerName, string measurementUnitName, Guid lampId);

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void ResetLampHours(string processControllerName, string measurementUnitName, Guid lampId);
    }
}
