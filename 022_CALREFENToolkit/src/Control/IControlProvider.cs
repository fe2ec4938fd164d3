/*
 * WCF contract that joins measurement system control with input requests and adds the provider's
 * name, display name and running state. It also reads and runs user calibration for a measurement
 * unit addressed by process controller name and unit name.
 */
namespace CALREFEN.Toolkit.Control
{
    using CALREFEN.Common;
    using CALREFEN.Exceptions;

    using System.ServiceModel;

    [ServiceContract]
    [ServiceKnownType("GetKnownTypes", typeof(CALREFEN.Common.Reflection.ReflectionCache))]
    public interface IControlProvider : IMeasurementSystemControlProvider, IInputRequestProvider
    {
        /// <summary>
        /// OperationContract sits on the getter, so WCF exposes reading the property as an
        /// operation; no setter exists.
        /// </summary>
        string Name
        {
            [OperationContract]
            [FaultContract(typeof(ApplicationControllerException))]
            get;
        }

        string DisplayName
        {
            [OperationContract]
            [FaultContract(typeof(ApplicationControllerException))]
            get;
        }

        /// <summary>
        /// Declares no fault contract, unlike the other operations here.
        /// </summary>
        [OperationContract(Name="GetIsRunning")]
        bool GetIsRunning();

        /// <summary>
        /// User calibration state of a measurement unit; null when it has none.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        CALREFEN.Data.UserCalibrationInfo GetUserCalibrationInfo(string processControllerName, string measurementUnitName);

        /// <summary>
        /// Runs the user calibration of a measurement unit.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void ExecuteUserCalibration(string processControllerName, string measurementUnitName);
    }
}
