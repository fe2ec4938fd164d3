/*
 * Converts a calibration slot request and status to and from five bytes. data[0] packs a two-bit
 * request, a three-bit slot, a two-bit status and an initialization flag. data[1] and the low
 * nibble of data[2] carry a 12-bit calibration file ID, the high nibble of data[2] holds the
 * month, and data[3] holds the year minus 2000. data[4] repeats the full slot ID, so slots too
 * large for the three-bit field still get through.
 */
using System;
using RalsaRo.CAN.Messages.Constants;

namespace RalsaRo.CAN.Messages
{
    public class MessageType50 : IRalsaRoMessage
    {
        public RalsaRoMessageType Type => RalsaRoMessageType.Type50;

        public currentcalibrationrequest CurrentCalibrationRequest { get; }

        public calibrationstatus CalibrationStatus { get; }

        public uint SlotID { get; }

        public MessageType50(
            byte[] data
            )
        {
            CurrentCalibrationRequest = (currentcalibrationrequest)Convert.ToInt32((data[0] >> 0) & 0b00000011);
            SlotID = Convert.ToUInt32((data[0] >> 2) & 0b00000111);
            CalibrationStatus = (calibrationstatus)Convert.ToInt32((data[0] >> 5) & 0b00000011);
            InitializationDone = Convert.ToBoolean((data[0] >> 7) & 0b00000001);

            Month = (uint)(data[2] >> 4);
            CalibrationFileID = (uint)((data[2] & 0b00001111) << 8) + data[1];
            Year = (uint)data[3] + 2000;
            // A non-zero data[4] overrides the slot read from data[0]; this is how slot IDs above
            // 5 are recovered.
            if (data[4] != 0)
            {
                SlotID = data[4];
            }
        }

        public MessageType50(
            uint slotID,
            uint calibrationID,
            uint calibrationMonth,
            uint calibrationYear,
            bool initializationDone
        )
        {
            // This constructor always fixes the request and status to these two values, whatever
            // the caller passes.
            CurrentCalibrationRequest = currentcalibrationrequest.reserved1;
            CalibrationStatus = calibrationstatus.request_active;
            SlotID = slotID;
            CalibrationFileID = calibrationID;
            Month = calibrationMonth;
            Year = calibrationYear;
            InitializationDone = initializationDone;
        }


        public byte[] GetData()
        {
            var data = new byte[5];
            data[0] |= (byte)((int)CurrentCalibrationRequest);
            // Slot IDs above 5 leave bits 2-4 clear and rely on data[4] alone. For slot 9, bits
            // 2-4 of data[0] are 0 and data[4] = 9.
            if (SlotID <= 5)
            {
                data[0] |= (byte)(SlotID << 2);
            }
            else
            {
                data[0] |= 0x00;
            }

            data[0] |= (byte)((byte)CalibrationStatus << 5);
            data[0] |= (byte)(Convert.ToByte(InitializationDone) << 7);
            data[1] = (byte)(CalibrationFileID & 0xFF);
            // File ID 0xABC with month 3 gives data[1] = 0xBC and data[2] = 0x3A.
            data[2] |= (byte)(Month << 4);
            data[2] |= (byte)((CalibrationFileID >> 8) & 0b00001111);
            data[3] = (byte)(Year - 2000);
            data[4] = (byte)SlotID;
            return data;
        }

        public uint Month { get; }
        public uint Year { get; }
        public uint CalibrationFileID { get; }

        public bool InitializationDone
        {
            get;
        }

        public override string ToString()
        {
            return string.Format("Calibration request: {0} | Slot ID: {1} | Calibration state: {2} | Initialization done: {3} | Year: {4} | Month: {5} | Calibration File ID: {6}", this.CurrentCalibrationRequest, this.SlotID, this.CalibrationStatus, this.InitializationDone, this.Year, this.Month, this.CalibrationFileID);
        }
    }

}
