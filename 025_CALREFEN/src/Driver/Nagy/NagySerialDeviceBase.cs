/*
 * Base for serial Nagy devices. CreateChildren builds one or two measurement units, each with its
 * own serial channel, and all of them share the same hardware interface. Nagy input channels
 * cannot be linked to the device directly; other link requests fall through to the base check.
 */
using CALREFEN.Composables;
using CALREFEN.Driver.Collections;
using CALREFEN.Driver.MeasurementUnits;
using System;

namespace CALREFEN.Driver.Nagy
{
    public abstract class NagySerialDeviceBase : DeviceBase
    {
        [ComposableLink(ComposableKind.MeasurementUnit, 0, 1, 2)]
        public IComposableCollection<IMeasurementUnit> MeasurementUnits { get; set; }

        public override bool CanAddLink(IComposable target)
        {
            switch (target)
            {
                case INagyInputChannel _:
                    return false;
            }
            return base.CanAddLink(target);
        }

        /// <summary>
        /// Creates a unit with both digit counts set to 0 and the given channel indices. It then
        /// links device to unit, unit to a new serial channel, and channel to the hardware
        /// interface.
        /// </summary>
        private void AppendMu(uint resistanceChannelIndex, int distanceChannelIndex, INagySerialHardwareInterface hardwareInterface)
        {
            var nagyMeasurementUnit =
                                new GarmerioNagyMeasurementUnit
                                {
                                    NumberOfDigitsDistance = 0,
                                    NumberOfDigitsResistance = 0,
                                    ChannelIndex = resistanceChannelIndex,
                                    DistanceChannelIndex = distanceChannelIndex
                                };

            AddLink(nagyMeasurementUnit, validate: false);

            var nagyChannel = new NAGYSerialChannel();
            nagyMeasurementUnit.AddLink(nagyChannel, validate: false);

            nagyChannel.AddLink(hardwareInterface, validate: false);
        }


        protected void CreateChildren(INagySerialHardwareInterface hardwareInterface, bool twoHeads = false)
        {
            if (hardwareInterface == null) throw new ArgumentNullException("hardwareInterface");

            Name = twoHeads ? "Nagy SRM-50(2)" : "Nagy SRM-50";

            // With twoHeads false, the single unit uses resistance 0 and distance 1. With twoHeads
            // true, the two units use 0/2 and 1/3.
            AppendMu(resistanceChannelIndex: 0, distanceChannelIndex: twoHeads ? 2 : 1, hardwareInterface: hardwareInterface);

            if (twoHeads)
            {
                AppendMu(resistanceChannelIndex: 1, distanceChannelIndex: 3, hardwareInterface: hardwareInterface);
            }

        }
    }
}
