/*
 * Public surface of the device's CAN controller, combining IInitializable and IIsInitialized with
 * three groups of members. The first is the connected controller type and its change and detection
 * events. The second is read-only implement values such as material availability, GPS position and
 * meter rate. The third is setters that publish the device's own measurements and states. A final
 * set of events signals shutdown, reset, time-change and calibration requests to subscribers.
 */
using System;
using RalsaRo.CAN.Constants;
using RalsaRo.CAN.Core;
using RalsaRo.CAN.Messages.Constants;

namespace RalsaRo.CAN
{
    public interface IRalsaRoCANController : IInitializable, IIsInitialized
    {
        #region Controller

        ControllerType Controller { get; }

        /// <summary>
        /// Receives the controller type together with both the available and the selected
        /// calibration descriptions.
        /// </summary>
        void ConnectController(ControllerType controller, ICalibrationDescription[] availableCalibrations, ICalibrationDescription[] selectedCalibrations);

        event EventHandler<EventArgs<ControllerType>> ControllerChanged;

        event EventHandler<EventArgs<ControllerType>> ControllerDetected;

        #endregion

        #region Implement

        bool IsMaterialAvailable { get; }

        event EventHandler<EventArgs<bool>> IsMaterialAvailableChanged;

        double GpsLatitude { get; }

        double GpsLongitude { get; }

        uint MeterRate { get; }

        bool IsSpectrumPersistenceRequested { get; }

        event EventHandler<EventArgs<bool>> IsSpectrumPersistenceRequestedChanged;

        #endregion

        #region RalsaRo

        double GetDeviceTemperature();

        uint GetDeviceOperatingTime();

        void SetWavelengthAccuracyStatus(WavelengthAccuracyStatus wavelengthStatus, double wavelengthDeviation, double integrationTimeInternalWhite);

        void SetInternalReferenceMode(InternalReferenceMode mode);

        void SetInternalReferenceState(ReferenceState state);

        void SetExternalReferenceState(ReferenceState state);

        void SetExternalReferenceOperatingTime(uint hours);

        void SetWindowCleanlinessState(bool state);

        void SetLampState(LampState state);

        void SetFailureState(bool state);

        void SetResult(int slotID, double value);

        void SetConsistencyResult(int slotID, double value, int materialID, int calibrationYear);

        void SetValidSpectraRatio(double ratio);

        void SetModuleTemperature(double temperature);

        void SetDeviceTemperature(double temperature);

        void SetLampOperatingTime(int hours);

        void SetSpectraCounter(int counter);

        void SetOpalReference();

        void SetFactoryReference();

        void SetReferenceCertificateId(string certificateId);

        #endregion

        #region Events

        event EventHandler ShutdownRequested;

        event EventHandler ResetRequested;

        /// <summary>
        /// Value1 carries the requested DateTime and Value2 a string, through the two-value
        /// EventArgs.
        /// </summary>
        event EventHandler<EventArgs<DateTime, string>> TimeChangeRequested;

        /// <summary>
        /// Value1 is an int and Value2 the matching calibration description.
        /// </summary>
        event EventHandler<EventArgs<int, ICalibrationDescription>> CalibrationRequested;

        #endregion
    }
}
