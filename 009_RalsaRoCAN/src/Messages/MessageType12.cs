/*
 * Carries one message type in two directions. The byte-array constructor unpacks four command
 * flags from a received payload, while the long constructor takes device status values that
 * GetData packs into a five-byte payload. The two sets do not overlap: GetData never reads the
 * decoded flags, and the decoding constructor leaves every status property at its default. Each
 * status field is ORed into a fixed bit position of a zeroed array, so every value must fit its
 * slot. ToString reports only the saving flag and the three shutdown and failure fields.
 */
using System;
using RalsaRo.CAN.Messages.Constants;

namespace RalsaRo.CAN.Messages {
    internal class MessageType12 : IRalsaRoMessage {
        /// <summary>
        /// Reads data[0] and data[1], so a shorter array throws IndexOutOfRangeException. Bits 2 to
        /// 6 of data[0] and bits 1 to 7 of data[1] are ignored.
        /// </summary>
        public MessageType12(byte[] data) {
            // Each flag is shifted down to bit 0 and masked with 1, so Convert.ToBoolean only ever
            // sees 0 or 1.
            LoadCalibrationFromUSB = Convert.ToBoolean(data[0] & 0b00000001);
            LoadSoftwareFromUSB = Convert.ToBoolean((data[0] >> 1) & 0b00000001);
            StartSavingRawSpectraOnUSB = Convert.ToBoolean((data[0] >> 7) & 0b00000001);

            ResetBulbHours = Convert.ToBoolean(data[1] & 0b00000001);
        }

        /// <summary>
        /// Sets the status side only, so LoadCalibrationFromUSB, LoadSoftwareFromUSB,
        /// StartSavingRawSpectraOnUSB and ResetBulbHours stay false.
        /// </summary>
        public MessageType12(
            bool startLoadingSoftwareFromUsb, 
            bool dataDownloadFromUsbComplete,
            uint savingStatusRawSpectraOnUsb,
            gpsstatus gpsStatus, 
            bulbstatus bulbStatus, 
            bool enoughMemoryForDownloadToSensor,
            bool invalidModel,
            sensorshutdown sensorShutdownDueToHighTemperature, 
            sensorshutdown sensorShutdownDueToAnyReasonThanTemperature, 
            internalprocessfailure internalProcessFailure,
            downloadcheck downloadCheck,
            externalreferencemode externalReferenceMode, 
            diodearraycommunicationerror diodeArrayCommunicationError, 
            internalreferenceinlightbeam internalReferenceInLightBeam,
            bool motorError,
            bool temperatureIsBelowTheSpecifiedRange,
            bool temperatureIsAboveTheSpecifiedRange
        ) {
            StartLoadingSoftwareFromUSB = startLoadingSoftwareFromUsb;
            DataDownloadFromUSBComplete = dataDownloadFromUsbComplete;
            SavingStatusRawSpectraOnUSB = savingStatusRawSpectraOnUsb;
            GPSStatus = gpsStatus;
            BulbStatus = bulbStatus;
            EnoughMemoryForDownloadToSensor = enoughMemoryForDownloadToSensor;
            InvalidModel = invalidModel;
            SensorShutdownDueToHighTemperature = sensorShutdownDueToHighTemperature;
            SensorShutdownDueToAnyReasonThanTemperature = sensorShutdownDueToAnyReasonThanTemperature;
            InternalProcessFailure = internalProcessFailure;
            DownloadCheck = downloadCheck;
            ExternalReferenceMode = externalReferenceMode;
            DiodeArrayCommunicationError = diodeArrayCommunicationError;
            InternalReferenceInLightBeam = internalReferenceInLightBeam;
            MotorError = motorError;
            TemperatureIsBelowTheSpecifiedRange = temperatureIsBelowTheSpecifiedRange;
            TemperatureIsAboveTheSpecifiedRange = temperatureIsAboveTheSpecifiedRange;
        }

