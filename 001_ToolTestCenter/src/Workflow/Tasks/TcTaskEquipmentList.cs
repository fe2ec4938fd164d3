/*
 * Gives access to the equipment step of a test block. Initialize stores the block and a
 * certificate folder path, then loads the block's equipment configuration from the test spec
 * provider. Callers then look equipment up in the production database, compare manufacturer
 * numbers, search certificate files in the stored folder, record identifiers in the data context,
 * and copy the chosen equipment into the quality data store. ExecuteOperations does no work apart
 * from a log line in DEL mode. Initialize must run before TryGetSDatFiles, because the certificate
 * search uses the stored path.
 */
using System.Linq;
using EvraFen.QualityData;
using EvraFen.QualityData.Data;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.Certificate;
using Tool.TestCenter.Core.ConfigData.Attributes;
using Tool.TestCenter.Core.MaterialNumber;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.ViewModel.Production;

namespace Tool.TestCenter.Workflow.Tasks
{
    [TaskName("EquipmentList")]
    public class TcTaskEquipmentList : TcCenterTaskBase
    {
        private TestBlockInfo _testBlockInfo;
        private string _pathToSDatFiles;


        public TcTaskEquipmentList()
        {
            // EquipmentList stays null until Initialize has run.
            EquipmentList = null;
        }

        public List<TestSpecEquipmentConfigData> EquipmentList { get; private set; }


        public void Initialize(TestBlockInfo testBlockInfo, string pathToSDatFiles)
        {
            _testBlockInfo = testBlockInfo;
            _pathToSDatFiles = pathToSDatFiles;

            var testSpecDataProvider = TestCenterTestManager.Instance.GetTestSpecDataProvider();
            // The lookup is by the full test block id, and its result replaces any earlier list.
            EquipmentList = testSpecDataProvider.GetEquipmentListByTestBlockFullId(_testBlockInfo.TestBlockIdFull);
        }


        public override TcTaskResult ExecuteOperations()
        {
            // DEL mode is only logged, and every mode returns Continue.
            if (DataContext.TestMode == TestCenterTestMode.DEL)
            {
                LogInfo($"{DataContext.TestMode} will be ignored");
            }

            return TcTaskResult.Continue;
        }


        public bool TryGetEquipmentFromSpcInfoDatabaseView(string equipmentId, out List<Core.ProductionDatabase.Data.Production.EquipmentData> equipmentData)
        {
            equipmentData = ProductionTaskServiceInstance.LoadEquipmentById(equipmentId);
            // A null list and an empty list both give false, so true means at least one record was
            // found.
            return ((equipmentData != null) && (equipmentData.Count > 0));
        }



       public bool IsEquipmentNumberAvailable(string testSpecDataManufacturerNumber, string equipmentDataManufacturerNumber)
        {
            var materialNumberModel_DB = new MaterialNumberModel(equipmentDataManufacturerNumber);
            // Only the test spec number goes through FillZeros. The database number is taken as it
            // is before the two models are compared.
            var materialNumberModel_TestSpec = new MaterialNumberModel(MaterialNumberModel.FillZeros(testSpecDataManufacturerNumber));
            return materialNumberModel_DB == materialNumberModel_TestSpec;
        }


        public List<string> TryGetSDatFiles(string itemEquipmentId, string subType, string manufacturerNumber, out string errMsg)
        {
            var certificateManager = new CertificateManager(_pathToSDatFiles);
            var materialNumber = new MaterialNumberModel(itemEquipmentId);
            var manufacturerNumberTestSpec = new MaterialNumberModel(manufacturerNumber);
            var result = certificateManager.FindSDat(materialNumber, subType, manufacturerNumberTestSpec, out var filenames);
            errMsg = result.Message;
            // An error result throws with its message. Otherwise errMsg still receives the result
            // message and the found file names are returned.
            if (result.IsError)
            {
                throw new Exception(result.Message);
            }

            return filenames;
        }


        public void MemoSDatFileInDataContext(string identifier, string sDatFile)
        {
            DataContext.AddCertificateSDatInfo(identifier, sDatFile);
        }


        public void BezeichnerInDataContext(string identifier, string bezeichner)
        {
            DataContext.AddBezeichner(identifier, bezeichner);
        }


        public void SaveTestEquipmentInQDS(EquipmentDetailsListViewModel equipmentDetailsList)
        {
            var testEquipmentList = equipmentDetailsList.Items
                .Select(blubb => blubb.TestEquipment)
                .ToList();

            // Nothing is stored when there is no quality data store. Otherwise the store's
            // equipment list is replaced by a new list, not merged.
            var qualityDataStore = TcQualityDataStore;
            if (qualityDataStore != null)
            {
                qualityDataStore.EquipmentsList = new List<ITestEquipment>(testEquipmentList);
            }
        }
    }
}
