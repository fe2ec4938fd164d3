using System;
using System.Linq;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// A product matrix code: 13 material number digits, 2 version digits, 10 serial number digits
    /// and 4 reserve digits.
    /// </summary>
    public class Barcode
    {
        private const int SerialNumberStart = 15;
        private const int SerialNumberLength = 10;
        private const int MinimumLength = 29;

        private Barcode(string serialNumber)
        {
            SerialNumber = serialNumber;
        }

        /// <summary>
        /// The 10 serial number digits.
        /// </summary>
        public string SerialNumber { get; }

        /// <summary>
        /// Reads a scanned matrix code; anything but at least 29 digits is refused.
        /// </summary>
        public static Barcode Parse(string code)
        {
            if (code == null || code.Length < MinimumLength || !code.All(char.IsDigit))
            {
                throw new FormatException($"'{code}' is not a matrix code of at least {MinimumLength} digits.");
            }

            return new Barcode(code.Substring(SerialNumberStart, SerialNumberLength));
        }
    }
}
