/*
 * Binds one digital input configuration and one digital output configuration to the first channel
 * of each linked collection, and seeds default bit masks when a configuration is newly created.
 * PreSubcomponentsInit and RefreshConfigurationProperties both call EnsureDefaultDioCfg, so the
 * binding is rechecked before subcomponents initialize and again whenever properties are
 * refreshed. Deinit does nothing here.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using CALREFEN.Composables.Action;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer;

namespace CALREFEN.Driver.TestEquipment {
    /// <summary>
    /// DIO Controller class
    /// </summary>
    [ComposableType(ComposableKind.TestEquipment, "DIO Equipment", "DIO Test Equipment")]
    public class TestEquipmentDioController : InitializableComposableBase, ITestEquipmentDioController {
        [ComposableLink(ComposableKind.DigitalInputChannel, 30, 1, 1)]
        public virtual IComposableCollection<IDigitalInputChannel> DigitalInputChannels { get; set; }

        [ComposableLink(ComposableKind.DigitalOutputChannel, 40, 1, 1)]
        public virtual IComposableCollection<IDigitalOutputChannel> DigitalOutputChannels { get; set; }

        [Property("DigitalOutConfiguration", "Digital outputs", "Hardware", EditorType = EditorType.DynamicRowType, SortOrder = 131)]
        public DigitalOutConfiguration DigitalOutCfg { get; set; }

        [Property("DigitalInConfiguration", "Digital inputs", "Hardware", EditorType = EditorType.DynamicRowType, SortOrder = 132)]
        public DigitalInConfiguration DigitalInCfg { get; set; }

        public override void PreSubcomponentsInit() {
            EnsureDefaultDioCfg();
        }

        public override bool PostSubcomponentsInit() {
            return true;
        }

        public override void PreSubcomponentsDeInit() {}

        public override bool RefreshConfigurationProperties() {
            var dummy = ((IComposable)this).ComposableProperties;
            EnsureDefaultDioCfg();
            return base.RefreshConfigurationProperties();
        }

        /// <summary>
        /// Only the first input channel and the first output channel are used; any further linked
        /// channels are ignored by this method.
        /// </summary>
        private void EnsureDefaultDioCfg() {
            // initRows is captured before the config is created, so default bit masks go only into
            // a brand-new config and never overwrite Values that were already loaded.
            var initRows = DigitalInCfg == null;
            if (DigitalInCfg == null) {
                DigitalInCfg = new DigitalInConfiguration();
            }

            var firstInput = DigitalInputChannels.FirstOrDefault();
            // Rebinds only when the config points at a channel other than the first linked one;
            // with an empty collection firstInput is null, so the config is reset and left without
            // a channel.
            if (DigitalInCfg.Channel != firstInput) {
                DigitalInCfg.ResetChannel();
                if (firstInput != null) {
                    DigitalInCfg.DigitalInputChannelId = firstInput.UniqueID;
                    DigitalInCfg.SetChannel(firstInput);
                    // Example: a config created while no input channel is linked keeps its initial
                    // Values; when a channel is linked later, initRows is false on that call, so
                    // the default mask is not applied then either.
                    if (initRows) {
                        // implicit three trigger outputs, and activation of analyzer spectrometer
                        DigitalInCfg.Values = WordBitMask.Trigger0 | WordBitMask.Trigger1 | WordBitMask.Trigger2 | WordBitMask.StartSpec;
                    }
                }
            }

            // The output side follows the same steps, and initRows is recomputed so the input
            // side's result does not carry over.
            initRows = DigitalOutCfg == null;
            if (DigitalOutCfg == null) {
                DigitalOutCfg = new DigitalOutConfiguration();
            }

            var firstOutput = DigitalOutputChannels.FirstOrDefault();
            if (DigitalOutCfg.Channel != firstOutput) {
                DigitalOutCfg.ResetChannel();
                if (firstOutput != null) {
                    DigitalOutCfg.DigitalOutputChannelId = firstOutput.UniqueID;
                    DigitalOutCfg.SetChannel(firstOutput);
                    if (initRows) {
                        DigitalOutCfg.Values = WordBitMask.DutClock | WordBitMask.ReferClock | WordBitMask.LedDarkChip | WordBitMask.LedDarkMcu;
                    }
                }
            }
        }
    }
}
