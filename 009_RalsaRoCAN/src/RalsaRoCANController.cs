using System;
using System.IO;
using System.Linq;
using RalsaRo.CAN.Constants;
using RalsaRo.CAN.Core;
using RalsaRo.CAN.Data;
using RalsaRo.CAN.Messages;
using RalsaRo.CAN.Messages.Constants;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;

namespace RalsaRo.CAN
{
	using RalsaRo.CAN.Core;

	/// <summary>
	/// Represents the CAN controller used by RalsaRo.
	/// </summary>
	public class RalsaRoCANController : J1939CANControllerBase, IRalsaRoCANController
	{
		#region Constants

		/// <summary>
		/// The delay (in milliseconds) between sent handshake requests.
		/// </summary>
		private const int HandShakeRequestInterval = 1000;

		/// <summary>
		/// The number of available calculation slots in the interface protocol.
		/// </summary>
		private const int CalculationSlotCount = 10;

		#endregion

		#region Device state attributes

		/// <summary>
		/// The current lamp state.
		/// </summary>
		private LampState _lampState;

		/// <summary>
		/// The current window state.
		/// </summary>
		private measuringwindowstatus _windowState = measuringwindowstatus.Ok;

		/// <summary>
		/// The current failure state.
		/// </summary>
		private internalprocessfailure _failureState = internalprocessfailure.noFailure;

		/// <summary>
		/// The current inernal reference mode.
		/// </summary>
		private InternalReferenceMode _internalReferenceMode;

		/// <summary>
		/// The current external reference state.
		/// </summary>
		private ReferenceState _externalReferenceState = ReferenceState.Valid;

		/// <summary>
		/// The current internal reference state.
		/// </summary>
		private ReferenceState _internalReferenceState = ReferenceState.Valid;

		/// <summary>
		/// The current GPS state.
		/// </summary>
		private gpsstatus _gpsState;

		#endregion

		#region Device operation characteristics

		/// <summary>
		/// The current total usage time of the internal light lamp in hours.
		/// </summary>
		private decimal _lampUsageHours;

		/// <summary>
		/// The current operating time of the device since installation in hours.
		/// </summary>
		private uint _deviceUsageHours;

		/// <summary>
		/// The current sensor temperature in degrees celcius.
		/// </summary>
		private int? _deviceTemperature;

		/// <summary>
		/// The current module temperature in degree celcius.
		/// </summary>
		private int? _moduleTemperature;

		// The hours since the last external reference represented as 32 bit unsigned integer.
		private uint _hoursSinceLastExternalReference = 0xFFFFFFFF;

		// The calculation results per slot.
		private readonly decimal[] _calibrationValues = new decimal[CalculationSlotCount];

		// The consistency values per slot (value, material ID, calibration year).
		private readonly Tuple<double, int, int>[] _distanceValues = new Tuple<double, int, int>[CalculationSlotCount];

		// The current free resource space represented as 32 bit unsigned integer in percent ([0% - 100%], {0 - 100}).
		private uint _freeDiskSpacePercentage = GetFreeDiskSpacePercentage();

		// The current spectra ratio represented as 32 bit unsigned integer in percent ([0% - 100%], {0 - 100}).
		private uint _validSpectraRatio = 100;

		// The current material state.
		private materialinformation _materialAvailable;

		#endregion

		#region Hardware state watchdog attributes

		/// <summary>
		/// The current temperature warning state.
		/// </summary>
		private ShutdownState _warningState;

		/// <summary>
		/// The current shutdown state.
		/// </summary>
		private ShutdownState _shutdownState;

		/// <summary>
		/// The last temperature warning state signaled via CAN.
		/// </summary>
		private ShutdownState _canWarningState;

		/// <summary>
		/// The last shutdown state signaled via CAN.
		/// </summary>
		private ShutdownState _canShutdownState;

		#endregion

		#region Automatic wavelength calibration

		/// <summary>
		/// The last state signaled via CAN.
		/// </summary>
		private WavelengthAccuracyStatus _wavelengthAccuracyStatus = WavelengthAccuracyStatus.Valid;

		/// <summary>
		/// The last wavelength deviation signaled via CAN.
		/// </summary>
		private double _wavelengthDeviation;

		/// <summary>
		/// The last internal white integration time in microseconds (µs) signaled via CAN.
		/// </summary>
		private double _integrationTimeInternalWhite;

		#endregion

		#region Reference types

		/// <summary>
		/// A value indicating whether the reference type is known.
		/// </summary>
		private bool _isReferenceKnown;

		/// <summary>
		/// A value indicating whether the user has built the Opal reference.
		/// </summary>
		private bool _isOpalReference;

		/// <summary>
		/// A value indicating whether the user has built the factory reference.
		/// </summary>
		private bool _isFactoryReference;

		/// <summary>
		/// The ID of the available certificate provided by the user.
		/// </summary>
		private string _certificateId;

		#endregion

		#region Device identity attributes

		/// <summary>
		/// The current software version in numeric representation.
		/// </summary>
		private readonly uint _softwareNumber;

		/// <summary>
		/// The current device serial number in numeric representation.
		/// </summary>
		private readonly uint _serialNumber;

		#endregion

		#region Timer state members

		// As the CAN start up process must be finished before RalsaRo can be detected,
		// we need to wait a little bit (delay timer) while the green star task is shutting
		// down while the controller is already in operating mode.
		private readonly StrictIntervalActionHelper _addressClaimedDelayTimer;

		// A timer watching the sensor state to process shutdowns due to temperature errors.
		private readonly StrictIntervalActionHelper _shutdownEvaluationTimer;

		/// <summary>
		/// A timer waiting for the green star task so send the handshake request.
		/// </summary>
		private readonly StrictIntervalActionHelper _handShakeRequestTimer;

		/// <summary>
		/// A timer running every second used to send periodic 1-second-messages.
		/// </summary>
		private readonly StrictIntervalActionHelper _oneSecondTimer;

		/// <summary>
		/// A timer running every minute used to send periodic 60-second-messages.
		/// </summary>
		private readonly StrictIntervalActionHelper _sixtySecondTimer;

		/// <summary>
		/// A timer running every ten minutes used to send periodic 10-minute-messages.
		/// </summary>
		private readonly StrictIntervalActionHelper _tenMinuteTimer;

		#endregion

		#region Other attributes

		/// <summary>
		/// The cached device configuration.
		/// </summary>
		private readonly RalsaRoCANControllerConfiguration _configuration;

		/// <summary>
		/// The time synchronisation source within the current software session.
		/// </summary>
		private TimeSynchronisationSource _timeSyncSource;

		/// <summary>
		/// A value indicating whether the CAN handshake is done.
		/// </summary>
		private bool _handShakeDone;

		/// <summary>
		/// The available calibrations to be used.
		/// </summary>
		private ICalibrationDescription[] _applicableCalibrations;

		#endregion

