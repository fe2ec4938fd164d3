/*
 * Drives filter changers for a reference measurement by mapping a test-spec column to a list of
 * filter changer usages and moving the configured changers to match. The instance keeps a test
 * block and three column names (max, min, dark) set by PrepareFilterChangerSettingsForReference,
 * and its MoveFilterChangerTo* wrappers pass them to the static helpers. The static path checks
 * that enough changers are configured and reads the column's "param" value from the test spec data
 * provider. It turns that value into usages, gives each usage to the first unassigned changer that
 * supports it, and sends every remaining changer to the Unknown position. The manual lamp handler
 * confirms on its own when the dark column allows closed usage, otherwise it asks the user and
 * cancels the shared token source if the user cancels.
 */
using CALREFEN.Common;
using CALREFEN.Driver;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.TestEquipment;
using Tool.TestCenter.Core.ConfigData;
using Tool.TestCenter.Core.Logging;
using Tool.TestCenter.Tests.ProtocolCheck;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CALREFEN.Babel;

namespace Tool.TestCenter.Core.HardwareDevice
{
    public class TcFilterChangerManager
    {
        #region Unified FC positions

        /// <summary>
        /// Column names used by PrepareFilterChangerSettingsForReference when the caller passes
        /// null for a column.
        /// </summary>
        public static readonly string DefaultColumnDark = "auto_dark";
        public static readonly string DefaultColumnMax = "auto_max";
        public static readonly string DefaultColumnMin = "auto_min";

        #endregion Unified FC positions

        #region Auto handling of FC's

        /// <summary>
        /// Resolved from ServiceLocator on the first lamp event and cached; if the lookup fails it
        /// stays null and is tried again on the next event.
        /// </summary>
        private IInputRequestManager _inputManager;
        public TimeSpan UserInteractionTimeout { get; set; } = TimeSpan.FromMinutes(60);
        public TestBlockInfo TbiForRef { get; private set; }
        public string CurrentColumnMaxForRef { get; private set; }
        public string CurrentColumnMinForRef { get; private set; }
        public string CurrentColumnDarkForRef { get; private set; }
        /// <summary>
        /// Shared with the caller: the lamp handler reads its token and cancels it when the user
        /// cancels the dialog.
        /// </summary>
        public CancellationTokenSource CurrentCancellationTokenSource { get; set; }

        public TcFilterChangerManager()
        {
            // Until Prepare is called, TbiForRef is null, so the move wrappers return true without
            // moving anything and SupportsUsageClosed returns false.
            ResetFilterChangerSettingsForReference();
        }

        public void PrepareFilterChangerSettingsForReference(
            TestBlockInfo tbi,
            string? columnMax = null,
            string? columnMin = null,
            string? columnDark = null)
        {
            TbiForRef = tbi;
            // Only null is replaced: a null columnMax becomes "auto_max", but an empty string is
            // kept as given.
            CurrentColumnMaxForRef = columnMax ?? DefaultColumnMax;
            CurrentColumnMinForRef = columnMin ?? DefaultColumnMin;
            CurrentColumnDarkForRef = columnDark ?? DefaultColumnDark;
        }

        public void ManualLampStateChangedHandler(object? sender, ManualLampStateChangedEventArgs e)
        {
            if (_inputManager == null)
            {
                _inputManager = ServiceLocator.Get<IInputRequestManager>();
            }

            if (_inputManager == null)
            {
                LogError("Did not find any IInputRequestManager");
                return;
            }

            // Without a source this is the default token, which never reports cancellation, so the
            // throw only happens once the shared source has already been cancelled.
            var token = CurrentCancellationTokenSource?.Token ?? default;
            token.ThrowIfCancellationRequested();
            var response = WaitForManualLampState(_inputManager, UserInteractionTimeout, e, token);
            // A null response is treated as a timeout: it is logged as a warning and nothing is
            // cancelled.
            if (response == null)
            {
                LogWarn("REFERENCE_CANCELED_USERINPUT_TIMEOUT".ToLocalizableText());
                return;
            }

            if (response.IsCancelled)
            {
                // Cancellation is passed on through the shared source so code watching its token
                // can stop; the handler itself does not throw here.
                CurrentCancellationTokenSource?.Cancel();
            }
        }

        public bool MoveFilterChangerTo(string? paraColumn)
        {
            return MoveFilterChangerTo(TbiForRef, paraColumn);
        }

        /// <summary>
        /// Moves the FC connected to LED to "Dark" (DUT dark/automatic application ON)
        /// </summary>
        public bool MoveFilterChangerToDark()
        {
            return MoveFilterChangerTo(CurrentColumnDarkForRef);
        }

