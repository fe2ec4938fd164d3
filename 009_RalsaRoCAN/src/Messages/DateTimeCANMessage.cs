/*
 * Decodes a date/time frame into a DateTime when it comes from one of two configured source
 * addresses, and records which one as TimeSource. OnParse checks the source, rejects an all-0xFF
 * payload and out-of-range raw fields, then scales the bytes and applies minute and hour offsets.
 * Any failure leaves IsValid false.
 */
using System;
using System.Linq;
using RalsaRo.CAN.Constants;
using RalsaRo.CAN.Core;

namespace RalsaRo.CAN.Messages
{
    public class DateTimeCANMessage : CANMessageBase
    {
        private const int  YearOffset       = 1985;
        private const int  DayOffset        = 3;
        private const byte HourMinuteOffset = 125;

        private readonly byte _greenStarAddress;
        private readonly byte _starFireAddress;

        public DateTimeCANMessage(byte priority, uint pgn, byte source, byte[] data, byte starFireAddress, byte greenStarAddress)
            : base(priority, pgn, source, data)
        {
            _starFireAddress = starFireAddress;
            _greenStarAddress = greenStarAddress;
            // The base constructor parsed before the two addresses were set; this second run
            // replaces that result.
            OnParse();
        }

        protected override void OnParse()
        {
            IsValid = true;

            if (Source == _starFireAddress)
            {
                TimeSource = TimeSynchronisationSource.GPS;
            }

            else if (Source == _greenStarAddress)
            {
                TimeSource = TimeSynchronisationSource.Display;
            }

            else
            {
                IsValid = false;
            }

            if (!IsValid)
            {
                return;
            }

            // A payload made entirely of 0xFF bytes is treated as no data and rejected.
            IsValid = Data.Any(x => x != byte.MaxValue);

            bool IsInValueRange(byte value,  byte offset , byte valueRange)
            {
                // Accepts a value within valueRange of offset: with offset 125 and range 59, raw
                // minute offsets 66 to 184 are used, and anything else falls back to 125, which
                // means no offset.
                return Math.Abs(value - offset) <= valueRange;
            }

            if (!IsValid)
            {
                return;
            }

            byte seconds = Data[0];
            byte minutes = Data[1];
            byte hours   = Data[2];
            byte month   = Data[3];
            byte days    = Data[4];
            byte year    = Data[5];

            byte minuteOffset = IsInValueRange(Data[6], HourMinuteOffset, 59) ? Data[6] : HourMinuteOffset;
            byte hourOffset   = IsInValueRange(Data[7], HourMinuteOffset, 23) ? Data[7] : HourMinuteOffset;


            // Raw limits: seconds up to 239 in quarter seconds, minutes 0-59, hours 0-23, month
            // 1-12, days up to 127 in quarter days, and a year byte below 250.
            if (seconds > 239 || minutes > 59 || hours >= 24 || (month  == 0 || month  > 12) || (days > 127) || year >= 250)
            {
                IsValid = false;
            }

            if (!IsValid)
            {
                return;
            }

            try
            {
                // Seconds come in quarter steps, so raw 120 gives 30. Days are quarter days
                // shifted by DayOffset: raw 4 gives (4+3)/4 = 1, and raw 60 gives 15.
                int secondsDecoded = seconds / 4;
                byte minutesDecoded = minutes;
                byte hoursDecoded = hours;
                int monthDecoded = month;
                int dayDecoded = (days + DayOffset) / 4;
                int yearDecoded = year + YearOffset;
                // Offsets are signed around 125: raw 155 gives +30 minutes, and raw 123 gives -2
                // hours.
                int minuteOffsetDecoded = minuteOffset - HourMinuteOffset;
                int hourOffsetDecoded = hourOffset - HourMinuteOffset;


                // The DateTime constructor throws on impossible dates, such as day 0 from raw days
                // 0-0 or day 31 in a 30-day month; the catch turns that into IsValid false.
                DateTime inputTime = new DateTime(yearDecoded, monthDecoded, dayDecoded, hoursDecoded, minutesDecoded, secondsDecoded);
                inputTime = inputTime.AddMinutes(minuteOffsetDecoded);
                DateTime = inputTime.AddHours(hourOffsetDecoded);
            }

            catch
            {
                IsValid = false;
            }
        }

        protected override void OnUpdate()
        {
        }

        public bool IsValid { get;   private set; }

        public TimeSynchronisationSource TimeSource { get; private set; }

        public DateTime DateTime { get; private set; }

        public override string ToString()
        {
            return $"{base.ToString()} [Date/Time | Source: {this.TimeSource.ToDescription()} | Valid: {this.IsValid} | Date: {this.DateTime:dd.MM.yyyy} | Time: {this.DateTime:hh:mm:ss}]";
        }
    }
}
