/*
 * Base for Nagy measurement devices on Profibus. It builds a single measurement unit and links it
 * to the device. When given a Profibus interface, it also chains the unit to a new Profibus
 * channel and that channel to the interface. Direct links to Nagy input channels are refused;
 * other targets go to the base rule.
 */
using CALREFEN.Common.Extensions;
using CALREFEN.Composables;
using CALREFEN.Driver.Collections;
using CALREFEN.Driver.MeasurementUnits;
using System;

namespace CALREFEN.Driver.Nagy
{
    public abstract class NagyProfibusDeviceBase : DeviceBase
    {
        #region Properties

        protected GarmerioNagyMeasurementUnit NagyMeasurementUnit { get; private set; }

        [ComposableLink(ComposableKind.MeasurementUnit, 0, 1, 1)]
        public IComposableCollection<IMeasurementUnit> MeasurementUnits { get; set; }

        #endregion

        #region Private Members

        private void CreateMeasurementUnit()
        {
            NagyMeasurementUnit = new GarmerioNagyMeasurementUnit();
            AddLink(NagyMeasurementUnit, validate: false);
        }

        #endregion


        #region DeviceBase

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
        /// Subclasses that call this base method get the unit before they add their own links to
        /// it.
        /// </summary>
        public override void CreateChildComponents()
        {
            CreateMeasurementUnit();
        }

        #endregion

        /// <summary>
        /// Throws before building anything if the interface is null. Otherwise it creates a new
        /// measurement unit, replacing NagyMeasurementUnit, and renames the device.
        /// </summary>
        protected void CreateChildren(IProfibusDevice fnlProfibusInterface)
        {
            if (fnlProfibusInterface == null)
            {
                throw new ArgumentNullException("fnlProfibusInterface".Localize());
            }

            CreateMeasurementUnit();

            Name = "Nagy SRM-50 PB";

            var nagyChannel = new NagyProfibusChannel();
            nagyChannel.AddLink(fnlProfibusInterface, validate: false);

            NagyMeasurementUnit.AddLink(nagyChannel, validate: false);
        }
    }
}
