/*
 * Test result extended by its INI-file result id, sub-id, subsection and order.
 */
using EvraFen.QualityData;


namespace EvraFen.QualityData.IniFileData
{
	public interface ITestResultIni : ITestResult
	{
		int IniResultId { get; set; }

		int IniResultSubId { get; set; }

		string IniSubSection { get; set; }

		string Order { get; }
	}
}
