/*
 * Helpers that check device command results and convert IP and MAC addresses between numbers and
 * text; a failed command status is reported in the main window's message list.
 */
using System.Net;
using CALREFEN.Common.Utility;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands;
using Tool.CenServiceTool.ViewModels;

namespace Tool.CenServiceTool;

public static class Utilities
{
    /// <summary>
    /// A status of 0 means success; any other status adds a message with the status in hex and as
    /// its enum name, then returns false.
    /// </summary>
    public static bool ValidateCommandStatus(this IDeviceCmd command)
    {
        if (command.Status == 0)
            return true;
        MainWindowViewModel.Current.Messages.AddMessage(CalrefenDateTime.Now,  $"{command}: Error 0x{command.Status:X} ({command.StatusAsEnum})",false);
        return false;
        }

    public static string ConvertIpNumberToIpString(uint ipNumber)
    {
        // The most significant byte comes first, so 0xC0A80001 gives 192.168.0.1.
        var part1 = (byte)((ipNumber >> 24) & 0xFF);
        var part2 = (byte)((ipNumber >> 16) & 0xFF);
        var part3 = (byte)((ipNumber >> 8) & 0xFF);
        var part4 = (byte)( ipNumber & 0xFF);
        return $"{part1}.{part2}.{part3}.{part4}";
    }

    public static uint ConvertIpStringToIpNumber(string ipString)
    {
        if (!IPAddress.TryParse(ipString, out var ipAddress))
            throw new ArgumentException("Invalid IPAddress.");
        var bytes = ipAddress.GetAddressBytes();
        return 0u + bytes[3] + ((uint)bytes[2] << 8) + ((uint)bytes[1] << 16) + ((uint)bytes[0] << 24);
    }
    public static string ConvertMacNumberToMacString(ushort macHighBytes, uint macLowbytes)
    {
        // Both parts are zero-padded to 4 and 8 hex digits before being split into pairs, so high
        // 0x12 and low 0xAB give 00:12:00:00:00:AB.
        var highByteString = $"{macHighBytes:X}";
        while (highByteString.Length < 4)
            highByteString = "0" + highByteString;
        var lowByteString = $"{macLowbytes:X}";
        while (lowByteString.Length < 8)
            lowByteString = "0" + lowByteString;

        return $"{highByteString[..2]}:{highByteString.Substring(2, 2)}:{lowByteString[..2]}:{lowByteString.Substring(2, 2)}:{lowByteString.Substring(4, 2)}:{lowByteString.Substring(6, 2)}";
    }

    public static void ConvertMacStringToMacNumbers(string macString, out ushort macHighBytes, out uint macLowBytes)
    {
        // Groups 0 and 1 form the high ushort and groups 2 to 5 the low uint; a bad hex digit, an
        // overflow or a missing group is rethrown as an ArgumentException.
        var macs = macString.Split(':');
        try
        {
            macHighBytes = Convert.ToUInt16(macs[0] + macs[1], 16);
        }
        catch (Exception)
        {
            throw new ArgumentException("Invalid HighBytes in the MacAddress.");
        }

        try
        {
            macLowBytes = Convert.ToUInt32(macs[2] + macs[3] + macs[4] + macs[5], 16);
        }
        catch (Exception)
        {
            throw new ArgumentException("Invalid LowBytes in the MacAddress.");
        }
    }

    public static bool ValidateMacAddress(string macString)
    {
        if (String.IsNullOrEmpty(macString)) return false;
        var mac = macString.Split(':');
        // Every colon-separated group must parse as hex, and there must be exactly six groups.
        foreach (var m in mac)
        {
            try
            {
                Convert.ToUInt32(m,16);
            }
            catch (Exception)
            {
                return false;
            }
        }
        return macString.Split(':').Length == 6;
    }
}
