/*
 * Holds the spectral meta data property names as static strings on an abstract internal class with
 * a protected constructor, so code in the assembly reads them through the type and derived classes
 * may extend it.
 */
namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Names of the spectral meta data properties. Where a property is written to an ASPECT file,
    /// its name is the file's entry name.
    /// </summary>
    internal abstract class MetaDataConstantsBase
    {
        protected MetaDataConstantsBase() // avoid instances but allow inheritance
        {
        }

        internal static string MeasParTime = "TIME";
        internal static string MeasIntegTime = "MESS_INT";
        internal static string MeasAverage = "MESS_AKK";
        internal static string MeasIntegTimeBypass = "MESS_INT_BYPASS";
        internal static string MeasAverageBypass = "MESS_AKK_BYPASS";
        internal static string MeasIntegTimeAll = "MESS_INT_ALL";
        internal static string MeasFlashNumberAll = "MESS_FLASH_ALL";
        internal static string MeasAverageAll = "MESS_AKK_ALL";
        internal static string ModuleNo = "MODULE_NR";
        internal static string ModuleNoAll = "MODULE_NR_ALL";
        internal static string SerialNo = "SERIAL_NR";
        /// <summary>
        /// Unlike the upper-case, underscore-joined values around them, these two values keep the
        /// field's own mixed-case spelling.
        /// </summary>
        internal static string ValidityInfoShort = "ValidityInfoShort";
        internal static string ValidityInfoLong = "ValidityInfoLong";
        internal static string Origin = "ORIGIN";
        /// <summary>
        /// The field names and values differ here: InfoShort is stored as TITLE and InfoLong as
        /// NOTE, so search for the value, not the field name.
        /// </summary>
        internal static string InfoShort = "TITLE";
        internal static string InfoLong = "NOTE";
        internal static string MetaDataJson = "METADATA";
        internal static string XType = "XUNITS";
        internal static string YType = "YUNITS";
        internal static string ZType = "ZUNITS";
        internal static string Path = "PATH";
        internal static string Normalization = "NORMALIZATION";
        internal static string GramsLogBlock = "GRAMS_LOG_BLOCK";
    }
}
