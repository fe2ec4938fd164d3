/*
 * Concrete test entry whose result list starts empty, ready for adding; its status comes from
 * TestDataBase.
 */
namespace EvraFen.QualityData.Data 
{
    using System.Collections.Generic;

    public class TestData : TestDataBase
    {
        public override List<ITestResult> TestResultsList { get; set; } = new List<ITestResult>();


        public TestData()
            : this(null, null)
        {
        }

        public TestData(string identifier, string name)
        {
            Identifier = identifier;
            Name = name;
        }
    }
}