		#region Public properties

		/// <summary>
		/// Gets the detected sensor controller.
		/// </summary>
		public ControllerType Controller { get; private set; }

		/// <summary>
		/// Gets a value indicating whether a material is currently sampled.
		/// </summary>
		public bool IsMaterialAvailable => _materialAvailable == materialinformation.material;

		/// <summary>
		/// Gets the latest GPS latitude signalized via CAN (ISO 11783 2010-05-31, GPS UTM coordinate message).
		/// See: 4.2.1.5 Table 1 - Message count, Message number Level 2: 04 = Latitude.
		/// </summary>
		public double GpsLatitude { get; private set; }

		/// <summary>
		/// Gets the latest GPS longitude signalized via CAN (ISO 11783 2010-05-31, GPS UTM coordinate message).
		/// See: 4.2.1.5 Table 1 - Message count, Message number Level 2: 05 = Longitude.
		/// </summary>
		public double GpsLongitude { get; private set; }

		/// <summary>
		/// Gets the latest meter rate signalized via CAN message.
		/// </summary>
		public uint MeterRate { get; private set; }

		/// <summary>
		/// Gets a value indicating whether the raw spectra should be persisted.
		/// </summary>
		public bool IsSpectrumPersistenceRequested { get; private set; }

		#endregion

		#region Construction

		/// <summary>
		/// Initializes a new instance of the <see cref="RalsaRoCANController" /> class.
		/// </summary>
		/// <param name="hardwareAccess">The hardware access object that provides access to the hardware.</param>
		/// <param name="canConnection">The CAN connection object that provides access to the CAN connection.</param>
		/// <param name="softwareNumber">The software number.</param>
		/// <param name="serialNumber">The serial number.</param>
		/// <param name="configuration">The device configuration.</param>
		public RalsaRoCANController(IHardwareAccess hardwareAccess, ICanConnection canConnection, int softwareNumber, int serialNumber, RalsaRoCANControllerConfiguration configuration)
			: base(hardwareAccess, canConnection, configuration)
		{
			Logger.Debug("HLAB", $"Software number: {softwareNumber}");
			Logger.Debug("HLAB", $"Serial number: {serialNumber}");

			// Create the timers as we can't predict whether the instance is disposed before the timers have fired.
			this._addressClaimedDelayTimer = new StrictIntervalActionHelper(TimeSpan.FromMilliseconds(300), this.OnAddressClaimedTimerDelay, false);
			// The shutdown evaluation timer is started in OnInit, not after the handshake, so
			// temperature limits are watched even while no controller is connected.
			this._shutdownEvaluationTimer = new StrictIntervalActionHelper(TimeSpan.FromMilliseconds(1000), this.OnTimerShutdownEvaluation);
			this._handShakeRequestTimer = new StrictIntervalActionHelper(TimeSpan.FromMilliseconds(HandShakeRequestInterval), this.OnRequestHandShake);
			this._oneSecondTimer = new StrictIntervalActionHelper(TimeSpan.FromSeconds(1), this.OnTimerOneSecond);
			this._sixtySecondTimer = new StrictIntervalActionHelper(TimeSpan.FromMinutes(1), this.OnTimerSixtySeconds);
			this._tenMinuteTimer = new StrictIntervalActionHelper(TimeSpan.FromMinutes(10), this.OnTimerTenMinutes);

			// Setup default members.
			this.Controller = ControllerType.None;
			this._timeSyncSource = TimeSynchronisationSource.Local;
			this._handShakeDone = false;

			// Cache members.
			this._configuration = configuration;
			// Convert.ToUInt32 throws an OverflowException if a negative number is passed in.
			this._softwareNumber = Convert.ToUInt32(softwareNumber);
			this._serialNumber = Convert.ToUInt32(serialNumber);
		}

		#endregion

		#region CalrefenLib.HardwareDevice override methods

		/// <summary>
		/// This function is called when the device is initialized.
		/// </summary>
		/// <returns>
		/// The initialization result.
		/// </returns>
		protected override bool OnInit()
		{
			if (!base.OnInit())
			{
				return false;
			}

			// Set temperature limits.
			this.HardwareAccess.SetTemperatureShutdownLevelLow(this._configuration.TemperatureShutdownLevelLow);
			this.HardwareAccess.SetTemperatureShutdownLevelHigh(this._configuration.TemperatureShutdownLevelHigh);
			this.HardwareAccess.SetTemperatureWarningLevelLow(this._configuration.TemperatureWarningLevelLow);
			this.HardwareAccess.SetTemperatureWarningLevelHigh(this._configuration.TemperatureWarningLevelHigh);
			this.HardwareAccess.SetTemperatureShutdownDelayTime(this._configuration.TemperatureShutdownDelayTime);
			this.HardwareAccess.SetTemperatureShutdownLevelEnableLow(this._configuration.TemperatureShutdownLevelEnabled);
			this.HardwareAccess.SetTemperatureShutdownLevelEnableHigh(this._configuration.TemperatureShutdownLevelEnabled);
			this.HardwareAccess.SetRTCCenturyBase(this._configuration.RTCCenturyBase);

			// Check whether date and time can be read from the real-time clock.
			if (this.HardwareAccess.GetRTCValidity())
			{
				var time = this.HardwareAccess.GetRTCTime();
				if (time.HasValue)
				{
					this.SetSystemTime(time.Value, TimeSynchronisationSource.RTC);
					this._timeSyncSource = TimeSynchronisationSource.RTC;
				}
			}

			// Enable timer.
			this._shutdownEvaluationTimer.IsEnabled = true;

			return true;
		}

		/// <summary>
		/// This function is called when the device is about to be de-initialized.
		/// </summary>
		protected override void OnDeinit()
		{
			// Disable timers.
			this._addressClaimedDelayTimer.IsEnabled = false;
			this._shutdownEvaluationTimer.IsEnabled = false;
			this._handShakeRequestTimer.IsEnabled = false;
			this._oneSecondTimer.IsEnabled = false;
			this._sixtySecondTimer.IsEnabled = false;
			this._tenMinuteTimer.IsEnabled = false;

			base.OnDeinit();
		}

		#endregion

		#region J1939CANControllerBase override methods

