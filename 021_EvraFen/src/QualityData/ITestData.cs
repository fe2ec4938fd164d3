/*
 * One test with an identifier, a name, a status and its list of results.
 */
using System.Collections.Generic;


namespace EvraFen.QualityData
{
	public interface ITestData
	{
		string Identifier { get; }

		string Name { get; }

		TestStatus Status { get; }

		List<ITestResult> TestResultsList { get; }
	}
}
