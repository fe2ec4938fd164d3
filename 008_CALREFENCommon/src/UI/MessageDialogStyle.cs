using System.Runtime.Serialization;

namespace CALREFEN.Common.UI
{
    /// <summary>
    /// Every member is marked as an EnumMember so the style survives data contract serialization.
    /// </summary>
    [DataContract]
    public enum MessageDialogStyle
    {
        [EnumMember]
        Info,
        [EnumMember]
        Warning,
        [EnumMember]
        Error,
        [EnumMember]
        Question,
        [EnumMember]
        Input,
        [EnumMember]
        Custom,

        // Button sets, from 0x10 on so that one can be combined with a kind above (Ok | Error).
        [EnumMember]
        Ok = 0x10,
        [EnumMember]
        OkCancel = 0x20,
        [EnumMember]
        YesNo = 0x30,
        [EnumMember]
        YesNoCancel = 0x40,
        [EnumMember]
        Affirmative = 0x50,
        [EnumMember]
        AffirmativeAndNegative = 0x60,
        [EnumMember]
        Negative = 0x70,
        [EnumMember]
        AbortAndNegativeAndAffirmative = 0x80,
        [EnumMember]
        NoAbort = 0x90,

        // The style of a plain message.
        Default = Info
    }
}
