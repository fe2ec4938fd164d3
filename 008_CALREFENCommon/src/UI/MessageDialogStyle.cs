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

        // Further kinds the dialog views show.
        [EnumMember]
        Notification = 6,
        [EnumMember]
        Automatic = 7,
        [EnumMember]
        ContentDialog = 8,
        [EnumMember]
        Empty = 9,
        [EnumMember]
        Large = 10,
        [EnumMember]
        Primary = 11,
        [EnumMember]
        TextAndCaption = 12,
        [EnumMember]
        DefaultNoLine = 13,
        [EnumMember]
        WithNoneAndUserContent = 14,
        [EnumMember]
        None = 15,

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

        [EnumMember]
        Close = 0xA0,
        [EnumMember]
        Cancel = 0xB0,
        [EnumMember]
        CancellableWarningConfirmation = 0xC0,
        [EnumMember]
        AffirmativeAndNegativeAndSingleAuxiliary = 0xD0,

        // The style of a plain message, and other names callers use for the members above.
        Default = Info,
        Information = Info,
        Informational = Info,
        Message = Info,
        Common = Info,
        Exclamation = Warning,
        Critical = Error,
        UserError = Error,
        CustomMessage = Custom,
        CustomSymbol = Custom,
        OK = Ok,
        OKCancel = OkCancel
    }
}
