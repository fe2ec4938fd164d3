/*
 * Each IRalsaRoAPI operation becomes exactly one HTTP exchange through a few private helpers. Get
 * handles reads without an argument, Post handles an argument with a result, and Call handles
 * commands whose reply is discarded. All three go through Request, which appends the operation
 * name to the stored address. Bodies are passed as deferred writers, usually JSON closures from
 * Json. Read deserializes the reply and disposes the response. The only state is the address, so
 * calls are independent of each other and of their order.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;

namespace RalsaRo.Interface.Remote_v1
{
    /// <summary>
    /// Client of the device's remote API over plain HTTP: each operation is the base address from
    /// RalsaRoAPIConstants.AddressFormatString followed by the operation name. Operations without an
    /// argument are GET requests; an argument goes as JSON in a POST body, and a profile that comes
    /// with a second argument is the last path segment.
    /// </summary>
    public sealed class RalsaRoAPIClient : IRalsaRoAPI, IDisposable
    {
        /// <summary>
        /// This is built once in the constructor. Operation names are appended to it directly, so
        /// any separator before the name must come from AddressFormatString.
        /// </summary>
        private readonly string _address;

        /// <summary>
        /// The host is the device address from the device settings; the port is RalsaRoAPIConstants.Port.
        /// </summary>
        public RalsaRoAPIClient(string host) : this(host, RalsaRoAPIConstants.Port)
        {
        }

        public RalsaRoAPIClient(string host, int port)
        {
            // The invariant culture keeps the address independent of the current thread's culture
            // settings.
            _address = string.Format(CultureInfo.InvariantCulture, RalsaRoAPIConstants.AddressFormatString, host, port);
        }

        /// <summary>
        /// This is empty because Call and Read dispose each response themselves. Streams returned
        /// by GetSavedSpectra belong to the caller.
        /// </summary>
        public void Dispose()
        {
        }

        #region IRalsaRoAPI

        /// <summary>
        /// These members are explicit implementations, so they are reachable only through an
        /// IRalsaRoAPI reference. nameof makes each URL segment equal to the interface member name,
        /// so renaming a member changes the remote path.
        /// </summary>
        int IRalsaRoAPI.GetVersion() => Get<int>(nameof(IRalsaRoAPI.GetVersion));

        DateTime IRalsaRoAPI.GetTime() => Get<DateTime>(nameof(IRalsaRoAPI.GetTime));

        void IRalsaRoAPI.SetTime(DateTime time) => Call(nameof(IRalsaRoAPI.SetTime), Json(time));

        void IRalsaRoAPI.Shutdown() => Call(nameof(IRalsaRoAPI.Shutdown));

        void IRalsaRoAPI.Reset() => Call(nameof(IRalsaRoAPI.Reset));

        void IRalsaRoAPI.Reboot() => Call(nameof(IRalsaRoAPI.Reboot));

        int IRalsaRoAPI.GetDeviceSerialNumber() => Get<int>(nameof(IRalsaRoAPI.GetDeviceSerialNumber));

        string IRalsaRoAPI.GetDeviceRevision() => Get<string>(nameof(IRalsaRoAPI.GetDeviceRevision));

        TimeSpan IRalsaRoAPI.GetDeviceOperatingTime() => Get<TimeSpan>(nameof(IRalsaRoAPI.GetDeviceOperatingTime));

        double IRalsaRoAPI.GetDeviceTemperature() => Get<double>(nameof(IRalsaRoAPI.GetDeviceTemperature));

        TimeSpan IRalsaRoAPI.GetLampOperatingTime() => Get<TimeSpan>(nameof(IRalsaRoAPI.GetLampOperatingTime));

        bool IRalsaRoAPI.GetLampState() => Get<bool>(nameof(IRalsaRoAPI.GetLampState));

        double IRalsaRoAPI.GetModuleTemperature() => Get<double>(nameof(IRalsaRoAPI.GetModuleTemperature));

        /// <summary>
        /// The result is nullable because Read returns default for an empty body, which here means
        /// null rather than a timestamp.
        /// </summary>
        DateTime? IRalsaRoAPI.GetInternalReferenceTimestamp(SpectralProfile profile) => Post<SpectralProfile, DateTime?>(nameof(IRalsaRoAPI.GetInternalReferenceTimestamp), profile);

        DateTime? IRalsaRoAPI.GetExternalReferenceTimestamp(SpectralProfile profile) => Post<SpectralProfile, DateTime?>(nameof(IRalsaRoAPI.GetExternalReferenceTimestamp), profile);

        TimeSpan? IRalsaRoAPI.GetExternalReferenceOperatingTime(SpectralProfile profile) => Post<SpectralProfile, TimeSpan?>(nameof(IRalsaRoAPI.GetExternalReferenceOperatingTime), profile);

        void IRalsaRoAPI.ReferenceInternal(SpectralProfile profile) => Call(nameof(IRalsaRoAPI.ReferenceInternal), Json(profile));

        void IRalsaRoAPI.ReferenceExternalMaximum(SpectralProfile profile) => Call(nameof(IRalsaRoAPI.ReferenceExternalMaximum), Json(profile));

        void IRalsaRoAPI.ReferenceExternalMinimum(SpectralProfile profile) => Call(nameof(IRalsaRoAPI.ReferenceExternalMinimum), Json(profile));

        void IRalsaRoAPI.ResetReference(SpectralProfile profile) => Call(nameof(IRalsaRoAPI.ResetReference), Json(profile));

        /// <summary>
        /// The bundle is sent from its current position as a raw octet-stream body; the caller keeps the stream.
        /// </summary>
        void IRalsaRoAPI.UploadCertificateBundle(Stream bundle) => Call(nameof(IRalsaRoAPI.UploadCertificateBundle), bundle.CopyTo, "application/octet-stream");

        /// <summary>
        /// The profile's underlying integer becomes a path segment, and the certificate ID goes as
        /// a JSON string body. For example, a profile with value 2 posts to
        /// "SetMaximumCertificate/2".
        /// </summary>
        void IRalsaRoAPI.SetMaximumCertificate(SpectralProfile profile, string certificateId) => Call(nameof(IRalsaRoAPI.SetMaximumCertificate) + "/" + (int)profile, Json(certificateId));

        string IRalsaRoAPI.GetMaximumCertificate(SpectralProfile profile) => Post<SpectralProfile, string>(nameof(IRalsaRoAPI.GetMaximumCertificate), profile);

        void IRalsaRoAPI.SetCheckMaximumCertificate(string certificateId) => Call(nameof(IRalsaRoAPI.SetCheckMaximumCertificate), Json(certificateId));

        void IRalsaRoAPI.CheckExternalMaximum(SpectralProfile profile) => Call(nameof(IRalsaRoAPI.CheckExternalMaximum), Json(profile));

        void IRalsaRoAPI.CheckExternalMinimum(SpectralProfile profile) => Call(nameof(IRalsaRoAPI.CheckExternalMinimum), Json(profile));

        MeasurementResponse IRalsaRoAPI.Measure(MeasurementRequest request) => Post<MeasurementRequest, MeasurementResponse>(nameof(IRalsaRoAPI.Measure), request);

        CalculationResponse IRalsaRoAPI.Calculate(CalculationRequest request) => Post<CalculationRequest, CalculationResponse>(nameof(IRalsaRoAPI.Calculate), request);

        CalibrationDescription[] IRalsaRoAPI.GetCalibrations() => Get<CalibrationDescription[]>(nameof(IRalsaRoAPI.GetCalibrations));

        bool IRalsaRoAPI.GetTurntableTriggerState() => Get<bool>(nameof(IRalsaRoAPI.GetTurntableTriggerState));

        void IRalsaRoAPI.SetTurntableSignalState(bool state) => Call(nameof(IRalsaRoAPI.SetTurntableSignalState), Json(state));

        void IRalsaRoAPI.SetTurntableState(bool state) => Call(nameof(IRalsaRoAPI.SetTurntableState), Json(state));

        int IRalsaRoAPI.GetSavedSpectraCount() => Get<int>(nameof(IRalsaRoAPI.GetSavedSpectraCount));

        /// <summary>
        /// Both overloads use the same path. The one without an argument sends a GET, while this
        /// one POSTs the use case, so the device tells them apart only by method and body.
        /// </summary>
        int IRalsaRoAPI.GetSavedSpectraCount(RalsaRoUseCase useCase) => Post<RalsaRoUseCase, int>(nameof(IRalsaRoAPI.GetSavedSpectraCount), useCase);

        int IRalsaRoAPI.GetSavedSpectraOverflowCount(RalsaRoUseCase useCase) => Post<RalsaRoUseCase, int>(nameof(IRalsaRoAPI.GetSavedSpectraOverflowCount), useCase);

        /// <summary>
        /// The WebResponse is not disposed here. The caller owns the returned stream and must
        /// dispose it to release the connection.
        /// </summary>
        Stream IRalsaRoAPI.GetSavedSpectra() => Request(nameof(IRalsaRoAPI.GetSavedSpectra), null).GetResponseStream();

        Stream IRalsaRoAPI.GetSavedSpectra(RalsaRoUseCase useCase) => Request(nameof(IRalsaRoAPI.GetSavedSpectra), Json(useCase)).GetResponseStream();

        void IRalsaRoAPI.DeleteSavedSpectra() => Call(nameof(IRalsaRoAPI.DeleteSavedSpectra));

        void IRalsaRoAPI.DeleteSavedSpectra(RalsaRoUseCase useCase) => Call(nameof(IRalsaRoAPI.DeleteSavedSpectra), Json(useCase));

        /// <summary>
        /// The boolean is sent as a bare JSON true or false body.
        /// </summary>
        SensorCheckResult IRalsaRoAPI.PerformSensorCheck(bool forceNew) => Post<bool, SensorCheckResult>(nameof(IRalsaRoAPI.PerformSensorCheck), forceNew);

        ControllerType IRalsaRoAPI.GetCanControllerType() => Get<ControllerType>(nameof(IRalsaRoAPI.GetCanControllerType));

        #endregion

        #region private utility methods

        /// <summary>
        /// A request with a body is a POST; an HTTP error status surfaces as a WebException.
        /// </summary>
        private WebResponse Request(string operation, Action<Stream> writeBody, string contentType = "application/json")
        {
            // The operation name is appended to the address with no separator added here.
            HttpWebRequest request = WebRequest.CreateHttp(_address + operation);
            // The content type is set even for bodiless GET requests. UploadCertificateBundle
            // overrides it with an octet-stream type.
            request.ContentType = contentType;
            // With no writer the method stays at the default GET, so the presence of a body is
            // what selects POST.
            if (writeBody != null)
            {
                request.Method = "POST";
                // The request stream must be closed before GetResponse. The using block ends it
                // first, so the body is complete when the reply is requested.
                using (Stream body = request.GetRequestStream())
                {
                    writeBody(body);
                }
            }

            return request.GetResponse();
        }

        private static Action<Stream> Json<TType>(TType data)
        {
            // The serializer is built for the declared type TType, not the runtime type. The
            // closure captures data and runs only when Request opens the request stream.
            return stream => new DataContractJsonSerializer(typeof(TType)).WriteObject(stream, data);
        }

        private void Call(string operation, Action<Stream> writeBody = null, string contentType = "application/json")
        {
            // The response is disposed at once and its content ignored. Only a thrown WebException
            // reports failure.
            using (Request(operation, writeBody, contentType))
            {
            }
        }

        private TType Get<TType>(string operation)
        {
            return Read<TType>(Request(operation, null));
        }

        private TTypeOut Post<TTypeIn, TTypeOut>(string operation, TTypeIn data)
        {
            return Read<TTypeOut>(Request(operation, Json(data)));
        }

        /// <summary>
        /// An empty body yields default, such as null, 0 or false.
        /// </summary>
        private static TType Read<TType>(WebResponse response)
        {
            // Stacking both usings releases the stream and the response even when deserialization
            // throws.
            using (response)
            using (Stream stream = response.GetResponseStream())
            {
                // ContentLength is -1 when the length is unknown, as with chunked replies. Only an
                // explicit 0 yields default, and such replies still go to the deserializer.
                if (response.ContentLength == 0 || stream == null)
                {
                    return default(TType);
                }

                // When TType is nullable, a JSON null body deserializes to null. For value types a
                // matching JSON literal is required.
                return (TType)new DataContractJsonSerializer(typeof(TType)).ReadObject(stream);
            }
        }

        #endregion
    }
}
