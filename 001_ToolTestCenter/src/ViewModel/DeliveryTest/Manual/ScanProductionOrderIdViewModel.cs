/*
 * Takes a production order id from keyboard or scanner input, debounces it, validates it and, for
 * orders of type ProductionOrder, checks it against the production task list before storing it in
 * the shared DataContext and starting evaluation. Each accepted change of ScannedOrderIdRaw resets
 * the view state synchronously and then starts a background task. That task waits 200 ms and gives
 * up if newer input arrives, then continues on the UI thread. SelectAll is raised whenever the
 * input should be selected so that the next scan overwrites it. Exceptions on any path go to
 * HandleProductionDbException, which shows an error and calls OnFailed.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CALREFEN.Babel;
using CALREFEN.UI.WPF;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.MaterialNumber;
using Tool.TestCenter.Core.ProductionOrder;
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.Workflow;
using Tool.TestCenter.Workflow.Tasks;

namespace Tool.TestCenter.ViewModel.DeliveryTest.Manual
{
    [TaskName("ScanProductionOrderId")]
    public class ScanProductionOrderIdViewModel : ContentViewModelBase
    {
        #region Properties

        private bool _productionOrderIdFound;
        private bool _selectAll;
        private string _scannedOrderIdRaw;

        /// <summary>
        /// Signalled on every accepted change of ScannedOrderIdRaw, so a debounce task that is
        /// still waiting can tell that newer input arrived.
        /// </summary>
        private AutoResetEvent _keyboardCheckEvent = new AutoResetEvent(false);

        public bool ProductionOrderIdFound
        {
            get => _productionOrderIdFound;
            set
            {
                if (_productionOrderIdFound == value)
                {
                    return;
                }

                _productionOrderIdFound = value;
                OnPropertyChanged(nameof(ProductionOrderIdFound));
                if (!value)
                {
                    // The message is formatted from ProductionOrderIdInfo, so that property must
                    // be set before this flag turns false.
                    AssignErrorMessage(new LazyLocalizationString(string.Format(Localization.ScanProductionOrderId_ErrorMessage.Localize(), ProductionOrderIdInfo)), false);
                }
            }
        }

        public bool SelectAll
        {
            get => _selectAll;
            set
            {
                if (_selectAll == value)
                {
                    return;
                }

                _selectAll = value;
                OnPropertyChanged(nameof(SelectAll));
            }
        }

        public string ScannedOrderIdRaw
        {
            get => _scannedOrderIdRaw;
            set
            {
                // A null current value always passes. The comparison uses the untrimmed value
                // while the stored value is trimmed, so "123 " after "123" still counts as a
                // change.
                if (_scannedOrderIdRaw != null && _scannedOrderIdRaw.Equals(value))
                {
                    return;
                }

                _scannedOrderIdRaw = value?.Trim();
                // Wakes the task started for the previous change, which then returns without
                // applying its older value.
                _keyboardCheckEvent.Set();
                OnPropertyChanged(nameof(ScannedOrderIdRaw));
                CheckIfApplyMustBeExecutedForOrder(_scannedOrderIdRaw);
            }
        }

        #endregion

        #region Constructors

        public ScanProductionOrderIdViewModel() { }

        protected override void InitializeNavigationViewModel()
        {
            // Forward navigation is allowed on success or in developer mode, which includes an
            // order that was not found, since IsSuccess is still set then.
            AddForwardNavigationButton(null, () => IsSuccess || IsDeveloperMode);
        }


        #endregion

        #region Private Base Methods

        /// <summary>
        /// Runs on each accepted change. It resets the result, error and order info right away, and
        /// the real check runs only after input has been quiet for 200 ms.
        /// </summary>
        private void CheckIfApplyMustBeExecutedForOrder(string scannedOrderId)
        {
            SelectAll = false;
            IsSuccess = false;
            ResetErrorDisplay();
            ProductionOrderIdFound = true;
            ProductionOrderIdInfo = string.Empty;

            // Empty or null input only clears the state; no lookup is done.
            if (string.IsNullOrEmpty(scannedOrderId))
            {
                return;
            }

            try
            {
                Task.Run(() =>
                    {
                        try
                        {
                            // Clears the signal from this same change, which was set before the
                            // task started, so the wait below ends only on newer input.
                            _keyboardCheckEvent.Reset();
                            // do not execute directly.. 200 ms after last changement
                            var wasSetInTime = _keyboardCheckEvent.WaitOne(200);
                            if (wasSetInTime)
                            {
                                return;
                            }

                            ThreadingOperations.ExecuteOrBeginInvokeInAppThread(() =>
                                {
                                    try
                                    {
                                        var dc = GetWorkflowController().DataContext;
                                        var orderModel = new ProductionOrderModel(scannedOrderId);
                                        // Input longer than the maximum is selected for overwrite
                                        // and not validated further.
                                        if (orderModel.Value.Length > ProductionOrderModel.MaxOrderLength)
                                        {
                                            SelectAll = true;
                                            return;
                                        }
                                        if (!orderModel.IsValid())
                                        {
                                            // Invalid input is selected only when it is exactly
                                            // the maximum length; shorter input stays unselected
                                            // so typing can continue.
                                            SelectAll = orderModel.Value.Length == ProductionOrderModel.MaxOrderLength;
                                            return;
                                        }

                                        switch (orderModel.Type)
                                        {
                                            case ProductionOrderModel.OrderType.ProductionOrder:
                                                var aktAllProductionTask = TcCenterTaskBase.ProductionTaskServiceInstance;
                                                var listAllProductionTasks = aktAllProductionTask.LoadAllProductionTasks();
                                                // Matches on the raw scanned text, not on
                                                // orderModel.Value.
                                                var productionTask = listAllProductionTasks.FirstOrDefault(pt => pt.Auftrag.Equals(scannedOrderId));
                                                SetCursorWait();
                                                // An unknown order is still accepted: IsSuccess is
                                                // set and the order is stored, but an error is shown
                                                // and evaluation is not started, leaving the forward
                                                // button to the user.
                                                if (productionTask == null)
                                                {
                                                    IsSuccess = true;
                                                    ProductionOrderIdInfo = scannedOrderId;
                                                    dc.ProductionOrder = orderModel;
                                                    ProductionOrderIdFound = false;
                                                    LogWarn("_productionOrderIdSearch=" + scannedOrderId + " order NOT found.");
                                                    SelectAll = true;
                                                    return;
                                                }

                                                var materialNumberSap = productionTask.Material;
                                                LogInfo("ScannedOrderIdRaw=" + scannedOrderId + " MaterialNumberId=" + materialNumberSap);
                                                var mnumber = new MaterialNumberModel(materialNumberSap);
                                                // The order exists but its material number is
                                                // invalid; the order is not stored and an error is
                                                // shown.
                                                if (!mnumber.IsValidSapNumber())
                                                {
                                                    SelectAll = true;
                                                    AssignErrorMessage(new LazyLocalizationString(string.Format("ViewScanType_InvalidSapNumber{0}".Localize(), mnumber.NumberSap)), true);
                                                    return;
                                                }

                                                break;
                                            // Unknown types stop silently; other types skip the
                                            // lookup and are stored below.
                                            case ProductionOrderModel.OrderType.UnKnown:
                                                return;
                                        }

                                        dc.ProductionOrder = orderModel;
                                        ProductionOrderIdInfo = orderModel.Value;
                                        IsSuccess = true;
                                        StartTCTaskEvaluation();
                                    }
                                    catch (Exception ex)
                                    {
                                        HandleProductionDbException(ex);
                                    }
                                    finally
                                    {
                                        // Runs on every return path, including those before
                                        // SetCursorWait, so the cursor is always reset.
                                        ResetCursor();
                                    }
                                }
                            );
                        }
                        catch (Exception ex)
                        {
                            HandleProductionDbException(ex);
                        }
                    }
                );
            }
            catch (Exception ex)
            {
                HandleProductionDbException(ex);
            }
        }

        /// <summary>
        /// Called from the background task, so the work is moved to the UI thread. It shows a fixed
        /// database-connection message with the exception text, logs the exception and marks the
        /// step failed.
        /// </summary>
        private void HandleProductionDbException(Exception e)
        {
            ThreadingOperations.ExecuteOrBeginInvokeInAppThread(() =>
                {
                    Console.WriteLine(e);
                    AssignErrorMessage(new LazyLocalizationString(new LocalizableText("Aktuell keine Verbindung zu Datenbank möglich.\n{0}", e.Message)), true);
                    LogError(e);
                    ResetCursor();
                    OnFailed();
                }
            );
        }

        #endregion

        #region Overridden Base Methods

        /// <summary>
        /// When returning to this step with an order already in the DataContext, feeding it back
        /// into ScannedOrderIdRaw reruns the check, unless the property already holds the same
        /// text.
        /// </summary>
        public override void OnActivate()
        {
            SetFocusToConfiguredControl();

            var currentOrderString = GetWorkflowController().DataContext.ProductionOrder?.Value;
            if (!string.IsNullOrEmpty(currentOrderString))
            {
                ScannedOrderIdRaw = currentOrderString;
            }

            LogInfo("OnActivate ScannedOrderIdRaw=" + ScannedOrderIdRaw);
        }

        protected override void OnResetData()
        {
            ProductionOrderIdFound = true;
            ProductionOrderIdInfo = string.Empty;
            // The empty value runs CheckIfApplyMustBeExecutedForOrder, which returns after
            // clearing the state.
            ScannedOrderIdRaw = string.Empty;
            ResetErrorDisplay();
            GetWorkflowController().DataContext.ProductionOrder = null;
        }

        protected override void OnClearInput()
        {
            OnResetData();
            base.OnClearInput();
        }
        #endregion
    }
}