		/// <summary>
		/// Handles received messages.
		/// </summary>
		/// <param name="message">The received message.</param>
		protected override void OnMessageReceived(ICANMessage message)
		{
			var tlaRequestMsg = message as TLARequestCANMessage;
			if (tlaRequestMsg != null)
			{
				// Invalid TLA requests are ignored with no response.
				if (!tlaRequestMsg.IsValid)
				{
					return;
				}

				// Send TLA response message.
				this.SendMessage(this.MessageFactory.CreateTLAResponseMessage(), true);
				return;
			}

			var dateTimeMsg = message as DateTimeCANMessage;
			if (dateTimeMsg != null)
			{
				this.HandleDateTimeMessage(dateTimeMsg);
				return;
			}

			var gpsInformationMsg = message as GpsInformationCanMessage;
			if (gpsInformationMsg != null)
			{
				this.GpsLatitude = gpsInformationMsg.Latitude;
				this.GpsLongitude = gpsInformationMsg.Longitude;
				Logger.Information($"GPS position set to: lat: {this.GpsLatitude}, lon: {this.GpsLongitude}");
			}

			var meterRateMsg = message as MeterRateCanMessage;
			if (meterRateMsg != null)
			{
				this.MeterRate = meterRateMsg.MeterRate;
				Logger.Information($"Meter rate set to: {this.MeterRate}");
			}

			var hlMsg = message as RalsaRoCANMessage;
			if (hlMsg != null)
			{
				// Process received message.
				switch (hlMsg.Type)
				{
					case RalsaRoMessageType.Type11:
					case RalsaRoMessageType.Type14:
					case RalsaRoMessageType.Type15:
						// Those messages are sent intentionally by the client, therefore we would not expect having received them.
						break;

					case RalsaRoMessageType.Type10:
						this.HandleMessage10(hlMsg.Message as MessageType10);
						break;

					case RalsaRoMessageType.Type12:
						this.HandleMessage12(hlMsg.Message as MessageType12);
						break;

					case RalsaRoMessageType.Type13:
						this.HandleMessage13(hlMsg.Message as MessageType13);
						break;

					case RalsaRoMessageType.Type16:
						this.HandleMessage16(hlMsg.Message as MessageType16);
						break;

					case RalsaRoMessageType.Type43:
						this.HandleMessage43(hlMsg.Message as MessageType43);
						break;

					case RalsaRoMessageType.Type50:
						this.HandleMessage50(hlMsg.Message as MessageType50);
						break;
				}
			}
		}

		/// <summary>
		/// Starts the application software after the CAN address has been claimed successfully.
		/// </summary>
		protected override void OnAddressClaimed()
		{
			// Start delay timer. In this time period RalsaRo doesn't send any messages.
			// The green star task is supposed to be finished during this time.
			this._addressClaimedDelayTimer.IsEnabled = true;
		}

		#endregion

		#region Method injection from manager for states that require callback

		public double GetDeviceTemperature()
		{
			this._deviceTemperature = this.HardwareAccess.GetTemperature();
			Logger.Debug("HLAB", $"Sensor temperature changed to: {this._deviceTemperature}");
			// If GetTemperature returns null, Value throws here; the shutdown timer calls this
			// method on every tick.
			return this._deviceTemperature.Value;
		}

		public uint GetDeviceOperatingTime()
		{
			this._deviceUsageHours = this.HardwareAccess.GetOperatingHours();
			Logger.Debug("HLAB", $"Device usage (h) changed to: {this._deviceUsageHours}");
			return this._deviceUsageHours;
		}

		#endregion

		#region Internal methods

		/// <summary>
		/// Sets the current wavelength accuracy status.
		/// </summary>
		/// <param name="status">The new status.</param>
		/// <param name="wavelengthDeviation">The pixel difference for the measured wavelength at the specified wavelength. (ISO: 4.3.3.6)</param>
		/// <param name="integrationTimeInternalWhite">The integration time in microseconds (µs) used to record the spectrum. (ISO: 4.3.3.7)</param>
		public void SetWavelengthAccuracyStatus(WavelengthAccuracyStatus status, double wavelengthDeviation, double integrationTimeInternalWhite)
		{
			// Cache new values.
			this._wavelengthAccuracyStatus = status;
			this._wavelengthDeviation = wavelengthDeviation;
			this._integrationTimeInternalWhite = integrationTimeInternalWhite;

			Logger.Debug("HLAB", $"The wavelength accuracy status changed to: {this._wavelengthAccuracyStatus} (Deviation: {this._wavelengthDeviation}, Integration time: {this._integrationTimeInternalWhite})");

			// Every call sends message 16 at once, with the validation status valid.
			this.SendRalsaRoMessage(new MessageType16(validationstatus.valid, 0, false, this._wavelengthAccuracyStatus.ToCanType(), this._wavelengthDeviation, this._integrationTimeInternalWhite));
		}

		/// <summary>
		/// Sets the internal reference mode.
		/// </summary>
		/// <param name="mode">The new mode.</param>
		public void SetInternalReferenceMode(InternalReferenceMode mode)
		{
			Logger.Debug("HLAB", $"Internal reference mode changed to: {mode.ToDescription()}");
			this._internalReferenceMode = mode;

			this.SendRalsaRoMessage(new MessageType13(false, false, this._externalReferenceState.ToCanType(), this._internalReferenceMode.ToCanType(), this._internalReferenceState.ToCanType(), this._hoursSinceLastExternalReference, this._freeDiskSpacePercentage));
		}

		/// <summary>
		/// Sets the internal reference state.
		/// </summary>
		/// <param name="state">The new state.</param>
		public void SetInternalReferenceState(ReferenceState state)
		{
			Logger.Debug("HLAB", $"Internal reference state changed to: {state.ToDescription()}");
			this._internalReferenceState = state;

			this.SendRalsaRoMessage(new MessageType13(false, false, this._externalReferenceState.ToCanType(), this._internalReferenceMode.ToCanType(), this._internalReferenceState.ToCanType(), this._hoursSinceLastExternalReference, this._freeDiskSpacePercentage));
		}

		/// <summary>
		/// Sets the external reference state.
		/// </summary>
		/// <param name="state">The new state.</param>
		public void SetExternalReferenceState(ReferenceState state)
		{
			if (state == this._externalReferenceState)
			{
				return;
			}

			Logger.Debug("HLAB", $"External reference state changed to: {state.ToDescription()}");
			this._externalReferenceState = state;

			this.SendRalsaRoMessage(new MessageType13(false, false, this._externalReferenceState.ToCanType(), this._internalReferenceMode.ToCanType(), this._internalReferenceState.ToCanType(), this._hoursSinceLastExternalReference, this._freeDiskSpacePercentage));
		}

		/// <summary>
		/// Sets the window cleanliness state.
		/// </summary>
		/// <param name="state">The new state.</param>
		public void SetWindowCleanlinessState(bool state)
		{
			var newWindowState = state ? measuringwindowstatus.failure : measuringwindowstatus.Ok;
			if (newWindowState == this._windowState)
			{
				return;
			}

			Logger.Warning("HLAB", $"Window cleanliness state changed to: {newWindowState}");
			this._windowState = newWindowState;

			// Resend last message. In fact the window state is the only parameter that can change within that message.
			var message = new MessageType10(this._serialNumber, false, this._lampState.ToCanType(), false, SensorType.RalsaRo3000, this._windowState);
			this.SendRalsaRoMessage(message);
		}

