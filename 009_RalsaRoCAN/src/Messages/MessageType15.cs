/*
 * Only encodes: the constructor stores the values, and GetData packs file and calibration
 * identifiers, a calibration date and a done flag into five bytes.
 */
using System;
using RalsaRo.CAN.Messages.Constants;

namespace RalsaRo.CAN.Messages {
    internal class MessageType15 : IRalsaRoMessage {
        public MessageType15(uint fileID, uint calibrationFileID, uint month, uint year, bool downloadDone) {
            FileID = fileID;
            CalibrationFileID = calibrationFileID;
            Month = month;
            Year = year;
            DownloadDone = downloadDone;
        }

        public uint FileID { get; }
        public uint CalibrationFileID { get; }
        public uint Month { get; }
        public uint Year { get; }
        public bool DownloadDone { get; }

        public RalsaRoMessageType Type => RalsaRoMessageType.Type15;

        public byte[] GetData() {
            byte[] data = new byte[5];

            data[0] = (byte) FileID;
            data[1] = (byte) (this.CalibrationFileID & 0xFF);
            // Bits 8 and up of the calibration file ID share data[2] with the month in the high
            // nibble, so IDs must stay below 4096 and months below 16. ID 0x234 with month 7 gives
            // data[1] = 0x34 and data[2] = 0x72.
            data[2] = (byte)(this.CalibrationFileID >> 8);

            data[2] |= (byte) (Month << 4);
            // The year is sent as an offset from 2000, so 2023 becomes 23.
            data[3] = (byte) (Year - 2000u);
            data[4] |= (byte) Convert.ToInt32(DownloadDone);
            return data;
        }

        public override string ToString() {
            return string.Format("File ID: {0} | Calibration File ID: {1} | Year: {2} | Month: {3} | Done: {4}", this.FileID, this.CalibrationFileID, this.Year, this.Month, this.DownloadDone);
        }
    }
}
