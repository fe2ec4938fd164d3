/*
 * Represents a device by material number and serial number, and converts between that pair and a
 * fixed-width data matrix code. GetMaterialNumberFromString normalizes material numbers to 13
 * digits written as 6-4-3 groups joined by hyphens. DataMatrixCode builds a 29-character code from
 * the pair. GetDeviceDataFromDataMatrixCode parses such a code back, stripping leading zeros from
 * the serial.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace EvraFen.Data
{
    public class DeviceData
    {
        public string MaterialNumber { get; set; }
        public string MaterialNumberWithoutHyphens
        {
            get { return MaterialNumber == null ? null : MaterialNumber.Replace("-", string.Empty); }
        }
        public string SerialNumber { get; set; }
        /// <summary>
        /// Layout is 13 material digits, "00", 10 serial characters, then "0000"; material
        /// "123-456" becomes "000000-0123-456" and then "0000000123456", and serial "42" becomes
        /// "0000000042".
        /// </summary>
        public string DataMatrixCode
        {
            get
            {
                string materialNumber = MaterialNumber;
                string serialNumber = SerialNumber;

                if (string.IsNullOrWhiteSpace(materialNumber))
                    materialNumber = "0000000000000";
                else
                {
                    materialNumber = GetMaterialNumberFromString(materialNumber);
                    materialNumber = materialNumber.Replace("-", string.Empty);
                }

                // Shorter serials are left-padded with zeros and longer ones are cut to their
                // first 10 characters, so the serial field is always 10 wide.
                if (string.IsNullOrWhiteSpace(serialNumber))
                    serialNumber = "0000000000";
                else if (serialNumber.Length < 10)
                {
                    string serialNumberPadding = string.Empty;
                    for (int i = serialNumber.Length; i < 10; i++)
                        serialNumberPadding += "0";
                    serialNumber = serialNumberPadding + serialNumber;
                }
                else if (serialNumber.Length > 10)
                    serialNumber = serialNumber.Substring(0, 10);

                return materialNumber + "00" + serialNumber + "0000";
            }
        }

        public DeviceData()
        { 
        }

        /// <summary>
        /// Throws ArgumentException when the code does not match the 29-character layout the parser
        /// expects.
        /// </summary>
        public DeviceData (string dataMatrixCode)
        {
            var deviceData = GetDeviceDataFromDataMatrixCode(dataMatrixCode);
            if (deviceData == null)
                throw new ArgumentException("Can not extract device data from data matrix code '" + dataMatrixCode + "'");
            MaterialNumber = deviceData.MaterialNumber;
            SerialNumber = deviceData.SerialNumber;
        }

        public DeviceData (string materialNumber, string serialNumber)
        {
            if (string.IsNullOrWhiteSpace(materialNumber))
                throw new ArgumentNullException("materialNumber"); ;
            // A non-numeric material number normalizes to null and so raises the same
            // ArgumentNullException as a blank one; the serial is only trimmed, never padded.
            MaterialNumber = DeviceData.GetMaterialNumberFromString(materialNumber);
            if (string.IsNullOrWhiteSpace(MaterialNumber))
                throw new ArgumentNullException("materialNumber"); ;
            SerialNumber = serialNumber == null ? null : serialNumber.Trim();
        }

        public static DeviceData GetDeviceDataFromDataMatrixCode(string dataMatrixCode)
        {
            // Requires 13 leading digits followed by exactly 16 more characters of any kind, so
            // the whole code is 29 long; anything else returns null.
            if (Regex.IsMatch(dataMatrixCode, @"^[0-9]{13}.{16}$") == false)
                return null;
            var deviceData = new DeviceData();
            deviceData.MaterialNumber = GetMaterialNumberFromString(dataMatrixCode.Substring(0, 13));
            // Skips the two characters after the material digits and takes the 10-character serial
            // field; the last four characters are ignored.
            var serialNumber = dataMatrixCode.Substring(15, 10);
            deviceData.SerialNumber = string.Empty;
            // Drops leading zeros only, so "0000100200" gives "100200"; an all-zero serial ends up
            // as an empty string, not null.
            bool trimZeros = true;
            foreach (var c in serialNumber)
            {
                if (c == '0' && trimZeros)
                    continue;
                deviceData.SerialNumber += c.ToString();
                trimZeros = false;
            }
            return deviceData;
        }



        /// <summary>
        /// Returns blank input unchanged, and returns null for anything that is not all digits
        /// after trimming and removing hyphens.
        /// </summary>
        public static string GetMaterialNumberFromString(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return value;

            var materialNumber = value.Trim().Replace("-", string.Empty);
            if (Regex.IsMatch(materialNumber, @"^[0-9]{1,}$") == false)
                return null;

            // Pads to at least 13 digits and keeps the last 13, so longer input loses its leading
            // digits: "12345678901234" keeps "2345678901234".
            string padding = string.Empty;
            for (int i = materialNumber.Length; i < 13; i++)
                padding += "0";
            materialNumber = padding + materialNumber;
            var majorPart = materialNumber.Substring(materialNumber.Length - 13);
            // Splits the 13 digits into 6-4-3 groups, so "1234567" becomes "000000-1234-567".
            return majorPart.Substring(0, 6) + "-" + majorPart.Substring(6, 4) + "-" + majorPart.Substring(10, 3);
        }

        public static List<string> GetMaterialNumberFromString(List <string> list)
        {
            return list.Select(i => DeviceData.GetMaterialNumberFromString(i)).ToList();
        }

        public static string GetShortMaterialNumberFromString (string value)
        {
            // Drops an all-zero first group, so "1234567" gives "1234-567"; invalid input yields
            // null.
            return GetMaterialNumberFromString(value)?.Replace("000000-", string.Empty);
        }

        /// <summary>
        /// Accepts both the full 6-4-3 form and the short 4-3 form, each with hyphens.
        /// </summary>
        public static bool IsMaterialNumber(string value)
        {
            return Regex.IsMatch(value, @"^(([0-9]{6})-){0,1}([0-9]{4})-([0-9]{3})$");
        }

        public static bool IsDataMatrixCode (string value)
        {
            // Accepts only codes whose filler fields are zeros exactly as DataMatrixCode writes
            // them, which is stricter than the parser's pattern.
            return Regex.IsMatch(value, @"^([0-9]{13})00([0-9]{10})0000$");
        }

        public override string ToString()
        {
            return MaterialNumber + " (S/N " + SerialNumber + ")";
        }
    }
}