		/// <summary>
		/// Sets the lamp state.
		/// </summary>
		/// <param name="state">The new state.</param>
		public void SetLampState(LampState state)
		{
			Logger.Debug("HLAB", $"Lamp state changed to: {state.ToDescription()}");

			// The log entry above is written even when the state has not changed and nothing is
			// sent.
			if (state == this._lampState)
			{
				return;
			}

			this._lampState = state;

			// Send message with current state information immediatly.
			this.SendRalsaRoMessage(new MessageType10(this._serialNumber, false, this._lampState.ToCanType(), false, SensorType.RalsaRo3000, this._windowState));
		}

		/// <summary>
		/// Sets the failure state.
		/// </summary>
		/// <param name="state">The new state.</param>
		public void SetFailureState(bool state)
		{
			var newFailureState = state ? internalprocessfailure.Failure : internalprocessfailure.noFailure;
			if (newFailureState == this._failureState)
			{
				return;
			}

			this._failureState = newFailureState;
			Logger.Warning("HLAB", $"Failure state changed to: {this._failureState}");

			// Only the failure field carries the current state; the shutdown and temperature
			// warning fields are sent as their default values.
			var message = new MessageType12(false, false, 0, this._gpsState, this._lampState.ToCanType2(), false, false, sensorshutdown.noShutdown, sensorshutdown.noShutdown, this._failureState, downloadcheck.reserved1, externalreferencemode.off, diodearraycommunicationerror.noerror, internalreferenceinlightbeam.Default, false, false, false);
			this.SendRalsaRoMessage(message);
		}

		/// <summary>
		/// Sets the result for the specified slot.
		/// </summary>
		/// <param name="slotID">The slot identifier.</param>
		/// <param name="value">The new value.</param>
		public void SetResult(int slotID, double value)
		{
			// Values for slots outside 0 to 9 are dropped without notice.
			if (slotID < 0 || slotID >= CalculationSlotCount)
			{
				return;
			}

			// Validate value before sending.
			if (value < 0)
			{
				value = 0;
			}

			// With an HMS (forage) controller the value is capped at 100; for all controllers it is capped
			// at 6553.5, which is 65535 in steps of 0.1. For example, 7000 becomes 6553.5, and -3
			// becomes 0.
			if (this.Controller == ControllerType.HMS && value > 100)
			{
				value = 100;
			}

			if (value > 6553.5)
			{
				value = 6553.5;
			}

			Logger.Debug("HLAB", $"Value: {value} | Slot {slotID}");

			// Cache send values.
			this._calibrationValues[slotID] = Convert.ToDecimal(value);
		}

		/// <summary>
		/// Sets the consistency result for the specified slot.
		/// </summary>
		/// <param name="slotID">The slot identifier.</param>
		/// <param name="value">The new value (pass <see cref="double.NaN" /> to reset the value).</param>
		/// <param name="materialID">The material identifier.</param>
		/// <param name="calibrationYear">The model year.</param>
		public void SetConsistencyResult(int slotID, double value, int materialID, int calibrationYear)
		{
			Logger.Debug("HLAB", $"Consistency value: {value} | Slot {slotID} | Material ID: {materialID} | Calibration year: {calibrationYear}");

			if (slotID < 0 || slotID >= CalculationSlotCount)
			{
				return;
			}

			// Cache send values.
			this._distanceValues[slotID] = double.IsNaN(value) ? (Tuple<double, int, int>)null : new Tuple<double, int, int>(value, materialID, calibrationYear);
		}

		/// <summary>
		/// Sets the valid spectra ratio for the currently received material.
		/// </summary>
		/// <param name="ratio">The new ratio.</param>
		public void SetValidSpectraRatio(double ratio)
		{
			Logger.Debug("HLAB", $"Valid spectra ratio changed to: {ratio}");
			// Convert.ToUInt32 rounds to the nearest whole number and throws for a negative ratio;
			// the value is only cached here and goes out with the next one-second message.
			this._validSpectraRatio = Convert.ToUInt32(ratio);
		}

		/// <summary>
		/// Sets the time since last reference.
		/// </summary>
		/// <param name="hours">The new time in hours.</param>
		public void SetExternalReferenceOperatingTime(uint hours)
		{
			if (hours == this._hoursSinceLastExternalReference)
			{
				return;
			}

			Logger.Debug("HLAB", $"External reference age (h) changed to: {hours}");
			this._hoursSinceLastExternalReference = hours;
			// This message always sends the internal reference mode as off, unlike
			// SetInternalReferenceMode, which sends the cached mode.
			var message = new MessageType13(false, false, this._externalReferenceState.ToCanType(), internalreferencemode.off, this._internalReferenceState.ToCanType(), this._hoursSinceLastExternalReference, this._freeDiskSpacePercentage);
			this.SendRalsaRoMessage(message);
		}

		/// <summary>
		/// Sets the current module temperature.
		/// </summary>
		/// <param name="temperature">The new temperature in °C.</param>
		public void SetModuleTemperature(double temperature)
		{
			Logger.Debug("HLAB", $"Module temperature changed to: {temperature}");
			this._moduleTemperature = Convert.ToInt32(temperature);
		}

		/// <summary>
		/// Sets the current sensor temperature.
		/// </summary>
		/// <param name="temperature">The new temperature in °C.</param>
		public void SetDeviceTemperature(double temperature)
		{
			Logger.Debug("HLAB", $"Sensor temperature changed to: {temperature}");
			this._deviceTemperature = Convert.ToInt32(temperature);
		}

		/// <summary>
		/// Sets the lamp operating time.
		/// </summary>
		/// <param name="hours">The lamp operating time in hours.</param>
		public void SetLampOperatingTime(int hours)
		{
			this._lampUsageHours = Convert.ToDecimal(hours);
			Logger.Debug("HLAB", $"Lamp usage (h) changed to: {this._lampUsageHours}");

			// Send message with current lamp operating time info.
			this.SendRalsaRoMessage(new MessageType14(this._lampUsageHours, this._deviceUsageHours));
		}

		/// <summary>
		/// Sets the spectra counter.
		/// </summary>
		/// <param name="counter">The counter value in spectra.</param>
		public void SetSpectraCounter(int counter)
		{
			Logger.Debug("HLAB", $"Spectra counter changed to: {counter}");

			// Send message with current spectra counter info.
			this.SendRalsaRoMessage(new MessageType101(counter));
		}

		/// <summary>
		/// Sets the current reference unit to be built.
		/// </summary>
		private void SetReferenceKnown()
		{
			if (this._isReferenceKnown)
			{
				return;
			}

			this._isReferenceKnown = true;

			// Invoke sending timer.
			this.OnTimerTenMinutes();
		}

		/// <summary>
		/// Sets the Opal reference.
		/// </summary>
		public void SetOpalReference()
		{
			this._isOpalReference = true;
			this._isFactoryReference = false;
			this._certificateId = null;

			this.SetReferenceKnown();
		}

