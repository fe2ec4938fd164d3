/*
 * Defines the protocol entry for a final "Protocol Check". TryGetProtocolInitialTestData builds a
 * test data record holding one string result whose nominal value is "OK".
 * TryUpdateProtocolForPdfAndIni later finds that result in the quality data store by the same
 * identifiers, sets it to "OK" or "Failed", and saves the store.
 */
using CALREFEN.Common;
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using Tool.TestCenter.Core.Protocol;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.Workflow.DeliveryTest;

namespace Tool.TestCenter.Workflow.Tasks;

[TaskName("ProtocolCheck")]
public class TcTaskProtocolCheck : TcTaskDelivery
{
    #region Private fields
    
    private readonly string _testDataIdentifier;
    private readonly string _testResultIdentifier;

    #endregion

    #region Construtor
    
    public TcTaskProtocolCheck()
    {
        _testResultIdentifier = "TC-DEL.01";
        // The test data identifier is derived from the result identifier, so "TC-DEL.01" gives
        // "TC-DEL.01_name".
        _testDataIdentifier = $"{_testResultIdentifier}_name";
    }
    
    #endregion
    
    #region Override methods

    public override ITestData TryGetProtocolInitialTestData(TestBlockInfo testBlock)
    {
        var testData = new TestData();
        testData.Name = "Protocol Check";
        testData.Identifier = _testDataIdentifier;

        var resultFinalTestPassed = new StringTestResult();
        resultFinalTestPassed.Identifier = _testResultIdentifier;
        resultFinalTestPassed.Name = "Final test passed";
        resultFinalTestPassed.Nominal = "OK";
        // The check passes only when the stored value equals the nominal "OK".
        resultFinalTestPassed.ComparisonOperator = ComparisonOperator.IsEqualTo;
        testData.TestResultsList.Add(resultFinalTestPassed);

        return testData;
    }

    public void TryUpdateProtocolForPdfAndIni(bool isSuccess)
    {
        var tcQualityDataStore = TcQualityDataStore;
        if (tcQualityDataStore == null)
        {
            return;
        }

        var testData = tcQualityDataStore.GetTestDataByIdentifier(_testDataIdentifier);
        // If the result is missing or is not a StringTestResult, nothing is changed and nothing is
        // saved. A missing store also returns silently.
        if (tcQualityDataStore.GetTestResultByIdentifier(_testResultIdentifier, testData) is StringTestResult result)
        {
            result.Value = isSuccess ? "OK" : "Failed";

            if (SaveQualityDataStore(tcQualityDataStore))
            {
                LogInfo($"{_testResultIdentifier} - TcQualityDataStore updated success={isSuccess}");
            }
        }
    }

    #endregion
}
