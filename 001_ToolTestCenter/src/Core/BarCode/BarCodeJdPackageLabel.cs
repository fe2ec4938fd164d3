/*
 * Wraps one scanned code and extracts a serial number from it. A code is valid only when it is
 * exactly 13 characters long, and its serial number is the five characters starting at index 8,
 * left-padded with zeros to ten characters.
 */
namespace Tool.TestCenter.Core.BarCode
	{
	public class BarCodeJdPackageLabel
		{
		private const int LengthOCode = 13;
		private const int SerialNumberBegin = 8;
		private const int LengthOfSerialNumberBarcode = 5;
		private const int LengthOfSerialNumber10 = 10;

		private readonly string _barCode;

		public BarCodeJdPackageLabel(string barCode)
			{
			_barCode = barCode;
			}

		public bool IsValid()
			{
			if (string.IsNullOrEmpty(_barCode))
				{
				return false;
				}

			if (_barCode.Length != LengthOCode)
				{
				return false;
				}

			return true;
			}

		/// <summary>
		/// Call only after IsValid returns true; a shorter code makes Substring throw.
		/// </summary>
		public string GetSerialNumberId()
			{
			return _barCode.Substring(SerialNumberBegin, LengthOfSerialNumberBarcode);
			}

		public string GetSerialNumberLength10()
			{
			// For example, ABCDEFGH12345 gives 12345 and then 0000012345.
			return GetSerialNumberId().PadLeft(LengthOfSerialNumber10, '0');
			}

		}
	}
