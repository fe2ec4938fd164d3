using System.Collections.Generic;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.Driver.Core
{
    /// <summary>
    /// Base implementation for any generic specific input channel
    /// </summary>
    public abstract class DigitalInputChannelBase : MeasurementChannelBase<DigitalChannelData>, IDigitalInputChannel
    {
        private static class PropertyNames
        {
            public const string IsEnabledName = "IsEnabled";
        }
        
        /// <inheritdoc />
        [Composables.Property(nameof(IsEnabled), "Enabled", "General", "If true, the digital channel will be enabled and can be used", true)]
        public override bool IsEnabled { get; set; }
        
        /// <summary>
        /// Returns the length of the digital channel, i.e. the amount of bools stored
        /// </summary>
        public abstract int Length { get; }

        /// <summary>
        /// Whether to "swap" this channel depending on the device supporting swivel - useful for context dependent information
        /// </summary>
        public virtual bool InvertForSwivel => false;

        /// <inheritdoc />
        public DigitalChannelParameter GetDigitalChannelParameter()
        {
            // Digital inputs carry no initial data, hence the trailing null.
            return new DigitalChannelParameter(Name, UniqueID, IsInitialized,
                DigitalChannelType.Input, Length, null);
        }

        /// <summary>
        /// Advertises the PaDiDo internal IO pointer to a passed composable, when no input is available to set/get a value
        /// </summary>      
        /// <param name="composable">Composable which requires a digital internal PaDiDO pointer</param>
        protected void AdvertiseAndCheckInternalDio(IComposable composable)
        {
            var parentDevices = new List<ISpectrometerDevice>();
            // When this channel belongs to a spectrometer device, that device's enabled state
            // decides; a free-standing channel falls back to its own IsEnabled.
            GetConnectedParentObjectsOfType<ISpectrometerDevice, ISpectrometerDevice>(this, parentDevices);

            //Check if the given device is enabled by looking through the registered parent objects
            var device1Enabled = parentDevices.Count > 0 ? IsParentDeviceEnabled() : IsEnabled;

            var parent2Devices = new List<ISpectrometerDevice>();
            GetConnectedParentObjectsOfType<ISpectrometerDevice, ISpectrometerDevice>(composable, parent2Devices);

            // Same rule for the other composable. Without a parent device it must implement
            // IInitializable, or the cast throws.
            var device2Enabled = parent2Devices.Count > 0 ? composable.IsParentDeviceEnabled() : ((IInitializable)composable).IsEnabled;

            // Non-short-circuit AND, but both sides are already computed booleans, so nothing
            // extra is evaluated.
            if (device1Enabled & device2Enabled)
            {
                throw new DuplicateObjectException(this.UniqueID, composable.UniqueID, "digital input", this.Name, composable.Name);
            }            
        }
    }
}