        public bool LoadCalibrationFromUSB { get; private set; }
        public bool LoadSoftwareFromUSB { get; private set; }
        public bool StartLoadingSoftwareFromUSB { get; }
        public bool DataDownloadFromUSBComplete { get; }
        public uint SavingStatusRawSpectraOnUSB { get; }
        public bool StartSavingRawSpectraOnUSB { get; }
        public bool ResetBulbHours { get; private set; }
        public gpsstatus GPSStatus { get; }
        public bulbstatus BulbStatus { get; }
        public bool EnoughMemoryForDownloadToSensor { get; }
        public bool InvalidModel { get; }
        public sensorshutdown SensorShutdownDueToHighTemperature { get; }
        public sensorshutdown SensorShutdownDueToAnyReasonThanTemperature { get; }
        public internalprocessfailure InternalProcessFailure { get; }
        public downloadcheck DownloadCheck { get; }
        public externalreferencemode ExternalReferenceMode { get; }
        public diodearraycommunicationerror DiodeArrayCommunicationError { get; }
        public internalreferenceinlightbeam InternalReferenceInLightBeam { get; }
        public bool MotorError { get; }
        public bool TemperatureIsBelowTheSpecifiedRange { get; }
        public bool TemperatureIsAboveTheSpecifiedRange { get; }
        public RalsaRoMessageType Type => RalsaRoMessageType.Type12;

        public byte[] GetData() {
            byte[] data = new byte[5];

            // Bits 0 and 1 of data[0] stay clear, and bits 2 and 3 hold the two USB flags.
            data[0] |= (byte) (Convert.ToInt32(StartLoadingSoftwareFromUSB) << 2);
            data[0] |= (byte) (Convert.ToInt32(DataDownloadFromUSBComplete) << 3);
            // The saving status takes bits 5 to 7, so only 0 to 7 come through intact. The byte
            // cast drops anything shifted past bit 7: 9 << 5 = 288 becomes 32.
            data[0] |= (byte) (SavingStatusRawSpectraOnUSB << 5);

            data[1] |= (byte) ((int) GPSStatus << 1);
            data[1] |= (byte) ((int) BulbStatus << 3);

            // data[2] holds two flags at bits 0 and 1, then three two-bit enum fields at bits 2, 4
            // and 6. Because they are all ORed together, an enum value above 3 would overlap the
            // next field.
            data[2] |= (byte) Convert.ToInt32(EnoughMemoryForDownloadToSensor);
            data[2] |= (byte) (Convert.ToInt32(InvalidModel) << 1);
            data[2] |= (byte) ((int) SensorShutdownDueToHighTemperature << 2);
            data[2] |= (byte) ((int) SensorShutdownDueToAnyReasonThanTemperature << 4);
            data[2] |= (byte) ((int) InternalProcessFailure << 6);

            // data[3] holds four two-bit fields at bits 0, 2, 4 and 6, and the same fit rule
            // applies.
            data[3] |= (byte) DownloadCheck;
            data[3] |= (byte) ((int) ExternalReferenceMode << 2);
            data[3] |= (byte) ((int) DiodeArrayCommunicationError << 4);
            data[3] |= (byte) ((int) InternalReferenceInLightBeam << 6);

            // Three flags go in bits 0 to 2. For example, MotorError and
            // TemperatureIsAboveTheSpecifiedRange both true give 0b101 = 5.
            data[4] |= (byte) Convert.ToInt32(MotorError);
            data[4] |= (byte) (Convert.ToInt32(TemperatureIsBelowTheSpecifiedRange) << 1);
            data[4] |= (byte) (Convert.ToInt32(TemperatureIsAboveTheSpecifiedRange) << 2);

            return data;
        }

        public override string ToString() {
            return string.Format(
                "Save raw spectra: {0} | Shutdown (temperature): {1} | Shutdown: {2} | Internal process failure: {3}", this.StartSavingRawSpectraOnUSB, this.SensorShutdownDueToHighTemperature, this.SensorShutdownDueToAnyReasonThanTemperature, this.InternalProcessFailure);
        }
    }
}
