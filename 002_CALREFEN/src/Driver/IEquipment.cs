using CALREFEN.Common;
using CALREFEN.Composables;
using CALREFEN.Driver.Data;
using System.Collections.Generic;

namespace CALREFEN.Driver
{
    /// <summary>
    /// Top-level container of devices, measurement units and channels. Collections without
    /// "FullCollection" leave out hidden items.
    /// </summary>
    public interface IEquipment : IInitializable, IComposable
    {
        /// <summary>
        /// Devices and measurement units are separate collections.
        /// </summary>
        IComposableCollection<IDevice> Devices { get; }
        IComposableCollection<IMeasurementUnit> MeasurementUnits { get; }
        /// <summary>
        /// Gets a measurement unit by index
        /// </summary>
        /// <param name="index">Index of unit and channel</param>
        IMeasurementUnit GetMeasurementUnit(int index);

        /// <summary>
        /// Returns ALL the measurement units including measurement units which are not reported to the outside
        /// </summary>
        IComposableCollection<IMeasurementUnit> MeasurementUnitFullCollection { get; }

        /// <summary>
        ///Returns all known spectral measurement units
        /// </summary>
        IList<ISpectralMeasurementUnit> SpectralMeasurementUnits { get; }

        /// <summary>
        /// Returns all known single value measurement units
        /// </summary>
        IList<INumericalMeasurementUnit> NumericalMeasurementUnits { get; }

        /// <summary>
        /// Only channels that are reported to the outside.
        /// </summary>
        IComposableCollection<IDigitalInputChannel> DigitalInputChannels { get; }

        /// <summary>
        /// Returns ALL the digital input channels including measurement units which are not reported to the outside
        /// </summary>
        IComposableCollection<IDigitalInputChannel> DigitalInputChannelFullCollection { get; }

        /// <summary>
        /// Gets the digital output channels
        /// </summary>
        IComposableCollection<IDigitalOutputChannel> DigitalOutputChannels { get; }

        /// <summary>
        /// Returns ALL the digital output channels including output channels which are not reported to the outside
        /// </summary>
        IComposableCollection<IDigitalOutputChannel> DigitalOutputChannelFullCollection { get; }

        /// <summary>
        /// Gets the numerical input channels
        /// </summary>
        /// <returns>Numerical input channels</returns>
        IComposableCollection<INumericalInputChannel> NumericalInputChannels { get; }

        /// <summary>
        /// Returns ALL the numerical input channels including inpout channels which are not reported to the outside
        /// </summary>
        IComposableCollection<INumericalInputChannel> NumericalInputChannelFullCollection { get; }

        /// <summary>
        /// Gets the numerical output channels
        /// </summary>
        /// <returns>Numerical output channels</returns>
        IComposableCollection<INumericalOutputChannel> NumericalOutputChannels { get; }

        /// <summary>
        /// Returns ALL the numerical output channels including output channels which are not reported to the outside
        /// </summary>
        IComposableCollection<INumericalOutputChannel> NumericalOutputChannelFullCollection { get; }

        /// <summary>
        /// Only the full collection is exposed for system status channels.
        /// </summary>
        IComposableCollection<ISystemStatusChannel> SystemStatusChannelFullCollection { get; }

        /// <summary>
        /// Gets the first registered positioning channel
        /// </summary>
        /// <returns>Gets the first (registered) positioning channel.</returns>
        IPositioningChannel PositioningChannel { get; }

        /// <summary>
        /// Gets positioning channels 
        /// </summary>
        /// <returns>Gets positioning channels.</returns>
        IComposableCollection<IPositioningChannel> PositioningChannels { get; }

        /// <summary>
        /// Returns ALL positioning channels
        /// </summary>
        IComposableCollection<IPositioningChannel> PositioningChannelFullCollection { get; }

        /// <summary>
        /// Get, change and then apply the parameters; ApplyParameter is meant to make the set
        /// values take effect.
        /// </summary>
        EquipmentParameter GetEquipmentParameter();

        void SetEquipmentParameter(EquipmentParameter equipmentParameter);

        void ApplyParameter();

        /// <summary>
        /// Measurement Data Event. Will be fired, when new data are available
        /// </summary>
        event MeasurementUnitDataEvent DataReadEvent;

        /// <summary>
        /// Measurement Error Event. Will be fired, when measurement error occurs in measurement unit.
        /// </summary>
        event MeasurementUnitErrorEvent ErrorEvent;

        /// <summary>
        /// Returns the control interface for this equipment.
        /// </summary>
        IEquipmentControl GetEquipmentControl();
    }
}