		/// <summary>
		/// Sets the factory reference.
		/// </summary>
		public void SetFactoryReference()
		{
			this._isOpalReference = false;
			this._isFactoryReference = true;
			this._certificateId = null;

			this.SetReferenceKnown();
		}

		/// <summary>
		/// Sets the reference certificate identifier.
		/// </summary>
		/// <param name="certificateId">The certificate identifier.</param>
		public void SetReferenceCertificateId(string certificateId)
		{
			this._isOpalReference = false;
			this._isFactoryReference = false;
			this._certificateId = certificateId;

			this.SetReferenceKnown();
		}
		#endregion

		#region Public methods

		/// <summary>
		/// Allows the RalsaRoCANController to be detected by the Controller (phase 2 of the start up process).
		/// </summary>
		/// <param name="controller">The sensor's true nature.</param>
		/// <param name="availableCalibrations">The applicable calibrations for the connected harvester.</param>
		/// <param name="selectedCalibrations">The selected calibrations.</param>
		public void ConnectController(ControllerType controller, ICalibrationDescription[] availableCalibrations, ICalibrationDescription[] selectedCalibrations)
		{
			// Send first package with handshake information.
			var hlMessage1 = new MessageType10(this._serialNumber, true, this._lampState.ToCanType(), false, SensorType.RalsaRo3000, this._windowState);
			this.SendRalsaRoMessage(hlMessage1);

			// Send software number.
			var hlMessage2 = new MessageType11(this._softwareNumber);
			this.SendRalsaRoMessage(hlMessage2);

			// Send reference state messages.
			var hlMessage3 = new MessageType13(false, false, this._externalReferenceState.ToCanType(), this._internalReferenceMode.ToCanType(), this._internalReferenceState.ToCanType(), this._hoursSinceLastExternalReference, this._freeDiskSpacePercentage);
			this.SendRalsaRoMessage(hlMessage3);

			// Send current lamp usage hours.
			this.GetDeviceOperatingTime();
			var hlMessage4 = new MessageType14(this._lampUsageHours, this._deviceUsageHours);
			this.SendRalsaRoMessage(hlMessage4);

			// Check whether the file can be used within this controller.
			var applicableCalibrations = availableCalibrations.Where(x =>
			{
				// Only rendered exports.
				if (x.FileID >= HandShakeRequestInterval)
				{
					return false;
				}
				if (x.IsManure && controller == ControllerType.MCS)
				{
					return true;
				}
				if (x.IsForage && controller == ControllerType.HMS)
				{
					return true;
				}
				if (x.IsGrain && controller == ControllerType.GCS)
				{
					return true;
				}
				return false;
			}).ToArray();

			// Loop available calibrations and transmit the control messages.
			for (var i = 0; i < applicableCalibrations.Length; i++)
			{
				var x = applicableCalibrations[i];
				Logger.Debug("HLAB", $"Available calibration: FileID {x.FileID}");
				// Calibration list entries are numbered from 1, and only the final entry has its
				// last flag set, so the controller can tell when the list is complete.
				var hlMessage5 = new MessageType15((uint)i + 1, (uint)x.FileID, (uint)x.ModelDate.Month, (uint)x.ModelDate.Year, (i + 1) == applicableCalibrations.Length);
				this.SendRalsaRoMessage(hlMessage5);
			}

			// Add an additional empty message if there where no applicable calibrations found.
			if (applicableCalibrations.Length == 0)
			{
				// An empty list is still ended by one entry with all fields 0 and the last flag
				// set, so the controller never waits for more entries.
				this.SendRalsaRoMessage(new MessageType15(0, 0, 0, 0, true));
			}

			// Send the currently active calibrations.
			for (var i = 0; i < CalculationSlotCount; i++)
			{
				// Slots past the end of selectedCalibrations, or with a null entry, are sent as
				// empty slot entries, so all ten slots always go out and slot 10 carries the last
				// flag.
				var x = i > selectedCalibrations.Length - 1 ? null : selectedCalibrations[i];
				var isLast = i + 1 == CalculationSlotCount;
				var hlMessage6 = x != null ?
					new MessageType50((uint)i + 1, (uint)x.FileID, (uint)x.ModelDate.Month, (uint)x.ModelDate.Year, isLast) :
					new MessageType50((uint)i + 1, 0, 0, 0, isLast);

				this.SendRalsaRoMessage(hlMessage6);
			}

			// Cache applicable calibrations.
			this._applicableCalibrations = applicableCalibrations;

			// Cache controller and handshake flag.
			this.Controller = controller;
			// The controller and handshake flag are set only after all start-up messages have been
			// sent; until then the incoming status, reference, material and calibration messages
			// are ignored.
			this._handShakeDone = true;

			// Fire event.
			Logger.Debug("HLAB", "Invoking controller type changed");
			this.ControllerChanged?.Invoke(this, new EventArgs<ControllerType>(this.Controller));

			// Enable periodic timers.
			this._oneSecondTimer.IsEnabled = true;
			this._sixtySecondTimer.IsEnabled = true;
			this._tenMinuteTimer.IsEnabled = true;
		}

		#endregion

		#region Events

		/// <summary>
		/// Notifies about changes in the active controller type.
		/// </summary>
		public event EventHandler<EventArgs<ControllerType>> ControllerChanged;

		/// <summary>
		/// Notifies detected controllers.
		/// </summary>
		public event EventHandler<EventArgs<ControllerType>> ControllerDetected;

		/// <summary>
		/// Notifies about changes in the material availability status.
		/// </summary>
		public event EventHandler<EventArgs<bool>> IsMaterialAvailableChanged;

		/// <summary>
		/// Notifies about changes in the request to save raw spectra to external file.
		/// </summary>
		public event EventHandler<EventArgs<bool>> IsSpectrumPersistenceRequestedChanged;

		/// <summary>
		/// Notifies about the need of shutting down the device gracefully.
		/// </summary>
		public event EventHandler ShutdownRequested;

		/// <summary>
		/// Notifies about the need of restarting the device.
		/// </summary>
		public event EventHandler ResetRequested;

		/// <summary>
		/// Notifies about requests to synchronize date and time from the specified source.
		/// </summary>
		public event EventHandler<EventArgs<DateTime, string>> TimeChangeRequested;

		/// <summary>
		/// Notifies about requests to synchronize calibration with RalsaRo display.
		/// </summary>
		public event EventHandler<EventArgs<int, ICalibrationDescription>> CalibrationRequested;
		#endregion

		#region Private methods

		/// <summary>
		/// Sends the specified message to the bus.
		/// </summary>
		/// <param name="message">The message.</param>
		private void SendRalsaRoMessage(IRalsaRoMessage message)
		{
			// Messages sent before the base class has a MessageFactory are dropped without notice.
			// SendMessage calls elsewhere in this class do not make this check.
			if (this.MessageFactory == null)
			{
				return;
			}

			var hlMessage = this.MessageFactory.CreateRalsaRoMessage(message);
			this.SendMessage(hlMessage, true);
		}

