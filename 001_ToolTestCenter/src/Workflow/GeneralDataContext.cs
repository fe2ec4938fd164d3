/*
 * Holds the per-device state the workflow shares: the spectrometer device, scanned and SAP-derived
 * identifiers, test spec profiles, certificate and label lookups, and the current test mode. The
 * test block list is loaded on first read from the test spec data provider, keyed by the SAP
 * material number. Assigning a different material number drops that list so the next read reloads
 * it. Setup and parameter values are read through the workflow controller's current test block, so
 * they depend on the controller and on TestMode at that moment. ClearData resets scanned and
 * lookup data but leaves the device, test mode, selected certificates, file names, user shortcut
 * and equipment control as they are.
 */
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common.Data;
using CALREFEN.Driver;
using CALREFEN.Driver.Spectrometer;
using EvraFen.Sap;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.ConfigData;
using Tool.TestCenter.Core.MaterialNumber;
using Tool.TestCenter.Core.ProductionOrder;
using Tool.TestCenter.Core.SerialNumber;
using Tool.TestCenter.Tests.ProtocolCheck;

namespace Tool.TestCenter.Workflow;

public class GeneralDataContext
{
    private MaterialNumberModel _materialNumberByProductionOrderFromSap;

    /// <summary>
    /// Cache behind TestBlockInfos. Null means not loaded yet and triggers a provider lookup on the
    /// next read.
    /// </summary>
    private List<TestBlockInfo> _testBlockInfos;

    public GeneralDataContext()
    {
        TestMode = TestCenterTestMode.Unknown;
        ClearData();
    }

    public void ClearData()
    {
        TestSpecProfiles = new List<TestSpecProfile>();
        _testBlockInfos = null;
        CertificateStore = new Dictionary<string, string>();
        BezeichnerStore = new Dictionary<string, string>();
        // Set through the property, which also discards the test block cache whenever the new
        // model compares unequal to the old one.
        MaterialNumberByProductionOrderFromSap = new MaterialNumberModel(string.Empty);
        ProductionOrder = new ProductionOrderModel(string.Empty);
        SerialNumber = new SerialNumberModel(string.Empty);
        MatrixCodeIdTypePlate = string.Empty;
        BarCode1DPackageLabel = string.Empty;
        MaterialDescriptionShortText = string.Empty;
        MaterialDescriptionCombinedText = string.Empty;
        TestSpecProfile = null;
        LeadMatNo = null;
    }

    public ISpectrometerDevice SpectrometerDevice { get; set; }

    public MaterialNumberModel MaterialNumberByProductionOrderFromSap
    {
        get => _materialNumberByProductionOrderFromSap;
        set
        {
            // Uses MaterialNumberModel's != comparison. An unequal value also discards a list that
            // was set directly through TestBlockInfos.
            if (_materialNumberByProductionOrderFromSap != value)
            {
                // New Material Number requires re-reading of Test Block Infos
                _testBlockInfos = null;
            }

            _materialNumberByProductionOrderFromSap = value;
        }
    }

    public SerialNumberModel SerialNumber { get; set; }

    public string MaterialDescriptionCombinedText { get; set; }

    public ProductionOrderModel ProductionOrder { get; set; }

    public string BarCode1DPackageLabel { get; set; }
    public string MatrixCodeIdTypePlate { get; set; }
    public string MaterialDescriptionShortText { get; set; }

    /// <summary>
    /// A List of All Available profiles read out from the database
    /// Could be useful in case the filed service engineer want to switch to a different profile
    /// </summary>
    public List<TestSpecProfile> TestSpecProfiles { get; set; }

    /// <summary>
    /// The found profile in the database for the given material number
    /// </summary>
    public TestSpecProfile TestSpecProfile { get; set; }

    /// <summary>
    /// The name of the profile currently active in the device (if successfully uploaded)
    /// </summary>
    public string ActiveDeviceProfile => TestSpecProfile?.Name;

    /// <summary>
    /// The filtered list of relevant testblocks depending on the profile (of the device)
    /// </summary>
    public List<TestBlockInfo> TestBlockInfos
    {
        get
        {
            // A cached list is returned as it is, even when empty. A null model or empty SAP
            // number returns null without caching, and a null result from the provider is not
            // cached either, so the lookup runs again on later reads.
            if (_testBlockInfos is not null)
            {
                return _testBlockInfos;
            }

            if (MaterialNumberByProductionOrderFromSap == null)
            {
                return null;
            }

            if (string.IsNullOrEmpty(MaterialNumberByProductionOrderFromSap.NumberSap))
            {
                return null;
            }

            var testSpecDataAccess = TestCenterTestManager.Instance.GetTestSpecDataProvider();
            _testBlockInfos = testSpecDataAccess.GetTestBlockInfosByMaterialNo(MaterialNumberByProductionOrderFromSap);
            return _testBlockInfos;
        }
        set => _testBlockInfos = value;
    }
    public NamedByteData SelectedWhiteCertificate { get; set; }

    public NamedByteData SelectedPhotometricVerificationStandard { get; set; }

    private Dictionary<string, string> CertificateStore { get; set; }

    private Dictionary<string, string> BezeichnerStore { get; set; }

