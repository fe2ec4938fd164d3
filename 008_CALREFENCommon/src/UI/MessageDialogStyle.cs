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
        Custom
    }
}
