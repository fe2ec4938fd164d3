/*
 * Shared base for a test entry that holds results and derives its status from them.
 */
namespace EvraFen.QualityData.Data 
{
    using System.Collections.Generic;

    public abstract class TestDataBase : ITestData
    {
        public string Identifier { get; set; }
        public string Name { get; set; }
        public abstract List<ITestResult> TestResultsList { get; set; }
        public TestStatus Status
        {
            get
            {
                // Starts at Passed, so a test with no results reports Passed; each result's status
                // is merged through TestStatusChecker in list order.
                var resultant = TestStatus.Passed;

                foreach (var result in TestResultsList)
                {
                    resultant = TestStatusChecker.GetOverallStatusTestStatus(resultant, result.Status);
                }

                return resultant;
            }
        }

        protected TestDataBase()
        {
        }

        public override string ToString()
        {
            return $"[{Identifier}] {Name} ({TestResultsList.Count}, {Status})";
        }
    }
}
