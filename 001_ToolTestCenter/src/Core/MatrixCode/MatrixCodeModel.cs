/*
 * Extracts material and serial numbers from a matrix code. Without a mask, the code follows a
 * fixed layout: a 13-character material number, two characters, a 10-digit serial and four
 * characters, 29 in total. With a mask, 'c' marks material positions and 's' marks serial
 * positions, and code and mask are matched position by position, both lowercased and without
 * dashes. The static helpers check that a mask keeps the two placeholder groups apart and reshape
 * a number into the mask's dash layout.
 */
using System;
using Tool.TestCenter.Core.MaterialNumber;
using Tool.TestCenter.Core.SerialNumber;
using System.Linq;
using System.Text;

namespace Tool.TestCenter.Core.MatrixCode
{
    public class MatrixCodeModel
    {
        private readonly string _matrixCode;
        private readonly string _matrixCodeWithoutDash;
        /// <summary>
        /// The raw mask as given; _maskWithoutDash holds its lowercased, dash-free form, or null
        /// when there is no mask.
        /// </summary>
        private string _mask;
        private string _maskWithoutDash;

        public static int LengthOfMatrixCode => 29;
        public static char PlaceholderMaterialNo => 'c';
        public static char PlaceholderSerialNo => 's';

        protected string Mask
        {
            get => _mask;
            // Assigning a mask in which the 'c' and 's' groups interleave throws
            // ArgumentException. An empty mask clears the stripped form, so the fixed layout
            // applies.
            set
            {
                _mask = value;
                if (!string.IsNullOrEmpty(_mask))
                {
                    _maskWithoutDash = GetMaskWithoutDash(_mask);
                    if (_maskWithoutDash == null)
                    {
                        throw new ArgumentException("Wrong mask specification (" + _mask + "). Maybe the placeholders are in mixed order.");
                    }
                }
                else
                {
                    _maskWithoutDash = null;
                }
            }
        }

        public MatrixCodeModel(string mC, string mask = null)
        {
            _matrixCode = mC;
            // Null becomes an empty string, which makes IsValid return false.
            _matrixCodeWithoutDash = _matrixCode?.ToLower().Replace("-", string.Empty) ?? String.Empty;

            Mask = mask;
        }

        public MatrixCodeModel(MaterialNumberModel materialNumber, SerialNumberModel serialNumber)
        {
            // Version "00" and reserve "0000" fill the fixed layout, which reaches 29 characters
            // only if NumberSap has 13 characters and the serial value has 10.
            _matrixCode = materialNumber.NumberSap + "00" + serialNumber.GetValue() + "0000";
            _matrixCodeWithoutDash = _matrixCode?.ToLower().Replace("-", string.Empty) ?? String.Empty;

            Mask = null;
        }

        /// <summary>
        /// With a mask, the stripped lengths must match; without one, the raw code, dashes
        /// included, must be exactly 29 characters. GetSerialNumberId and GetMaterialNumberId read
        /// the code by position, which assumes this check holds.
        /// </summary>
        public bool IsValid()
        {
            if (string.IsNullOrEmpty(_matrixCodeWithoutDash))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(_maskWithoutDash))
            {
                return _matrixCodeWithoutDash.Length == _maskWithoutDash.Length;
            }

            return _matrixCode.Length == LengthOfMatrixCode;
        }

        /// <summary>
        /// Unformatted, each stripped-mask position that holds the placeholder copies the code
        /// character at the same position. Formatted, the raw mask is walked from the first to the
        /// last placeholder. Dashes are copied, and each other mask character advances an index
        /// into the stripped code, starting at the placeholder's position in the stripped mask;
        /// only placeholder positions copy a code character. Example: for 'c', mask "cc-c-ss" and
        /// code "ab-c-12" give "ab-c" formatted and "abc" unformatted.
        /// </summary>
        private string GetMaskedValue(bool formatted, char placeHolder)
        {
            var serialNumber = new StringBuilder();
            if (formatted)
            {
                string mask = _mask.ToLower();
                int itemStart = mask.IndexOf(placeHolder);
                if (itemStart >= 0)
                {
                    int itemEnd = mask.LastIndexOf(placeHolder);
                    int itemIndex = _maskWithoutDash.IndexOf(placeHolder);

                    for (int i = itemStart; i <= itemEnd; i++)
                    {
                        if (mask[i] == '-')
                        {
                            serialNumber.Append('-');
                        }
                        else
                        {
                            if (mask[i] == placeHolder)
                            {
                                serialNumber.Append(_matrixCodeWithoutDash[itemIndex]);
                            }
                            ++itemIndex;
                        }
                    }
                }

            }
            else
            {
                for (int i = 0; i < _maskWithoutDash.Length; i++)
                {
                    if (_maskWithoutDash[i] == placeHolder)
                    {
                        serialNumber.Append(_matrixCodeWithoutDash[i]);
                    }
                }
            }
            return serialNumber.ToString();
        }

