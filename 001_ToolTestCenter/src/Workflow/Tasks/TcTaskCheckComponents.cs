/*
 * Builds the spec component list for the current test block, minus the main component and the lead
 * material number, and adds those components to the quality data store. Initialize must supply the
 * test block before ExecuteOperations runs. Components are matched in the store by non-empty
 * identifier. SaveSerialNumberOfComponent later writes a scanned serial to a component that is
 * present in both the spec list and the store.
 */
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.ConfigData;
using Tool.TestCenter.Core.MaterialNumber;
using Tool.TestCenter.Core.Protocol;
using Tool.TestCenter.Tests.ProtocolCheck;

namespace Tool.TestCenter.Workflow.Tasks
{
    [TaskName("CheckComponents")]
    public class TcTaskCheckComponents : TcCenterTaskBase
    {
        TestBlockInfo _testBlockInfo = null;
        MaterialNumberModel _materialNumberMainComponent = null;
        public TcTaskCheckComponents()
        {
            ComponentsList = new List<TestSpecComponentConfigData>();
        }

        public override TcTaskResult ExecuteOperations()
        {
            // DEL mode returns Continue without touching the list or the store.
            if (DataContext.TestMode == TestCenterTestMode.DEL)
            {
                LogInfo($"{DataContext.TestMode} will be ignored");
                return TcTaskResult.Continue;
            }

            if (_testBlockInfo == null)
            {
                throw new System.Exception("Necessary test block info is missing");
            }

            var specDataProvider = TestCenterTestManager.Instance.GetTestSpecDataProvider();
            // Replaces the list built in the constructor with the provider's list for this block.
            ComponentsList = specDataProvider.GetComponentsConfigDataListByTestBlockFullId(_testBlockInfo.TestBlockIdFull);

            //The maint component are tested separately in the protocol.
            var match = ComponentsList.Find(x => _materialNumberMainComponent == x.MaterialNumber);
            // Find returns the first component whose material number equals the main one by ==;
            // only that single entry is removed.
            if (match != null)
                ComponentsList.Remove(match);

            if (!string.IsNullOrEmpty(_testBlockInfo.LeadMatNo))
            {
                // FillZeros is applied before the lead number is wrapped; again only the first
                // match is removed.
                var leadMatNo = new MaterialNumberModel(MaterialNumberModel.FillZeros(_testBlockInfo.LeadMatNo));
                match = ComponentsList.Find(x => leadMatNo == x.MaterialNumber);
                if (match != null)
                    ComponentsList.Remove(match);
            }

            // Runs after both removals, so the removed components are not added to the store here.
            TryUpdateQualityDataStoreBySpecData();

            return TcTaskResult.Continue;
        }
        public void Initialize(TestBlockInfo testBlockInfo, MaterialNumberModel materialNumberMainComponent)
        {
            _testBlockInfo = testBlockInfo;
            _materialNumberMainComponent = materialNumberMainComponent;
        }
        
        public List<TestSpecComponentConfigData> ComponentsList { get; private set; }

        #region TcQualityDataStore

        /// <summary>
        /// Attempts to update the <see cref="TcQualityDataStore"/> with the content from the spec data.
        /// If there is no spec data or trace service available nothing is done.
        /// </summary>
        public void TryUpdateQualityDataStoreBySpecData()
        {
            var qualityDataStore = TcQualityDataStore;
            if (qualityDataStore != null)
            {
                // Tracks additions so that the store is saved only when a component was added.
                bool hasChanged = false;
                foreach (var componentConfigData in ComponentsList)
                {
                    // The name uses the invariant localization, and the material number uses its
                    // formatted form.
                    var testComponent = new EvraFen.QualityData.Data.TestComponent()
                    {
                        Name = componentConfigData.Name.LocalizeInvariant(),
                        Identifier = componentConfigData.Identifier,
                        MaterialNumber = componentConfigData.FormattedMaterialNumber,
                    };

                    // Skips any component whose identifier already appears in the store.
                    if (!IsComponentAlreadyInQualityDataStore(testComponent))
                    {
                        qualityDataStore.ComponentsList.Add(testComponent);
                        hasChanged = true;
                    }
                }

                if (hasChanged && SaveQualityDataStore(qualityDataStore))
                {
                    LogInfo($"TryUpdateQualityDataStoreBySpecData saved.");
                }
            }
        }

        /// <summary>
        /// Checks whether a component is already in the <see cref="TcQualityDataStore"/>.
        /// This is done by comparing the identifiers.
        /// </summary>
        /// <param name="cProtocolEntry"></param>
        /// <returns></returns>
        private bool IsComponentAlreadyInQualityDataStore(EvraFen.QualityData.ITestComponent cProtocolEntry)
        {
            var qualityDataStore = TcQualityDataStore;

            if (qualityDataStore == null)
            {
                return false;
            }

            foreach (var component in qualityDataStore.ComponentsList)
            {
                // Store entries with a null or empty identifier never match; string Equals
                // compares ordinally and case-sensitively.
                if (!string.IsNullOrEmpty(component.Identifier) && component.Identifier.Equals(cProtocolEntry.Identifier))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Saves the specified serial number to the scanned component with the specified identifier.
        /// </summary>
        /// <param name="identifier"></param>
        /// <param name="serialNumber"></param>
        public void SaveSerialNumberOfComponent(string identifier, string serialNumber)
        {
            // The identifier must first exist in the spec list for this block; this is checked
            // before the store is consulted.
            if(!ComponentsList.Any(component => !string.IsNullOrEmpty(component.Identifier) && component.Identifier.Equals(identifier)))
            {
                //It's not necessary to do anything if no test component with the wanted identifier is found in spec data.
                LogError("SaveSerialNumberOfComponent: TestSpecComponentConfigData not found (lookup identifier=" + identifier + ")");
                return;
            }

            var qualityDataStore = TcQualityDataStore;
            if (qualityDataStore == null)
            {
                // Without a store there is nothing to save, and no error is logged.
                return;
            }

            var scannedComponent = qualityDataStore.ComponentsList.FirstOrDefault(component => !string.IsNullOrEmpty(component.Identifier) && component.Identifier.Equals(identifier));
            if (scannedComponent == null)
            {
                //It's not necessary to do anything if no matching component is found in the data store.
                LogError("SaveSerialNumberOfComponent: TestComponent not found in TcQualityDataStore (lookup identifier=" + identifier + ")");
                return;
            }

            // Overwrites any serial number already on the component, then saves.
            scannedComponent.SerialNumber = serialNumber;
            if (SaveQualityDataStore(qualityDataStore))
            {
               LogInfo("Scanned serial number saved in TcQualityDataStore.");
            }
        }
        #endregion
    }
}