		#endregion

		#region Timer Events

		private void OnAddressClaimedTimerDelay()
		{
			// Disable timer.
			this._addressClaimedDelayTimer.IsEnabled = false;

			// Start hand shake request timer.
			this._handShakeRequestTimer.IsEnabled = true;

			// Send GreenStar date time request.
			this.SendMessage(this.MessageFactory.CreateGreenStarDateTimeRequestMessage(), true);
		}

		private void OnRequestHandShake()
		{
			// Send first package with handshake request information.
			var hlMessage1 = new MessageType10(this._serialNumber, false, lightsourcestate.on, true, SensorType.RalsaRo3000, measuringwindowstatus.Ok);
			this.SendRalsaRoMessage(hlMessage1);
		}

		/// <summary>
		/// Evaluates the temperature state.
		/// </summary>
		private void OnTimerShutdownEvaluation()
		{
			// Process shutdowns triggered by the hardware first.
			var stateFromHal = this.HardwareAccess.GetShutdownState();
			if (stateFromHal != ShutdownState.NoShutdown)
			{
				Logger.Error("HLAB", $"Hardware shutdown requested (State: {stateFromHal})");
				// A hardware shutdown is only reported on CAN when it is due to temperature and
				// the handshake is done; other hardware reasons shut down without a CAN message.
				if (this._handShakeDone && stateFromHal.IsTemperatureExceeded())
				{
					// Signalize shutdown due to environment temperature to the outside.
					var hlMessage7 = new MessageType12(false, false, 0, this._gpsState, this._lampState.ToCanType2(), false, false, sensorshutdown.Shutdown, sensorshutdown.noShutdown, internalprocessfailure.noFailure, downloadcheck.reserved1, externalreferencemode.off, diodearraycommunicationerror.noerror, internalreferenceinlightbeam.Default, false, false, false);
					this.SendRalsaRoMessage(hlMessage7);
				}

				// Trigger the shutdown process.
				Logger.Debug("HLAB", "Invoking shutdown requested");
				this.ShutdownRequested?.Invoke(this, EventArgs.Empty);

				// The HAL has triggered a shutdown so we don't need to continue with the CAN logic.
				return;
			}

			// Get current sensor temperature.
			this.GetDeviceTemperature();

			// Maintain warning state information first.
			var newWarningState = this.GetWarningState();
			var newShutdownState = this.GetShutdownState();

			// Signalize state information to the outside.
			if (newShutdownState != this._canShutdownState && this._handShakeDone)
			{
				var canShutdownState = newShutdownState == ShutdownState.NoShutdown ? sensorshutdown.noShutdown : sensorshutdown.Shutdown;
				var hlMessage7 = new MessageType12(false, false, 0, this._gpsState, this._lampState.ToCanType2(), false, false, canShutdownState, sensorshutdown.noShutdown, internalprocessfailure.noFailure, downloadcheck.reserved1, externalreferencemode.off, diodearraycommunicationerror.noerror, internalreferenceinlightbeam.Default, false, false, false);
				this.SendRalsaRoMessage(hlMessage7);
				this._canShutdownState = newShutdownState;
			}
			if (newShutdownState != this._shutdownState)
			{
				if (newShutdownState != ShutdownState.NoShutdown)
				{
					Logger.Error("HLAB", $"Temperature shutdown initiated (Reason: {newShutdownState} | Sensor: {this._deviceTemperature} | Module: {this._moduleTemperature})");

					// Save shutdown state in NV.
					this.HardwareAccess.SetShutdownState(newShutdownState, this._moduleTemperature.GetValueOrDefault());

					// Trigger shutdown.
					Logger.Debug("HLAB", "Invoking shutdown requested");
					this.ShutdownRequested?.Invoke(this, EventArgs.Empty);
				}

				this._shutdownState = newShutdownState;
			}

			if (newWarningState != this._canWarningState && this._handShakeDone)
			{
				var hlMessage7 = new MessageType12(false, false, 0, this._gpsState, this._lampState.ToCanType2(), false, false, sensorshutdown.noShutdown, sensorshutdown.noShutdown, internalprocessfailure.noFailure, downloadcheck.reserved1, externalreferencemode.off, diodearraycommunicationerror.noerror, internalreferenceinlightbeam.Default, false, newWarningState.IsTemperatureTooLow(), newWarningState.IsTemperatureTooHigh());
				this.SendRalsaRoMessage(hlMessage7);
				this._canWarningState = newWarningState;
			}
			if (newWarningState != this._warningState)
			{
				if (newWarningState != ShutdownState.NoShutdown)
				{
					Logger.Error("HLAB", $"Temperature warning limit violated (Sensor: {this._deviceTemperature} | Module: {this._moduleTemperature})");
				}

				this._warningState = newWarningState;
			}
		}

		/// <summary>
		/// Gets the warning state of the device operating temperature.
		/// </summary>
		/// <returns>The warning state of the device operating temperature.</returns>
		private ShutdownState GetWarningState()
		{
			// Device temperature is checked before module temperature, and a high value before a
			// low one, so only the first limit that is crossed is reported.
			if (this._deviceTemperature.HasValue && this._deviceTemperature > this._configuration.TemperatureWarningLevelHigh)
			{
				return ShutdownState.DeviceTemperatureTooHigh;
			}

			if (this._deviceTemperature.HasValue && this._deviceTemperature < this._configuration.TemperatureWarningLevelLow)
			{
				return ShutdownState.DeviceTemperatureTooLow;
			}

			if (this._moduleTemperature.HasValue && this._moduleTemperature > this._configuration.TemperatureWarningLevelHigh)
			{
				return ShutdownState.ModuleTemperatureTooHigh;
			}

			if (this._moduleTemperature.HasValue && this._moduleTemperature < this._configuration.TemperatureWarningLevelLow)
			{
				return ShutdownState.ModuleTemperatureTooLow;
			}

			return ShutdownState.NoShutdown;
		}

		/// <summary>
		/// Gets the shutdown state of the device operating temperature.
		/// </summary>
		/// <returns>The shutdown state of the device operating temperature.</returns>
		private ShutdownState GetShutdownState()
		{
			// The same order as GetWarningState is used here, but with the shutdown limits; if a
			// reading is null, that sensor is skipped.
			if (this._deviceTemperature.HasValue && this._deviceTemperature > this._configuration.TemperatureShutdownLevelHigh)
			{
				return ShutdownState.DeviceTemperatureTooHigh;
			}

			if (this._deviceTemperature.HasValue && this._deviceTemperature < this._configuration.TemperatureShutdownLevelLow)
			{
				return ShutdownState.DeviceTemperatureTooLow;
			}

			if (this._moduleTemperature.HasValue && this._moduleTemperature > this._configuration.TemperatureShutdownLevelHigh)
			{
				return ShutdownState.ModuleTemperatureTooHigh;
			}

			if (this._moduleTemperature.HasValue && this._moduleTemperature < this._configuration.TemperatureShutdownLevelLow)
			{
				return ShutdownState.ModuleTemperatureTooLow;
			}

			return ShutdownState.NoShutdown;
		}

