/*
 * Access to a hardware clock: century base, validity check, a nullable time read and a time write.
 */
using System;

namespace RalsaRo.CAN
{
    public interface IRealTimeClock
    {
        void SetRTCCenturyBase(short centuryBase);

        bool GetRTCValidity();

        DateTime? GetRTCTime();

        void SetRTCTime(DateTime dateTime);
    }
}
