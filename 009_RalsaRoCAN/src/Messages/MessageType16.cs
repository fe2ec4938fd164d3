/*
 * Decodes one incoming flag, the grey-reference validation request, from bit 0 of data[0]. It also
 * encodes a validation result whose numeric fields are offset, scaled and clamped to fit single
 * bytes. Each constructor sets its own properties and leaves the rest at their defaults;
 * ValidateGreyReference is set by both.
 */
using System;
using RalsaRo.CAN.Messages.Constants;

namespace RalsaRo.CAN.Messages {
    internal class MessageType16 : IRalsaRoMessage {
        public MessageType16(
            byte[] data
        ) {
            ValidateGreyReference = Convert.ToBoolean(data[0] & 0b00000001);
        }

        public MessageType16(
            validationstatus validationStatus,
            int maxDeviation,
            bool validateGreyReference,
            WavelengthAccuracyStatusCan wavelengthAccuracyStatus,
            double wavelengthDeviation, 
            double integrationTimeInternalWhite
        ) {
            ValidationStatus = validationStatus;
            MaxDeviation = maxDeviation;
            ValidateGreyReference = validateGreyReference;
            WavelengthAccuracyStatus = wavelengthAccuracyStatus;
            WavelengthDeviation = wavelengthDeviation;
            IntegrationTimeInternalWhite = integrationTimeInternalWhite;
        }

        public bool ValidateGreyReference { get; }
        public validationstatus ValidationStatus { get; }
        public int MaxDeviation { get; }
        public WavelengthAccuracyStatusCan WavelengthAccuracyStatus { get; }
        public double WavelengthDeviation { get; }
        public double IntegrationTimeInternalWhite { get; }
        public RalsaRoMessageType Type => RalsaRoMessageType.Type16;

        public byte[] GetData() {
            byte[] data = new byte[5];

            // The deviation is scaled by 10, offset by 100 and clamped to 0..255, so -2.5 becomes
            // 75 and only -10 to 15.5 map without clamping. Convert.ToByte then rounds any
            // remaining fraction to the nearest integer.
            double tempWavelengthDeviation = Math.Max(Math.Min((WavelengthDeviation * 10)+100, 255), 0);
            // The value is scaled by 10 and capped at 255, so 12.34 gives 123 and anything above
            // 25.5 sends 255.
            double tempIntegrationTimeInternalWhite = Math.Min(Math.Abs(IntegrationTimeInternalWhite*10), 255); // Should not be possiblle to set IntegrationTime to negative..

            data[0] |= (byte) Convert.ToUInt16(ValidateGreyReference);
            data[0] |= (byte)((int)ValidationStatus << 1);
            // The offset of 100 has no clamp, so only -100..155 map exactly; for example, -20
            // sends 80.
            data[1] = (byte) (MaxDeviation+100);
            data[2] = (byte)WavelengthAccuracyStatus;
            data[3] = Convert.ToByte(tempWavelengthDeviation);
            data[4] = Convert.ToByte(tempIntegrationTimeInternalWhite);

            return data;
        }

        public override string ToString() {
            return string.Format(
                "Validate grey: {0} | Validation state: {1} | Max deviation: {2} | Wavelength accuracy status: {3} | Wavelength deviation: {4} | Integration time for internal white: {5}", this.ValidateGreyReference, this.ValidationStatus, this.MaxDeviation, this.WavelengthAccuracyStatus, this.WavelengthDeviation, this.IntegrationTimeInternalWhite);
        }
    }
}
