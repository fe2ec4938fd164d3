/*
 * Wi-Fi operation modes Off, Connect and AccessPoint. Data contract serialization writes them as
 * the digit strings given in EnumMember rather than as names, and LocalizedDescription supplies
 * text keys.
 */
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using CALREFEN.Babel;
using CALREFEN.Extensions;
namespace CALREFEN.IO.Wifi
{
    [DataContract(Name = "WifiOperationMode")]
    [ComVisible(true)]
    public enum WifiOperationMode
    {
        [EnumMember(Value = "0")]
        [LocalizedDescription("WifiOperationMode_Off")]
        Off = 0,
        [EnumMember(Value = "1")]
        [LocalizedDescription("WifiOperationMode_Connect")]
        Connect = 1,
        [EnumMember(Value = "2")]
        [LocalizedDescription("WifiOperationMode_AccessPoint")]
        AccessPoint = 2,
    }
}
