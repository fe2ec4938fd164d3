/*
 * Adds lookups to the inherited store that find test data, and a test result within it, by exact
 * identifier match, or return null.
 */
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using System.Linq;

namespace Tool.TestCenter.Core.Protocol
{
	public class TcQualityDataStore : QualityDataStore
	{
		public ITestData GetTestDataByIdentifier(string databaseIdentifier)
		{
			return TestDataList.Count == 0
				? null
				: TestDataList.FirstOrDefault(data => data.Identifier.Equals(databaseIdentifier));
		}

		public ITestResult GetTestResultByIdentifier(string identifier, ITestData testData)
		{
			// testData must not be null; its result list is searched the same way.
			var resultList = testData.TestResultsList;
			return resultList.Count == 0
				? null
				: resultList.FirstOrDefault(result => result.Identifier.Equals(identifier));
		}
	}
}