        /// <summary>
        /// Moves the FC connected to LED to "Min" (LED off)
        /// </summary>
        public bool MoveFilterChangerToMin()
        {
            return MoveFilterChangerTo(CurrentColumnMinForRef);
        }

        /// <summary>
        /// Moves the FC connected to LED to "Max" (Reduction of filter transmission)
        /// </summary>
        public bool MoveFilterChangerToMax()
        {
            return MoveFilterChangerTo(CurrentColumnMaxForRef);
        }

        /// <summary>
        /// Returns the number of FC's needed for the current reference TBI measurement.
        /// </summary>
        public int RequiredFilterChanger()
        {
            return RequiredFilterChangers(TbiForRef);
        }

        /// <summary>
        /// Determines if the reference-TBI supports movement of FC in closed testblock
        /// </summary>
        public bool SupportsUsageClosed(TestBlockInfo? tbiForRef = null)
        {
            // Falls back to the test block set by Prepare when none is passed.
            tbiForRef ??= TbiForRef;
            if (tbiForRef == null)
            {
                return false;
            }

            if (RequiredFilterChangers(tbiForRef) <= 0)
            {
                return false;
            }

            // Only the dark column is checked because closed usage is looked up in that column's
            // value below.
            if (string.IsNullOrEmpty(CurrentColumnDarkForRef))
            {
                return false;
            }

            var excelSheetManager = TestCenterTestManager.Instance.GetTestSpecDataProvider();
            // Returns true only if the dark column's value parses to a usage list that contains
            // Closed.
            var usages = GetFcUsages(excelSheetManager, tbiForRef.SpecName, CurrentColumnDarkForRef);
            if (usages == null)
            {
                return false;
            }

            return usages.Contains(FilterChangerUsage.Closed);
        }

        private void ResetFilterChangerSettingsForReference()
        {
            TbiForRef = null;
            CurrentColumnMaxForRef = null;
            CurrentColumnMinForRef = null;
            CurrentColumnDarkForRef = null;
        }

        private IInputResponse WaitForManualLampState(
            IInputRequestManager inputManager,
            TimeSpan userInteractionTimeout,
            ManualLampStateChangedEventArgs e,
            CancellationToken cancellationToken)
        {
            // Testblock with closed application and auto actuator, switch automatically
            if (SupportsUsageClosed())
            {
                // Builds a response locally instead of showing a dialog, so the user is not asked.
                return new DialogResponse(Guid.NewGuid(), true);
            }

            var request = new DialogRequest(
                string.Empty,
                e.LocalizedCaption,
                e.LocalizedMessage,
                InputRequestScope.External);
            // The handler treats a null result from this call as a timeout.
            return inputManager.RequestAndWaitForResponse(request, userInteractionTimeout, cancellationToken);
        }

        public static List<FilterChangerUsage>? GetFcUsages(
            ITestSpecDataProvider excelSheetManager,
            string specName,
            string paraColumn)
        {
            // Asks for the "param" row of the given column and takes the first value of the
            // returned dictionary.
            var paraDic = excelSheetManager.GetTestSpecParameters(specName, new[] { "param" }, new[] { paraColumn });
            var paraValue = paraDic?.Values.FirstOrDefault();
            if(string.IsNullOrEmpty(paraValue))
            {
                LogWarn($"Empty configuration entry for column '{paraColumn}'");
                return null;
            }

            if (paraValue == null)
            {
                return null;
            }

            // Parses the configured position text into usages; the second output is discarded.
            return FilterChangerUsageExtensions.FilterChangerPosToUsages(paraValue, out _);
        }
        #endregion Auto handling of FC's

        #region Static helper

        public static bool MoveToOpenPos(int? requiredFcNumber = null)
        {
            var fcs = TestCenterTestManager.Instance.TestCenterApplicationController?.FilterChangers;

            var count = fcs?.Count ?? 0;
            // A comparison with a null int? is false, so omitting requiredFcNumber skips this
            // check. Example: required 2, configured 1 gives an error and false.
            if (requiredFcNumber > count)
            {
                LogError($"Too few filter changer configured ({count} < {requiredFcNumber.Value})");
                return false;
            }

            // With no changers configured there is nothing to move, which counts as success.
            if (count == 0)
            {
                return true;
            }

            // Null usages send every configured changer to the Unknown position, the "open"
            // position.
            return MoveFilterChangerTo(fcs, null);
        }

        public static bool MoveToFallbackClosePos()
        {
            var fcs = TestCenterTestManager.Instance.TestCenterApplicationController?.FilterChangers;
            // A missing controller or list counts as success; an empty list also succeeds, because
            // the loops below do nothing.
            if (fcs == null)
            {
                return true;
            }

            // The first changer that supports Closed takes that position, and all others go to
            // Unknown.
            return MoveFilterChangerTo(fcs, new List<FilterChangerUsage> { FilterChangerUsage.Closed });
        }

