using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Composables.Action;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;
using CALREFEN.IO.COM;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace CALREFEN.Driver.TTiPowerSupply
{   
    /// <summary>
    /// TTi Power Supply Channel which is able to control a TTi Power Supply instrument (e.g. PL155-P) via serial port
    /// </summary>
    [ComposableType(ComposableKind.NumericalInputChannel, uniqueId: "TTiPowerSupplyNiChannel", displayName: "TTi Power Supply")]
    public class TTiPowerSupplyChannel : NumericalInputChannelBase
    {
        /// <summary>
        /// Hardware interface
        /// </summary>
        [ComposableLink(
            kind: ComposableKind.HardwareInterface,
            targetComposableTypesFilter: new[] { "TTiPowerSupplyInterface" },
            sortOrder: 0,
            minimumItemCount: 1,
            maximumItemCount: 1)]
        public virtual IComposableCollection<TTiPowerSupplyInterface> Interfaces { get; set; }

        /// <summary>
        /// Defines the channel of the TTi power supply.
        /// </summary>
        [Property("Channel", "Channel", group: "Hardware Settings", description: "Channel", defaultValue: Output.Output1, AvailableValues = new object[] { Output.Output1, Output.Output2 }, EditorType = CALREFEN.Common.Constants.EditorType.ComboList)]
        public CALREFEN.IO.COM.Output Channel { get; set; }

        /// <summary>
        /// Defines which values of the TTi power supply will read. The current or the voltage.
        /// </summary>
        [Property("NumericalMeasurementType", "NumericalMeasurementType", group: "Hardware Settings", description: "NumericalMeasurementType_Description", defaultValue: NumericalMeasurementType.Current, AvailableValues = new object[] { NumericalMeasurementType.Current, NumericalMeasurementType.Voltage }, EditorType = CALREFEN.Common.Constants.EditorType.ComboList)]
        public NumericalMeasurementType CustomMeasurementType { get; set; }

        /// <summary>
        /// Defines which values of the TTi power supply will read. The current or the voltage.
        /// </summary>
        public override NumericalMeasurementType MeasurementType => CustomMeasurementType;

        /// <inheritdoc />
        public override bool PostSubcomponentsInit()
        {
            // Without a linked interface the channel reports failure instead of throwing.
            var iface = Interfaces.FirstOrDefault();
            if (iface == null)
            {
                return false;
            }
            var channel = iface.ChannelNumber;
            // ChannelNumber is null when the device did not report it, e.g. in simulation, and
            // then Output2 is allowed without a check.
            if (channel != null && channel < 2 && Channel == Output.Output2)
            {
                throw new ComposableException(UniqueID, "Channel 2 not supported", Name);
            }

            return base.PostSubcomponentsInit();
        }

        /// <inheritdoc />
        protected override NumericalChannelData OnReading()
        {
            var iface = Interfaces.FirstOrDefault();
            if (iface == null)
            {
                return null;
            }

            // The device returns volts or amperes; multiplying by 1000 gives millivolts or
            // milliamperes, e.g. 0.25 A becomes 250.
            var value = 1000 * (MeasurementType == NumericalMeasurementType.Voltage ? iface.GetVoltage(Channel) : iface.GetAmperage(Channel));

            return new NumericalChannelData(UniqueID, Name, MeasurementType, CalrefenDateTime.UtcNow, value);
        }

        /// <inheritdoc />
        public override void ApplyConfigurationFromComposable(IComposable composable, Dictionary<IComposable, IComposable> childReplacements = null)
        {
            // Only the measurement type is copied here; other settings are left to the base
            // implementation.
            if (composable is TTiPowerSupplyChannel tTiPowerSupNiChannel)
            {
                CustomMeasurementType = tTiPowerSupNiChannel.CustomMeasurementType;
            }
            base.ApplyConfigurationFromComposable(composable, childReplacements);
        }
    }

    /// <summary>
    /// TTi Power Supply control
    /// </summary>
    [ComposableType(ComposableKind.SpectrometerContinuousLamp, uniqueId: "TTiPowerSupplyLamp", displayName: "TTi Power Supply")]
    public class TTiPowerSupplyContinuousLamp : SpectralContinuousLampBase
    {
        /// <summary>
        /// Hardware interface
        /// </summary>
        [ComposableLink(
            kind: ComposableKind.HardwareInterface,
            targetComposableTypesFilter: new[] { "TTiPowerSupplyInterface" },
            sortOrder: 0,
            minimumItemCount: 1,
            maximumItemCount: 1)]
        public virtual IComposableCollection<TTiPowerSupplyInterface> Interfaces { get; set; }

        private TTiPowerSupplyInterface _interface;

        /// <inheritdoc />
        public override AutoWaveRangeDetection.LampType LampType => Type;
        
        /// <inheritdoc />
        public override bool LampHasShutter
        {
            get;
            set;
        }

        /// <inheritdoc />
        public override uint ShutterOpenDelay
        {
            get;
            set;
        }

        /// <inheritdoc />
        public override uint ShutterCloseDelay
        {
            get;
            set;
        }

        /// <summary>
        /// Defines the channel of the TTi power supply.
        /// </summary>
        [Property("Channel", "Channel", group: "Hardware Settings", description: "Channel", defaultValue: Output.Output1, AvailableValues = new object[] { Output.Output1, Output.Output2 }, EditorType = CALREFEN.Common.Constants.EditorType.ComboList, SortOrder = 250)]
        public CALREFEN.IO.COM.Output Channel { get; set; }

        /// <summary>
        /// Defines the lamp type.
        /// </summary>
        [Property("LampHwType", "Lamp Type", group: "Hardware Settings", description: "LampType_Description", defaultValue: AutoWaveRangeDetection.LampType.Unspecified, IsVisible = true, SortOrder = 255)]
        public virtual AutoWaveRangeDetection.LampType Type { get; set; }
        
        /// <summary>
        /// Defines the amperage, which is measured in Ampere (A).
        /// </summary>
        [Property("Current", "Numerical_Current", category: "Hardware Settings", description: "Numerical_CurrentA", defaultValue: 2, minValue: 0, maxValue: 5, SortOrder = 260)]
        public double CurrentA { get; set; }
        
        /// <summary>
        /// Defines the voltage, which is measured in Volt (V).
        /// </summary>
        [Property("Voltage", "Numerical_Voltage", category: "Hardware Settings", description: "Numerical_VoltageV", defaultValue: 5, minValue: 0, maxValue: 15, SortOrder = 261)]
        public double VoltageV { get; set; }

        /// <inheritdoc />
        public override bool PostSubcomponentsInit()
        {
            // The interface is cached for later switching; it may be null, and all later calls are
            // skipped via the null-conditional operator.
            _interface = Interfaces.FirstOrDefault();
            var channel = _interface?.ChannelNumber;
            if (channel != null && channel < 2 && Channel == Output.Output2)
            {
                throw new ComposableException(UniqueID, "Channel 2 not supported", Name);
            }

            // Current and voltage are programmed once during init; later changes to CurrentA or
            // VoltageV are not sent until init runs again.
            _interface?.SetAmperage(Channel, CurrentA);
            _interface?.SetVoltage(Channel, VoltageV);
            // Returns true even when no interface is linked.
            return true;
        }

		/// <inheritdoc />
		protected override void SwitchLamp(bool openMeasuringBeam, bool switchLamp, bool switchShutter)
        {
            // Only the output state is switched; the lamp and shutter flags are ignored because
            // the supply output is the lamp.
            _interface?.SetOutputState(Channel, openMeasuringBeam);
        }

        /// <inheritdoc />
        public override bool AutoRangeDetect(int rangeIndex, out double minWave, out double maxWave, bool cooledNir)
        {
            // With no lamp type there is no known range, so both limits are zero and detection
            // reports failure.
            if (Type == AutoWaveRangeDetection.LampType.Unspecified)
            {
                minWave = 0;
                maxWave = 0;
                return false;
            }

            AutoWaveRangeDetection.GetLampRange(rangeIndex, (int)Type, out minWave, out maxWave, cooledNir);

            return true;
        }
    }

    /// <summary>
    /// TTi Power Supply interface which is able to communicate with a TTi Power Supply instrument via serial port.
    /// It defines the serial port.
    /// </summary>
    [ComposableType(ComposableKind.HardwareInterface, uniqueId: "TTiPowerSupplyInterface", displayName: "TTi Power Supply")]
    public class TTiPowerSupplyInterface : InitializableComposableBase
    {
        private QL355TPPowerSupplyControl _serialCom;

        /// <summary>
        /// Defines the serial port name used to control the TTi power supply.
        /// </summary>
        [Property("COMPort", "COM Port", category: "Hardware Settings", description: "Defines the COM port used for communition with the device.", defaultValue: 1U, minValue: 1U, maxValue: 50U)]
        public uint SerialPort { get; set; }

        /// <summary>
        /// Defines the TTi power supply series (1 or 2).
        /// </summary>
        [Property("TTiSeries", "TTi series", group: "Hardware Settings", description: "Type of power supply", defaultValue: TTiSeries.PL155)]
        public TTiSeries TTiType { get; set; }

        /// <summary>
        /// Defines if the simulation mode is active or not.
        /// </summary>
        [Property("IsSimulated", "Mux_Simulated", group: "General", description: "Mux_Simulated", defaultValue: false, IsVisible = false)]
        public bool IsSimulated { get; set; }
        
        /// <summary>
        /// Defines the max. time span between sending a command and receiving a response. If there is no response within this time span then an exception is thrown.
        /// </summary>
        [Property("ResponseTimeout", "Response timeout", category: "Hardware Reference", description: "Response timeout in ms", defaultValue: 1000U, minValue: 0U, maxValue: 60000U, SortOrder = 100)]
        public virtual uint ResponseTimeoutMs { get; set; }

        /// <summary>
        /// Get the channel-number used in the TTi instrument; is null if that info is not available. Like PL155-T or PL155-T-S<br />
        /// To avoid certain warnings you should always check for null. It might be null in some cases. E.g. if reading is failing or the simulation-mode is active.
        /// </summary>
        public int? ChannelNumber { get; private set; }

        private Random _random;

        /// <inheritdoc />
        public override void PreSubcomponentsInit()
        {
            // The port name is built from the number, so 3 becomes "COM3". Only one of the two
            // command options can be on, chosen by series.
            _serialCom = new QL355TPPowerSupplyControl("COM" + SerialPort)
            {
                SupportsConfigCmd = TTiType == TTiSeries.PL155,
                SupportsLinkModeCmd = TTiType == TTiSeries.QL355T,
                ReceiveTimeout = (int)ResponseTimeoutMs
            };
        }

        /// <inheritdoc />
        public override bool PostSubcomponentsInit()
        {
            try
            {
                if (IsSimulated)
                {
                    // The seed mixes tick count and hash code so several simulated interfaces
                    // started together get different sequences.
                    _random = new Random(Environment.TickCount + GetHashCode());
                    return true;
                }

                // Init runs only for real hardware; ChannelNumber stays null in simulation.
                _serialCom.Init();
                ChannelNumber = _serialCom.ChannelNumber;
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including a failing channel query, is reported as the port not
                // opening, with the original message appended.
                throw new NotInitializedException(this.UniqueID, $"Can not open serial port {this.SerialPort} ({ex.Message})", this.Name);
            }
        }

        /// <inheritdoc />
        public override void PreSubcomponentsDeInit()
        {
            try
            {
                // Errors during close are swallowed so deinitialization of other components
                // continues.
                if (!this.IsSimulated)
                {
                    _serialCom.DeInit();
                }
            }
            catch (Exception)
            {
                //Ignore errors
            }
        }

        private double? _simulatedVoltage;
        private double? _simulatedAmperage;

        /// <summary>
        /// Gets the actual voltage from the power supply.
        /// </summary>
        /// <param name="output">Specifies the output channel of the power supply.</param>
        /// <returns>Voltage in Volt.</returns>
        public double GetVoltage(CALREFEN.IO.COM.Output output)
        { 
            if (IsSimulated)
            {
                // Until a voltage has been set, simulation returns output index plus a random 0–5
                // V; after that it returns the set value.
                return this._simulatedVoltage ?? ((int)output + (_random.NextDouble() * 5));
            }

            return _serialCom.GetVoltage(output);
        }

        /// <summary>
        /// Sets voltage to the power supply.
        /// </summary>
        /// <param name="output">Specifies the output channel of the power supply.</param>
        /// <param name="value">Voltage in Volt.</param>
        public void SetVoltage(CALREFEN.IO.COM.Output output, double value)
        {
            if (IsSimulated)
            {
                // Simulation keeps one value for all outputs; the output argument is ignored.
                this._simulatedVoltage = value;
                return;
            }
            
            _serialCom.SetVoltage(output, value);
        }

        /// <summary>
        /// Gets the actual current from the power supply.
        /// </summary>
        /// <param name="output">Specifies the output channel of the power supply.</param>
        /// <returns>Current in Ampere.</returns>
        public double GetAmperage(CALREFEN.IO.COM.Output output)
        {
            if (IsSimulated)
            {
                // Unset simulated current is output index plus a random 0–10 A.
                return this._simulatedAmperage ?? ((int)output + (_random.NextDouble() * 10));
            }
            return _serialCom.GetAmperage(output); 
        }

        /// <summary>
        /// Sets current to the power supply.
        /// </summary>
        /// <param name="output">Specifies the output channel of the power supply.</param>
        /// <param name="value">Current in Ampere.</param>
        public void SetAmperage(CALREFEN.IO.COM.Output output, double value)
        { 
            if (IsSimulated)
            {
                this._simulatedAmperage = value;
                return;
            }
            _serialCom.SetAmperage(output, value);
        }

        /// <summary>
        /// Switch output on or off
        /// </summary>
        /// <param name="output">Specifies the output channel of the power supply.</param> 
        /// <param name="state">True to switch the output on, false to switch it off.</param>
        public void SetOutputState(CALREFEN.IO.COM.Output output, bool state)
        {  
            // Output switching has no effect in simulation.
            if (!IsSimulated)
            {
                _serialCom.SetOutputState(output, state);
            }
        }

        /// <inheritdoc />
        protected override void AdvertiseAndCheckInternal(IComposable composable)
        {
            if (!(composable is TTiPowerSupplyInterface other))
            {
                return;
            }
            // Two interfaces on the same port number conflict only if both belong to enabled
            // devices.
            if (this.SerialPort == other.SerialPort && IsParentDeviceEnabled() && composable.IsParentDeviceEnabled())
            {
                throw new DuplicateObjectException(this.UniqueID, composable.UniqueID, "serial port", this.Name, composable.Name);
            }
        }

        /// <inheritdoc />
        public override bool RefreshConfigurationProperties()
        {
            base.RefreshConfigurationProperties();
            // The simulation switch is shown only in service mode.
            ShowConfigurationProperty(this.ComposableProperties, nameof(IsSimulated), ServiceMode);

            return true;
        }

    }
}
