/*
 * Declares the remote operations of the device: general status and control, referencing,
 * measurement, turntable hardware, saved spectra, sensor check and the CAN controller query.
 * Measurement goes through request and response contracts, while the other groups take or return
 * plain values, streams and enums.
 */
using System;
using System.IO;

namespace RalsaRo.Interface.Remote_v1
{
    /// <summary>
    /// Reference, measurement and persistence operations are scoped either by SpectralProfile or by
    /// RalsaRoUseCase, and these two enums number their members differently.
    /// </summary>
    public interface IRalsaRoAPI
    {
        #region General

        int GetVersion();

        DateTime GetTime();

        void SetTime(DateTime time);

        void Shutdown();

        void Reset();

        void Reboot();

        int GetDeviceSerialNumber();

        string GetDeviceRevision();

        TimeSpan GetDeviceOperatingTime();

        double GetDeviceTemperature();

        TimeSpan GetLampOperatingTime();

        bool GetLampState();

        double GetModuleTemperature();

        #endregion

        #region References

        /// <summary>
        /// The three reference queries return nullable values, so a caller must handle null for a
        /// profile rather than assume a timestamp or duration exists.
        /// </summary>
        DateTime? GetInternalReferenceTimestamp(SpectralProfile profile);

        DateTime? GetExternalReferenceTimestamp(SpectralProfile profile);

        TimeSpan? GetExternalReferenceOperatingTime(SpectralProfile profile);

        void ReferenceInternal(SpectralProfile profile);

        void ReferenceExternalMaximum(SpectralProfile profile);

        void ReferenceExternalMinimum(SpectralProfile profile);

        void ResetReference(SpectralProfile profile);

        void UploadCertificateBundle(Stream bundle);

        void SetMaximumCertificate(SpectralProfile profile, string certificateId);

        string GetMaximumCertificate(SpectralProfile profile);

        void SetCheckMaximumCertificate(string certificateId);

        void CheckExternalMaximum(SpectralProfile profile);

        void CheckExternalMinimum(SpectralProfile profile);

        #endregion

        #region Measurement

        /// <summary>
        /// The request chooses profile, use case, duration and whether to persist, and the response
        /// carries profile and use case again next to the spectra.
        /// </summary>
        MeasurementResponse Measure(MeasurementRequest request);

        CalculationResponse Calculate(CalculationRequest request);

        CalibrationDescription[] GetCalibrations();

        #endregion

        #region Hardware

        bool GetTurntableTriggerState();

        void SetTurntableSignalState(bool state);

        void SetTurntableState(bool state);

        #endregion

        #region Persistence

        /// <summary>
        /// Each persistence call has a parameterless overload and a RalsaRoUseCase overload, so
        /// counting, export and deletion can be issued with or without a use case.
        /// </summary>
        int GetSavedSpectraCount();

        int GetSavedSpectraCount(RalsaRoUseCase useCase);

        int GetSavedSpectraOverflowCount(RalsaRoUseCase useCase);

        Stream GetSavedSpectra();

        Stream GetSavedSpectra(RalsaRoUseCase useCase);

        void DeleteSavedSpectra();

        void DeleteSavedSpectra(RalsaRoUseCase useCase);

        #endregion

        #region Sensor Check

        /// <summary>
        /// forceNew is the only input, and the outcome comes back as five pass flags in
        /// SensorCheckResult.
        /// </summary>
        SensorCheckResult PerformSensorCheck(bool forceNew);

        #endregion

        #region CAN

        ControllerType GetCanControllerType();

        #endregion
    }
}