        public static int RequiredFilterChangers(TestBlockInfo? tbi)
        {
            // Reads the test block's "FilterChanger" setup value; a null test block gives 0.
            return tbi?.GetSetupValueAsInteger("FilterChanger") ?? 0;
        }

        public static bool MoveFilterChangerTo(TestBlockInfo? tbi, string? paraColumn)
        {
            if (tbi == null)
            {
                return true;
            }

            var qty = RequiredFilterChangers(tbi);
            // Zero or a negative count means the test block uses no changers, so nothing is moved,
            // not even to the open position.
            if (qty <= 0)
            {
                return true;
            }

            return MoveFilterChangerTo(tbi.SpecName, paraColumn, qty);
        }

        private static bool MoveFilterChangerTo(string specName, string? paraColumn, int requiredFilterChangerNumber)
        {
            var manager = TestCenterTestManager.Instance;
            var fcs = manager.TestCenterApplicationController?.FilterChangers;
            var count = fcs?.Count ?? 0;
            // Example: the spec needs 2 changers but only 1 is configured, so the error is logged
            // and no changer moves.
            if (count < requiredFilterChangerNumber)
            {
                LogError($"Too few filter changer configured ({count} < {requiredFilterChangerNumber})");
                return false;
            }

            var excelSheetManager = manager.GetTestSpecDataProvider();
            // If the column is empty or missing, listUsages is null and all changers go to the
            // Unknown position.
            var listUsages = GetFcUsages(excelSheetManager, specName, paraColumn);

            return MoveFilterChangerTo(fcs, listUsages);
        }

        public static bool MoveFilterChangerTo(IEnumerable<ITestEquipmentFilterChangerController> filterChangers, List<FilterChangerUsage>? listUsages)
        {
            // Works on a copy so that removing assigned changers leaves the caller's collection
            // unchanged; a removed changer gets neither a second usage nor the open move.
            var listFilterChanger = new List<ITestEquipmentFilterChangerController>(filterChangers);
            var retval = true;

            if (listUsages != null)
            {
                // move FC's to config-based position
                foreach (var usage in listUsages)
                {
                    // Unknown entries are skipped because Unknown is the position given to the
                    // leftover changers at the end.
                    if (usage == FilterChangerUsage.Unknown)
                    {
                        continue;
                    }

                    var isMoveDone = false;
                    foreach (var fc in listFilterChanger)
                    {
                        if (!fc.DictUsage.ContainsKey(usage))
                        {
                            continue;
                        }

                        isMoveDone = true;

                        // remove FC from list
                        listFilterChanger.Remove(fc);

                        // A failed move does not stop the other usages; it only makes the overall
                        // result false.
                        if (!fc.MoveToPosition(usage))
                        {
                            retval = false;
                        }

                        if (fc.IsSimulated)
                        {
                            LogWarn($"Filter changer '{fc.Name}' will be simulated.");
                        }

                        // Leaving the inner loop right after Remove is required, because
                        // enumerating the list again after changing it would throw.
                        break;
                    }

                    if (isMoveDone)
                    {
                        continue;
                    }

                    // No remaining changer supports this usage. Example: usages [Closed, Closed]
                    // with one Closed-capable changer makes the second Closed fail here, and
                    // processing continues.
                    retval = false;
                    LogError($"FilterChanger usage '{usage}' is not available.");
                }
            }

            // move other FC's to "open" position
            foreach (var fc in listFilterChanger)
            {
                // Each changer that got no usage above is sent to the Unknown position, and any
                // failure makes the result false.
                if (!fc.MoveToPosition(FilterChangerUsage.Unknown))
                {
                    retval = false;
                }
            }

            return retval;
        }
        #endregion Static helper

        #region Logging helper

        /// <summary>
        /// Log context used when a caller passes none.
        /// </summary>
        private static string DefaultContext => nameof(TcFilterChangerManager);

        // ReSharper disable UnusedMember.Local
        private static void LogInfo(string message, string? context = null)
        {
            context ??= DefaultContext;
            TcLog4NetWrapper.LogInfo(message, context);
        }
        // ReSharper restore UnusedMember.Local

        private static void LogWarn(string message, string? context = null)
        {
            context ??= DefaultContext;
            TcLog4NetWrapper.LogWarn(message, context);
        }

        private static void LogError(string message, string? context = null)
        {
            context ??= DefaultContext;
            TcLog4NetWrapper.LogError(message, context);
        }

        private static void LogError(Exception e, string? context = null)
        {
            context ??= DefaultContext;
            TcLog4NetWrapper.LogError(e, context);
        }
        #endregion Logging helper
    }
}
