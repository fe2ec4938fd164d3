/*
 * Quality-data service backed by files under a base directory; it resolves a store's data folder
 * and protocol file path and holds a PDF report generator.
 */
using EvraFen.ReportGenerator;

namespace EvraFen.QualityData
{
	public interface IQualityDataFileService : IQualityDataService
	{
		string BaseDirectory { get; set; }

		PdfReportGenerator PdfReportGenerator { get; set; } 
		bool CreateBackupFromIniFileWhileSaving { get; set; }

		string GetQualityDataDirectory(IQualityDataStore qualityDataStore);

		string GetPathToProtocolFile(IQualityDataStore qualityDataStore);
	}
}
