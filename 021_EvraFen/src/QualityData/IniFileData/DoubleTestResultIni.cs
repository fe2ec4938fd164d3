/*
 * Ties a double test result to the INI-file ids and subsection it was read from.
 */
using EvraFen.QualityData.Data;

namespace EvraFen.QualityData.IniFileData
{
    public class DoubleTestResultIni : DoubleTestResult, ITestResultIni
    {
        public int IniResultId { get; set; }
        public int IniResultSubId { get; set; }
        public string IniSubSection { get; set; }
        /// <summary>
        /// Ids 3 and 12 give "00000000030000000012", so plain text sorting follows id, then sub-id.
        /// </summary>
        public string Order => string.Format("{0:D10}{1:D10}", IniResultId, IniResultSubId);
    }
}
