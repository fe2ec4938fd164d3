/*
 * Lists trigger modes for a measurement unit. A data contract serializes each one as its number
 * from 0 to 11 in string form, and each mode has a localized description key. Internal is the same
 * value as Software, 2. PassiveParallelAcquisition compares units only against Hardware and
 * Software.
 */
using System.Runtime.Serialization;
using CALREFEN.Babel;

namespace CALREFEN.Composables
{
    [DataContract(Name = "TriggerMode")]
    public enum TriggerMode
    {
        /// <summary>
        /// DataContractSerializer writes the EnumMember string instead of the name, so Hardware is
        /// written as 1.
        /// </summary>
        [EnumMember(Value = "0")]
        [LocalizedDescription("CALREFEN.Common.TriggerMode.None")]
        None = 0,

        [EnumMember(Value = "1")]
        [LocalizedDescription("CALREFEN.Common.TriggerMode.Hardware")]
        Hardware = 1,

        [EnumMember(Value = "2")]
        [LocalizedDescription("CALREFEN.Common.TriggerMode.Software")]
        Software = 2,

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
        GlassDetection = 7,

        [EnumMember(Value = "8")]
        [LocalizedDescription("CALREFEN.Common.TriggerMode.Trigger")]
        Trigger = 8,

        [EnumMember(Value = "9")]
        [LocalizedDescription("CALREFEN.Common.TriggerMode.ExternalBothEdge")]
        ExternalBothEdge = 9,

        [EnumMember(Value = "10")]
        [LocalizedDescription("CALREFEN.Common.TriggerMode.FrameDependentExternalBothEdge")]
        FrameDependentExternalBothEdge = 10,

        [EnumMember(Value = "11")]
        [LocalizedDescription("CALREFEN.Common.TriggerMode.Manual")]
        Manual = 11,

        // Names drivers use for the modes above.
        [LocalizedDescription("CALREFEN.Common.TriggerMode.Software")]
        Internal = Software,
        /// <summary>
        /// External and ExternalRisingEdge are the same value as Hardware (1) and share its
        /// description key, so any check against TriggerMode.Hardware also matches them, and
        /// ToString may give any of the three names.
        /// </summary>
        [LocalizedDescription("CALREFEN.Common.TriggerMode.Hardware")]
        External = Hardware,
        [LocalizedDescription("CALREFEN.Common.TriggerMode.Hardware")]
        ExternalRisingEdge = Hardware
    }
}
