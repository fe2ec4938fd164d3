/*
 * Flags enum of streaming system states, with each state on its own bit from 1 << 0 to 1 << 11, so
 * states can be combined. For example, NormalRunning | WarningLimit is 2 + 4 = 6. Error is another
 * name for ErrorLimit, which is 8.
 */
namespace CALREFEN.Driver.Constants
{
    using System;
    using System.ComponentModel;
    using CALREFEN.Common.Reflection;

    /// <summary>
    /// System status for streaming measurements
    /// </summary>
    [Flags]
    [ReflectionKnownType(ReflectionScope.Global)]
    public enum SystemStatusEnum : uint
    {
        /// <summary>
        /// Zero has no bits, so HasFlag with None is true for every value.
        /// </summary>
        [Description("None")]
        None = 0,

        [Description("SystemStatusEnum.StandBy")]
        StandBy = 1,

        [Description("SystemStatusEnum.NormalRunning")]
        NormalRunning = 1 << 1,

        [Description("SystemStatusEnum.WarningLimit")]
        WarningLimit = 1 << 2,

        [Description("SystemStatusEnum.ErrorLimit")]
        ErrorLimit = 1 << 3,

        [Description("SystemStatusEnum.SystemFailure")]
        SystemFailure = 1 << 4,

        [Description("SystemStatusEnum.Parked")]
        Parked = 1 << 5,

        [Description("SystemStatusEnum.UnackknowledgedInformation")]
        UnackknowledgedInformation = 1 << 6,

        [Description("SystemStatusEnum.UnackknowledgedWarning")]
        UnackknowledgedWarning = 1 << 7,

        [Description("SystemStatusEnum.UnackknowledgedError")]
        UnackknowledgedError = 1 << 8,

        [Description("SystemStatusEnum.EmergencyStop")]
        EmergencyStop = 1 << 9,

        [Description("SystemStatusEnum.RemoteControlConnectionEstablished")]
        RemoteControlConnectionEstablished = 1 << 10,

        /// <summary>
        /// This is a separate bit from the established one, so a combined value can hold either,
        /// both or neither; test each bit.
        /// </summary>
        [Description("SystemStatusEnum.RemoteControlConnectionNotEstablished")]
        RemoteControlConnectionNotEstablished = 1 << 11,

        // Name the configuration program uses for the error state.
        [Description("SystemStatusEnum.ErrorLimit")]
        Error = ErrorLimit
    }
}
