/*
 * Holds a serial number string exactly as given, with a validity check on length and zeros,
 * zero-trimmed and zero-padded forms, and an exact-match comparison.
 */
namespace Tool.TestCenter.Core.SerialNumber
{
    public class SerialNumberModel
    {
        private readonly string _serialNumberId;
        public const int LengthOfSpcSerialNumber = 10;
        public static int MinLengthForDataPath = 6;
        
        public SerialNumberModel(string serialNumberId)
        {
            _serialNumberId = serialNumberId;
        }

        public bool IsValid()
        {
            if (string.IsNullOrEmpty(_serialNumberId)) return false;
            if (_serialNumberId.Length != LengthOfSpcSerialNumber) return false;
            // For example, "0000012345" is valid, while "0000000000" fails because nothing remains
            // after trimming zeros.
            return !string.IsNullOrEmpty(_serialNumberId.TrimStart('0'));
        }

        public string GetValue()
        {
            return _serialNumberId;
        }

        public static string GetValueMinLength6(string serial)
        {
            return GetValueMinLength(serial, 6);
        }

        public static string GetValueMinLength(string serial, int minLength)
        {
            // For example, "0000012345" with 6 becomes "12345" and then "012345"; null gives
            // "000000"; longer values are returned unpadded.
            var value = serial?.TrimStart('0') ?? "";
            if (value.Length >= minLength) return value;
            return value.PadLeft(minLength, '0');
        }

        public string GetValueMinLength6()
        {
            return GetValueMinLength6(_serialNumberId);
        }

        public string GetTrimmedValue()
        {
            return _serialNumberId.TrimStart('0');
        }

        public static string CreateSpcSerialNumberFull(string serialNo)
        {
            // Left-pads to ten characters; longer input is returned unchanged.
            return serialNo.PadLeft(LengthOfSpcSerialNumber, '0');
        }

        public static bool IsEqual(SerialNumberModel serialNumberJdPackageLabel, SerialNumberModel serialNumberTypePlate)
        {
            // Compares the stored strings exactly, so "12345" and "0000012345" are not equal; a
            // null model gives false.
            if (serialNumberJdPackageLabel == null || serialNumberTypePlate == null) return false;
            if (serialNumberJdPackageLabel.GetValue().Equals(serialNumberTypePlate.GetValue())) return true;
            return false;
        }
    }
}
