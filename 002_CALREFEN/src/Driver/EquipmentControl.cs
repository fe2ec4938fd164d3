namespace CALREFEN.Driver
{
	using LibUsbDotNet;
	using CALREFEN.Babel;
	using CALREFEN.Common;
	using CALREFEN.Common.Constants;
	using CALREFEN.Common.Data;
	using CALREFEN.Common.Extensions;
	using CALREFEN.Common.Logging;
	using CALREFEN.Composables;
	using CALREFEN.Driver.Data;
	using CALREFEN.Driver.Data.PositioningSystem;
	using CALREFEN.Driver.Exceptions;
	using CALREFEN.Driver.Spectrometer;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Handles one complete equipment.
	/// </summary>
	public class EquipmentControl : IEquipmentControl
	{
		#region properties

		/// <summary>
		/// Gets or sets the full name to the configuration file.
		/// </summary>
		public string ConfigurationName { get; set; }

		/// <summary>
		/// The measurement units of the equipment.
		/// </summary>
		public IComposableCollection<IMeasurementUnit> MeasurementUnits { get; set; }

		/// <summary>
		/// Gets the connected digital input channels.
		/// </summary>
		public IComposableCollection<IDigitalInputChannel> DigitalInputChannels { get; set; }

		/// <summary>
		/// Residual part of the connected digital input channels of the equipment, channels of measurement units are not included.
		/// </summary>
		protected IComposableCollection<IDigitalInputChannel> DigitalInputChannelsStandalone { get; set; }

		/// <summary>
		/// Gets the connected digital output channels.
		/// </summary>
		public IComposableCollection<IDigitalOutputChannel> DigitalOutputChannels { get; set; }

		/// <summary>
		/// Residual part of the connected digital output channels of the equipment, channels of measurement units are not included.
		/// </summary>
		protected IComposableCollection<IDigitalOutputChannel> DigitalOutputChannelsStandalone { get; set; }

		/// <summary>
		/// Gets the connected numerical input channels of the equipment.
		/// </summary>
		public IComposableCollection<INumericalInputChannel> NumericalInputChannels { get; set; }

		/// <summary>
		/// Residual part of the connected numerical input channels of the equipment, channels of measurement units are not included.
		/// </summary>
		protected IComposableCollection<INumericalInputChannel> NumericalInputChannelsStandalone { get; set; }

		/// <summary>
		/// Gets the connected numerical output channels of the equipment.
		/// </summary>
		public IComposableCollection<INumericalOutputChannel> NumericalOutputChannels { get; set; }

		/// <summary>
		/// Residual part of the connected numerical output channels of the equipment, channels of measurement units are not included.
		/// </summary>
		protected IComposableCollection<INumericalOutputChannel> NumericalOutputChannelsStandalone { get; set; }

		/// <summary>
		/// Gets the connected positioning channel of the equipment.
		/// </summary>
		public IComposableCollection<IPositioningChannel> PositioningChannels { get; set; }

		/// <summary>
		/// Gets the first positioning channel
		/// </summary>
		public IPositioningChannel PositioningChannel { get => PositioningChannels.FirstOrDefault(); }

		#endregion

		#region public methods

		#region lifecycle

		/// <summary>
		/// Initializes a new instance of the <see cref="EquipmentControl"/> class.
		/// </summary>
		public EquipmentControl()
		{
			this.ConfigurationName = string.Empty;

			// The numerical standalone collections are not set here, so they stay null.
			this.MeasurementUnits = new ComposableCollection<IMeasurementUnit>();
			this.DigitalInputChannels = new ComposableCollection<IDigitalInputChannel>();
			this.DigitalInputChannelsStandalone = new ComposableCollection<IDigitalInputChannel>();
			this.DigitalOutputChannels = new ComposableCollection<IDigitalOutputChannel>();
			this.DigitalOutputChannelsStandalone = new ComposableCollection<IDigitalOutputChannel>();
			this.NumericalInputChannels = new ComposableCollection<INumericalInputChannel>();
			this.NumericalOutputChannels = new ComposableCollection<INumericalOutputChannel>();
			this.PositioningChannels = new ComposableCollection<IPositioningChannel>();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EquipmentControl"/> class.
		/// Note: Specify <paramref name="measurementUnits"/> as enumerable, so it can be created as composable collection on foot.
		/// </summary>
		/// <param name="measurementUnits">The measurement units.</param>
		/// <exception cref="ArgumentNullException">The parameter <paramref name="measurementUnits"/> is null.</exception>
		public EquipmentControl(IEnumerable<IMeasurementUnit> measurementUnits)
			: this(measurementUnits, null)
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="EquipmentControl"/> class.
		/// </summary>
		/// <param name="measurementUnits">The measurement units.</param>
		/// <param name="positioningChannel">The positioning channel.</param>
		/// <exception cref="ArgumentNullException">The parameter <paramref name="measurementUnits"/> is null.</exception>
		public EquipmentControl(IEnumerable<IMeasurementUnit> measurementUnits, IPositioningChannel positioningChannel)
		{
			if (measurementUnits == null)
			{
				throw new ArgumentNullException("measurementUnits");
			}

			// Positioning channels are created first so the optional channel can be added at the
			// end. The standalone collections for numerical channels stay null in this constructor
			// and in the parameterless one.
			this.ConfigurationName = string.Empty;
			this.PositioningChannels = new ComposableCollection<IPositioningChannel>();
			this.DigitalInputChannels = new ComposableCollection<IDigitalInputChannel>();
			this.DigitalInputChannelsStandalone = new ComposableCollection<IDigitalInputChannel>();
			this.DigitalOutputChannels = new ComposableCollection<IDigitalOutputChannel>();
			this.DigitalOutputChannelsStandalone = new ComposableCollection<IDigitalOutputChannel>();
			this.NumericalInputChannels = new ComposableCollection<INumericalInputChannel>();
			this.NumericalOutputChannels = new ComposableCollection<INumericalOutputChannel>();

			// The collection is built from the given sequence. A null positioningChannel leaves
			// the list empty, so PositioningChannel and IsReady then see no channel.
			this.MeasurementUnits = new ComposableCollection<IMeasurementUnit>(measurementUnits);
			if (positioningChannel != null)
			{
				this.PositioningChannels.Add(positioningChannel);
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EquipmentControl"/> class.
		/// </summary>
		/// <param name="equipment">The equipment to control.</param>
		/// <exception cref="ArgumentNullException">The parameter <paramref name="equipment"/> is null.</exception>
		public EquipmentControl(IEquipment equipment)
		{
			if (equipment == null)
			{
				throw new ArgumentNullException("equipment");
			}

			this.ConfigurationName = string.Empty;
			// The full collections include the channels owned by measurement units. The standalone
			// collections keep only the channels that belong directly to the equipment.
			this.MeasurementUnits = equipment.MeasurementUnitFullCollection;
			this.DigitalInputChannels = equipment.DigitalInputChannelFullCollection;
			this.DigitalInputChannelsStandalone = equipment.DigitalInputChannels;
			this.DigitalOutputChannels = equipment.DigitalOutputChannelFullCollection;
			this.DigitalOutputChannelsStandalone = equipment.DigitalOutputChannels;
			this.NumericalInputChannels = equipment.NumericalInputChannelFullCollection;
			this.NumericalInputChannelsStandalone = equipment.NumericalInputChannels;
			this.NumericalOutputChannels = equipment.NumericalOutputChannelFullCollection;
			this.NumericalOutputChannelsStandalone = equipment.NumericalOutputChannels;
			this.PositioningChannels = equipment.PositioningChannelFullCollection;
		}

		/// <summary>
		/// Gets the equipment parameter about sensors and modules.
		/// </summary>
		/// <returns>The equipment parameter.</returns>
		public EquipmentParameter GetEquipmentParameter()
		{
			var result = new EquipmentParameter();

			// The same order is kept as in Init: units first, then digital input, digital output,
			// numerical input and numerical output. Input and output parameters go into a shared
			// list, with inputs first.
			foreach (var channel in this.MeasurementUnits)
			{
				result.UnitParameters.Add(channel.GetUnitParameter());
			}

			foreach (var channel in this.DigitalInputChannels)
			{
				result.DigitalChannelParameters.Add(channel.GetDigitalChannelParameter());
			}

			foreach (var channel in this.DigitalOutputChannels)
			{
				result.DigitalChannelParameters.Add(channel.GetDigitalChannelParameter());
			}

			foreach (var channel in this.NumericalInputChannels)
			{
				result.NumericalChannelParameters.Add(channel.GetNumericalChannelParameter());
			}

			foreach (var channel in this.NumericalOutputChannels)
			{
				result.NumericalChannelParameters.Add(channel.GetNumericalChannelParameter());
			}

			return result;
		}

		/// <summary>
		/// Init all devices.
		/// If there are exceptions occured, it returns the list of them.
		/// </summary>
		/// <returns>List of exceptions.</returns>
		public List<Exception> Init()
		{
			var exceptions = new List<Exception>();

			var names = new List<string>();

			// Names must be unique because units are looked up by name. A duplicate is reported as
			// an exception and is not initialised, while the first unit with that name is.
			foreach (var mu in this.MeasurementUnits)
			{
				if (!names.Contains(mu.Name))
				{
					names.Add(mu.Name);
					// Init errors are collected and not thrown, so one failing device does not
					// stop the others from starting.
					InitComposable(mu, exceptions);
				}
				else
				{
					exceptions.Add(new ComposableException($"measurement unit {mu.Name} not unique"));
				}
			}

			// The full channel collections are used here, so channels that belong to measurement
			// units are initialised as well.
			foreach (var dch in this.DigitalInputChannels)
			{
				InitComposable(dch, exceptions);
			}

			foreach (var dch in this.DigitalOutputChannels)
			{
				InitComposable(dch, exceptions);
			}

			foreach (var nch in this.NumericalInputChannels)
			{
				InitComposable(nch, exceptions);
			}

			foreach (var nch in this.NumericalOutputChannels)
			{
				InitComposable(nch, exceptions);
			}

			foreach (var pch in this.PositioningChannels)
			{
				InitComposable(pch, exceptions);
			}

			return exceptions;
		}

		/// <summary>
		/// Terminates automatically all devices used in readout.
		/// </summary>
		public void Deinit()
		{
			foreach (var unit in this.MeasurementUnits)
			{
				unit.DeInit();
			}

			foreach (var unit in this.DigitalInputChannels)
			{
				unit.DeInit();
			}

			foreach (var unit in this.DigitalOutputChannels)
			{
				unit.DeInit();
			}

			foreach (var unit in this.NumericalInputChannels)
			{
				unit.DeInit();
			}

			foreach (var unit in this.NumericalOutputChannels)
			{
				unit.DeInit();
			}

			foreach (var unit in this.PositioningChannels)
			{
				unit.DeInit();
			}

			// close the "usb driver"
			UsbDevice.Exit();
		}
		#endregion

		#region measurement unit interfaces

		/// <summary>
		/// Creates device control for a certain unit.
		/// </summary>
		/// <param name="unitIndex">Index of the unit within the equipment.</param>
		/// <returns>The created device control instance.</returns>
		/// <exception cref="ArgumentException"><paramref name="unitIndex"/> invalid.</exception>
		/// <exception cref="NotSupportedException">Unit is not a spectrometer unit.</exception>
		public IDeviceControl CreateDeviceControl(int unitIndex)
		{
			var numberOfUnits = this.GetNumberOfUnits();
			if (unitIndex < 0 || unitIndex >= numberOfUnits)
			{
				throw new ArgumentException(string.Format("Unit with index {0} not available".Localize(), unitIndex));
			}

			var unit = this.GetMeasurementUnit(unitIndex) as ISpectralMeasurementUnit;
			if (unit == null)
			{
				throw new NotSupportedException(string.Format("Unit with index {0} is not a spectrometer unit".Localize(), unitIndex));
			}

			return DeviceCtrlBase.CreateDeviceCtrl(unit);
		}

		/// <summary>
		/// Returns the string of the <see cref="EquipmentControl"/> instance.
		/// </summary>
		/// <returns>The string of the instance.</returns>
		public override string ToString()
		{
			var msg = string.Empty;

			if (string.IsNullOrWhiteSpace(this.ConfigurationName))
			{
				msg += "EquipmentControl";
			}
			else
			{
				msg += this.ConfigurationName;
			}

			msg += " (";
			msg += this.MeasurementUnits.Count.ToString() + "x MU, ";
			msg += this.DigitalInputChannels.Count.ToString() + "x DI, ";
			msg += this.DigitalOutputChannels.Count.ToString() + "x DO, ";
			msg += this.NumericalInputChannels.Count.ToString() + "x NI, ";
			msg += this.NumericalOutputChannels.Count.ToString() + "x NO, ";
			msg += this.PositioningChannels.Count.ToString() + "x PC)";

			return msg;
		}

		/// <summary>
		/// Gets the number of units in the equipment.
		/// </summary>
		/// <returns>The number of units.</returns>
		public int GetNumberOfUnits()
		{
			return this.MeasurementUnits.Count;
		}

		/// <summary>
		/// Gets the names of the units in the equipment.
		/// </summary>
		/// <returns>The names.</returns>
		public string[] GetUnitNames()
		{
			return this.MeasurementUnits.Select(unit => unit.Name).ToArray();
		}

		/// <summary>
		/// Gets the measurement unit at the given index.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <returns>The measurement unit.</returns>
		public IMeasurementUnit GetMeasurementUnit(int index)
		{
			return this.MeasurementUnits[index];
		}

		/// <summary>
		/// Gets the measurement unit with the given name.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns>The measurement unit.</returns>
		public IMeasurementUnit GetMeasurementUnit(string name)
		{
			return this.MeasurementUnits.FirstOrDefault(unit => unit.Name == name);
		}

		/// <summary>
		/// Gets the unit parameter of the unit at the given index.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <returns>The unit parameter.</returns>
		/// <exception cref="ArgumentException">The unit with the given <paramref name="index"/> is not available.</exception>
		public UnitParameter GetUnitParameter(int index)
		{
			// All parameters are rebuilt on every call just to pick out one. A negative index is
			// not rejected here, so the list indexer raises its own exception.
			var equipmentParameter = this.GetEquipmentParameter();
			if (index >= equipmentParameter.UnitParameters.Count)
			{
				throw new ArgumentException(string.Format("Unit with index {0} not available".Localize(), index));
			}

			return equipmentParameter.UnitParameters[index];
		}

		/// <summary>
		/// Gets the unit parameter of the unit with the given name.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns>The unit parameter.</returns>
		/// <exception cref="ArgumentException">The unit with the given <paramref name="name"/> is not available.</exception>
		public UnitParameter GetUnitParameter(string name)
		{
			var equipmentParameter = this.GetEquipmentParameter();
			foreach (var unitParameter in equipmentParameter.UnitParameters)
			{
				// The name comparison is an ordinal, case-sensitive match. A unit without a
				// SourceName would throw NullReferenceException here.
				if (unitParameter.SourceName.Equals(name))
				{
					return unitParameter;
				}
			}

			throw new ArgumentException(string.Format("Unit with name '{0}' not available".Localize(), name));
		}

		/// <summary>
		/// Sets the unit parameter.
		/// </summary>
		/// <param name="unitParameter">The unit parameter.</param>
		/// <exception cref="ArgumentNullException">The parameter <paramref name="unitParameter"/> is null.</exception>
		public void SetUnitParameter(UnitParameter unitParameter)
		{
			if (unitParameter == null)
			{
				throw new ArgumentNullException("unitParameter".Localize());
			}

			// Parameters whose SourceName names a channel rather than a measurement unit are
			// skipped without any error.
			if (this.GetUnitType(unitParameter.SourceName) == EquipmentUnitType.MeasurementUnit)
			{
				this.MeasurementUnits[unitParameter.SourceName]?.SetUnitParameter(unitParameter);
			}
		}

		/// <summary>
		/// Reads the unit with the given index.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <returns>The channels data readout.</returns>
		public ChannelScan ReadUnit(int index)
		{
			// An out-of-range index gives a null name, which is turned into an ArgumentException.
			// A negative index reaches the indexer inside GetUnitName.
			var name = this.GetUnitName(index);
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentException(string.Format("Unit with index {0} not available".Localize(), index));
			}

			return this.ReadUnit(name);
		}

		/// <summary>
		/// Reads the unit with the given name.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns>The channels data readout.</returns>
		public ChannelScan ReadUnit(string name)
		{
			// When a name is used in more than one collection, the priority order in GetUnitType
			// decides which one is read.
			var unitType = this.GetUnitType(name);
			if (unitType.Equals(EquipmentUnitType.Unknown))
			{
				throw new ArgumentException(string.Format("Unit with name '{0}' not available".Localize(), name));
			}

			ChannelScan value = null;

			switch (unitType)
			{
				case EquipmentUnitType.MeasurementUnit:
					var unit = this.MeasurementUnits[name];
					if (unit != null)
					{
						value = this.MeasurementUnits[name].Read();
					}

					break;

				case EquipmentUnitType.NumericalInputChannel:
					value = ReadFromChannel(this.NumericalInputChannels[name]);
					break;
				case EquipmentUnitType.NumericalOutputChannel:
					value = ReadFromChannel(this.NumericalOutputChannels[name]);
					break;
				case EquipmentUnitType.DigitalInputChannel:
					value = ReadFromChannel(this.DigitalInputChannels[name]);
					break;
				case EquipmentUnitType.DigitalOutputChannel:
					value = ReadFromChannel(this.DigitalOutputChannels[name]);
					break;
			}

			// A unit that returns null from Read is reported the same way as a unit that cannot be
			// read.
			if (value == null)
			{
				throw new ArgumentException(string.Format("Can not read from unit '{0}'".Localize(), name));
			}

			return value;
		}

		#region integration time

		/// <summary>
		/// Determines the integration time until the white device is reached with the given optimum and tolerance weight.
		/// </summary>
		/// <param name="name">The measurement unit name.</param>
		/// <param name="spectralType">The spectral measurement channel type.</param>
		/// <param name="optimumWeight">The optimum weight 0.0 to 1.0, if -1.0 (optional) use standard value for optimum.</param>
		/// <param name="toleranceWeight">The tolerance weight 0.0 to 1.0, if -1.0 (optional) use standard value for tolerance.</param>
		/// <param name="stepWidth">The ramp step width 0, 10, 25, 50ms, etc. (optional).</param>
		/// <param name="timeoutInSeconds">The timeout for autointegration runs (optional).</param>
		/// <returns>The integration time in milliseconds.</returns>
		/// <exception cref="NotSupportedException">The unit with the given <paramref name="name"/> is not a spectrometer unit.</exception>
		/// <exception cref="SpectrometerDriverException">Realization of the determination failed.</exception>
		public int DetermineIntegrationTime(string name, SpectralMeasurementChannelType spectralType, double optimumWeight, double toleranceWeight, double stepWidth, long timeoutInSeconds)
		{
			var unit = this.GetMeasurementUnit(name) as ISpectralMeasurementUnit;
			if (unit == null)
			{
				throw new NotSupportedException(string.Format("Unit with name {0} is not a spectrometer unit".Localize(), name));
			}

			return unit.DetermineIntegrationTime(spectralType, optimumWeight, toleranceWeight, stepWidth, timeoutInSeconds);
		}

		/// <summary>
		/// Determines the integration time until the white device is reached in the middle of warn min and max for optimum and warn min and max for tolerance.
		/// </summary>
		/// <param name="name">The measurement unit name.</param>
		/// <param name="spectralType">The spectral measurement channel type.</param>
		/// <param name="timeoutInSeconds">The timeout for autointegration runs (optional).</param>
		/// <returns>The integration time in milliseconds.</returns>
		/// <exception cref="NotSupportedException">The unit with the given <paramref name="name"/> is not a spectrometer unit.</exception>
		/// <exception cref="SpectrometerDriverException">Realization of the determination failed.</exception>
		public int DetermineIntegrationTime(string name, SpectralMeasurementChannelType spectralType, long timeoutInSeconds)
		{
			var unit = this.GetMeasurementUnit(name) as ISpectralMeasurementUnit;
			if (unit == null)
			{
				throw new NotSupportedException(string.Format("Unit with name {0} is not a spectrometer unit".Localize(), name));
			}

			// The warning limits are percentages, and dividing by 200 averages them and scales to
			// a 0..1 weight. Example: min 60 and max 90 give optimum (90 + 60) / 200 = 0.75 and
			// tolerance (90 - 60) / 200 = 0.15. A step width of -1 leaves the step width to the
			// unit.
			var optimum = (unit.ReferenceVerification.WarningMaxSignalLevelPercent + unit.ReferenceVerification.WarningMinSignalLevelPercent) / 200;
			var tolerance = (unit.ReferenceVerification.WarningMaxSignalLevelPercent - unit.ReferenceVerification.WarningMinSignalLevelPercent) / 200;
			return unit.DetermineIntegrationTime(spectralType, optimum, tolerance, -1d, timeoutInSeconds);
		}

		/// <summary>
		/// Determines the integration time until the white device is reached with the given optimum and tolerance weight.
		/// </summary>
		/// <param name="index">Index of unit within the equipment.</param>
		/// <param name="spectralType">The spectral measurement channel type.</param>
		/// <param name="optimumWeight">The optimum weight 0.0 to 1.0, if -1.0 (optional) use standard value for optimum.</param>
		/// <param name="toleranceWeight">The tolerance weight 0.0 to 1.0, if -1.0 (optional) use standard value for tolerance.</param>
		/// <param name="stepWidth">The ramp step width 0, 10, 25, 50ms, etc. (optional).</param>
		/// <param name="timeoutInSeconds">The timeout for autointegration runs (optional).</param>
		/// <returns>The integration time in milliseconds.</returns>
		/// <exception cref="ArgumentException"><paramref name="index"/> invalid.</exception>
		/// <exception cref="NotSupportedException">Unit is not a spectrometer unit.</exception>
		/// <exception cref="SpectrometerDriverException">Realization of the determination failed.</exception>
		public int DetermineIntegrationTime(int index, SpectralMeasurementChannelType spectralType, double optimumWeight, double toleranceWeight, double stepWidth, long timeoutInSeconds)
		{
			var numberOfUnits = this.GetNumberOfUnits();
			if (index < 0 || index >= numberOfUnits)
			{
				throw new ArgumentException(string.Format("Unit with index {0} not available".Localize(), index));
			}

			var unit = this.GetMeasurementUnit(index) as ISpectralMeasurementUnit;
			if (unit == null)
			{
				throw new NotSupportedException(string.Format("Unit with index {0} is not a spectrometer unit".Localize(), index));
			}

			return unit.DetermineIntegrationTime(spectralType, optimumWeight, toleranceWeight, stepWidth, timeoutInSeconds);
		}

		/// <summary>
		/// Determines the integration time until the white device is reached in the middle of warn min and max for optimum and warn min and max for tolerance.
		/// </summary>
		/// <param name="index">Index of unit within the equipment.</param>
		/// <param name="spectralType">The spectral measurement channel type.</param>
		/// <param name="timeoutInSeconds">The timeout for autointegration runs (optional).</param>
		/// <returns>The integration time in milliseconds.</returns>
		/// <exception cref="ArgumentException"><paramref name="index"/> invalid.</exception>
		/// <exception cref="NotSupportedException">Unit is not a spectrometer unit.</exception>
		/// <exception cref="SpectrometerDriverException">Realization of the determination failed.</exception>
		public int DetermineIntegrationTime(int index, SpectralMeasurementChannelType spectralType, long timeoutInSeconds)
		{
			var numberOfUnits = this.GetNumberOfUnits();
			if (index < 0 || index >= numberOfUnits)
			{
				throw new ArgumentException(string.Format("Unit with index {0} not available".Localize(), index));
			}

			var unit = this.GetMeasurementUnit(index) as ISpectralMeasurementUnit;
			if (unit == null)
			{
				throw new NotSupportedException(string.Format("Unit with index {0} is not a spectrometer unit".Localize(), index));
			}

			// Same derivation as the name overload: min 60 and max 90 give an optimum of 0.75 and
			// a tolerance of 0.15.
			var optimum = (unit.ReferenceVerification.WarningMaxSignalLevelPercent + unit.ReferenceVerification.WarningMinSignalLevelPercent) / 200;
			var tolerance = (unit.ReferenceVerification.WarningMaxSignalLevelPercent - unit.ReferenceVerification.WarningMinSignalLevelPercent) / 200;
			return unit.DetermineIntegrationTime(spectralType, optimum, tolerance, -1d, timeoutInSeconds);
		}
		#endregion

		#region normalization

		/// <summary>
		/// Checks if it is possible to perform the normalization by current parameter and readout conditions.
		/// </summary>
		/// <param name="name">The name of the unit to do the normalization with.</param>
		/// <returns>The list of missing behaviors for the normalization, empty if the normalization could be done.</returns>
		/// <exception cref="ArgumentException"><paramref name="name"/> invalid.</exception>
		/// <exception cref="NotSupportedException">Unit is not a spectrometer unit.</exception>
		public SpectralOperationBehavior[] MissingBehaviorsForNormalization(string name)
		{
			var unit = this.GetMeasurementUnit(name) as ISpectralMeasurementUnit;
			if (unit == null)
			{
				throw new NotSupportedException(string.Format("Unit with name {0} is not a spectrometer unit".Localize(), name));
			}

			return MissingBehaviorsForNormalization(unit);
		}

		/// <summary>
		/// Checks if it is possible to perform the normalization by current parameter and readout conditions.
		/// </summary>
		/// <param name="index">The index of the unit to do the normalization with.</param>
		/// <returns>The list of missing behaviors for the normalization, empty if the normalization could be done.</returns>
		/// <exception cref="ArgumentException"><paramref name="index"/> invalid.</exception>
		/// <exception cref="NotSupportedException">Unit is not a spectrometer unit.</exception>
		public SpectralOperationBehavior[] MissingBehaviorsForNormalization(int index)
		{
			var numberOfUnits = this.GetNumberOfUnits();
			if (index < 0 || index >= numberOfUnits)
			{
				throw new ArgumentException(string.Format("Unit with index {0} not available".Localize(), index));
			}

			var unit = this.GetMeasurementUnit(index) as ISpectralMeasurementUnit;
			if (unit == null)
			{
				throw new NotSupportedException(string.Format("Unit with index {0} is not a spectrometer unit".Localize(), index));
			}

			return MissingBehaviorsForNormalization(unit);
		}

		private static SpectralOperationBehavior[] MissingBehaviorsForNormalization(ISpectralMeasurementUnit unit)
		{
			var behaviors = new List<SpectralOperationBehavior>();
			var currentUnitParameter = unit.GetUnitParameter();
			// The normalization check receives an empty list to fill. When the check fails, the
			// behaviors it collected are returned. When it passes, an empty array is returned,
			// even if entries were added to the list.
			var check = unit.CheckNormalizationCanBeDone(behaviors, (ModuleCompensationFlags)2104553130u, currentUnitParameter);
			return check ? new SpectralOperationBehavior[0] : behaviors.ToArray();
		}

		#endregion

		#region reference data

		/// <summary>
		/// Load the references from oscx stream.
		/// It is possible to use the equipment without reload, because the references are stored in CALREFEN driver.
		/// </summary>
		/// <param name="name">The name of the unit to handle with.</param>
		/// <param name="oscxFile">The name of oscx file with stored channels data readouts.</param>
		/// <exception cref="ArgumentException"><paramref name="name"/> invalid.</exception>
		/// <exception cref="NotSupportedException">Unit is not a spectrometer unit.</exception>
		public void LoadReferences(string name, string oscxFile)
		{
			var unit = this.GetMeasurementUnit(name) as ISpectralMeasurementUnit;
			if (unit == null)
			{
				throw new NotSupportedException(string.Format("Unit with name {0} is not a spectrometer unit".Localize(), name));
			}

			unit.LoadReferences(oscxFile);
		}

		/// <summary>
		/// Load the references from oscx stream.
		/// It is possible to use the equipment without reload, because the references are stored in CALREFEN driver.
		/// </summary>
		/// <param name="index">The index of the unit to handle with.</param>
		/// <param name="oscxFile">The name of oscx file with stored channels data readouts.</param>
		/// <exception cref="ArgumentException"><paramref name="index"/> invalid.</exception>
		/// <exception cref="NotSupportedException">Unit is not a spectrometer unit.</exception>
		public void LoadReferences(int index, string oscxFile)
		{
			var numberOfUnits = this.GetNumberOfUnits();
			if (index < 0 || index >= numberOfUnits)
			{
				throw new ArgumentException(string.Format("Unit with index {0} not available".Localize(), index));
			}

			var unit = this.GetMeasurementUnit(index) as ISpectralMeasurementUnit;
			if (unit == null)
			{
				throw new NotSupportedException(string.Format("Unit with index {0} is not a spectrometer unit".Localize(), index));
			}

			unit.LoadReferences(oscxFile);
		}

		/// <summary>
		/// Save the references to oscx stream.
		/// </summary>
		/// <param name="name">The name of the unit to handle with.</param>
		/// <param name="oscxFile">The name of oscx file with provide stored channels data readouts.</param>
		/// <exception cref="ArgumentException"><paramref name="name"/> invalid.</exception>
		/// <exception cref="NotSupportedException">Unit is not a spectrometer unit.</exception>
		public void SaveReferences(string name, string oscxFile)
		{
			var unit = this.GetMeasurementUnit(name) as ISpectralMeasurementUnit;
			if (unit == null)
			{
				throw new NotSupportedException(string.Format("Unit with name {0} is not a spectrometer unit".Localize(), name));
			}

			unit.SaveReferences(oscxFile);
		}

		/// <summary>
		/// Save the references to oscx stream.
		/// </summary>
		/// <param name="index">The index of the unit to handle with.</param>
		/// <param name="oscxFile">The name of oscx file with provide stored channels data readouts.</param>
		/// <exception cref="ArgumentException"><paramref name="index"/> invalid.</exception>
		/// <exception cref="NotSupportedException">Unit is not a spectrometer unit.</exception>
		public void SaveReferences(int index, string oscxFile)
		{
			var numberOfUnits = this.GetNumberOfUnits();
			if (index < 0 || index >= numberOfUnits)
			{
				throw new ArgumentException(string.Format("Unit with index {0} not available".Localize(), index));
			}

			var unit = this.GetMeasurementUnit(index) as ISpectralMeasurementUnit;
			if (unit == null)
			{
				throw new NotSupportedException(string.Format("Unit with index {0} is not a spectrometer unit".Localize(), index));
			}

			unit.SaveReferences(oscxFile);
		}

		/// <summary>
		/// Resets the references, so the equipment has to measure them or they have to be loaded before white measurement is requested.
		/// </summary>
		/// <param name="name">The name of the unit to handle with.</param>
		/// <exception cref="ArgumentException"><paramref name="name"/> invalid.</exception>
		/// <exception cref="NotSupportedException">Unit is not a spectrometer unit.</exception>
		public void ResetReferences(string name)
		{
			var unit = this.GetMeasurementUnit(name) as ISpectralMeasurementUnit;
			if (unit == null)
			{
				throw new NotSupportedException(string.Format("Unit with name {0} is not a spectrometer unit".Localize(), name));
			}

			unit.ClearReferences();
		}

		/// <summary>
		/// Resets the references, so the equipment has to measure them or they have to be loaded before white measurement is requested.
		/// </summary>
		/// <param name="index">The index of the unit to handle with.</param>
		/// <exception cref="ArgumentException"><paramref name="index"/> invalid.</exception>
		/// <exception cref="NotSupportedException">Unit is not a spectrometer unit.</exception>
		public void ResetReferences(int index)
		{
			var numberOfUnits = this.GetNumberOfUnits();
			if (index < 0 || index >= numberOfUnits)
			{
				throw new ArgumentException(string.Format("Unit with index {0} not available".Localize(), index));
			}

			var unit = this.GetMeasurementUnit(index) as ISpectralMeasurementUnit;
			if (unit == null)
			{
				throw new NotSupportedException(string.Format("Unit with index {0} is not a spectrometer unit".Localize(), index));
			}

			unit.ClearReferences();
		}
		#endregion

		/// <summary>
		/// Applies parameter to the unit at the given index.
		/// </summary>
		/// <param name="index">The unit index.</param>
		/// <exception cref="ArgumentException">Unit is not a spectrometer unit.</exception>
		public void ApplyParameter(int index)
		{
			var name = this.GetUnitName(index);
			this.ApplyParameter(name);
		}

		/// <summary>
		/// Applies parameter to the unit at the given name.
		/// </summary>
		/// <param name="name">The unit name.</param>
		/// <exception cref="ArgumentException">Unit is not a spectrometer unit.</exception>
		public void ApplyParameter(string name)
		{
			// A name that is not found gives null from the indexer, so the call below throws
			// NullReferenceException and not the documented ArgumentException.
			IParameterizable unit = this.MeasurementUnits[name];
			unit.ApplyParameter();
		}
		#endregion

		#region positioning channel interface

		/// <summary>
		/// Gets the number of vailable axises. Call only after to be ready - <see cref="IsReady"/>
		/// </summary>
		/// <returns>The number vailable axis</returns>
		public int GetNumberOfAxis()
		{
			// GetCurrentPositions either throws or returns a non-empty array, so the null check
			// never yields 0.
			var currentPositions = GetCurrentPositions();
			return currentPositions == null ? 0 : currentPositions.Length;
		}

		/// <summary>
		/// Gets the number of vailable axises. Call only after to be ready - <see cref="IsReady"/>
		/// </summary>
		/// <returns>The number vailable axis</returns>
		public int GetNumberOfAxis(IPositioningChannel positioningChannel)
		{
			var currentPositions = GetCurrentPositions(positioningChannel);
			return currentPositions == null ? 0 : currentPositions.Length;
		}

		/// <summary>
		/// Drive to position of the given axis.
		/// </summary>
		/// <param name="axisIndex">The axis index.</param>
		/// <param name="position">The new position</param>
		public void DriveToPosition(int axisIndex, double position)
		{
			this.DriveToPosition(this.PositioningChannel, axisIndex, position);
		}

		/// <summary>
		/// Drive to position of the given axis.
		/// </summary>
		/// <param name="axisIndex">The axis index.</param>
		/// <param name="position">The new position</param>
		public void DriveToPosition(IPositioningChannel positioningChannel, int axisIndex, double position)
		{
			// With no values given, acceleration and velocity both default to 1000.0.
			this.DriveToPosition(positioningChannel, axisIndex, position, 1000.0, 1000.0);
		}

		/// <summary>
		/// Drive to position of the given axis.
		/// </summary>
		/// <param name="axisIndex">The axis index.</param>
		/// <param name="position">The new position</param>
		/// <param name="acceleration">The acceleration</param>
		/// <param name="velocity">The velocity</param>
		public void DriveToPosition(int axisIndex, double position, double acceleration, double velocity)
		{
			this.DriveToPosition(this.PositioningChannel, axisIndex, position, acceleration, velocity);
		}

		/// <summary>
		/// Drive to position of the given axis.
		/// </summary>
		/// <param name="axisIndex">The axis index.</param>
		/// <param name="position">The new position</param>
		/// <param name="acceleration">The acceleration</param>
		/// <param name="velocity">The velocity</param>
		public void DriveToPosition(IPositioningChannel positioningChannel, int axisIndex, double position, double acceleration, double velocity)
		{
			// Any exception from the first attempt leads to exactly one retry. A failure on the
			// second attempt is not caught, so it reaches the caller.
			try
			{
				DriveToPositionInternal(positioningChannel, axisIndex, position, acceleration, velocity);
			}
			catch (Exception e)
			{
				Logger.Warning($"Error while driving to position {position}, operation will be retried: {e.GetWellFormatedExceptionTree()}");
				try
				{
					// The run of the given channel is stopped before the retry so that the new
					// pattern starts from a halted channel.
					positioningChannel.StopRun();
				}
				catch (Exception stopException)
				{
					// A failed stop is only logged, and the retry goes ahead anyway.
					Logger.Error($"Error while stopping traverse on second trial to move to position {position}, operation will be continued: {stopException.GetWellFormatedExceptionTree()}");
				}
				DriveToPositionInternal(positioningChannel, axisIndex, position, acceleration, velocity);
			}
		}
		/// <summary>
		/// <see cref="CALREFEN.Driver.ITraverseControl.DriveToPosition(IPositioningChannel, int, double, double, double)"/>
		/// </summary>
		public void DriveToPositionInternal(IPositioningChannel positioningChannel, int axisIndex, double position, double acceleration, double velocity)
		{
			if (!GetIsReady(positioningChannel))
			{
				throw new NotInitializedException("The positioning system is not ready!");
			}

			// Current positions are read from the given positioning channel, which the readiness
			// check above also looks at.
			var currentPositions = this.GetCurrentPositions(positioningChannel);

			// No move necessary
			if (Math.Abs(currentPositions[axisIndex] - position) < 0.1)
			{
				return;
			}

			// calculate the maximum traverse time for the given positioning system
			var distance = position - currentPositions[axisIndex];
			if (distance < 0)
			{
				distance = distance * -1;
			}

			// Both branches leave v equal to velocity, so the timeout depends only on velocity and
			// distance.
			var v = velocity;
			if (velocity < acceleration)
			{
				v = velocity;
			}

			// Worked example: 50 units away at velocity 1000 gives (int)(50 / 1000 * 1000) + 5000
			// = 5050 ms. The fixed 5000 ms covers start-up and settling. Acceleration does not
			// enter the result, and zero velocity divides to infinity before the cast.
			var maxTimeout = (int)(distance / v * 1000) + 5000;

			// Prepare move
			if (positioningChannel == null)
			{
				throw new ComposableException("No PositioningChannel configured!".Localize());
			}

			var pattern = new Pattern();

			// One move holds one task per axis. Every axis except axisIndex is told to go to where
			// it is now, so only the target axis travels.
			var move = new Move();
			int i = 0;
			foreach (var cp in currentPositions)
			{
				double p = cp;
				if (i == axisIndex)
				{
					p = position;
				}

				move.PositioningTasks.Add(new PositioningTask(p, velocity, acceleration));
				i++;
			}

			pattern.Moves.Add(move);

			// do the real move
			positioningChannel.SetPattern(pattern);
			positioningChannel.StartRun();

			// wait till pattern run is finished
			if (!positioningChannel.WaitUntilRunFinishes(maxTimeout))
			{
				throw new TimeoutException(string.Format("Position {0} on axis {1} could not be reached within the calculated timeout ({2} ms)".Localize(), position, axisIndex, maxTimeout));
			}
		}

		/// <summary>
		/// Drive to positions of all axises.
		/// </summary>
		/// <param name="positions">The new positions</param>
		public void DriveToPosition(double[] positions)
		{
			this.DriveToPosition(this.PositioningChannel, positions);
		}

		/// <summary>
		/// Stop the drive (position)
		/// </summary>
		/// <param name="axisIndex">The index of the axis.</param>
		public void Stop(int axisIndex)
		{
			// The axis index is not used. The whole run of the first positioning channel is
			// stopped.
			this.PositioningChannel.StopRun();
		}

		/// <summary>
		/// Drive to positions of all axises.
		/// </summary>
		/// <param name="positions">The new positions</param>
		public void DriveToPosition(IPositioningChannel positioningChannel, double[] positions)
		{
			// The position count must match the number of axes the given channel reports, or an
			// exception is thrown before any axis moves.
			var currentPositions = this.GetCurrentPositions(positioningChannel);
			if (positions.Length != currentPositions.Length)
			{
				throw new ArgumentException(string.Format("Only {0} axis supported!".Localize(), currentPositions.Length));
			}

			int axisIndex = 0;
			foreach (var position in positions)
			{
				// Each axis is driven separately, one after another, on the given positioning
				// channel. Every step waits for its run to finish before the next axis moves.
				this.DriveToPosition(positioningChannel, axisIndex, position);
				axisIndex++;
			}
		}

		/// <summary>
		/// Gets the current position.
		/// </summary>
		/// <returns>The current position</returns>
		public double GetCurrentPosition(int axisIndex)
		{
			return this.GetCurrentPosition(this.PositioningChannel, axisIndex);
		}

		/// <summary>
		/// Gets the current position.
		/// </summary>
		/// <returns>The current position</returns>
		public double GetCurrentPosition(IPositioningChannel positioningChannel, int axisIndex)
		{
			var positions = GetCurrentPositions(positioningChannel);

			if (positions.Length <= axisIndex)
			{
				throw new ArgumentException(string.Format("Axis with index {0} not supported by the current configuration. Only {1} axis supported.".Localize(), axisIndex, positions.Length));
			}

			return positions[axisIndex];
		}

		/// <summary>
		/// Gets the current position.
		/// </summary>
		/// <returns>The current positions for all axes</returns>
		public double[] GetCurrentPositions()
		{
			return this.GetCurrentPositions(this.PositioningChannel);
		}

		/// <summary>
		/// Is the positioning system ready to use?
		/// </summary>
		/// <returns>True if ready, otherwise false</returns>
		public bool IsReady
		{
			get
			{
				return GetIsReady(PositioningChannels.FirstOrDefault());
			}
		}

		/// <summary>
		/// Is the positioning system ready to use?
		/// </summary>
		/// <returns>True if ready, otherwise false</returns>
		public bool GetIsReady(IPositioningChannel chnl)
		{
			// A channel counts as ready only when it exists, is initialised and is ready to move.
			return chnl != null && chnl.IsInitialized && chnl.IsReadyToMove;
		}
		/// <summary>
		/// Gets the current positions.
		/// </summary>
		/// <param name="positioningChannel"></param>
		/// <returns>The current position for all axes</returns>
		public double[] GetCurrentPositions(IPositioningChannel positioningChannel)
		{
			var currentPositions = positioningChannel.CurrentPositions;
			// An empty position list is treated as a failure, so callers never receive a
			// zero-length array from here.
			if (currentPositions.Count < 1)
			{
				throw new ApplicationException("Can not load the current positions from the positioning channel.".Localize());
			}

			// Each reported position is converted to double, and the order of the axes is kept.
			return currentPositions.Select(i => (double)i).ToArray();
		}
		#endregion

		#region digital channel interface

		/// <summary>
		/// Gets the number of digital channels.
		/// Note: Use this method to iterate through available digital channels with a common numerical index.
		/// </summary>
		/// <returns>The number of digital channels.</returns>
		public int GetNumberOfDigitalChannels()
		{
			return this.DigitalInputChannels.Count + this.DigitalOutputChannels.Count;
		}

		/// <summary>
		/// Gets the names of the digital channels.
		/// Note: Use this method to iterate through available digital channels with a common numerical index.
		/// </summary>
		/// <returns>The names.</returns>
		public string[] GetDigitalChannelNames()
		{
			var channels = this.DigitalInputChannels.Select(channel => channel.Name).ToList();

			// The outputs are cast to the input interface. This works because the shared index
			// treats every digital channel as readable, with inputs first and outputs after them.
			channels.AddRange(DigitalOutputChannels.Cast<IDigitalInputChannel>().Select(channel => channel.Name));

			return channels.ToArray();
		}

		/// <summary>
		/// Gets the digital channel parameter of the digital channel at the given index.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <returns>The digital channel parameter.</returns>
		public DigitalChannelParameter GetDigitalChannelParameter(int index)
		{
			var digitalChannel = this.GetDigitalChannel(index);
			if (digitalChannel == null)
			{
				throw new ArgumentException(string.Format("Digital channel with index '{0}' not available".Localize(), index));
			}

			return digitalChannel.GetDigitalChannelParameter();
		}

		/// <summary>
		/// Gets the digital channel parameter of the digital channel with the given name.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns>The digital channel parameter.</returns>
		public DigitalChannelParameter GetDigitalChannelParameter(string name)
		{
			var digitalChannel = this.GetDigitalChannel(name);
			if (digitalChannel == null)
			{
				throw new ArgumentException(string.Format("Digital channel with name '{0}' not available".Localize(), name));
			}

			return digitalChannel.GetDigitalChannelParameter();
		}

		/// <summary>
		/// Sets the given digital channel parameter to the specified digital channel at the equipment.
		/// </summary>
		/// <param name="digitalChannelParameter">The digital channel parameter, the channel is set within the instance.</param>
		public void SetDigitalChannelParameter(DigitalChannelParameter digitalChannelParameter)
		{
		}

		/// <summary>
		/// Reads the digital channel with index.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <returns>The argument of the digital channel.</returns>
		public DigitalArgument ReadDigitalChannel(int index)
		{
			var dc = this.GetDigitalChannel(index);
			if (dc == null)
			{
				throw new ArgumentException(string.Format("Digital channel with index '{0}' not available".Localize(), index));
			}

			return ReadFromDigitalChannel(dc);
		}

		/// <summary>
		/// Reads the digital channel with name.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns>The argument of the digital channel.</returns>
		public DigitalArgument ReadDigitalChannel(string name)
		{
			var dc = this.GetDigitalChannel(name);
			if (dc == null)
			{
				throw new ArgumentException(string.Format("Digital channel with name '{0}' not available".Localize(), name));
			}

			return ReadFromDigitalChannel(dc);
		}

		private static DigitalArgument ReadFromDigitalChannel(IDigitalInputChannel channel)
		{
			return channel.Read().Data;
		}

		/// <summary>
		/// Writes an argument to the digital channel with index.
		/// Note: For write the index must point to a digital output channel within the equipment.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <param name="data">The data to write.</param>
		public void WriteDigitalChannel(int index, DigitalArgument data)
		{
			var digitalChannel = this.GetDigitalChannel(index);
			if (digitalChannel == null)
			{
				throw new ArgumentException(string.Format("Digital channel with index '{0}' not available".Localize(), index));
			}

			// Only channels from the output range of the shared index pass this cast. Reading
			// through the input interface works for both kinds.
			var digitalOutputChannel = digitalChannel as IDigitalOutputChannel;
			if (digitalOutputChannel == null)
			{
				throw new ArgumentException(string.Format("Digital channel with index '{0}' is not an output channel".Localize(), index));
			}

			digitalOutputChannel.Write(data);
		}

		/// <summary>
		/// Writes an argument to the digital channel with name.
		/// Note: For write the name must point to a digital output channel within the equipment.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="data">The data to write.</param>
		public void WriteDigitalChannel(string name, DigitalArgument data)
		{
			var digitalChannel = this.GetDigitalChannel(name);
			if (digitalChannel == null)
			{
				throw new ArgumentException(string.Format("Digital channel with name '{0}' not available".Localize(), name));
			}

			var digitalOutputChannel = digitalChannel as IDigitalOutputChannel;
			if (digitalOutputChannel == null)
			{
				throw new ArgumentException(string.Format("Digital channel with name '{0}' is not an output channel".Localize(), name));
			}

			digitalOutputChannel.Write(data);
		}

		/// <summary>
		/// Inputs are searched before outputs, so an input with the same name hides the output.
		/// </summary>
		private IDigitalInputChannel GetDigitalChannel(string name)
		{
			foreach (var channel in this.DigitalInputChannels)
			{
				if (channel.Name.Equals(name))
				{
					return channel;
				}
			}

			return this.DigitalOutputChannels.FirstOrDefault(channel => channel.Name.Equals(name));
		}

		/// <summary>
		/// Indexes are shared across both lists. Example: with 3 inputs, index 4 maps to output 1.
		/// Beyond the total, null is returned. A negative index is passed straight to the input
		/// indexer.
		/// </summary>
		private IDigitalInputChannel GetDigitalChannel(int index)
		{
			if (this.DigitalInputChannels.Count > index)
			{
				return this.DigitalInputChannels[index];
			}

			var index2 = index - this.DigitalInputChannels.Count;
			if (this.DigitalOutputChannels.Count > index2)
			{
				return this.DigitalOutputChannels[index2];
			}

			return null;
		}
        #endregion

        #region numerical channel interface

        /// <summary>
        /// Gets the number of numerical channels.
        /// Note: Use this method to iterate through available numerical channels with a common numerical index.
        /// </summary>
        /// <returns>The number of numerical channels.</returns>
        public int GetNumberOfNumericalChannels()
		{
			return this.NumericalInputChannels.Count + this.NumericalOutputChannels.Count;
		}

		/// <summary>
		/// Gets the names of the numerical channels.
		/// Note: Use this method to iterate through available numerical channels with a common numerical index.
		/// </summary>
		/// <returns>The names.</returns>
		public string[] GetNumericalChannelNames()
		{
			var channels = this.NumericalInputChannels.Select(channel => channel.Name).ToList();

			channels.AddRange(this.NumericalOutputChannels.Select(channel => channel.Name));

			return channels.ToArray();
		}

		/// <summary>
		/// Gets the numerical channel parameter of the numerical channel at the given index.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <returns>The numerical channel parameter.</returns>
		public NumericalChannelParameter GetNumericalChannelParameter(int index)
		{
			var numericalChannel = this.GetNumericalChannel(index);
			if (numericalChannel == null)
			{
				throw new ArgumentException(string.Format("Numerical channel with index '{0}' not available".Localize(), index));
			}

			return numericalChannel.GetNumericalChannelParameter();
		}

		/// <summary>
		/// Gets the numerical channel parameter of the numerical channel with the given name.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns>The numerical channel parameter.</returns>
		public NumericalChannelParameter GetNumericalChannelParameter(string name)
		{
			var numericalChannel = this.GetNumericalChannel(name);
			if (numericalChannel == null)
			{
				throw new ArgumentException(string.Format("Numerical channel with name '{0}' not available".Localize(), name));
			}

			return numericalChannel.GetNumericalChannelParameter();
		}

		/// <summary>
		/// Sets the given numerical channel parameter to the specified numerical channel at the equipment.
		/// </summary>
		/// <param name="numericalChannelParameter">The numerical channel parameter, the channel is set within the instance.</param>
		public void SetNumericalChannelParameter(NumericalChannelParameter numericalChannelParameter)
		{
		}

		/// <summary>
		/// Reads the numerical channel with index.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <returns>The value of the numerical channel.</returns>
		public double ReadNumericalChannel(int index)
		{
			var nc = this.GetNumericalChannel(index);
			if (nc == null)
			{
				throw new ArgumentException(string.Format("Numerical channel with index '{0}' not available".Localize(), index));
			}

			return ReadFromNumericalChannel(nc);
		}

		/// <summary>
		/// Reads the numerical channel with name.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns>The value of the numerical channel.</returns>
		public double ReadNumericalChannel(string name)
		{
			var nc = this.GetNumericalChannel(name);
			if (nc == null)
			{
				throw new ArgumentException(string.Format("Numerical channel with name '{0}' not available".Localize(), name));
			}

			return ReadFromNumericalChannel(nc);
		}

		private static double ReadFromNumericalChannel(INumericalInputChannel channel)
		{
			return channel.Read().Data;
		}

		/// <summary>
		/// Writes an argument to the numerical channel with index.
		/// Note: For write the index must point to a numerical output channel within the equipment.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <param name="data">The data to write.</param>
		public void WriteNumericalChannel(int index, double data)
		{
			var numericalChannel = this.GetNumericalChannel(index);
			if (numericalChannel == null)
			{
				throw new ArgumentException(string.Format("Numerical channel with index '{0}' not available".Localize(), index));
			}

			var numericalOutputChannel = numericalChannel as INumericalOutputChannel;
			if (numericalOutputChannel == null)
			{
				throw new ArgumentException(string.Format("Numerical channel with index '{0}' is not an output channel".Localize(), index));
			}

			numericalOutputChannel.Write(data);
		}

		/// <summary>
		/// Writes an argument to the numerical channel with name.
		/// Note: For write the name must point to a numerical output channel within the equipment.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="data">The data to write.</param>
		public void WriteNumericalChannel(string name, double data)
		{
			var numericalChannel = this.GetNumericalChannel(name);
			if (numericalChannel == null)
			{
				throw new ArgumentException(string.Format("Numerical channel with name '{0}' not available".Localize(), name));
			}

			var numericalOutputChannel = numericalChannel as INumericalOutputChannel;
			if (numericalOutputChannel == null)
			{
				throw new ArgumentException(string.Format("Numerical channel with name '{0}' is not an output channel".Localize(), name));
			}

			numericalOutputChannel.Write(data);
		}
        #endregion

        #endregion

        #region private methods

        /// <summary>
        /// Each failure is recorded and logged, and it is not rethrown, so Init can go on to the
        /// remaining devices.
        /// </summary>
        private static void InitComposable(IInitializable initializable, List<Exception> exceptions)
        {
            try
            {
                initializable.Init();
            }
            catch (Exception e)
            {
                exceptions.Add(e);
                Logger.Error(e);
            }
        }

        private static ChannelScan ReadFromChannel(IMeasurementChannel channel)
        {
            // A single read is wrapped into a scan so that channels give back the same result type
            // as measurement units.
            return new ChannelScan(channel.UniqueID, channel.Name, new[] { channel.Read() });
        }

        private string GetUnitName(int index)
        {
            // A negative index is not checked here and reaches the collection indexer.
            if (index < this.MeasurementUnits.Count)
            {
                return this.MeasurementUnits[index].Name;
            }

            return null;
        }

        /// <summary>
        /// The order of checks sets the priority when names overlap: measurement unit, numerical
        /// input, numerical output, digital input, then digital output.
        /// </summary>
        private EquipmentControl.EquipmentUnitType GetUnitType(string name)
        {
            if (this.MeasurementUnits[name] != null)
            {
                return EquipmentUnitType.MeasurementUnit;
            }
            else if (this.NumericalInputChannels[name] != null)
            {
                return EquipmentUnitType.NumericalInputChannel;
            }
            else if (this.NumericalOutputChannels[name] != null)
            {
                return EquipmentUnitType.NumericalOutputChannel;
            }
            else if (this.DigitalInputChannels[name] != null)
            {
                return EquipmentUnitType.DigitalInputChannel;
            }
            else if (this.DigitalOutputChannels[name] != null)
            {
                return EquipmentUnitType.DigitalOutputChannel;
            }

            return EquipmentUnitType.Unknown;
        }

        #region equipment unit type

        private enum EquipmentUnitType
        {
            Unknown,
            MeasurementUnit,
            DigitalInputChannel,
            DigitalOutputChannel,
            NumericalInputChannel,
            NumericalOutputChannel,
        }
        #endregion

        /// <summary>
        /// Inputs are searched before outputs, as for digital channels.
        /// </summary>
        private INumericalInputChannel GetNumericalChannel(string name)
        {
            foreach (var channel in this.NumericalInputChannels)
            {
                if (channel.Name.Equals(name))
                {
                    return channel;
                }
            }

            return this.NumericalOutputChannels.FirstOrDefault(channel => channel.Name.Equals(name));
        }

        /// <summary>
        /// Works the same way as the digital index: inputs first, then outputs offset by the number
        /// of inputs.
        /// </summary>
        private INumericalInputChannel GetNumericalChannel(int index)
        {
            if (this.NumericalInputChannels.Count > index)
            {
                return this.NumericalInputChannels[index];
            }

            var index2 = index - this.NumericalInputChannels.Count;
            if (this.NumericalOutputChannels.Count > index2)
            {
                return this.NumericalOutputChannels[index2];
            }

            return null;
        }
        #endregion
    }
}