		/// <summary>
		/// Sends messages that must be sent every second.
		/// </summary>
		private void OnTimerOneSecond()
		{
			// Send message with current ISO calculation values.
			var hlMessage1 = new MessageType40(this._calibrationValues[0], this._calibrationValues[1], this._deviceTemperature.GetValueOrDefault());
			this.SendRalsaRoMessage(hlMessage1);

			// Send message with current valid spectra radio value.
			var hlMessage2 = new MessageType41(this._calibrationValues[2], this._calibrationValues[3], this._validSpectraRatio);
			this.SendRalsaRoMessage(hlMessage2);

			// Send message with current module temperature.
			var hlMessage3 = new MessageType42(this._calibrationValues[4], 0, this._moduleTemperature.GetValueOrDefault());
			this.SendRalsaRoMessage(hlMessage3);

			// Send currently active consistency values.
			for (var i = 0; i < this._distanceValues.Length; i++)
			{
				if (this._distanceValues[i] == null)
				{
					continue;
				}
				var hlMessage = new MessageType44(this._distanceValues[i].Item1, this._distanceValues[i].Item2, this._distanceValues[i].Item3);
				this.SendRalsaRoMessage(hlMessage);
			}

			// Send generic numeric values.
			var hlMessage4 = new MessageType80(this._calibrationValues[5], this._calibrationValues[6]);
			this.SendRalsaRoMessage(hlMessage4);

			// Send generic numeric values.
			var hlMessage5 = new MessageType81(this._calibrationValues[7], this._calibrationValues[8]);
			this.SendRalsaRoMessage(hlMessage5);

			// Send generic numeric values.
			var hlMessage6 = new MessageType82(this._calibrationValues[9]);
			this.SendRalsaRoMessage(hlMessage6);
		}

		/// <summary>
		/// Sends messages that must be sent every minute.
		/// </summary>
		private void OnTimerSixtySeconds()
		{
			// Send message with current window information.
			var hlMessage1 = new MessageType10(this._serialNumber, false, this._lampState.ToCanType(), false, SensorType.RalsaRo3000, this._windowState);
			this.SendRalsaRoMessage(hlMessage1);

			// Send software number.
			var hlMessage2 = new MessageType11(this._softwareNumber);
			this.SendRalsaRoMessage(hlMessage2);

			// Send current lamp usage hours.
			this.GetDeviceOperatingTime();
			var hlMessage3 = new MessageType14(this._lampUsageHours, this._deviceUsageHours);
			this.SendRalsaRoMessage(hlMessage3);

			// Send free disk space if has been changed.
			var freeDiskSpacePercentage = GetFreeDiskSpacePercentage();
			if (freeDiskSpacePercentage == this._freeDiskSpacePercentage)
			{
				return;
			}

			this._freeDiskSpacePercentage = freeDiskSpacePercentage;
			var hlMessage4 = new MessageType13(false, false, this._externalReferenceState.ToCanType(), this._internalReferenceMode.ToCanType(), this._internalReferenceState.ToCanType(), this._hoursSinceLastExternalReference, this._freeDiskSpacePercentage);
			this.SendRalsaRoMessage(hlMessage4);
		}

		/// <summary>
		/// Sends messages that must be sent every ten minutes.
		/// </summary>
		private void OnTimerTenMinutes()
		{
			// Send reference identification.
			if (this._isReferenceKnown)
			{
				// The Opal reference takes priority over the factory reference; if neither is set,
				// the certificate ID is sent, and it may be null.
				this.SendRalsaRoMessage(this._isOpalReference ? MessageType17.OpalReference :
					(this._isFactoryReference ? MessageType17.FactoryReference : new MessageType17(this._certificateId)));
			}

			// Send GreenStar date time request.
			this.SendMessage(this.MessageFactory.CreateGreenStarDateTimeRequestMessage(), true);
			// Every ten minutes the source drops back to Local, so the next display message is
			// accepted again as a new start of the synchronisation sequence.
			this._timeSyncSource = TimeSynchronisationSource.Local;
		}

		#endregion

		#region Time synchronisation logic

		/// <summary>
		/// Handles date and time synchronisation messages.
		/// </summary>
		/// <param name="message">The message.</param>
		private void HandleDateTimeMessage(DateTimeCANMessage message)
		{
			// The message type must be standard time of day.
			if (!message.IsValid)
			{
				return;
			}

			// Message from GPS
			if (message.TimeSource == TimeSynchronisationSource.GPS)
			{
				// A GPS message that arrives while the display time is in use only moves the state
				// to DisplayPending and asks again; the GPS time itself is not applied here.
				if (this._timeSyncSource == TimeSynchronisationSource.Display)
				{
					// 5.) The time of millis time (GPS) arrives before the time from RalsaRo display…
					// The almost Display time…
					this._timeSyncSource = TimeSynchronisationSource.DisplayPending;

					// ..and the difference between these two times is < 24 h -> test validity of the time by GreenStar GPS (just for debug).
					this.SendMessage(this.MessageFactory.CreateGreenStarDateTimeRequestMessage(), true);
				}

				if (this._timeSyncSource == TimeSynchronisationSource.GPSPending)
				{
					// The GPS time is compared with the current local clock, which by now may
					// already have been set from the display; a gap under 24 hours keeps the local
					// time, and a gap of 24 hours or more replaces it with the GPS time.
					if (Math.Abs((message.DateTime - DateTime.Now).TotalHours) < 24)
					{
						// 6.) The difference between off the times is < 24 h
						// >>> We trust the RalsaRo clock more than the GPS Clock.
						this._timeSyncSource = TimeSynchronisationSource.DisplayGPS;
					}
					else
					{
						// Case 1.d)
						// Case 2.d)
						// The almost GPS time apparently wasn't received...
						this._timeSyncSource = TimeSynchronisationSource.GPS;

						// ...so we take over the time from GPS.
						this.SetSystemTime(message.DateTime, TimeSynchronisationSource.GPS);
					}
				}
			}

			// Message from RalsaRo display
			if (message.TimeSource == TimeSynchronisationSource.Display)
			{
				// This check runs before the less-than-Display check below, and it moves the state
				// to GPSPending, so one display message never sets the time twice.
				if (this._timeSyncSource == TimeSynchronisationSource.DisplayPending)
				{
					// 5.) The time of millis time (GPS) apparently wasn't received...
					this._timeSyncSource = TimeSynchronisationSource.GPSPending;

					// ...so we take over the time from RalsaRo display.
					this.SetSystemTime(message.DateTime, TimeSynchronisationSource.Display);
				}

				// This relies on the declared order of TimeSynchronisationSource: only sources
				// that come before Display, such as the start value Local or RTC, let the display
				// time be taken over here.
				if (this._timeSyncSource < TimeSynchronisationSource.Display)
				{
					// Case 1.a)
					// Initial state (just after power on) -> cases 2-7 are unrealistic / impossible...
					this._timeSyncSource = TimeSynchronisationSource.Display;

					// ...so we take over the time from RalsaRo display (just to avoid standard factory date in case GPS has no position).
					this.SetSystemTime(message.DateTime, TimeSynchronisationSource.Display);
				}
			}
		}

