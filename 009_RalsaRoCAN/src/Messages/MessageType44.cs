/*
 * Converts a consistency value, a calibration material ID and a calibration year to and from five
 * payload bytes. data[4] is ignored when reading and left zero when writing.
 */
using System;
using RalsaRo.CAN.Messages.Constants;
using CALREFEN;

namespace RalsaRo.CAN.Messages {
    public class MessageType44 : IRalsaRoMessage {
        public MessageType44(
            byte[] data
        ) {
            // A little-endian 16-bit count in units of 0.0001: bytes 0x10, 0x27 give 10000, which
            // is 1.0.
            this.ConsistencyValue = Convert.ToDouble((data[0] + (data[1] << 8))) / 10000d;
            this.CalibrationMaterialID = data[2];
            this.CalibrationYear = data[3] + 2000;
        }

        public MessageType44(
            double consistencyValue,
            int calibrationMaterialID,
            int calibrationYear
            ) {
            this.ConsistencyValue = consistencyValue;
            this.CalibrationMaterialID = calibrationMaterialID;
            this.CalibrationYear = calibrationYear;
        }

        public double ConsistencyValue { get; }
        public int CalibrationMaterialID { get; }
        public int CalibrationYear { get; }

        public RalsaRoMessageType Type => RalsaRoMessageType.Type44;

        public byte[] GetData() {
            byte[] data = new byte[5];

            // Clamping first keeps Convert.ToUInt16 from throwing on out-of-range values. The
            // conversion rounds, so 1.23456 becomes 12346.
            var tempConsistency = Convert.ToUInt16(Math.Max(Math.Min(this.ConsistencyValue * 10000, UInt16.MaxValue), 0));
            data[0] = (byte) (tempConsistency & 0xFF);
            data[1] = (byte) (tempConsistency >> 8);
            var tempCalibrationMaterialID = Convert.ToByte(Math.Max(Math.Min(this.CalibrationMaterialID, Byte.MaxValue), 0));
            data[2] = tempCalibrationMaterialID;
            // Years are clamped to 2000..2255 as an offset, so 1999 sends 0 and reads back as
            // 2000.
            var tempCalibrationYear = Convert.ToByte(Math.Max(Math.Min(this.CalibrationYear - 2000, Byte.MaxValue), 0));
            data[3] = tempCalibrationYear;
            return data;
        }

        public override string ToString() {
            return string.Format("Consistency value: {0} | Material ID: {1} | Calibration year: {2}", this.ConsistencyValue, this.CalibrationMaterialID, this.CalibrationYear);
        }

    }
}
