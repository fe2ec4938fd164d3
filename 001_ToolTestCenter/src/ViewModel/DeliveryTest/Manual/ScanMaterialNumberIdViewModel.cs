/*
 * Works out the material number for the current workflow and stores it in the workflow
 * controller's shared DataContext before starting task evaluation. The number comes either from
 * the production task whose order matches ProductionOrderIdInfo, looked up in OnInitialize, or
 * from a scanned value. OnActivate loads the selectable list and evaluates at once when the lookup
 * found a valid number and the order is of type ProductionOrder, so no scan is needed. Otherwise
 * each new MaterialNumberScanned value is validated and, if it is valid, applied. OnResetData
 * clears the shared material fields again.
 */
using System.Collections.Generic;
using System.Linq;
using CALREFEN.UI.WPF;
using Tool.TestCenter.Core.MaterialNumber;
using Tool.TestCenter.Core.ProductionOrder;
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.Workflow;
using Tool.TestCenter.Workflow.Tasks;

namespace Tool.TestCenter.ViewModel.DeliveryTest.Manual;

[TaskName("ScanMaterialNumberId")]
public class ScanMaterialNumberIdViewModel : ContentViewModelBase
{
    #region Properties

    /// <summary>
    /// May be null until assigned; the getter hides that from bindings.
    /// </summary>
    private List<string> _listMaterialNumber;
    private string _materialNumberScanned;

    public string MaterialNumberScanned
    {
        get => _materialNumberScanned;
        set
        {
            if (_materialNumberScanned == value)
            {
                return;
            }

            _materialNumberScanned = value;
            OnPropertyChanged(nameof(MaterialNumberScanned));
            // Every distinct assignment, including the empty string written by OnClearInput, goes
            // through validation, and only values that pass IsValidSapNumber start evaluation.
            TryApplyScannedMaterialNumber(value);
        }
    }

    public List<string> ListMaterialNumber
    {
        // Never returns null, but while unset each call returns a new empty list, so items added
        // to it are lost.
        get => _listMaterialNumber ?? new List<string>();
        set
        {
            // Compares references, so a new list with the same items still raises the change
            // notification.
            if (ReferenceEquals(_listMaterialNumber, value))
            {
                return;
            }

            _listMaterialNumber = value;
            OnPropertyChanged(nameof(ListMaterialNumber));
        }
    }

    #endregion

    #region Constructor

    public ScanMaterialNumberIdViewModel()
    {
    }

    /// <summary>
    /// The cast yields null when the current task is not a TcTaskScanMaterialNumber.
    /// </summary>
    public TcTaskScanMaterialNumber GetTask() => base.GetTask() as TcTaskScanMaterialNumber;


    protected override void InitializeNavigationViewModel()
    {
        AddOnNewDeviceNavigationButton();
    }


    #endregion

    #region Overridden Base Methods

    public override void OnActivate()
    {
        ListMaterialNumber = GetTask().GetMaterialNumberList();
        var wfc = GetWorkflowController();
        var mFromSap = wfc.DataContext.MaterialNumberByProductionOrderFromSap;
        // FoundInDatabase is set to true only by SetDataContextBasedOnProductionOrderType here, so
        // the scan step is skipped only after a successful order lookup for a ProductionOrder-type
        // order.
        if (mFromSap is { FoundInDatabase: true } && wfc.DataContext.ProductionOrder?.Type == ProductionOrderModel.OrderType.ProductionOrder)
        {
            LogInfo($"{nameof(OnActivate)}, MaterialNumber={mFromSap.GetNumberFormatted()}.");

            // run directly
            StartTCTaskEvaluation();
            return;
        }

        LogInfo($"{nameof(OnActivate)}.");
    }

    protected override void OnResetData()
    {
        MaterialDescriptionCombinedText = string.Empty;
        MaterialDescriptionShortText = string.Empty;

        var wfc = GetWorkflowController();
        // After this reset, OnActivate no longer skips the scan until the lookup fills the field
        // again.
        wfc.DataContext.MaterialNumberByProductionOrderFromSap = null;
        wfc.DataContext.MaterialDescriptionCombinedText = null;
        wfc.DataContext.MaterialDescriptionShortText = null;
        SetFocusToConfiguredControl();
        OnClearInput();
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();
        SetDataContextBasedOnProductionOrderType();
    }

    private void SetDataContextBasedOnProductionOrderType()
    {
        var wfc = GetWorkflowController();
        var dc = wfc.DataContext;

        var aktAllProductionTask = TcCenterTaskBase.ProductionTaskServiceInstance;
        var listAllTestObjects = aktAllProductionTask.LoadAllProductionTasks();
        // Takes the first task whose Auftrag equals ProductionOrderIdInfo; with no match the
        // DataContext keeps whatever it held.
        var productionTask = listAllTestObjects.FirstOrDefault(pt => pt.Auftrag.Equals(ProductionOrderIdInfo));
        if (productionTask == null)
        {
            return;
        }

        var mnumber = new MaterialNumberModel(productionTask.Material);
        if (!mnumber.IsValidSapNumber())
        {
            // Clears both the local and the shared texts so that descriptions from an earlier
            // order are not shown with an invalid number.
            MaterialDescriptionCombinedText = string.Empty;
            MaterialDescriptionShortText = string.Empty;
            wfc.DataContext.MaterialNumberByProductionOrderFromSap = null;
            wfc.DataContext.MaterialDescriptionCombinedText = null;
            wfc.DataContext.MaterialDescriptionShortText = null;
            return;
        }

        MaterialDescriptionShortText = productionTask.Materialkurztext;
        // Two spaces separate the formatted number from the short text.
        MaterialDescriptionCombinedText = mnumber.GetNumberFormatted() + "  " + MaterialDescriptionShortText;
        dc.MaterialNumberByProductionOrderFromSap = mnumber;
        dc.MaterialNumberByProductionOrderFromSap.FoundInDatabase = true;
        dc.MaterialDescriptionShortText = MaterialDescriptionShortText;
        dc.MaterialDescriptionCombinedText = MaterialDescriptionCombinedText;
    }

    protected override void OnClearInput()
    {
        MaterialNumberScanned = string.Empty;
        base.OnClearInput();
    }

    #endregion

    /// <summary>
    /// Unlike the order lookup, this leaves FoundInDatabase unset and keeps the shared short text
    /// as it is, which is null after a reset. The combined text becomes the formatted number alone.
    /// </summary>
    private void TryApplyScannedMaterialNumber(string mNumber)
    {
        var m = new MaterialNumberModel(mNumber);
        if (!m.IsValidSapNumber())
        {
            return;
        }

        var wfc = GetWorkflowController();

        wfc.DataContext.MaterialNumberByProductionOrderFromSap = m;
        wfc.DataContext.MaterialDescriptionCombinedText = m.GetNumberFormatted();
        MaterialDescriptionShortText = wfc.DataContext.MaterialDescriptionShortText;
        MaterialDescriptionCombinedText = wfc.DataContext.MaterialDescriptionCombinedText;

        LogInfo($"Scanned MaterialNumber={m.GetNumberFormatted()}.");
        StartTCTaskEvaluation();
    }
}
