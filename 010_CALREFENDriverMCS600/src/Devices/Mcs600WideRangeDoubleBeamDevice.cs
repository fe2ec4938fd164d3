/*
 * Defines a transmission and a reflection device for a wide-range VIS-NIR rack, both on the wide
 * bypass descriptor. On top of the inherited sample slot and module indexes, they add bypass slot
 * and module indexes for VIS and NIR, stored through the base helpers. CreateChildComponents links
 * a measurement unit, creates its children and then writes a fixed slot layout. The reflection
 * subclass clears _isTransmission in its constructor, and that flag is passed into CreateChildren.
 */
using System;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.MeasurementUnits;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Composables;
using CALREFEN.Common.Constants;

namespace CALREFEN.Driver.MCS600.Devices
{
    [ComposableType(ComposableKind.Device,
        "Spectrometer.MCS600.VIS-NIR DB",
        "Spectrometer.MCS6xx Transmission.Double beam with CLH 606 / SVS 600 (VIS-NIR)")]
    public class Mcs600WideRangeDoubleBeamDevice : Mcs600WideRangeSingleBeamDevice
    {

        /// <summary>
        /// The slot helpers take the range before the channel, while the module helpers below take
        /// the channel first; keep that order when adding channels.
        /// </summary>
        public uint SlotIndexBypassNIR
        {
            get { return GetSlotIndex(SpectralRange.NIR, SpectralMeasurementChannelType.Bypass); }
            set { SetSlotIndex(value, SpectralRange.NIR, SpectralMeasurementChannelType.Bypass); }
        }

        public uint ModuleIndexBypassNIR
        {
            get { return GetModuleIndex(SpectralMeasurementChannelType.Bypass, SpectralRange.NIR); }
            set { SetModuleIndex(SpectralMeasurementChannelType.Bypass, SpectralRange.NIR, value); }
        }

        public uint SlotIndexBypassVIS
        {
            get { return GetSlotIndex(SpectralRange.VIS, SpectralMeasurementChannelType.Bypass); }
            set { SetSlotIndex(value, SpectralRange.VIS, SpectralMeasurementChannelType.Bypass); }
        }

        public uint ModuleIndexBypassVIS
        {
            get { return GetModuleIndex(SpectralMeasurementChannelType.Bypass, SpectralRange.VIS); }
            set { SetModuleIndex(SpectralMeasurementChannelType.Bypass, SpectralRange.VIS, value); }
        }


        /// <summary>
        /// The flag passed here is _isTransmission as this class inherits it, since only the
        /// reflection subclass assigns it.
        /// </summary>
        public override void CreateChildComponents()
        {
            var measurementUnit = new TransmissionMeasurementUnit();
            AddLink(measurementUnit);
            CreateChildren(this, measurementUnit, ModulesDescriptorType.WideBypassSVSTransmission,
                false, false, false, _isTransmission, false, false, false, true, true, false);

            measurementUnit.VerifyIntegrationTime = false;
            // Sets the reference, not the dark, to zero on external reference; the reflection
            // override does the opposite.
            measurementUnit.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.SetReferenceOnZero;

            DefaultMeasuringBeamState = MeasuringBeamState.Sample;
            LampShutterSwitchingTimeMs = 2500;
            LampShutterSwitchingOffTimeMs = 2500;

            // Slot layout is sample VIS 0, sample NIR 1, bypass VIS 2 and bypass NIR 3. Each
            // channel uses module 0 of its slot.
            SlotIndexSampleVIS = 0;
            ModuleIndexSampleVIS = 0;
            SlotIndexSampleNIR = 1;
            ModuleIndexSampleNIR = 0;

            SlotIndexBypassVIS = 2;
            ModuleIndexBypassVIS = 0;
            SlotIndexBypassNIR = 3;
            ModuleIndexBypassNIR = 0;
        }
    }

    [ComposableType(ComposableKind.Device,
        "Spectrometer.MCS600.VIS-NIR DB R",
        "Spectrometer.MCS6xx Reflection.Double beam with CLH 606 / SVS 600 (VIS-NIR)")]
    public class Mcs600WideRangeDoubleBeamDevice_R : Mcs600WideRangeDoubleBeamDevice
    {
        /// <summary>
        /// base() runs before this body, so any value the base chain gave _isTransmission is
        /// overwritten with false before CreateChildComponents can read it.
        /// </summary>
        public Mcs600WideRangeDoubleBeamDevice_R() : base()
        {
            _isTransmission = false;
        }
        
        /// <summary>
        /// Repeats the parent's setup instead of calling base, because base would create and link a
        /// TransmissionMeasurementUnit. The descriptor stays WideBypassSVSTransmission, while the
        /// flag passed in is now false.
        /// </summary>
        public override void CreateChildComponents()
        {
            var measurementUnit = new ReflectionMeasurementUnit();
            AddLink(measurementUnit);
            CreateChildren(this, measurementUnit, ModulesDescriptorType.WideBypassSVSTransmission,
                false, false, false, _isTransmission, false, false, false, true, true, false);

            measurementUnit.VerifyIntegrationTime = false;
            measurementUnit.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.SetDarkOnZero;

            DefaultMeasuringBeamState = MeasuringBeamState.Sample;
            LampShutterSwitchingTimeMs = 2500;
            LampShutterSwitchingOffTimeMs = 2500;

            // The slot and module layout matches the transmission device, so change both together
            // if the wiring moves.
            SlotIndexSampleVIS = 0;
            ModuleIndexSampleVIS = 0;
            SlotIndexSampleNIR = 1;
            ModuleIndexSampleNIR = 0;

            SlotIndexBypassVIS = 2;
            ModuleIndexBypassVIS = 0;
            SlotIndexBypassNIR = 3;
            ModuleIndexBypassNIR = 0;
        }

    }
}
