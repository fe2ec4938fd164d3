/*
 * Quality-data service backed by a database reached through a settable connection string.
 */
namespace EvraFen.QualityData
{
	public interface IQualityDataDatabaseService : IQualityDataService
	{
		string DatabaseConnectionString { get; set; }
	}
}
