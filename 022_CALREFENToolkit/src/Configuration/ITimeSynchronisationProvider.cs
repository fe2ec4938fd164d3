/*
 * WCF contract to read and set the current time and time zone and to list the available time
 * zones; its operations declare no fault contracts.
 */
namespace CALREFEN.Toolkit.Configuration
{
    using System;
    using System.Collections.ObjectModel;
    using System.ServiceModel;

    /// <summary>
    /// TimeZoneInfo, its nested AdjustmentRule and TransitionTime types, the AdjustmentRule array
    /// and DayOfWeek are registered so time zones can be serialized.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(TimeZoneInfo))]
    [ServiceKnownType(typeof(DayOfWeek))]
    [ServiceKnownType(typeof(TimeZoneInfo.AdjustmentRule))]
    [ServiceKnownType(typeof(TimeZoneInfo.AdjustmentRule[]))]
    [ServiceKnownType(typeof(TimeZoneInfo.TransitionTime))]
    public interface ITimeSynchronisationProvider
    {
        [OperationContract]
        DateTime GetCurrentTime();

        [OperationContract]
        void SetCurrentTime(DateTime time);

        [OperationContract]
        ReadOnlyCollection<TimeZoneInfo> GetAvailableTimeZones();

        [OperationContract]
        TimeZoneInfo GetCurrentTimeZone();

        [OperationContract]
        void SetCurrentTimeZone(TimeZoneInfo timeZone);
    }
}