    public string FileNameWhiteCertificate { get; set; }
    public string FileNamePhotometricVerificationStandard { get; set; }

    public string UserShortCut { get; set; }

    public bool IsProfiledDevice => SpectrometerDevice is ProfiledDevice;

    public TestCenterTestMode TestMode { get; set; }

    public MaterialNumberModel LeadMatNo { get; set; }

    public IEquipmentControl EquipmentControl { get; set; }

    /// <summary>
    /// With include true, keeps blocks whose comma-separated TestMode lists the given mode. With
    /// include false, drops only blocks whose single listed mode is the given one. Example for SAT:
    /// "SAT" is kept or dropped, "SRV" is dropped or kept, and "SAT, SRV" is kept either way.
    /// Unknown returns the input list itself, or an empty list if the input is null.
    /// </summary>
    public static List<TestBlockInfo> GetTestBlocksFilteredByTestMode(List<TestBlockInfo> listInfos, TestCenterTestMode testMode, bool include)
    {
        // All list elements are returned if TestCenterTestMode.Unknown as parameter is given
        if (testMode == TestCenterTestMode.Unknown)
        {
            return listInfos ?? new List<TestBlockInfo>();
        }

        var filteredList = new List<TestBlockInfo>();

        if (listInfos is null)
        {
            return filteredList;
        }

        var modeString = testMode.ToString();
        foreach (var listInfo in listInfos)
        {
            // Entries are trimmed and deduplicated, so "SAT, SAT" counts as one mode. Matching
            // against the enum name is ordinal and case-sensitive.
            var modeList = listInfo.TestMode.Split(',').Select(x => x.Trim()).Distinct().ToList();
            var valueIsInList = false;
            var hasMultipleModes = modeList.Count > 1;

            foreach (var mode in modeList)
            {
                var modeMatched = mode.Equals(modeString);
                // include: modeMatched true when only one mode exists --> include
                // exclude: modeMatched false when only one mode exists --> exclude
                // exclude: multiple modes exist --> include
                if (include && modeMatched
                    || !include && (!modeMatched || hasMultipleModes))
                {
                    // found --> break to add mode
                    valueIsInList = true;
                    break;
                }
            }

            if (valueIsInList)
            {
                // Only include elements that fit the given mode description
                filteredList.Add(listInfo);
            }
        }

        return filteredList;
    }

    /// <summary>
    /// Reads the lazily loaded TestBlockInfos, so this call can trigger the provider lookup.
    /// </summary>
    public List<TestBlockInfo> GetTestBlocksFilteredByTestMode()
    {
        return GetTestBlocksFilteredByTestMode(TestBlockInfos, TestMode, true);
    }

    /// <summary>
    /// Goes through the active workflow controller. The field service controller may change
    /// TestMode during this call as it tries SRV and then SAT.
    /// </summary>
    public TestBlockInfo GetCurrentTestBlock()
    {
        return TestCenterTestManager.Instance.GetWorkflowController().GetCurrentTestBlock();
    }

    public string GetSetupValueAsString(string key)
    {
        // The setup and parameter getters return null when there is no current test block.
        return GetCurrentTestBlock()?.GetSetupValueAsString(key);
    }

    public int? GetSetupValueAsInteger(string key)
    {
        return GetCurrentTestBlock()?.GetSetupValueAsInteger(key);
    }

    public string GetParameterValueAsString(string key)
    {
        return GetCurrentTestBlock()?.GetParameterValueAsString(key);
    }

    public int? GetParameterValueAsInteger(string key)
    {
        return GetCurrentTestBlock()?.GetParameterValueAsInteger(key);
    }

    /// <summary>
    /// Replaces any existing entry, so the last file added for an identifier wins.
    /// </summary>
    public void AddCertificateSDatInfo(string identifier, string sDatFile)
    {
        if (CertificateStore.ContainsKey(identifier))
        {
            CertificateStore.Remove(identifier);
        }

        CertificateStore.Add(identifier, sDatFile);
    }

    /// <summary>
    /// Parameter identifier is the 'name' property from the white_certificate element
    /// </summary>
    /// <param name="identifier"></param>
    /// <returns></returns>
    public string GetCertificateByIdentifier(string identifier)
    {
        // Null or empty identifiers return null before the dictionary is checked.
        // GetBezeichnerByIdentifier has no such guard, and a null key there throws from the
        // dictionary.
        if (string.IsNullOrEmpty(identifier))
        {
            return null;
        }

        if (!CertificateStore.ContainsKey(identifier))
        {
            return null;
        }

        return CertificateStore[identifier];
    }

    /// <summary>
    /// Same replace-on-duplicate rule as the certificate store, applied to the separate Bezeichner
    /// store.
    /// </summary>
    public void AddBezeichner(string identifier, string sDatFile)
    {
        if (BezeichnerStore.ContainsKey(identifier))
        {
            BezeichnerStore.Remove(identifier);
        }

        BezeichnerStore.Add(identifier, sDatFile);
    }

    public string GetBezeichnerByIdentifier(string identifier)
    {
        if (!BezeichnerStore.ContainsKey(identifier))
        {
            return null;
        }

        return BezeichnerStore[identifier];
    }
}
