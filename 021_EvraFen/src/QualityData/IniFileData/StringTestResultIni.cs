/*
 * Text result with INI ids; Order pads both ids to ten digits, e.g. 3 and 12 give
 * "00000000030000000012".
 */
namespace EvraFen.QualityData.IniFileData
{
    public class StringTestResultIni : Data.StringTestResult, ITestResultIni
    {
        public int IniResultId { get; set; }
        public int IniResultSubId { get; set; }
        public string IniSubSection { get; set; }
        public string Order => $"{IniResultId:D10}{IniResultSubId:D10}";
    }
}
