using System.Runtime.Serialization;
using CALREFEN.Babel;

namespace CALREFEN.Composables
{
    /// <summary>
    /// Serialized as the numeric string of each member, so names can change but values must stay
    /// fixed.
    /// </summary>
    [DataContract(Name = "TriggerMode")]
    public enum TriggerMode
    {
        [EnumMember(Value = "0")]
        [LocalizedDescription("CALREFEN.Common.TriggerMode.None")]
        None = 0,

        [EnumMember(Value = "1")]
        [LocalizedDescription("CALREFEN.Common.TriggerMode.Hardware")]
        Hardware = 1,

        [EnumMember(Value = "2")]
        [LocalizedDescription("CALREFEN.Common.TriggerMode.Software")]
        Software = 2,

        /// <summary>
        /// Plate recognition modes combine detection with interval or hardware triggering.
        /// </summary>
        [EnumMember(Value = "3")]
        [LocalizedDescription("CALREFEN.Common.TriggerMode.PlaterecognitionWithInterval")]
        PlaterecognitionWithInterval = 3,

        [EnumMember(Value = "4")]
        [LocalizedDescription("CALREFEN.Common.TriggerMode.PlaterecognitionWithHardwareTrigger")]
        PlaterecognitionWithHardwareTrigger = 4,

        [EnumMember(Value = "5")]
        [LocalizedDescription("CALREFEN.Common.TriggerMode.Timer")]
        Timer = 5,

        [EnumMember(Value = "6")]
        [LocalizedDescription("CALREFEN.Common.TriggerMode.StartTimeTimer")]
        StartTimeTimer = 6,

        [EnumMember(Value = "7")]
        [LocalizedDescription("CALREFEN.Common.TriggerMode.GlassDetection")]
        GlassDetection = 7
    }
}
