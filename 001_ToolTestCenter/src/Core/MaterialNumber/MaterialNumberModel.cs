/*
 * Normalizes a material number to its production form: dashes are removed, and an 18-character
 * number loses its first five characters to become 13. From that form the class derives the SPC
 * short form (leading zeros dropped, dashes inserted from the right), a fully dashed 13-character
 * form and a length check. Equality and hashing both use the SPC short form, so numbers that
 * differ only in leading zeros or dashes count as equal.
 */
using System;
using System.Collections.Generic;
using Tool.TestCenter.Core.ExcelFile;

namespace Tool.TestCenter.Core.MaterialNumber
{
    public class MaterialNumberModel : IEquatable<MaterialNumberModel>
    {
        /// <summary>
        /// Stays null when the constructor gets null or an empty string.
        /// </summary>
        public string NumberSap { get; }
        public bool FoundInDatabase { get; set; }

        public const int LengthOfMaterialNumberInProduction = 13;
        private const int LengthOfMaterialNumberInEsb = 18;

        public MaterialNumberModel(string numberSap)
        {
            FoundInDatabase = false;
            if (!string.IsNullOrEmpty(numberSap))
            {
                string materialNo = numberSap.Replace("-", string.Empty);

                // Example: "000000000001794791" (18 characters) becomes "0000001794791". Any other
                // length is kept, so a 10-digit input stays 10 digits and fails IsValidSapNumber.
                if (materialNo.Length == LengthOfMaterialNumberInEsb)
                {
                    NumberSap = materialNo.Remove(0, LengthOfMaterialNumberInEsb - LengthOfMaterialNumberInProduction);
                }
                else
                {
                    NumberSap = materialNo;
                }
            }
        }

        /// <summary>
        /// Dashes are inserted from the right using the part lengths of ExcelFileAdapterBase: first
        /// before the last part, then before the middle part if digits remain in front of it. Any
        /// exception is swallowed and the string built so far is returned.
        /// </summary>
        public string GetSpcNumberExcel()
        {
            if (NumberSap == null) return string.Empty;
            var materialNoShort = NumberSap.TrimStart('0');
            try
            {
                if (materialNoShort.Length > ExcelFileAdapterBase.LengthMaterialNoLastPart)
                {
                    materialNoShort = materialNoShort.Insert(materialNoShort.Length - ExcelFileAdapterBase.LengthMaterialNoLastPart, "-");
                    // The +1 accounts for the dash already inserted.
                    if (materialNoShort.Length > ExcelFileAdapterBase.LengthMaterialNoLastPart + ExcelFileAdapterBase.LengthMaterialNoMiddlePart + 1)
                    {
                        materialNoShort = materialNoShort.Insert(materialNoShort.Length - ExcelFileAdapterBase.LengthMaterialNoLastPart - ExcelFileAdapterBase.LengthMaterialNoMiddlePart - 1, "-");
                    }
                }
            }
            catch (Exception)
            {
            }
            return materialNoShort;
        }

        /// <summary>
        /// Leading zeros on both sides are ignored, so "0001234" matches "1234".
        /// </summary>
        public bool ValidateScannedMaterialNumber(string materialNumberId)
        {
            return NumberSap.TrimStart('0').Equals(materialNumberId.TrimStart('0'));
        }

        /// <summary>
        /// Only the length is checked, which must be exactly 13 characters; the characters
        /// themselves are not checked.
        /// </summary>
        public bool IsValidSapNumber()
        {
            if (string.IsNullOrEmpty(NumberSap)) return false;
            if (NumberSap.Length != LengthOfMaterialNumberInProduction) return false;
            return true;
        }

        /// <summary>
        /// Reverses the SPC form: "12-345" becomes "0000000012345".
        /// </summary>
        public static string CreateMaterialNumberFromSpcFormat(string materialNoShort)
        {
            var spcMaterial = materialNoShort.Replace("-", string.Empty);
            return spcMaterial.PadLeft(LengthOfMaterialNumberInProduction, '0');
        }

        public string GetNumberFormatted()
        {
            // Anything other than a 13-character number yields an empty string. Otherwise the
            // three parts are cut with the lengths from ExcelFileAdapterBase and joined with
            // dashes.
            if (!IsValidSapNumber())
                return string.Empty;

            var materialNo1 = NumberSap.Substring(0, ExcelFileAdapterBase.LengthMaterialNoFirstPart);
            var materialNo2 = NumberSap.Substring(ExcelFileAdapterBase.LengthMaterialNoFirstPart, ExcelFileAdapterBase.LengthMaterialNoMiddlePart);
            var materialNo3 = NumberSap.Substring(ExcelFileAdapterBase.LengthMaterialNoFirstPart + ExcelFileAdapterBase.LengthMaterialNoMiddlePart, ExcelFileAdapterBase.LengthMaterialNoLastPart);
            var materialNoFormatted = $"{materialNo1}-{materialNo2}-{materialNo3}";
            return materialNoFormatted;
        }

        /// <summary>
        /// Unlike CreateMaterialNumberFromSpcFormat, this keeps dashes; strings of 13 or more
        /// characters come back unchanged.
        /// </summary>
        public static string FillZeros(string matNo)
        {
            return matNo.PadLeft(LengthOfMaterialNumberInProduction, '0');
        }

        #region Equals
        public override string ToString()
        {
            return GetSpcNumberExcel();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MaterialNumberModel);
        }

        /// <summary>
        /// Requires the exact same runtime type, so a subclass instance never equals a base
        /// instance, even with the same number.
        /// </summary>
        public bool Equals(MaterialNumberModel other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (GetType() != other.GetType())
            {
                return false;
            }

            var otherMatNo = other.GetSpcNumberExcel();

            return otherMatNo.Equals(GetSpcNumberExcel());
        }

        public override int GetHashCode()
        {
            // This hashes the formatted short form used by Equals, so leading zeros do not matter.
            return GetSpcNumberExcel().GetHashCode();
        }

        /// <summary>
        /// Two nulls compare equal; a null and a non-null never do.
        /// </summary>
        public static bool operator ==(MaterialNumberModel lhs, MaterialNumberModel rhs)
        {
            return lhs?.Equals(rhs) ?? rhs is null;
        }

        public static bool operator !=(MaterialNumberModel lhs, MaterialNumberModel rhs)
        {
            return !(lhs == rhs);
        }
        #endregion
    }
}