		#endregion

		#region Telegram parsing logic

		/// <summary>
		/// This message is sent by the sensor (ISO Part 5 Table 1). It includes the ID of the controller the sensor has been connected to.
		/// </summary>
		/// <param name="message">The message.</param>
		private void HandleMessage10(MessageType10 message)
		{
			if (!message.InitializationRequest)
			{
				return;
			}

			// Stop handshake request timer.
			this._handShakeRequestTimer.IsEnabled = false;
			this._oneSecondTimer.IsEnabled = false;
			this._sixtySecondTimer.IsEnabled = false;
			this._tenMinuteTimer.IsEnabled = false;

			// Fire event.
			this.ControllerDetected?.Invoke(this, new EventArgs<ControllerType>((ControllerType)message.Controllertype));
		}

		/// <summary>
		/// This message is sent by the sensor (ISO Part 5 Table 2). It includes the current sensor status information.
		/// </summary>
		/// <param name="message">The message.</param>
		private void HandleMessage12(MessageType12 message)
		{
			// Status messages before the handshake are ignored, including the GPS state and the
			// raw spectra request.
			if (!this._handShakeDone)
			{
				return;
			}

			// Cache new value.
			this._gpsState = message.GPSStatus;

			// Check whether the 'save raw spectra' setting has been changed.
			if (message.StartSavingRawSpectraOnUSB == this.IsSpectrumPersistenceRequested)
			{
				return;
			}

			this.IsSpectrumPersistenceRequested = message.StartSavingRawSpectraOnUSB;
			Logger.Information("HLAB", $"Save raw spectra changed to: {this.IsSpectrumPersistenceRequested}", true);

			Logger.Debug("HLAB", $"Invoking save raw spectra changed: {this.IsSpectrumPersistenceRequested}");
			this.IsSpectrumPersistenceRequestedChanged?.Invoke(this, new EventArgs<bool>(this.IsSpectrumPersistenceRequested));
		}

		/// <summary>
		/// This message is sent by the controller (ISO Part 5 Table 3). It includes the reference and its status.
		/// </summary>
		/// <param name="message">The message.</param>
		private void HandleMessage13(MessageType13 message)
		{
			if (!this._handShakeDone)
			{
				return;
			}

			// A reference message from the controller is answered with the current reference
			// status, with the internal mode always sent as off.
			var hlMessage13 = new MessageType13(false, false, this._externalReferenceState.ToCanType(), internalreferencemode.off, this._internalReferenceState.ToCanType(), this._hoursSinceLastExternalReference, this._freeDiskSpacePercentage);
			this.SendRalsaRoMessage(hlMessage13);
		}

		/// <summary>
		/// This message is sent by the controller (ISO Part 5 Table 5). It requests the validation status from the sensor.
		/// </summary>
		/// <param name="message">The message.</param>
		private void HandleMessage16(MessageType16 message)
		{
			if (!message.ValidateGreyReference)
			{
				return;
			}

			// Signal an invalid status first, then the proper status after a delay.
			var invalid = new MessageType16(validationstatus.invalid, 0, true, this._wavelengthAccuracyStatus.ToCanType(), this._wavelengthDeviation, this._integrationTimeInternalWhite);
			this.SendRalsaRoMessage(invalid);
			// This blocks the calling thread for 2.1 seconds before the valid status goes out, so
			// no other received message is handled on this thread in that time.
			System.Threading.Thread.Sleep(2100);

			// Return proper status.
			var valid = new MessageType16(validationstatus.valid, 0, false, this._wavelengthAccuracyStatus.ToCanType(), this._wavelengthDeviation, this._integrationTimeInternalWhite);
			this.SendRalsaRoMessage(valid);
		}

		/// <summary>
		/// This message is sent by the controller and includes the current material information.
		/// </summary>
		/// <param name="message">The message.</param>
		private void HandleMessage43(MessageType43 message)
		{
			if (!this._handShakeDone)
			{
				return;
			}

			if (message.MaterialInformation == this._materialAvailable)
			{
				return;
			}

			this._materialAvailable = message.MaterialInformation;
			Logger.Debug("HLAB", $"Material state changed to: {this._materialAvailable}");

			Logger.Debug("HLAB", $"Invoking material available changed: {this._materialAvailable == materialinformation.material}");
			this.IsMaterialAvailableChanged?.Invoke(this, new EventArgs<bool>(this._materialAvailable == materialinformation.material));
		}

		/// <summary>
		/// This message is sent by the controller and includes the configuration (Part 5 Table 26).
		/// </summary>
		/// <param name="message">The message.</param>
		private void HandleMessage50(MessageType50 message)
		{
			if (!this._handShakeDone)
			{
				return;
			}

			var newFileID = Convert.ToInt32(message.CalibrationFileID);
			var slotID = Convert.ToInt32(message.SlotID) - 1;
			// Slot IDs on the bus run from 1 to 10; after subtracting 1 they must be between 0 and
			// 9, and anything else is ignored.
			if (slotID < 0 || slotID > 9)
			{
				return;
			}

			// Find corresponding model file
			var desc = this._applicableCalibrations.FirstOrDefault(x => x.FileID == newFileID);

			this.CalibrationRequested?.Invoke(this, new EventArgs<int, ICalibrationDescription>(slotID, desc));
		}

		#endregion

		/// <summary>
		/// This only logs and raises TimeChangeRequested; the system clock is set by whoever
		/// handles the event.
		/// </summary>
		private void SetSystemTime(DateTime dateTime, TimeSynchronisationSource source)
		{
			Logger.Debug("HLAB", $"System time set to {dateTime:dd.MM.yyyy HH:mm:ss} (Source: {source.ToDescription()})");
			this.TimeChangeRequested?.Invoke(this, new EventArgs<DateTime, string>(dateTime, source.ToString()));
		}

		private static uint GetFreeDiskSpacePercentage()
		{
			// Cannot read in absolute values, so we need to check the disk volume first.
			var driveInfo = new DriveInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
			// Free space is a fraction of the total size, scaled to a percentage and rounded. For
			// example, 25 GB free of 100 GB gives 25.
			return Convert.ToUInt32(((double)driveInfo.TotalFreeSpace / driveInfo.TotalSize) * 100);
		}
	}
}
