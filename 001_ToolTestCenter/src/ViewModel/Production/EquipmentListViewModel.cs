/*
 * Checks the test equipment a test block requires against equipment numbers that are scanned or
 * preloaded, and marks the required items as checked. On activation the task loads the required
 * equipment for the current block; each item is enriched with material data from the production
 * service and the list is saved. If no equipment is required, evaluation starts at once. Every
 * change to EquipmentNumberScanned that passes validation starts a background lookup in the
 * database view. Under _scanLock, that lookup matches the result to unchecked items, records it in
 * the data context and saves again; once all items are checked, IsSuccess becomes true and
 * evaluation starts. The scanned field clears itself two seconds after each lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tool.TestCenter.Core.ConfigData.Attributes;
using Tool.TestCenter.Core.Equipment;
using Tool.TestCenter.Core.MaterialNumber;
using Tool.TestCenter.Core.MouseControl;
using Tool.TestCenter.Core.ProductionDatabase.Data.Production;
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.Workflow.Tasks;
using CALREFEN.Babel;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF;
using EvraFen.QualityData.Data;
using Tool.TestCenter.Core;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.Workflow;
using CALREFEN.IO.INI;
using System.IO;
using Microsoft.IdentityModel.Tokens;

namespace Tool.TestCenter.ViewModel.Production
{
    [TaskName("EquipmentList")]
    public class EquipmentListViewModel : ContentViewModelBase
    {
        /// <summary>
        /// Text of the selected or most recently looked-up database row; it is set from the
        /// selection handler and from the background lookup.
        /// </summary>
        private string _dataBaseRowInfo;
        private string _equipmentNumberScanned;
        /// <summary>
        /// Serializes lookups started by rapid successive scans, since each lookup runs on its own
        /// Task.
        /// </summary>
        private readonly object _scanLock = new object();
        /// <summary>
        /// SPC equipment numbers that have already been matched; a number in this list is ignored
        /// by SetEquipmentCheckedOrNot, so scanning it again checks nothing more. Cleared on reset.
        /// </summary>
        private List<string> _listScannedNumbers = new List<string>();

        public EquipmentListViewModel()
        {
            EquipmentList = new EquipmentDetailsListViewModel();
            EquipmentList.SelectedItemChanged += EquipmentListOnSelectedItemChanged;
        }

        private void EquipmentListOnSelectedItemChanged(object sender, EventArgs e)
        {
            // Only selected items show a border; if several are selected, the row info of the last
            // one in list order is shown.
            foreach (var element in EquipmentList.Items)
            {
                element.IsBorderVisible = element.IsSelected;
                if (element.IsSelected)
                {
                    // Falls back to an empty string while the item has no database data, that is,
                    // before a scan has matched it.
                    DataBaseRowInfo = element.EquipmentData?.ToString() ?? string.Empty;
                }
            }
        }
        /// <summary />
        protected override void OnInitialize()
        {
            SetFocusToConfiguredControl();
            base.OnInitialize();
        }

        /// <summary />
        protected override void OnResetData()
        {
            // Only the used numbers are cleared; the items are replaced only when the next
            // OnActivate loads a non-empty equipment list.
            _listScannedNumbers.Clear();
        }

        /// <summary />
        public override void OnActivate()
        {
            DataBaseRowInfo = string.Empty;
            TryGetEquipmentList();

            // With the INI option, preset numbers are fed through EquipmentNumberScanned as if
            // they had been scanned, and each one starts its own lookup.
            if (TestCenterTestManager.Instance.UseEquipmentIni)
            {
                string specTestBlockId = this.GetWorkflowController().GetCurrentTestBlock()?.SpecName ?? "";
                this.LogInfo($"Equipment for '{specTestBlockId}'");
                string iniFilePath = Path.Combine(TestCenterTestManager.Instance.GetConfigDirLocal(), "Equipment.ini");
                if (File.Exists(iniFilePath))
                {
                    var iniFileParser = new FileIniDataParser();
                    IniData iniData = iniFileParser.LoadFile(iniFilePath);
                    // The section name is the spec name of the current block, or an empty name
                    // when there is no current block.
                    KeyDataCollection iniEquipment = iniData[specTestBlockId];
                    if (iniEquipment?.Count > 0)
                    {
                        // Reads the keys "0", "1", … in order and stops at the first missing or
                        // empty value, or after key "19", so at most 20 numbers are applied; e.g.
                        // with keys 0, 1 and 3 only the first two are applied.
                        int idx = 0;
                        do
                        {
                            string key = $"{idx++}";
                            if (!iniEquipment.ContainsKey(key))
                            {
                                break;
                            }
                            string equipmentNumber = iniEquipment[key];
                            if(string.IsNullOrEmpty(equipmentNumber))
                            {
                                break;
                            }
                            // Each assignment goes through the setter and can start a lookup; a
                            // value equal to the current one is skipped by the setter's equality
                            // check.
                            EquipmentNumberScanned = equipmentNumber.Trim();
                        }
                        while (idx < 20);
                    }
                }
            }
        }

        private void TryGetEquipmentList()
        {
            MouseControl.SetCursorWait();
            TcTaskEquipmentList equipmentListTask = GetTask();
            var workflowController = GetWorkflowController();
            TestBlockInfo testBlockInfo = workflowController.GetCurrentTestBlock();
            // The task gets the data context before Initialize, and its EquipmentList is read
            // right after Initialize.
            equipmentListTask.InitializeDataContext(workflowController.DataContext);

            string localConfigPath = TestCenterTestManager.Instance.GetConfigDirLocal();
            equipmentListTask.Initialize(testBlockInfo, localConfigPath);
            UpdateEquipmentList(equipmentListTask.EquipmentList);
            MouseControl.ResetCursor();
        }

        private void UpdateEquipmentList(List<TestSpecEquipmentConfigData> equipmentList)
        {
            // When no equipment is required, evaluation starts immediately and the current items
            // are left unchanged.
            if (equipmentList.Count == 0)
            {
                StartTCTaskEvaluation();
                return;
            }

            List<EquipmentDetailsListItemViewModel> equipmentItems = new List<EquipmentDetailsListItemViewModel>();
            foreach ( var item in equipmentList)
            {
                var equipmentItem = new EquipmentDetailsListItemViewModel()
                {
                    Name = item.Name.Localize(),
                    Identifier = item.Identifier,
                    Certificate = item.Certificate,
                    TestEquipment = new TestEquipment()
                } ;

                // The ID is zero-padded before parsing; a valid SAP number is shown in its SPC
                // form, otherwise the raw ID is kept. The formatted number is used for the
                // material lookup in both cases.
                var materialNumber = new MaterialNumberModel(MaterialNumberModel.FillZeros(item.EquipmentId));
                equipmentItem.EquipmentId = materialNumber.IsValidSapNumber() ? materialNumber.GetSpcNumberExcel() : item.EquipmentId;
                var materialNumberFormatted = materialNumber.GetNumberFormatted();

                List<MaterialData> resultMaterialData = TcCenterTaskBase.ProductionTaskServiceInstance.LoadMaterialDataById(materialNumberFormatted);
                // Only the short text of the first matching material is used; with no match,
                // DataBaseInfo keeps its default.
                if (resultMaterialData?.Count > 0)
                {
                    equipmentItem.DataBaseInfo = resultMaterialData[0].Materialkurztext;
                }
                // TestEquipment mirrors the displayed values so it can be saved to QDS; its ident
                // number is filled only after a scan matches the item.
                equipmentItem.TestEquipment.Identifier = equipmentItem.Identifier;
                equipmentItem.TestEquipment.EquipmentName = equipmentItem.DataBaseInfo;
                equipmentItem.TestEquipment.EquipmentTypeNumber = equipmentItem.EquipmentId;
                equipmentItems.Add(equipmentItem);
            }
            EquipmentList.Items = new UIObservableCollection<EquipmentDetailsListItemViewModel>(equipmentItems);

            // Saved right after loading, so unchecked items are stored too; each successful scan
            // saves the list again.
            GetTask().SaveTestEquipmentInQDS(EquipmentList);
            OnPropertyChanged(nameof(EquipmentList));
        }

        /// <summary>
        /// Form of <see cref="HandleException"/>
        /// </summary>
        /// <param name="ex"></param>
        private void HandleOperationException(Exception ex)
        {
            // Marshals to the UI thread because it is called from the background lookup task.
            ThreadingOperations.ExecuteOrBeginInvokeInAppThread(
                delegate
                {
                    AssignErrorMessage(ex.Message.ToLocalizableText(), true);
                    MouseControl.ResetCursor();
                }
            );
        }

        /// <summary/>
        public new TcTaskEquipmentList GetTask()
        {
            return base.GetTask() as TcTaskEquipmentList;
        }

        /// <summary/>
        public EquipmentDetailsListViewModel EquipmentList { get; set; }


        /// <summary>
        /// Gets or sets the data base row info
        /// </summary>
        public string DataBaseRowInfo
        {
            get => _dataBaseRowInfo;
            set
            {
                // Equals on two strings compares their values, so assigning the same text raises
                // no change notification.
                if (Equals(_dataBaseRowInfo, value))
                {
                    return;
                }

                _dataBaseRowInfo = value;
                OnPropertyChanged(nameof(DataBaseRowInfo));
            }
        }

        /// <summary />
        public string EquipmentNumberScanned
        {
            get => _equipmentNumberScanned;
            set
            {
                if (Equals(_equipmentNumberScanned, value))
                {
                    return;
                }
                _equipmentNumberScanned = value;
                OnPropertyChanged(nameof(EquipmentNumberScanned));

                // A notification is raised for every change, including the delayed reset to empty,
                // but a lookup starts only for values that EquipmentIdModel accepts.
                EquipmentIdModel equipmentIdModelCheck = new EquipmentIdModel(_equipmentNumberScanned);
                if (equipmentIdModelCheck.IsValid())
                {
                    CheckIEquipmentNumberCanBeApplied(_equipmentNumberScanned);
                }
            }
        }

        /// <summary />
        private void CheckIEquipmentNumberCanBeApplied(string equipmentNumber)
        {
            DataBaseRowInfo = string.Empty;
            try
            {
                // The lookup runs as a fire-and-forget task, so the setter returns at once; the
                // outer catch only covers starting the task, and failures inside it go to the
                // inner catch blocks.
                Task.Run(() =>
                {
                    try
                    {
                        ResetErrorDisplay();
                        // Locks on a dedicated object so concurrent lookups run one after another.
                        lock (_scanLock)
                        {
                            MouseControl.SetCursorWait();
                            // On success only the first row of the view result is used.
                            if (GetTask().TryGetEquipmentFromSpcInfoDatabaseView(equipmentNumber,
                                out List<EquipmentData> equipmentDataFromDatabaseViewList))
                            {
                                EquipmentData equipmentDataFromDatabaseView = equipmentDataFromDatabaseViewList[0];
                                DataBaseRowInfo = equipmentDataFromDatabaseView.ToString();
                                SetEquipmentCheckedOrNot(equipmentDataFromDatabaseView);
                                GetTask().SaveTestEquipmentInQDS(EquipmentList);

                                if (EquipmentList?.Items != null)
                                {
                                    // IsSuccess is recomputed after every successful lookup from
                                    // the SuccessfullyChecked flags of all items.
                                    IsSuccess = EquipmentList.Items.All(x => x.SuccessfullyChecked);
                                    if (IsSuccess)
                                    {
                                        // The matched numbers are logged only when at least one
                                        // has been recorded since the last reset.
                                        if (_listScannedNumbers?.Count > 0)
                                        {
                                            string specTestBlockId = this.GetWorkflowController().GetCurrentTestBlock()?.SpecName ?? "";
                                            this.LogInfo($"Equipment for '{specTestBlockId}': {string.Join(" / ", _listScannedNumbers)}");
                                        }
                                        StartTCTaskEvaluation();
                                    }
                                }
                            }
                            else
                            {
                                // A number that is not found is reported without throwing, so the
                                // finally block still resets the cursor and clears the field.
                                AssignErrorMessage(string.Format("Kein Equipment für {0} gefunden", equipmentNumber).ToLocalizableText(), true);
                            }
                        }
                    }
                    catch (TcTaskOperationException ex)
                    {
                        // Both catch blocks end in HandleOperationException; operation exceptions
                        // are logged as error objects, while all others are logged as warnings
                        // with their message only.
                        this.LogError(ex);
                        HandleOperationException(ex);
                    }
                    catch (Exception ex)
                    {
                        this.LogWarn(ex.Message);
                        HandleOperationException(ex);
                    }
                    finally
                    {
                        MouseControl.ResetCursor();
                        // The clear waits 2000 ms, so the scanned number stays visible for a
                        // moment; it then runs on the UI thread and, being a new value, passes
                        // through the setter again.
                        Task.Run(async () =>
                        {
                            await Task.Delay(2000);
                            ThreadingOperations.ExecuteOrBeginInvokeInAppThread(() =>
                            {
                                EquipmentNumberScanned = string.Empty;
                            });
                        });
                    }
                });
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Marks the first unchecked equipment item that matches the data set from the database as checked.
        /// </summary>
        /// <param name="equipmentDataFromDatabaseView"></param>
        /// <exception cref="Exception">Ambiguous sdat files or a certificate that does not match</exception>
        private void SetEquipmentCheckedOrNot(EquipmentData equipmentDataFromDatabaseView)
        {
            // Nothing can be matched when the list is null or empty.
            if ((EquipmentList?.Items?.Count ?? 0) == 0)
            {
                return;
            }

            var itemsInEquipmentList = EquipmentList.Items.ToList();
            string specifiedSpcNumberForEquipment = equipmentDataFromDatabaseView.Equipment;

            // An already used number returns early, so scanning the same equipment twice has no
            // further effect.
            if (_listScannedNumbers.Contains(specifiedSpcNumberForEquipment))
            {
                return;
            }

            TcTaskEquipmentList equipmentListTask = GetTask();
            List<EquipmentDetailsListItemViewModel> foundMatches = new List<EquipmentDetailsListItemViewModel>();

            // Items are checked in list order, and the loop stops at the first one the scan
            // satisfies, so this loop checks at most one item.
            for (int idx = 0; idx < itemsInEquipmentList.Count; idx++)
            {
                EquipmentDetailsListItemViewModel item = itemsInEquipmentList[idx];
                if (item.SuccessfullyChecked)
                {
                    continue;
                }

                // Check if "identnumber" matches for Material from database view and actual testspec
                bool isEquipmentIdentNumberAvailable =
                    equipmentListTask.IsEquipmentNumberAvailable(item.EquipmentId, equipmentDataFromDatabaseView.Herstellerteilnummer);

                // An item with a certificate is checked through its sdat file rather than through
                // the ident number match.
                if (!string.IsNullOrEmpty(item.Certificate))
                {
                    // Wenn ein Zertifikat benötigt wird, ist equipmentId irrelevant.
                    List<string> sdatFiles = equipmentListTask.TryGetSDatFiles(specifiedSpcNumberForEquipment, item.Certificate, item.EquipmentId, out string errorMessage);
                    // Exactly one sdat file is needed; more than one throws, and the lookup task
                    // shows that as an error.
                    if (sdatFiles.Count > 1)
                    {
                        throw new Exception($"More than one sdat file found for equipment {item.EquipmentId} in '{Path.GetDirectoryName(sdatFiles[0])}'");
                    }

                    if (sdatFiles.Count == 1)
                    {
                        item.SDatFile = Path.GetFileName(sdatFiles[0]);
                        equipmentListTask.MemoSDatFileInDataContext(item.Identifier, sdatFiles[0]);
                        item.SuccessfullyChecked = true;
                    }
                    else if (!string.IsNullOrEmpty(errorMessage))
                    {
                        // Counts the unchecked items after this one. The certificate error is
                        // thrown only when this is the last unchecked item and the ident number
                        // matched. Otherwise the loop goes on, e.g. with A (certificate) and B
                        // both unchecked, a failed sdat search for A moves on to B.
                        int notProcessedItems = 0;
                        for (int restIdx = idx + 1; restIdx < itemsInEquipmentList.Count; restIdx++)
                        {
                            if (!itemsInEquipmentList[restIdx].SuccessfullyChecked)
                            {
                                notProcessedItems++;
                            }
                        }
                        // Nur wenn das der letzte Wert in der Liste WAR und der spcNr auch gepasst hat...
                        if (notProcessedItems == 0 && isEquipmentIdentNumberAvailable)
                        {
                            // Hier ist der zu erwartende Fehler. Dann kann nur das Zertifikat falsch angekommen sein.
                            throw new Exception(errorMessage);
                        }
                    }
                }
                else if (isEquipmentIdentNumberAvailable)
                {
                    item.SuccessfullyChecked = true;
                }

                // On a match, the data context gets the label "number description" and the number
                // is recorded as used. The database data is attached to the item, and DataBaseInfo
                // is filled only if no material text was loaded earlier.
                if (item.SuccessfullyChecked)
                {
                    equipmentListTask.BezeichnerInDataContext(item.Identifier, specifiedSpcNumberForEquipment + " " + equipmentDataFromDatabaseView.Equipmentbezeichnung);
                    _listScannedNumbers.Add(specifiedSpcNumberForEquipment);
                    item.EquipmentData = equipmentDataFromDatabaseView;
                    item.DataBaseInfo ??= item.EquipmentData.Equipmentbezeichnung;
                    item.TestEquipment.EquipmentIdentNumber = equipmentDataFromDatabaseView.Equipment;

                    foundMatches.Add(item);
                    break;
                }
            }

            // The matched item is already checked, so this finds another unchecked item with the
            // same EquipmentId, if there is one, and gives it the same data; e.g. two items with
            // ID X are both checked by one scan.
            foreach (var item in foundMatches)
            {
                EquipmentDetailsListItemViewModel idv = EquipmentList.Items.FirstOrDefault(x => x.EquipmentId == item.EquipmentId && !x.SuccessfullyChecked);
                if (idv != null && !idv.SuccessfullyChecked)
                {
                    idv.SuccessfullyChecked = true;
                    idv.EquipmentData = item.EquipmentData;
                    idv.DataBaseInfo = item.DataBaseInfo;
                }
            }
        }
    }
}
