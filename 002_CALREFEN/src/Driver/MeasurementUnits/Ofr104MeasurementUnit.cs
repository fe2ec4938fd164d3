/*
 * Configures a reflection measurement unit that runs as either of two device types, chosen in the
 * Type property. Before subcomponent init it fills any unset swivel output and feedback bit
 * settings for the white and black references with type-dependent defaults. It wires those
 * settings to the first linked digital channels and then lets the base init run on the completed
 * settings. It also builds the blue LED swivel and requires a reflection spectrum source. It picks
 * lamp ranges by LED colour, stamps the lamp type on connected lamps, and shows swivel and type
 * settings in the editor only when they apply.
 */
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Driver.Spectrometer.Centaurus;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.Driver.MeasurementUnits
{
    [ComposableType(ComposableKind.MeasurementUnit, "OFR 104", "OFR 104|155")]
    public class Ofr104MeasurementUnit : ReflectionMeasurementUnit
    {
        /// <summary>
        /// The measuring beam defaults to Off for this unit. It is set in the constructor so it is
        /// in place before any configuration or init runs.
        /// </summary>
        public Ofr104MeasurementUnit()
        {
            DefaultMeasuringBeamState = MeasuringBeamState.Off;
        }

        public override string GenericRootName => "OFR";

        /// <summary>
        /// Only the two listed types can be picked in the editor. The type selects the white
        /// swivel's default bits and feedback inversion in PreSubcomponentsInit, and the selector
        /// is shown only in service mode.
        /// </summary>
        [Property(nameof(OfrType), nameof(Type), "OFR", "", OfrType.Ofr104,
            SortOrder = 3, AvailableValues = new object[] { OfrType.Ofr104, OfrType.Ofr155 }, EditorType = EditorType.Dropdown)]
        public OfrType Type { get; set; }

        [ComposableLink(ComposableKind.DigitalInputChannel, 30, 0, 1)]
        public override IComposableCollection<IDigitalInputChannel> DigitalInputChannels { get; set; }

        [ComposableLink(ComposableKind.DigitalOutputChannel, 40, 1, 1)]
        public override IComposableCollection<IDigitalOutputChannel> DigitalOutputChannels { get; set; }

        /// <summary>
        /// When true, PreSubcomponentsInit fills the white output and feedback bit settings, and
        /// the refresh shows them together with the white delay. Defaults to on.
        /// </summary>
        [Property(nameof(HasSwivelingWhiteReference), "Has Swiveling White Reference", "OFR", "HasSwivelingReference_Description", true,
            SortOrder = 120, MayAffectOtherProperties = true)]
        public override bool HasSwivelingWhiteReference { get; set; }

        [Property(nameof(WhiteReferenceBitConfiguration), "White Reference Bit", "OFR", "ReferenceBitConfiguration_Description",
            EditorType = EditorType.Composite, SortOrder = 5)]
        public override DigitalOutConfiguration WhiteReferenceBitConfiguration { get; set; }

        [Property(nameof(WhiteReferenceDelayMs), "Swivel Delay [ms] White Reference", "OFR", "ReferenceDelayMs_Description", 100, 0, 10000,
            SortOrder = 125)]
        public override int WhiteReferenceDelayMs { get; set; }

        [Property(nameof(WhiteReferenceFeedbackBitConfiguration), "White Reference Feedback Bit", "OFR", "ReferenceFeedbackBitConfiguration_Description",
            EditorType = EditorType.Composite, SortOrder = 7)]
        public override DigitalInConfiguration WhiteReferenceFeedbackBitConfiguration { get; set; }

        /// <summary>
        /// The black swivel is off by default, so its bit settings stay untouched and hidden unless
        /// it is enabled.
        /// </summary>
        [Property(nameof(HasSwivelingBlackReference), "Has Swiveling Black Reference", "OFR", "HasSwivelingReference_Description", false,
            SortOrder = 130, MayAffectOtherProperties = true)]
        public override bool HasSwivelingBlackReference { get; set; }

        [Property(nameof(BlackReferenceBitConfiguration), "Black Reference Bit", "OFR", "ReferenceBitConfiguration_Description",
            EditorType = EditorType.Composite)]
        public override DigitalOutConfiguration BlackReferenceBitConfiguration { get; set; }

        [Property(nameof(BlackReferenceDelayMs), "Swivel Delay [ms] Black Reference", "OFR", "ReferenceDelayMs_Description", 100, 0, 10000,
            SortOrder = 135)]
        public override int BlackReferenceDelayMs { get; set; }

        [Property(nameof(BlackReferenceFeedbackBitConfiguration), "Black Reference Feedback Bit", "OFR", "ReferenceFeedbackBitConfiguration_Description",
            EditorType = EditorType.Composite)]
        public override DigitalInConfiguration BlackReferenceFeedbackBitConfiguration { get; set; }

        /// <summary>
        /// Chooses between the blue and the white lamp index in AutoRangeDetectLampSpecial.
        /// </summary>
        [Property(nameof(HasBlueLed), "Use blue LED", "OFR", "Use blue LED", true, SortOrder = 140)]
        public override bool HasBlueLed { get; set; }

        /// <summary>
        /// Defaults are applied only where a value is missing. A null setting is created, a zero
        /// Values word gets the default bit as both value and mask, and an empty channel id gets
        /// the first linked channel. Settings with any nonzero Values keep their own bits and
        /// inversion. If no channel is linked, the id stays Guid.Empty.
        /// </summary>
        public override void PreSubcomponentsInit()
        {
            var inputChannel = DigitalInputChannels.FirstOrDefault()?.UniqueID ?? Guid.Empty;
            var outputChannel = DigitalOutputChannels.FirstOrDefault()?.UniqueID ?? Guid.Empty;

            if (HasSwivelingWhiteReference)
            {
                if (WhiteReferenceBitConfiguration == null)
                    WhiteReferenceBitConfiguration = new DigitalOutConfiguration();

                // Example: Ofr104 drives and reads Bit2 with inverted feedback, while Ofr155 (or
                // any other type) uses Bit1 with non-inverted feedback.
                var bitStartWhiteReference = Type == OfrType.Ofr104 ? WordBitMask.Bit2 : WordBitMask.Bit1;

                if (WhiteReferenceBitConfiguration?.Values == 0)
                {
                    WhiteReferenceBitConfiguration.Values = bitStartWhiteReference;
                    WhiteReferenceBitConfiguration.Mask = bitStartWhiteReference;
                    WhiteReferenceBitConfiguration.Invert = false;
                }

                if (WhiteReferenceBitConfiguration.DigitalOutputChannelId == Guid.Empty)
                {
                    WhiteReferenceBitConfiguration.DigitalOutputChannelId = outputChannel;
                }

                if (WhiteReferenceFeedbackBitConfiguration == null)
                {
                    WhiteReferenceFeedbackBitConfiguration = new DigitalInConfiguration();
                }

                if (WhiteReferenceFeedbackBitConfiguration?.Values == 0)
                {
                    WhiteReferenceFeedbackBitConfiguration.Values = bitStartWhiteReference;
                    WhiteReferenceFeedbackBitConfiguration.Mask = bitStartWhiteReference;
                    WhiteReferenceFeedbackBitConfiguration.Invert = Type == OfrType.Ofr104;
                }

                if (WhiteReferenceFeedbackBitConfiguration.DigitalInputChannelId == Guid.Empty)
                {
                    WhiteReferenceFeedbackBitConfiguration.DigitalInputChannelId = inputChannel;
                }
            }

            if (HasSwivelingBlackReference)
            {
                if (BlackReferenceBitConfiguration == null)
                    BlackReferenceBitConfiguration = new DigitalOutConfiguration();

                // The black swivel defaults to Bit1 whatever the type, and its defaulted feedback
                // is always read inverted.
                var bitStartBlackReference = WordBitMask.Bit1;

                if (BlackReferenceBitConfiguration?.Values == 0)
                {
                    BlackReferenceBitConfiguration.Values = bitStartBlackReference;
                    BlackReferenceBitConfiguration.Mask = bitStartBlackReference;
                    BlackReferenceBitConfiguration.Invert = false;
                }

                if (BlackReferenceBitConfiguration.DigitalOutputChannelId == Guid.Empty)
                {
                    BlackReferenceBitConfiguration.DigitalOutputChannelId = outputChannel;
                }

                if (BlackReferenceFeedbackBitConfiguration == null)
                {
                    BlackReferenceFeedbackBitConfiguration = new DigitalInConfiguration();
                }

                if (BlackReferenceFeedbackBitConfiguration?.Values == 0)
                {
                    BlackReferenceFeedbackBitConfiguration.Values = bitStartBlackReference;
                    BlackReferenceFeedbackBitConfiguration.Mask = bitStartBlackReference;
                    BlackReferenceFeedbackBitConfiguration.Invert = true;
                }

                if (BlackReferenceFeedbackBitConfiguration.DigitalInputChannelId == Guid.Empty)
                {
                    BlackReferenceFeedbackBitConfiguration.DigitalInputChannelId = inputChannel;
                }
            }

            // Base init runs last so it sees the filled-in settings and channel ids.
            base.PreSubcomponentsInit();
        }

        /// <summary>
        /// Without an output channel, no blue swivel is built and BlueSwivel keeps its current
        /// value. Otherwise a swivel is built whose control output uses bit 0 of that channel.
        /// </summary>
        protected override void PrepareBlueLedActivation(IDigitalOutputChannel blueDO)
        {
            if (blueDO == null) return;
            var controlOut = new Swivel.ControlOut(blueDO, ByteBitMask.Bit0, true, 0, ByteBitMask.Mask0_7);
            BlueSwivel = new Swivel(controlOut, null, null, 0, this);
        }

        /// <summary>
        /// Replaces the base check rather than extending it: the unit is accepted when at least one
        /// source is Reflection, whatever the other sources are. With no sources at all, All is
        /// true on the empty set, so it throws.
        /// </summary>
        protected override void CheckSpectrumSourceTypes()
        {
            if (SpectrumSources.All(ss => ss.SpectralType != SpectralMeasurementChannelType.Reflection))
            {
                throw new ComposableException(UniqueID,
                    string.Format(StringExtensions.Localize("Missing spectrum source of spectral type '{0}'"),
                        SpectralMeasurementChannelType.Reflection), Name);
            }
        }

        /// <summary>
        /// GetLampRange writes both range bounds. A result of 0 to 0 is treated as no usable range
        /// for this range index and spectrometer, and init stops. On success, every connected lamp
        /// of that lamp class gets the lamp index cast to its lamp type enum; for example,
        /// HasBlueLed true sets index 8 on all of them.
        /// </summary>
        protected override bool AutoRangeDetectLampSpecial(int rangeIndex, ref double minWave, ref double maxWave, bool cooledNir)
        {
            const int lampTypeIndexBlue = 8;
            const int lampTypeIndexWhite = 7;

            var lampType = HasBlueLed ? lampTypeIndexBlue : lampTypeIndexWhite;
            AutoWaveRangeDetection.GetLampRange(rangeIndex, lampType, out minWave, out maxWave, cooledNir);

            if (minWave == 0 && maxWave == 0)
            {
                throw new DataServiceException(UniqueID,
                    StringExtensions.Localize(
                        "The configured blue LED is not suitable for the operation with the spectrometer modules found during initialization."),
                    Name, null);
            }

            var lamps = new List<CenSpectrometerContinuousNot711LampBase>();
            GetConnectedChildObjectsOfType<CenSpectrometerContinuousNot711LampBase, CenSpectrometerContinuousNot711LampBase>(this, lamps);
            lamps.ForEach(x => x.Type = (SpectralContinuousLampBase.LampTypeContinousCen)lampType);
            return true;
        }

        /// <summary>
        /// The base result is ignored and true is always returned. Each swivel's bit, feedback and
        /// delay entries are shown only when that swivel is enabled, so enabling the black swivel
        /// reveals three entries.
        /// </summary>
        public override bool RefreshConfigurationProperties()
        {
            base.RefreshConfigurationProperties();
            var localProps = ((IComposable)this).ComposableProperties;

            bool useSwitching = HasSwivelingBlackReference;
            ShowConfigurationProperty(localProps, nameof(BlackReferenceBitConfiguration),
                useSwitching);
            ShowConfigurationProperty(localProps, nameof(BlackReferenceFeedbackBitConfiguration),
                useSwitching);
            ShowConfigurationProperty(localProps, nameof(BlackReferenceDelayMs), useSwitching);

            useSwitching = HasSwivelingWhiteReference;
            ShowConfigurationProperty(localProps, nameof(WhiteReferenceBitConfiguration),
                useSwitching);
            ShowConfigurationProperty(localProps, nameof(WhiteReferenceFeedbackBitConfiguration),
                useSwitching);
            ShowConfigurationProperty(localProps, nameof(WhiteReferenceDelayMs), useSwitching);

            // The type selector is visible only in service mode.
            ShowConfigurationProperty(localProps, nameof(OfrType), ServiceMode);

            return true;
        }
    }
}
