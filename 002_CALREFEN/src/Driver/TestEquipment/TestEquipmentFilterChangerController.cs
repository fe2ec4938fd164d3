/*
 * Drives a four-position filter changer through the first linked serial interface, addressed by
 * Index. CheckConfiguration maps each configured usage to a zero-based position in DictUsage and
 * requires one Open usage. PreSubcomponentsInit runs that check and throws if it fails. Unless
 * simulated, PostSubcomponentsInit then queries device information and motor info, optionally
 * optimizes the motor, and reads the position. MoveToPosition turns a usage or a position into a
 * move command and records LastPosition, so a repeated move is skipped. The MoveToFilterPos action
 * prompts for a position, then initializes, moves and deinitializes. AdvertiseAndCheckInternal
 * rejects conflicting controllers, and static helpers snapshot and restore positions across
 * several changers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using CALREFEN.Composables.Action;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer;

namespace CALREFEN.Driver.TestEquipment {
    /// <summary>
    /// TestEquipmentFilterChangerController
    /// </summary>
    [ComposableType(ComposableKind.TestEquipment, "Filter Changer Equipment", "Filter Changer Equipment")]
    public class TestEquipmentFilterChangerController: InitializableComposableBase, ITestEquipmentFilterChangerController  {
        [ComposableLink(ComposableKind.HardwareInterface, new[] { "Filter Changer RS232" }, 0, 1, 1)]
        public IComposableCollection<IFilterChangerHardwareInterface> SerialInterfaces { get; set; }

        /// <summary>
        /// Only the first linked interface is used; with none, PositionCount is 0, IsSimulated
        /// reads false, its setter does nothing, and every command returns false.
        /// </summary>
        public IFilterChangerHardwareInterface SerialInterface => SerialInterfaces.FirstOrDefault();

        public bool IsSimulated { get => SerialInterface?.IsSimulated ?? false; set { if (SerialInterface != null)  SerialInterface.IsSimulated = value; } }
        public string SerialPort => SerialInterface?.SerialPort;

        [Property("index", "FilterChanger_Index", "Hardware Reference", "FilterChanger_Index_Description", 0U, EditorType = EditorType.Spinner, AvailableValues = new object[]{0U, 1U, 2U, 3U})]
        public uint Index { get; set; }
        [Property("switchdelay", "Switch delay", "Hardware Reference", "Channel switching delay in ms", 0U, 0U, 60000U)]
        public uint SwitchDelayMs { get; set; }
        [Property("OptimizeMotor", "FilterChanger_OptimizeMotor", "General", "FilterChanger_OptimizeMotor_Description", false)]
        public bool OptimizeMotor { get; set; }

        /// <summary>
        /// Fixed at four positions when an interface exists, matching the four UsagePos properties
        /// and the 0 to 3 bound in MoveToPosition(int).
        /// </summary>
        public int PositionCount => SerialInterface != null ? 4 : 0;
        [Property("UsagePos1", "FilterChanger_UsagePos1", "FilterChanger_Usage", "FilterChanger_UsagePos_Description", FilterChangerUsage.Open)]
        public FilterChangerUsage UsagePos1 { get; set; }
        [Property("UsagePos2", "FilterChanger_UsagePos2", "FilterChanger_Usage", "FilterChanger_UsagePos_Description", FilterChangerUsage.Unspecified)]
        public FilterChangerUsage UsagePos2 { get; set; }
        [Property("UsagePos3", "FilterChanger_UsagePos3", "FilterChanger_Usage", "FilterChanger_UsagePos_Description", FilterChangerUsage.Unspecified)]
        public FilterChangerUsage UsagePos3 { get; set; }
        [Property("UsagePos4", "FilterChanger_UsagePos4", "FilterChanger_Usage", "FilterChanger_UsagePos_Description", FilterChangerUsage.Unspecified)]
        public FilterChangerUsage UsagePos4 { get; set; }
        /// <summary>
        /// Null means the position is unknown, as it is after PostSubcomponentsInit, so the next
        /// MoveToPosition always sends a move command.
        /// </summary>
        private int? _lastPosition;
        public int? LastPosition => _lastPosition;

        /// <summary>
        /// Filled only by CheckConfiguration, mapping each usage to a zero-based position;
        /// MoveToPosition(FilterChangerUsage) finds nothing until CheckConfiguration has run.
        /// </summary>
        public Dictionary<FilterChangerUsage, int> DictUsage { get; }

        public TestEquipmentFilterChangerController() {
            DictUsage = new Dictionary<FilterChangerUsage, int>();
        }

        public override void PreSubcomponentsInit() {
            // The address index must reach the interface before it initializes, so it is handed
            // over here, ahead of subcomponent init.
            if (SerialInterface != null) {
                SerialInterface.AddressIndexForInit = Index;
            }

            // Invalid usage assignments stop init, carrying the localized reason from
            // CheckConfiguration.
            if (!CheckConfiguration(out var logWarn)) {
                throw new NotInitializedException(UniqueID, logWarn, Name);
            }
        }

        public override bool PostSubcomponentsInit() {
            _lastPosition = null;
            // Simulated mode skips all device traffic, so init succeeds at once.
            if (!IsSimulated) {
                // The information command runs first; a failure is reported as a possible address
                // index mismatch, and an answer that is not exactly 33 characters also fails init.
                if (!ExecuteCommand("in", 0, out var answer)) {
                    throw new NotInitializedException(UniqueID, "Error handling information command. Maybe the address index does not match.", Name);
                }

                if (answer.Length != 33) {
                    throw new NotInitializedException(UniqueID, "Error handling information command.", Name);
                }

                var serialNo = answer.Substring(5, 8);
                var fwVer = answer.Substring(13, 4);
                var syncByte = answer.Substring(17, 2);

                if (!GetMotorInfo(1)) {
                    throw new NotInitializedException(UniqueID, "Error handling get motor info command.", Name);
                }
                // Optional motor optimization: the search frequency command is sent with a read
                // delay of 3000, then the save user data command with 100, then motor info is read
                // again.
                if (OptimizeMotor) {


                    var timeout = 3000;
                    if (!ExecuteCommand("s1", timeout, out answer)) {
                        throw new NotInitializedException(UniqueID, "Error handling search frequency command.", Name);
                    }

                    timeout = 100;
                    if (!ExecuteCommand("us", timeout, out answer)) {
                        throw new NotInitializedException(UniqueID, "Error handling save user data command.", Name);
                    }

                    if (!GetMotorInfo(1)) {
                        throw new NotInitializedException(UniqueID, "Error handling get motor info command.", Name);
                    }
                }

                // A final get position command must succeed; its answer is not stored, so
                // LastPosition stays null until the first move.
                if (!ExecuteCommand("gp", 0, out answer)) {
                    throw new NotInitializedException(UniqueID, "Error handling get position command.", Name);
                }

            }
            return true;

        }

        public override void PreSubcomponentsDeInit() { }




        /// <summary>
        /// Rebuilds DictUsage from scratch on each call. Example: UsagePos1 Open, UsagePos2
        /// Unspecified, UsagePos3 Open gives Open→0, then index 2 is found as a duplicate and false
        /// is returned, with DictUsage holding only the entries added so far. Unspecified slots are
        /// skipped and may repeat.
        /// </summary>
        public bool CheckConfiguration(out string logWarn) {
            logWarn = null;
            DictUsage.Clear();
            List<FilterChangerUsage> listUsages = new List<FilterChangerUsage> { UsagePos1, UsagePos2, UsagePos3, UsagePos4 };
            for (var i = 0; i < listUsages.Count; i++) {
                var usage = listUsages[i];
                if (usage != FilterChangerUsage.Unspecified) {
                    if (DictUsage.ContainsKey(usage)) {
                        logWarn = string.Format("FilterChanger_UsageDuplicate{0}".Localize(), usage);
                        return false;
                    }
                    DictUsage[usage] = i;
                }
            }

            // At least one position must be Open; the defaults (UsagePos1 Open, the others
            // Unspecified) pass with DictUsage {Open: 0}.
            if (DictUsage.Keys.All(x => x != FilterChangerUsage.Open)) {
                logWarn = "FilterChanger_NoOpenUsage".Localize();
                return false;
            }
            return true;
        }

        public bool MoveToPosition(FilterChangerUsage usage) {
            // Unspecified counts as success: nothing moves and only a warning is logged.
            if (usage == FilterChangerUsage.Unspecified) {
                Logger.Warning("MoveToPosition: Unspecified usage for " + Name);
                return true;
            }

            if (DictUsage.TryGetValue(usage, out var position)) {
                return MoveToPosition(position);
            }

            Logger.Error($"MoveToPosition: Usage {usage} not assigned to {Name}");
            return false;
        }

        public bool MoveToPosition(int pos) {
            // The range check comes first, so an out-of-range position fails even when the
            // controller is not initialized.
            if (pos < 0 || pos >= 4) {
                return false;
            }

            // Moving to the recorded position returns true without a command and without the
            // IsInitialized check; a null LastPosition never matches.
            if (pos == LastPosition) {
                return true;
            }

            if (!IsInitialized) {
                throw new NotInitializedException(UniqueID, "Not initialized", Name);
            }

            if (!IsSimulated) {
                var timeout = 500;
                // Positions are spaced 32 units apart and sent as four hex digits: position 3
                // gives 96, so the command is "ma00000060".
                var reqPos = pos * 32;
                // The move fails on a communication error or on any answer that is not 11
                // characters long, and LastPosition then keeps its old value.
                if (!ExecuteCommand($"ma0000{reqPos:X4}", timeout, out var answer) || answer.Length != 11) {
                    return false;
                }
                int.TryParse(answer.Substring(7), NumberStyles.HexNumber, null, out var currentPos);
            }

            // Also reached in simulated mode, so simulated moves still update LastPosition.
            _lastPosition = pos;

            return true;
        }

        public bool GetAndResetStatus(out int status) {
            status = 0;
            // Reports false when no interface is linked, and status stays 0 in that case.
            return SerialInterface?.GetAndResetStatus(Index, out status) ?? false;
        }

        bool GetMotorInfo(int motor) {
            // Only motors 1 to 3 are accepted, and simulated mode succeeds without sending a
            // command.
            if (motor < 1 || motor > 3) {
                return false;
            }
            if (IsSimulated) {
                return true;
            }
            // Success requires the command to go through and the answer to be exactly 25
            // characters long.
            if (!ExecuteCommand($"i{motor}", 0, out var answer) || answer.Length != 25) {
                return false;
            }

            if (int.TryParse(answer.Substring(5, 4), NumberStyles.HexNumber, null, out var motorSpeed)) {
                _ = motorSpeed * (1000d / 1866);
            }

            if (int.TryParse(answer.Substring(17, 4), NumberStyles.HexNumber, null, out var lowRange)) {
                _ = 14740000d / lowRange / 1000;
            }

            if (int.TryParse(answer.Substring(21, 4), NumberStyles.HexNumber, null, out var highRange)) {
                _ = 14740000d / highRange / 1000;
            }

            return true;
        }

        bool ExecuteCommand(string command, int readAfterMs, out string answer) {
            answer = null;
            // Every device command goes through the first interface with this controller's Index;
            // a missing interface yields false and a null answer.
            return SerialInterface?.ExecuteCommand(Index, command, readAfterMs, out answer) ?? false;
        }

        [ComposableAction("MoveToFilterPos", "://L/SMoveToFilterPos", IsServiceModeOnly = false)]
        public ComposableActionResult MoveToFilterPos() {
            var strUserCanceledOrError = "Aborted by user or error.";
            try {
                // Without an interface there are no positions to offer, so the action fails before
                // prompting.
                if (PositionCount <= 0) {
                    return new ComposableActionResult(false, $"Missing configured hardware interface".Localize());
                }
                var imputRequests = new List<SpectrometerDeviceBase.InputRequest> {
                    new SpectrometerDeviceBase.InputRequest("FilterChanger_Position".Localize(), "0", $"(0 - {PositionCount-1})")
                };
                // Prompts for one position, with "0" as the default and the valid range as a hint;
                // a false result is treated as a cancel or an error.
                if (!SpectrometerDeviceBase.GetInputs($"{"FilterChanger_Index".Localize()} {Index}", imputRequests, 3600d)) {
                    return new ComposableActionResult(false, $"{strUserCanceledOrError.Localize()}");
                }
                int i = 0; // just showing the index of the imputRequests list
                if (!int.TryParse(imputRequests[i].Value, out var reqPos)) {
                    return new ComposableActionResult(false, "Invalid filter position".Localize(),
                        string.Format("Position: {0}".Localize(), imputRequests[i].Value));
                }

                // Example: with four positions, input 4 is rejected as outside 0 - 3.
                if (reqPos < 0 || reqPos >= PositionCount) {
                    return new ComposableActionResult(false, "Invalid filter position".Localize(),
                        string.Format("({0} outside of range 0 - {1})".Localize(), reqPos, PositionCount - 1));
                }

                // The action initializes the controller itself, and the finally block
                // deinitializes it on every exit, including the early returns above that happen
                // before Init.
                Init();
                var result = MoveToPosition(reqPos);
                string msg;
                if (!result) {
                    var status = 0;
                    // After a failed move the device status is read and reset; status 10 adds a
                    // power-off instruction, and a status that cannot be read is reported as a
                    // communication error.
                    if (GetAndResetStatus(out status)) { 
                        msg = $"Error {status} during filter move.";
                        if (status == 10) {
                            msg += " Power off and disconnect from computer before next try";
                        }
                    }
                    else {
                        msg = "Communication error";
                    }
                }
                else {
                    msg = "Move to filter position complete".Localize();
                }

                return new ComposableActionResult(result, msg, null, false);

            }
            catch (Exception) {
                throw;
            }
            finally {
                DeInit();
            }
        }
        protected override void AdvertiseAndCheckInternal(IComposable composable) {
            if (composable is TestEquipmentFilterChangerController comp) {
                // Two controllers on the same interface with the same Index would address the same
                // device, so that pair is rejected.
                if (SerialInterface == comp.SerialInterface && Index == comp.Index) {
                    throw new DuplicateObjectException(UniqueID, composable.UniqueID, "Filter changer", Name, composable.Name);
                }


                // Both calls rebuild their controller's DictUsage; usages are compared only when
                // both configurations are valid, and Open may appear on both, while any other
                // shared usage is rejected.
                if (CheckConfiguration(out _)  && comp.CheckConfiguration(out _)) {
                    // check for same config if changer is equal -> Here only one config possible


                    foreach (var usage in DictUsage.Keys) {
                        if (usage == FilterChangerUsage.Open) {
                            continue;
                        }
                        if (comp.DictUsage.ContainsKey(usage)) {
                            var subject = string.Format("FilterChanger_UsageDuplicate{0}".Localize(), usage);
                            throw new DuplicateObjectException(UniqueID, composable.UniqueID, subject, Name, composable.Name);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns only changers with a known position, and a null list gives an empty dictionary;
        /// a changer listed twice makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public static Dictionary<ITestEquipmentFilterChangerController, int> GetLastPositionsOfFilterChanger(IList<ITestEquipmentFilterChangerController> listFc) {
            var ret = new Dictionary<ITestEquipmentFilterChangerController, int>();
            if (listFc != null) {
                foreach (var fc in listFc) {
                    if (fc.LastPosition.HasValue) {
                        ret.Add(fc, fc.LastPosition.Value);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Moves each changer back to its saved position, and the result of each MoveToPosition
        /// call is ignored.
        /// </summary>
        public static void SetPositionsOfFilterChanger(Dictionary<ITestEquipmentFilterChangerController, int> dictFcToPos) {
            foreach (var kvpPair in dictFcToPos) {
                kvpPair.Key.MoveToPosition(kvpPair.Value);
            }
        }
    }
}
