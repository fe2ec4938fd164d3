/*
 * Holds one signal rule for a dynamic signal tower: an enable flag, a mask of system status
 * conditions, and an on/off flag plus an interval array for each colour and for the acoustic
 * signal. IsActive decides from a SystemStatusEnum value whether the rule matches. Test finds the
 * parent DynamicSignalTowerSystemStatusChannel and initializes it if it is not already running. It
 * switches every activated signal on with its interval, waits ten seconds, then switches the same
 * signals off. At the end it deinitializes the channel only if this call was the one that
 * initialized it.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using CALREFEN.Composables.Action;
using CALREFEN.Driver.Constants;

namespace CALREFEN.Driver.SystemStatus {
    /// <summary>
    /// DynamicSignalTowerSignalConfiguration 
    /// </summary>
    [ComposableType(ComposableKind.DynamicSignalTowerSignalConfiguration, "DynamicSignalTowerSignalConfiguration")]
    public class DynamicSignalTowerSignalConfiguration : ComposableBase {

        public override string GenericRootName => "Signal Configuration";

        #region Properties

        /// <summary>
        /// When false, IsActive returns false for every status; Test never reads this flag, so it
        /// still drives the activated signals.
        /// </summary>
        [Property("IsEnabled", "Enabled", "General", "IsEnabled_Description", true, SortOrder = 1)]
        public bool IsEnabled { get; set; }
        
        [Property("IsExclusive", "DynamicSignalTowerSignalConfiguration.Exclusive", "General", 
            "DynamicSignalTowerSignalConfiguration.Exclusive_Description", true, SortOrder = 2)]
        public bool IsExclusive { get; set; }
        
        /// <summary>
        /// Bit mask of SystemStatusEnum flags this rule reacts to; with the default None,
        /// Conditions &amp; status is always zero, so IsActive is false for every status.
        /// </summary>
        [Property("Conditions", "DynamicSignalTowerSignalConfiguration.Conditions", "General", 
            "DynamicSignalTowerSignalConfiguration.Conditions_Description", SystemStatusEnum.None, SortOrder = 3)]
        public SystemStatusEnum Conditions { get; set; }

        /// <summary>
        /// Switches IsActive from any-match to all-match: with Conditions A|B and status A, false
        /// makes the rule active and true makes it inactive.
        /// </summary>
        [Property("AllConditionsRequired", "DynamicSignalTowerSignalConfiguration.AllConditionsRequired", "General",
            "DynamicSignalTowerSignalConfiguration.AllConditionsRequired_Description", false, SortOrder = 4)]
        public bool AllConditionsRequired { get; set; }
        
        /// <summary>
        /// Each colour has an Activated flag and an Interval array; Test drives a colour only when
        /// its flag is set and passes the array unchanged to HandleSignal for both switch-on and
        /// switch-off.
        /// </summary>
        [Property("WhiteSignalActivated", "SignalTowerSystemStatusChannel.WhiteSignalActivated", "SignalTowerSystemStatusChannel.WhiteSignal", 
            "SignalTowerSystemStatusChannel.WhiteSignalActivated_Description", false, SortOrder = 11)]
        public bool WhiteSignalActivated { get; set; }

        [Property("WhiteSignalInterval", "SignalTowerSystemStatusChannel.WhiteSignalInterval", "SignalTowerSystemStatusChannel.WhiteSignal",
            "SignalTowerSystemStatusChannel.SignalInterval_Description", SortOrder = 12)]
        public uint[] WhiteSignalInterval { get; set; }

        [Property("BlueSignalActivated", "SignalTowerSystemStatusChannel.BlueSignalActivated", "SignalTowerSystemStatusChannel.BlueSignal", 
            "SignalTowerSystemStatusChannel.BlueSignalActivated_Description", false, SortOrder = 21)]
        public bool BlueSignalActivated { get; set; }

        [Property("BlueSignalInterval", "SignalTowerSystemStatusChannel.BlueSignalInterval", "SignalTowerSystemStatusChannel.BlueSignal",
            "SignalTowerSystemStatusChannel.SignalInterval_Description", SortOrder = 22)]
        public uint[] BlueSignalInterval { get; set; }
        
        [Property("GreenSignalActivated", "SignalTowerSystemStatusChannel.GreenSignalActivated", "SignalTowerSystemStatusChannel.GreenSignal", 
            "SignalTowerSystemStatusChannel.GreenSignalActivated_Description", false, SortOrder = 31)]
        public bool GreenSignalActivated { get; set; }

        [Property("GreenSignalInterval", "SignalTowerSystemStatusChannel.GreenSignalInterval", "SignalTowerSystemStatusChannel.GreenSignal",
            "SignalTowerSystemStatusChannel.SignalInterval_Description", SortOrder = 32)]
        public uint[] GreenSignalInterval { get; set; }

        [Property("YellowSignalActivated", "SignalTowerSystemStatusChannel.YellowSignalActivated", "SignalTowerSystemStatusChannel.YellowSignal", 
            "SignalTowerSystemStatusChannel.YellowSignalActivated_Description", false, SortOrder = 41)]
        public bool YellowSignalActivated { get; set; }

        [Property("YellowSignalInterval", "SignalTowerSystemStatusChannel.YellowSignalInterval", "SignalTowerSystemStatusChannel.YellowSignal",
            "SignalTowerSystemStatusChannel.SignalInterval_Description", SortOrder = 42)]
        public uint[] YellowSignalInterval { get; set; }

        [Property("RedSignalActivated", "SignalTowerSystemStatusChannel.RedSignalActivated", "SignalTowerSystemStatusChannel.RedSignal", 
            "SignalTowerSystemStatusChannel.RedSignalActivated_Description", false, SortOrder = 51)]
        public bool RedSignalActivated { get; set; }

        [Property("RedSignalInterval", "SignalTowerSystemStatusChannel.RedSignalInterval", "SignalTowerSystemStatusChannel.RedSignal",
            "SignalTowerSystemStatusChannel.SignalInterval_Description", SortOrder = 52)]
        public uint[] RedSignalInterval { get; set; }

        [Property("AcousticSignalActivated", "SignalTowerSystemStatusChannel.AcousticSignalActivated", "SignalTowerSystemStatusChannel.AcousticSignal", 
            "SignalTowerSystemStatusChannel.AcousticSignalActivated_Description", false, SortOrder = 61)]
        public bool AcousticSignalActivated { get; set; }

        [Property("AcousticSignalInterval", "SignalTowerSystemStatusChannel.AcousticSignalInterval", "SignalTowerSystemStatusChannel.AcousticSignal",
            "SignalTowerSystemStatusChannel.SignalInterval_Description", SortOrder = 62)]
        public uint[] AcousticSignalInterval { get; set; }

        #endregion


        /// <summary>
        /// The (uint) cast turns the shared bits into a number, so any overlap counts; the
        /// right-hand term only matters when AllConditionsRequired is true, where it compares the
        /// masked value with the full mask.
        /// </summary>
        public bool IsActive(SystemStatusEnum status) {
            // Active only when enabled and at least one condition bit is present in status. When
            // AllConditionsRequired is set, every bit of Conditions must also be in status.
            // Example: Conditions A|B, status A gives false; status A|B|C gives true.
            return IsEnabled && (uint)(Conditions & status) > 0 && (!AllConditionsRequired || ((Conditions & status) == Conditions && AllConditionsRequired));
        }

        [ComposableAction("TestDynamicSignalTowerSignalConfiguration", "://L/STest", InInitializedStateOnly = true)]
        public ComposableActionResult Test() {
            // The signal outputs belong to the parent channel, so the first parent of this type is
            // used; with none attached, the action reports failure without touching any output.
            var dynSigTowSSCh = ParentComponents.Values.OfType<DynamicSignalTowerSystemStatusChannel>().FirstOrDefault();
            if (dynSigTowSSCh == null) {
                return new ComposableActionResult(false);
            }
            
            // The channel's prior init state is kept so that the finally block undoes only an Init
            // done by this method; a channel that was already running stays initialized.
            var prevInitState = dynSigTowSSCh.IsInitialized;
            if (!prevInitState) {
                dynSigTowSSCh.Init();
            }

            try {

                // Switch-on pass: every activated signal is turned on in the fixed order white,
                // blue, green, yellow, red, acoustic, each with its own interval array.
                if (WhiteSignalActivated) {
                    dynSigTowSSCh.HandleSignal(dynSigTowSSCh.WhiteSignalDigitalOutConfiguration, true, WhiteSignalInterval);
                }

                if (BlueSignalActivated) {
                    dynSigTowSSCh.HandleSignal(dynSigTowSSCh.BlueSignalDigitalOutConfiguration, true, BlueSignalInterval);
                }
                if (GreenSignalActivated) {
                    dynSigTowSSCh.HandleSignal(dynSigTowSSCh.GreenSignalDigitalOutConfiguration, true, GreenSignalInterval);
                }

                if (YellowSignalActivated) {
                    dynSigTowSSCh.HandleSignal(dynSigTowSSCh.YellowSignalDigitalOutConfiguration, true, YellowSignalInterval);
                }

                if (RedSignalActivated) {
                    dynSigTowSSCh.HandleSignal(dynSigTowSSCh.RedSignalDigitalOutConfiguration, true, RedSignalInterval);
                }

                if (AcousticSignalActivated) {
                    dynSigTowSSCh.HandleSignal(dynSigTowSSCh.AcousticSignalDigitalOutConfiguration, true, AcousticSignalInterval);
                }

                // Blocks the calling thread for ten seconds so the signals can be observed before
                // the switch-off pass.
                Thread.Sleep(10000);

                // The switch-off pass mirrors the switch-on pass with the same flags and
                // intervals, so each signal turned on above is turned off again in the same order.
                if (WhiteSignalActivated) {
                    dynSigTowSSCh.HandleSignal(dynSigTowSSCh.WhiteSignalDigitalOutConfiguration, false, WhiteSignalInterval);
                }

                if (BlueSignalActivated) {
                    dynSigTowSSCh.HandleSignal(dynSigTowSSCh.BlueSignalDigitalOutConfiguration, false, BlueSignalInterval);
                }
                if (GreenSignalActivated) {
                    dynSigTowSSCh.HandleSignal(dynSigTowSSCh.GreenSignalDigitalOutConfiguration, false, GreenSignalInterval);
                }

                if (YellowSignalActivated) {
                    dynSigTowSSCh.HandleSignal(dynSigTowSSCh.YellowSignalDigitalOutConfiguration, false, YellowSignalInterval);
                }

                if (RedSignalActivated) {
                    dynSigTowSSCh.HandleSignal(dynSigTowSSCh.RedSignalDigitalOutConfiguration, false, RedSignalInterval);
                }

                if (AcousticSignalActivated) {
                    dynSigTowSSCh.HandleSignal(dynSigTowSSCh.AcousticSignalDigitalOutConfiguration, false, AcousticSignalInterval);
                }

            }
            finally {
                // Runs even if a HandleSignal call throws, so a channel initialized only for this
                // test is deinitialized on every exit.
                if (!prevInitState) {
                    dynSigTowSSCh.DeInit();
                }
            }
            // Success is reported once both passes finish, even when no signal flag is set and
            // nothing was driven.
            return new ComposableActionResult(true);
        }
        
    }
}
