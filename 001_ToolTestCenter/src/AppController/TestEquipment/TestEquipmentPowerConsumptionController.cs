/*
 * Exposes four readings, the current and voltage of a 12V and a 24V power line, each taken from a
 * numerical input channel chosen by name in the configuration. UpdateComposableProperties fills
 * the four channel combo boxes with the names of the linked channels, so only existing channels
 * can be picked. Each Get method looks up its configured name in the linked collection, reads that
 * channel once and returns the data value. A lookup that yields nothing raises an exception naming
 * the unconfigured channel. The lifecycle hooks do no work.
 */
using CALREFEN.Composables;
using CALREFEN.Driver;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tool.TestCenter.AppController.TestEquipment
{
    /// <summary>
    /// Controller for power consumption measurement
    /// </summary>
    [ComposableType(ComposableKind.TestEquipment, "Power Consumption Equipment", description: "Power Consumption Equipment")]
    public class TestEquipmentPowerConsumptionController : InitializableComposableBase, ITestEquipmentPowerConsumptionController
    {
        /// <summary>
        /// Holds the property names used both by the Property attributes and by the lookups in
        /// UpdateComposableProperties, so both sides match on the same strings.
        /// </summary>
        private static class PropertyNames
        {
            public const string PowerLineMeasurementCategory = "Power Line Measurement";
            public const string PowerLine12VCurrentChannel = "PowerLine12VCurrentChannel";
            public const string PowerLine12VVoltageChannel = "PowerLine12VVoltageChannel";
            public const string PowerLine24VCurrentChannel = "PowerLine24VCurrentChannel";
            public const string PowerLine24VVoltageChannel = "PowerLine24VVoltageChannel";
        }

        /// <summary>
        /// The 12V power line current input
        /// </summary>
        [Property(name: PropertyNames.PowerLine12VCurrentChannel,
                  displayName: "12V Power Line Current Channel",
                  category: PropertyNames.PowerLineMeasurementCategory,
                  description: "Name of the numerical input channel for current measurements of the 12V power line.",
                  defaultValue: "",
                  EditorType = CALREFEN.Common.Constants.EditorType.ComboBox,
                  SortOrder = 171)]
        public string PowerLine12VCurrentChannel { get; set; }

        /// <summary>
        /// The 12V power line voltage input
        /// </summary>
        [Property(
            name: PropertyNames.PowerLine12VVoltageChannel,
            displayName: "12V Power Line Voltage Channel",
            category: PropertyNames.PowerLineMeasurementCategory,
            description: "Name of the numerical input channel for voltage measurements of the 12V power line.",
            defaultValue: "",
            EditorType = CALREFEN.Common.Constants.EditorType.ComboBox,
            SortOrder = 172)]
        public string PowerLine12VVoltageChannel { get; set; }

        /// <summary>
        /// The 24V power line current input
        /// </summary>
        [Property(
            name: PropertyNames.PowerLine24VCurrentChannel,
            displayName: "24V Power Line Current Channel",
            category: PropertyNames.PowerLineMeasurementCategory,
            description: "Name of the numerical input channel for current measurements of the 24V power line.",
            defaultValue: "",
            EditorType = CALREFEN.Common.Constants.EditorType.ComboBox,
            SortOrder = 173)]
        public string PowerLine24VCurrentChannel { get; set; }

        /// <summary>
        /// The 24V power line voltage input
        /// </summary>
        [Property(
            name: PropertyNames.PowerLine24VVoltageChannel,
            displayName: "24V Power Line Voltage Channel",
            category: PropertyNames.PowerLineMeasurementCategory,
            description: "Name of the numerical input channel for voltage measurements of the 24V power line.",
            defaultValue: "",
            EditorType = CALREFEN.Common.Constants.EditorType.ComboBox,
            SortOrder = 174)]
        public string PowerLine24VVoltageChannel { get; set; }

        /// <summary>
        /// These linked channels are both the source of the combo-box choices and the objects read
        /// by the Get methods.
        /// </summary>
        [ComposableLink(ComposableKind.NumericalInputChannel, 5, 0, 10)]
        public IComposableCollection<INumericalInputChannel> NumericalInputChannels { get; set; }

        public TestEquipmentPowerConsumptionController()
        {
        }

        public override void PreSubcomponentsInit()
        {
        }

        public override bool PostSubcomponentsInit()
        {
            return true;
        }

        public override void PreSubcomponentsDeInit()
        {
        }

        /// <summary>
        /// Starts from the base property list, then assigns one shared array of channel names as
        /// the choices for all four channel properties. With channels named A and B, every combo
        /// box offers A and B; with no linked collection, each gets an empty array. Single throws
        /// unless exactly one property carries each name, so a constant renamed without its
        /// attribute breaks this method.
        /// </summary>
        protected override List<PropertyAttribute> UpdateComposableProperties(List<PropertyAttribute> properties)
        {
            var result = base.UpdateComposableProperties(properties);
            var availableNumericalInputChannelNames = NumericalInputChannels?.Select(x => x.Name).ToArray() ?? new string[0];
            result.Single(x => x.Name == PropertyNames.PowerLine12VCurrentChannel).AvailableValues = availableNumericalInputChannelNames;
            result.Single(x => x.Name == PropertyNames.PowerLine12VVoltageChannel).AvailableValues = availableNumericalInputChannelNames;
            result.Single(x => x.Name == PropertyNames.PowerLine24VCurrentChannel).AvailableValues = availableNumericalInputChannelNames;
            result.Single(x => x.Name == PropertyNames.PowerLine24VVoltageChannel).AvailableValues = availableNumericalInputChannelNames;

            return result;
        }

        public double Get12VPowerLineCurrent()
        {
            // This is null if the collection is missing or if the indexer yields null for the
            // configured name, and both cases end in the exception below.
            var powerLineNumericalInput = NumericalInputChannels?[PowerLine12VCurrentChannel];

            if (powerLineNumericalInput == null)
            {
                throw new Exception("12V Power Line Current Channel is not configured!");
            }

            // Reads the channel afresh on every call and returns only the Data part of the result.
            return powerLineNumericalInput.Read().Data;
        }

        public double Get12VPowerLineVoltage()
        {
            var powerLineNumericalInput = NumericalInputChannels?[PowerLine12VVoltageChannel];

            if (powerLineNumericalInput == null)
            {
                throw new Exception("12 Power Line Voltage Channel is not configured!");
            }

            return powerLineNumericalInput.Read().Data;
        }

        /// <summary>
        /// Throws before any read if the 24V current channel name does not resolve.
        /// </summary>
        public double Get24VPowerLineCurrent()
        {
            var powerLineNumericalInput = NumericalInputChannels?[PowerLine24VCurrentChannel];

            if (powerLineNumericalInput == null)
            {
                throw new Exception("24V Power Line Current Channel is not configured!");
            }

            return powerLineNumericalInput.Read().Data;
        }

        /// <summary>
        /// Follows the same pattern as the other three getters and differs only in which property
        /// names the channel and in the exception text.
        /// </summary>
        public double Get24VPowerLineVoltage()
        {
            var powerLineNumericalInput = NumericalInputChannels?[PowerLine24VVoltageChannel];

            if (powerLineNumericalInput == null)
            {
                throw new Exception("24V Power Line Voltage Channel is not configured!");
            }

            return powerLineNumericalInput.Read().Data;
        }
    }
}