        public string GetSerialNumberId(bool formatted)
        {
            if (!string.IsNullOrEmpty(_maskWithoutDash))
            {
                return GetMaskedValue(formatted, PlaceholderSerialNo);
            }

            // The serial starts after the 13-character material number and the two characters that
            // follow it, at index 15, so the code from MatrixCodeManager yields "1234567891".
            // Formatted output drops leading zeros: "0000012345" becomes "12345".
            int startPos = MaterialNumberModel.LengthOfMaterialNumberInProduction + 2;
            string serialNo10Digits = _matrixCode.Substring(startPos, 10);
            if (!formatted) return serialNo10Digits;
                return serialNo10Digits.TrimStart('0');
        }

        public string GetMaterialNumberId(bool formatted)
        {
            if (!string.IsNullOrEmpty(_maskWithoutDash))
            {
                return GetMaskedValue(formatted, PlaceholderMaterialNo);
            }

            // Formatted output drops leading zeros: "0000001794791" becomes "1794791".
            string materialNumber13Digits = _matrixCode.Substring(0, MaterialNumberModel.LengthOfMaterialNumberInProduction);
            if (!formatted) return materialNumber13Digits;
                return materialNumber13Digits.TrimStart('0');
        }

        // Important:
        // Method name "GetMatrixCodeId" must not be equal to a property name.
        // Otherwise Tool will crash during loading (see application log).
        public string GetMatrixCodeId()
        {
            return _matrixCode;
        }

        #region Static
        /// <summary>
        /// Returns the lowercased mask without dashes. It returns null for a null mask, or when the
        /// groups interleave, meaning a placeholder of the later group starts before the last
        /// placeholder of the earlier group. "ccss" and "sscc" pass and "ccsc" gives null; a mask
        /// with only one kind of placeholder passes.
        /// </summary>
        public static string GetMaskWithoutDash(string maskMatrixCode)
        {
            var maskWithoutDash = maskMatrixCode?.ToLower().Replace("-", string.Empty);
            if (maskWithoutDash != null)
            {
                int indexMaterialNo = maskWithoutDash.IndexOf(PlaceholderMaterialNo);
                int indexSerialNo = maskWithoutDash.IndexOf(PlaceholderSerialNo);

                if ((indexMaterialNo >= 0) && (indexSerialNo >= 0))
                {
                    if (indexMaterialNo < indexSerialNo)
                    {
                        int lastIndexMaterialNo = maskWithoutDash.LastIndexOf(PlaceholderMaterialNo);
                        if (indexSerialNo < lastIndexMaterialNo)
                        {
                            maskWithoutDash = null;
                        }
                    }
                    else
                    {
                        int lastIndexSerialNo = maskWithoutDash.LastIndexOf(PlaceholderSerialNo);
                        if (indexMaterialNo < lastIndexSerialNo)
                        {
                            maskWithoutDash = null;
                        }
                    }
                }
            }
            return maskWithoutDash;
        }

        /// <summary>
        /// Returns the span of the mask from the first to the last placeholder, keeping only dashes
        /// and that placeholder, so "cccc-ss-ss" with 's' gives "ss-ss". Returns null for an
        /// invalid mask or one without the placeholder.
        /// </summary>
        public static string GetOutputMaskForPlaceholder(string maskMatrixCode, char placeholder)
        {
            if (GetMaskWithoutDash(maskMatrixCode) == null)
            {
                return null;
            }

            // Lowercasing both sides lets an uppercase placeholder or mask match.
            placeholder = char.ToLower(placeholder);
            maskMatrixCode = maskMatrixCode.ToLower();

            int itemStart = maskMatrixCode.IndexOf(placeholder);
            if (itemStart < 0)
            {
                return null;
            }
            int itemEnd = maskMatrixCode.LastIndexOf(placeholder);

            var outputMask = new StringBuilder();
            for (int i = itemStart; i <= itemEnd; i++)
            {
                if ((maskMatrixCode[i] == '-') || (maskMatrixCode[i] == placeholder))
                {
                    outputMask.Append(maskMatrixCode[i]);
                }
            }
            return outputMask.ToString();
        }

        public static string GetFormattedCode(string code, string maskMatrixCode, char placeholder)
        {
            string codeWithoutDash = code?.Replace("-", string.Empty);
            if (string.IsNullOrEmpty(codeWithoutDash))
            {
                return string.Empty;
            }

            placeholder = char.ToLower(placeholder);
            var outputMask = GetOutputMaskForPlaceholder(maskMatrixCode, placeholder);
            int count = outputMask?.Count(x => x == placeholder) ?? 0;
            if (count == 0) return string.Empty;

            // Leading zeros are dropped and the number is padded back to the placeholder count, so
            // any digits beyond the mask's slots are written unformatted in front. Example with
            // output mask "ss-ss": "0012345" becomes "123-45", and "7" becomes "00-07". An invalid
            // mask or one without the placeholder has already returned an empty string.
            codeWithoutDash = codeWithoutDash.TrimStart('0');
            if (codeWithoutDash.Length < count)
            {
                codeWithoutDash = codeWithoutDash.PadLeft(count, '0');
            }

            var serialNumber = new StringBuilder();
            int startIndex = codeWithoutDash.Length - count;
            serialNumber.Append(codeWithoutDash.Substring(0, startIndex));
            int outputIndex = startIndex;
            for (int i = 0; i < outputMask.Length; i++)
            {
                serialNumber.Append(outputMask[i] == '-' ? '-' : codeWithoutDash[outputIndex++]);
            }
            return serialNumber.ToString();
        }
        #endregion
    }
}
