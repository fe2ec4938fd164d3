/*
 * Drives a Centaurus continuous lamp board that has halogen lamps and, when enabled, 4 or 8 LEDs,
 * on top of the base continuous-lamp driver. Initialisation checks the board's part number against
 * the configured type. It then reads the serial number and firmware bundle version, which later
 * decide which power-on timers are queried. LED and halogen statistics come from LED-service
 * device properties cached in _ledDeviceProperties; if those cannot be read, the class switches to
 * descriptor mode and reads descriptor entries instead. Live control goes through reusable command
 * objects sent via Frame, and persistent changes follow a lock, read, write, update, unlock
 * sequence.
 */
using System;
using System.Collections.Generic;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.A10;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Descriptor;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.LampControl;
using CALREFEN.Common.Logging;
using Property = CALREFEN.Common.Data.Property;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    /// <summary>
    /// Registers the class as a continuous-lamp composable. The LED features stay inactive unless
    /// UseLED is set in the configuration.
    /// </summary>
    [ComposableType(ComposableKind.SpectrometerContinuousLamp, "Cen Lamp with LED")]
    public class CenSpectrometerContinuousLampA10 : CenSpectrometerContinuousLampIntern
    {
        #region Commands (kept as members to save time)

        /// <summary>
        /// Each command object is created once and reused for every call. Any method that sends one
        /// first sets every field it depends on (set/get flag, retry count, device id, payload),
        /// because earlier calls leave their values behind.
        /// </summary>
        private readonly LedInitCmd _ledInitCmd = new LedInitCmd();
        private readonly LedStateCmd _ledStateCmd = new LedStateCmd();
        private readonly LampPowerOnTimeCmd _ledPowerOnCmd = new LampPowerOnTimeCmd();
        private readonly LedDefaultCurrentCmd _ledDefaultCurrentCmd = new LedDefaultCurrentCmd();
        private readonly LockDescriptorCmd _lockDescriptorCmd = new LockDescriptorCmd();
        private readonly DescriptorEntryCmd _writeDescriptorCmd = new DescriptorEntryCmd();
        private readonly UpdateDescriptorCmd _updateDescriptorCmd = new UpdateDescriptorCmd();
        private readonly DebugTemperatureCmd _debugTemperatureCmd = new DebugTemperatureCmd();

        #endregion

        /// <summary>
        /// Temperature sensors of the combined lamp board, used as the Index of a
        /// CenLampControllerTemperatureChannel: sensor 1 is the halogen lamp board, sensor 3 the LED
        /// board (see LedTemperatureInC in WriteHardwareInfoToIni).
        /// </summary>
        public enum InfoCodes : uint
        {
            StatusCode_LampTempHalog = 1,
            StatusCode_LampTempLed = 3
        }

        #region Properties and Parameters

        /// <summary>
        /// Gates all LED access. When false, every LED query or save throws NotSupportedException.
        /// SwitchLed is the exception: it still accepts a request to switch an LED off.
        /// </summary>
        [CALREFEN.Composables.Property("UseLED", "Use LED", "Hardware Reference", "Access LED lamps", true,
            SortOrder = 10000)]
        public bool UseLED { get; set; }

        /// <summary>
        /// The configured lamp type selects the expected part number, the LED count (8 for OFRA10c,
        /// otherwise 4) and whether the separate timers and halogen details apply.
        /// </summary>
        [CALREFEN.Composables.Property("LampHwType", "Lamp Type", "Hardware Reference", "LampType_Description", LampTypeContinousCen.OFRA10)]
        public override LampTypeContinousCen Type
        {
            get => _type;
            // Normalises the value on assignment. A10c is stored as OFRA10, any value outside the
            // enum (for example a raw cast of an unknown number) becomes Unspecified, and defined
            // values are kept as given.
            set
            {
                if (value == LampTypeContinousCen.A10c)
                {
                    _type = LampTypeContinousCen.OFRA10;
                }
                else if (Enum.IsDefined(typeof(LampTypeContinousCen), value) == false)
                {
                    _type = LampTypeContinousCen.Unspecified;
                }
                else
                {
                    _type = value;
                }
            }
        }

        /// <summary>
        /// Limits the linked frame to the combined lamp/mux/LED frame kind named in the attribute.
        /// </summary>
        [ComposableLink(ComposableKind.SpectrometerFrame, new[] {"Cen Combined LampMuxLed Frame"})]
        public override IComposableCollection<ICenFrame> Frames { get; set; }

        /// <summary>
        /// LED statistics per LED, indexed by LED number minus one. The array is sized in
        /// PostSubcomponentsInit and refreshed by WriteHardwareInfoToIni.
        /// </summary>
        private LedInfo[] _ledInfos;
        /// <summary>
        /// Set once the LED-service device properties turn out to be unreadable or empty. From then
        /// on, LED reads and saves use descriptor entries. Only PostSubcomponentsInit clears it.
        /// </summary>
        private bool _ledInfosAsDescriptors;
        /// <summary>
        /// Cache of all descriptors, filled by GetLedInfoFromDescriptorsOfr104155 and reused until
        /// a reset is requested or it is empty.
        /// </summary>
        private PropertyCollection _ledDescriptors;
        /// <summary>
        /// Cache of the LED-service device properties, shared by the halogen and LED getters. It is
        /// set to null when a read fails, so the next call retries.
        /// </summary>
        private PropertyCollection _ledDeviceProperties;
        /// <summary>
        /// Compared as a plain number with _bundleVersion. At or above it, OFRA10c boards read
        /// separate power-on timers for each halogen lamp and LED.
        /// </summary>
        private readonly uint _minBundleVersionForA10cCorrectPowerOnTime = 1 * 100 + 32; // Version 1.3.2
        /// <summary>
        /// Firmware bundle version, read only for A10 and A10c types. For other types it keeps its
        /// default of 0, so the version-dependent branches are not taken.
        /// </summary>
        private uint _bundleVersion;
        private LampTypeContinousCen _type;

        #endregion

        #region Methods

        /// <summary>
        /// Clears the LED caches and the descriptor-mode flag so every initialisation starts from
        /// device properties again. The board's part number is checked before the base
        /// initialisation runs. A mismatch for A10 or A10c throws NotInitializedException; other
        /// types skip the check.
        /// </summary>
        public override bool PostSubcomponentsInit()
        {
            _ledInfosAsDescriptors = false;
            _ledDescriptors = null;
            _ledDeviceProperties = null;

            // Device ids must be assigned before any command below or in the base initialisation
            // is sent.
            SetDeviceIdOfCommands();
            _ledInitCmd.TimeoutMs = 2000;
            _ledStateCmd.TimeoutMs = 2000;
            _ledPowerOnCmd.TimeoutMs = 2000;
            _ledDefaultCurrentCmd.TimeoutMs = 2000;

            var isA10C = Type == LampTypeContinousCen.OFRA10c;
            var isA10 = Type == LampTypeContinousCen.OFRA10;

            var sapNo = ReadSapNo();
            var strNotSupported = $"{"Not supported OFR".Localize()} ({Type})";

            // Each type accepts exactly one fixed part-number string. CompareTo returns 0 only for
            // an exact match.
            if (isA10C && sapNo.CompareTo("2312-490") != 0)
            {
                throw new NotInitializedException(UniqueID, strNotSupported, Name);
            }

            if (isA10 && sapNo.CompareTo("2183-938") != 0)
            {
                throw new NotInitializedException(UniqueID, strNotSupported, Name);
            }

            // The base result decides IsInitialized. The serial, version and LED reads below do
            // not change it, but they can throw.
            var result = base.PostSubcomponentsInit();

            if (isA10 || isA10C)
            {
                // Read after the base initialisation, because these reads use the device
                // connection that the base initialisation sets up.
                SerialNo = ReadSerialNo();
                _bundleVersion = ReadFirmwareBundleVersion();
            }

            // LED 1 is requested with resetResults true, forcing a fresh property read; later LEDs
            // reuse that cache. The loop stops at the first null, so e.g. a descriptor read that
            // returns nothing leaves all slots null.
            _ledInfos = new LedInfo[isA10C ? 8 : 4];
            if (UseLED)
            {
                for (uint i = 0; i < _ledInfos.Length; i++)
                {
                    if ((_ledInfos[i] = GetLedInfoFromDeviceProperties(i + 1, i == 0)) == null)
                    {
                        break;
                    }
                }
            }

            IsInitialized = result;
            return IsInitialized;
        }

        /// <summary>
        /// Most commands address the lamp's own DeviceId. The power-on time command is fixed to 2
        /// and the three descriptor commands to 0. The LED state and current commands get their id
        /// overwritten with the LED number on each call.
        /// </summary>
        public override void SetDeviceIdOfCommands()
        {
            base.SetDeviceIdOfCommands();

            _ledInitCmd.DeviceId = DeviceId;
            _ledStateCmd.DeviceId = DeviceId;
            _ledPowerOnCmd.DeviceId = 2;
            _ledDefaultCurrentCmd.DeviceId = DeviceId;
            _debugTemperatureCmd.DeviceId = DeviceId;
            _lockDescriptorCmd.DeviceId = 0;
            _writeDescriptorCmd.DeviceId = 0;
            _updateDescriptorCmd.DeviceId = 0;
        }

        /// <summary>
        /// Requests for channel 2 are redirected to channel 1; every other channel, including 3
        /// used for the LED temperature, passes through unchanged.
        /// </summary>
        protected override double GetTemperatureInternal(byte deviceId)
        {
            if (deviceId == 2)
            {
                deviceId = 1;
            }

            return base.GetTemperatureInternal(deviceId);
        }

        protected override void SwitchLamp(bool openMeasuringBeam, bool switchLamp, bool switchShutter)
        {
            base.SwitchLamp(openMeasuringBeam, switchLamp, switchShutter);

            if (UseLED == false)
            {
                openMeasuringBeam = false;
            }
        }

        /// <summary>
        /// Writes the serial number, the base hardware info, halogen details for OFRA10c, and
        /// per-LED live and stored values into the given section. Any exception ends the method
        /// silently, so keys written before the failure stay in the file and later ones are
        /// missing.
        /// </summary>
        public override void WriteHardwareInfoToIni(IIniFileWrapper ini, string section)
        {
            try
            {
                if (!String.IsNullOrWhiteSpace(SerialNo))
                {
                    ini.WriteIniValue(section, "BoardSerial", SerialNo);
                }
                base.WriteHardwareInfoToIni(ini, section);

                if (Type == LampTypeContinousCen.OFRA10c)
                {
                    // Uses the cached property set (no reset). It returns null in descriptor mode
                    // or when a required halogen key is missing, and then no halogen lines are
                    // written.
                    HalogenInfo halogenInfo = GetHalogenInfoFromDeviceProperties(DeviceId, false);
                    if (halogenInfo != null)
                    {
                        ini.WriteIniValue(section, "Target voltage in mV", halogenInfo.Voltage.ToString());
                        ini.WriteIniValue(section, "Voltage minimum in mV", halogenInfo.VoltageMin.ToString());
                        ini.WriteIniValue(section, "Voltage maximum in mV", halogenInfo.VoltageMax.ToString());
                        ini.WriteIniValue(section, "Life time in hours", halogenInfo.Lifetime1InH.ToString());
                        //disable life time lamp 2 because the value is the same as lifetime of lamp 1
                        if (halogenInfo.Lifetime2InH != null && _bundleVersion >= _minBundleVersionForA10cCorrectPowerOnTime)
                        {
                            ini.WriteIniValue(section, "Life time in hours (Lamp 2)", halogenInfo.Lifetime2InH.Value.ToString());
                        }
                        if (halogenInfo.MaxTemperatureSeenInC != null)
                        {
                            ini.WriteIniValue(section, "Maximum seen temperature in °C",
                                halogenInfo.MaxTemperatureSeenInC.Value.ToString());
                        }
                    }
                }

                if (UseLED)
                {
                    // Covers LEDs 1 to 8 for OFRA10c and 1 to 4 otherwise, matching the size of
                    // _ledInfos.
                    for (uint i = 1; i <= (Type == LampTypeContinousCen.OFRA10c ? 8 : 4); i++)
                    {
                        LedInfo ledInfo = GetLedInfoFromDeviceProperties(i, false);
                        // The on/off state and the current are queried live from the device for
                        // each LED. The defaults, limits, lifetimes and wavelength come from the
                        // stored LED info, and those lines are written only when that info exists.
                        ini.WriteIniValue(section, string.Format("LED {0} state", i),
                                            IsLedOn(i) ? "on" : "off");
                        if (ledInfo != null)
                        {
                            ini.WriteIniValue(section, string.Format("LED {0} default state", i),
                                                ledInfo.DefaultState == 0 ? "off" : "on");
                        }
                        ini.WriteIniValue(section, string.Format("LED {0} current in mA", i),
                                            GetLedCurrent(i).ToString());
                        if (ledInfo != null)
                        {
                            ini.WriteIniValue(section, string.Format("LED {0} life time in hours", i),
                                                ledInfo.LifetimeInH.ToString());
                            ini.WriteIniValue(section, string.Format("LED {0} maximum life time in hours", i),
                                                ledInfo.MaximumLifetimeInH.ToString());
                            ini.WriteIniValue(section, string.Format("LED {0} default current in mA", i),
                                                ledInfo.CurrentDefault.ToString());
                            ini.WriteIniValue(section, string.Format("LED {0} minimum current in mA", i),
                                                ledInfo.CurrentMin.ToString());
                            ini.WriteIniValue(section, string.Format("LED {0} maximum current in mA", i),
                                                ledInfo.CurrentMax.ToString());
                            ini.WriteIniValue(section, string.Format("LED {0} wavelength", i),
                                                ledInfo.Wave.ToString());
                            // Refreshes the cached entry so _ledInfos reflects the values just
                            // written to the file.
                            _ledInfos[i - 1] = ledInfo;
                        }
                    }
                    // Formats with two decimals and an invariant culture, so 31.456 °C is written
                    // as "31.46" regardless of the system locale.
                    ini.WriteIniValue(section, "LedTemperatureInC",
                        GetTemperatureInternal(3).ToString("F2", System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            catch (Exception)
            {
                // Igonoring error
            }
        }

        /// <summary>
        /// Switch the lamp LED on/off
        /// </summary>
        /// <param name="deviceId">A10: 1-4, A10c: 1-8</param>
        /// <param name="on"></param>
        public void SwitchLed(uint deviceId, bool on)
        {
            // Switching off is allowed even when LEDs are disabled; only switching on is rejected.
            if (UseLED == false && on)
            {
                throw new NotSupportedException("LED not supported. Please check configuration");
            }

            // The shared command is turned into a set request addressed to the given LED. State 1
            // means on and 0 off, and the command is retried up to 3 times before the failure
            // throws.
            _ledStateCmd.IsSetCmd = true;
            _ledStateCmd.MaxRetryCount = 3;
            _ledStateCmd.DeviceId = (byte)deviceId;
            _ledStateCmd.State = (byte)(on ? 1 : 0);
            if (!Frame.ExecuteCmd(_ledStateCmd))
            {
                throw new DataServiceException(UniqueID,
                    $"error switching LED", Name);
            }
        }

        /// <summary>
        /// Is the lamp LED on?
        /// </summary>
        /// <param name="deviceId">A10: 1-4, A10c: 1-8</param>
        /// <returns>LED state</returns>
        public bool IsLedOn(uint deviceId)
        {
            if (UseLED == false)
            {
                throw new NotSupportedException("LED not supported. Please check configuration");
            }

            // Turns the shared command into a get request. State is cleared first so a value left
            // by an earlier SwitchLed cannot be mistaken for the answer; any non-zero State
            // returned by the device counts as on.
            _ledStateCmd.IsSetCmd = false;
            _ledStateCmd.MaxRetryCount = 3;
            _ledStateCmd.DeviceId = (byte)deviceId;
            _ledStateCmd.State = 0;
            if (!Frame.ExecuteCmd(_ledStateCmd))
            {
                throw new DataServiceException(UniqueID, "error getting LED state", Name);
            }

            return _ledStateCmd.State != 0;
        }

        /// <summary>
        /// Set the lamp LEDs trigger current
        /// </summary>
        /// <param name="deviceId">A10: 1-4, A10c: 1-8</param>
        /// <param name="currentMa"></param>
        public void SetLedCurrent(uint deviceId, ushort currentMa)
        {
            if (UseLED == false)
            {
                throw new NotSupportedException("LED not supported. Please check configuration");
            }

            // Sends the current to the device through the default-current command. This does not
            // touch the stored properties; SaveLedCurrentAsDeviceProperty does that.
            _ledDefaultCurrentCmd.IsSetCmd = true;
            _ledDefaultCurrentCmd.MaxRetryCount = 3;
            _ledDefaultCurrentCmd.DeviceId = (byte)deviceId;
            _ledDefaultCurrentCmd.TargetCurrent = currentMa;
            if (!Frame.ExecuteCmd(_ledDefaultCurrentCmd))
            {
                throw new DataServiceException(UniqueID,
                    $"error setting LED current", Name);
            }
        }

        /// <summary>
        /// Returns the LEDs trigger current
        /// </summary>
        /// <param name="deviceId">A10: 1-4, A10c: 1-8</param>
        public ushort GetLedCurrent(uint deviceId)
        {
            if (UseLED == false)
            {
                throw new NotSupportedException("LED not supported. Please check configuration");
            }

            // The get request reuses TargetCurrent as the reply field. The value is returned only
            // when the command succeeds; otherwise a DataServiceException is thrown.
            _ledDefaultCurrentCmd.IsSetCmd = false;
            _ledDefaultCurrentCmd.MaxRetryCount = 3;
            _ledDefaultCurrentCmd.DeviceId = (byte)deviceId;
            if (Frame.ExecuteCmd(_ledDefaultCurrentCmd))
            {
                return _ledDefaultCurrentCmd.TargetCurrent;
            }
            throw new DataServiceException(UniqueID,
                $"error getting LED current", Name);
        }

        /// <summary>
        /// Maps a 1-based LED number to the key of its first entry in a block of 7 entries that
        /// starts after the two lamp-voltage keys. For the LED service, LEDs 5 to 8 are shifted by
        /// a further 20; for the descriptor service, every LED is shifted by 16. Examples: LED 1
        /// gives 2, LED 5 gives 2+28+20=50, and LED 2 in descriptor mode gives 2+7+16=25.
        /// </summary>
        private static int GetLedKeyOffset(int ledIndex, ushort serviceId)
        {
            // PROP_KEY_LAMP1_VOLTAGE 0
            // PROP_KEY_LAMP2_VOLTAGE 1
            var idx = 2 + ((ledIndex - 1) * 7);
            if (serviceId == DevicePropertyDefinitions.ServiceIds.Led)
            {
                idx += ledIndex > 4 ? 20 : 0;
            }
            else if (serviceId == DevicePropertyDefinitions.ServiceIds.Ofr104Led)
            {
                idx += 16;
            }

            return idx;
        }

        /// <summary>
        /// Stores new halogen power-on times, in quarter hours, in the LED-service properties. A
        /// null argument leaves that lamp untouched. On return, each argument whose key was found
        /// holds the value stored before the overwrite; if the key is absent, nothing is written
        /// for it and the argument keeps the new value.
        /// </summary>
        public void SaveHalogenPowerOnTimeInQuarterHours(ref uint? halogen1, ref uint? halogen2)
        {
            const int indexToSet = 0; // Index to put rw-object to

            // Lock device properties
            var result = _descriptorAndDevicePropertyHandling.LockDeviceProperties(DevicePropertyDefinitions.ServiceIds.Led, indexToSet);
            // Lock, read, write, update and unlock must run in this order. The finally block makes
            // sure the unlock is sent even when a later step throws.
            if (result != DataRwHandshake.DataRwReadWriteSuccess)
            {
                throw new DataServiceException(UniqueID, $"Error locking LED data: {result:X}", Name);
            }

            List<KeyValuePair<uint, uint>> valuesToWrite = new List<KeyValuePair<uint, uint>>();
            if (halogen1.HasValue)
            {
                valuesToWrite.Add(new KeyValuePair<uint, uint>(DevicePropertyDefinitions.LedDataDefinitions.Entry.Lamp1Lifetime, halogen1.Value));
            }

            if (halogen2.HasValue)
            {
                valuesToWrite.Add(new KeyValuePair<uint, uint>(DevicePropertyDefinitions.LedDataDefinitions.Entry.Lamp2Lifetime, halogen2.Value));
            }

            try
            {
                result = _descriptorAndDevicePropertyHandling.ReadDeviceProperties(DevicePropertyDefinitions.ServiceIds.Led,
                    out var props, indexToSet);
                if (result != DataRwHandshake.DataRwReadWriteSuccess)
                {
                    throw new DataServiceException(UniqueID, $"Error reading LED data: {result:X}", Name);
                }

                // Replace desired data ny new values
                var serviceId = DevicePropertyDefinitions.ServiceIds.Led;
                foreach (var valueToWrite in valuesToWrite)
                {
                    // Keys have the form [P:service:entry]. Only entries already present in the
                    // read set are replaced, and each replacement keeps its position in the
                    // collection.
                    var key = string.Format("[P:{0}:{1}]", serviceId, valueToWrite.Key);
                    var index = props.IndexOf(key);
                    if (index >= 0)
                    {
                        if (valueToWrite.Key == DevicePropertyDefinitions.LedDataDefinitions.Entry.Lamp1Lifetime)
                        {
                            halogen1 = Convert.ToUInt32(props[index].Value);
                        }

                        if (valueToWrite.Key == DevicePropertyDefinitions.LedDataDefinitions.Entry.Lamp2Lifetime)
                        {
                            halogen2 = Convert.ToUInt32(props[index].Value);
                        }

                        props.RemoveAt(index);
                        props.Insert(index, new Property(key, valueToWrite.Value));
                    }
                }

                result = _descriptorAndDevicePropertyHandling.WriteDeviceProperties(DevicePropertyDefinitions.ServiceIds.Led, props, indexToSet);
                if (result != DataRwHandshake.DataRwReadWriteSuccess)
                {
                    throw new DataServiceException(UniqueID, $"Error writing LED data: {result:X}", Name);
                }

                // Makes the written properties take effect on the device. The lamp init command is
                // then sent again so the lamp controller picks up the new times.
                result = _descriptorAndDevicePropertyHandling.UpdateDeviceProperties(DevicePropertyDefinitions.ServiceIds.Led, indexToSet);
                if (result != DataRwHandshake.DataRwReadWriteSuccess)
                {
                    throw new DataServiceException(UniqueID, $"Error updating LED data: {result:X}", Name);
                }

                if (!Frame.ExecuteCmd(_lampInitCmd))
                {
                    throw new DataServiceException(UniqueID, "error reinitializing lamp", Name);
                }
            }
            catch (Exception e)
            {
                // DataServiceExceptions from the steps above pass through unchanged; any other
                // exception is wrapped with a localized message and kept as the inner exception.
                throw e as DataServiceException ??
                      new DataServiceException(UniqueID, "Error writing LED data".Localize(), Name, e);
            }
            finally
            {
                result = _descriptorAndDevicePropertyHandling.UnlockDeviceProperties(DevicePropertyDefinitions.ServiceIds.Led, indexToSet);
            }
        }

        /// <summary>
        /// Saves the LED trigger current
        /// </summary>
        /// <param name="currentMa">LedWaveOrIndex, Current</param>
        public void SaveLedCurrentAsDeviceProperty(List<KeyValuePair<uint, ushort>> currentMa)
        {
            if (UseLED == false)
            {
                throw new NotSupportedException("LED not supported. Please check configuration");
            }

            // In descriptor mode the currents go to descriptor entries instead, so the property
            // lock is never taken.
            if (_ledInfosAsDescriptors)
            {
                SaveLedCurrentAsDescriptorOfr104155(currentMa);
                return;
            }

            var indexToSet = 0; // Index to put rw-object to

            // Lock device properties
            var result = _descriptorAndDevicePropertyHandling.LockDeviceProperties(DevicePropertyDefinitions.ServiceIds.Led, indexToSet);
            if (result != DataRwHandshake.DataRwReadWriteSuccess)
            {
                throw new DataServiceException(UniqueID, $"Error locking LED data: {result:X}", Name);
            }

            try
            {
                result = _descriptorAndDevicePropertyHandling.ReadDeviceProperties(DevicePropertyDefinitions.ServiceIds.Led,
                    out var props, indexToSet);
                if (result != DataRwHandshake.DataRwReadWriteSuccess)
                {
                    throw new DataServiceException(UniqueID, $"Error reading LED data: {result:X}", Name);
                }

                var prefix = 'P'; // N for nicht änderbar, P for änderbar

                // Replace desired data ny new values
                var serviceId = DevicePropertyDefinitions.ServiceIds.Led;
                foreach (var ledAndCurrent in currentMa)
                {
                    // The default current is the third entry of the LED's block, hence offset + 2.
                    // Example: LED 2 on the LED service gives offset 9 and key [P:service:11].
                    var idx = GetLedKeyOffset((int)ledAndCurrent.Key, serviceId);
                    var key = $"[{prefix}:{serviceId}:{idx + 2}]";
                    var index = props.IndexOf(key);
                    if (index >= 0)
                    {
                        props.RemoveAt(index);
                        props.Insert(index, new Property(key, ledAndCurrent.Value));
                    }
                }

                result = _descriptorAndDevicePropertyHandling.WriteDeviceProperties(DevicePropertyDefinitions.ServiceIds.Led, props, indexToSet);
                if (result != DataRwHandshake.DataRwReadWriteSuccess)
                {
                    throw new DataServiceException(UniqueID, $"Error writing LED data: {result:X}", Name);
                }

                result = _descriptorAndDevicePropertyHandling.UpdateDeviceProperties(DevicePropertyDefinitions.ServiceIds.Led, indexToSet);
                if (result != DataRwHandshake.DataRwReadWriteSuccess)
                {
                    throw new DataServiceException(UniqueID, $"Error updating LED data: {result:X}", Name);
                }
            }
            catch (Exception e)
            {
                throw e as DataServiceException ??
                      new DataServiceException(UniqueID, "Error writing LED data".Localize(), Name, e);
            }
            finally
            {
                result = _descriptorAndDevicePropertyHandling.UnlockDeviceProperties(DevicePropertyDefinitions.ServiceIds.Led, indexToSet);
            }
        }

        /// <summary>
        /// Writes each LED's default current as a descriptor entry of the descriptor service, then
        /// copies the descriptors to persistent storage. The lock state is read first, and a lock
        /// is set only when none is present. The finally block always sends an unlock, including on
        /// the error paths.
        /// </summary>
        public void SaveLedCurrentAsDescriptorOfr104155(List<KeyValuePair<uint, ushort>> currentMa)
        {
            try
            {
                // Lock descriptors
                _lockDescriptorCmd.Lock = DescriptorDefinitions.Lock.NotLocked;
                _lockDescriptorCmd.IsSetCmd = false;
                _lockDescriptorCmd.MaxRetryCount = 3;
                if (!Frame.ExecuteCmd(_lockDescriptorCmd))
                {
                    // A non-zero Status means the device answered with an error; a zero Status on
                    // failure is reported as a timeout.
                    if (_lockDescriptorCmd.Status != 0)
                    {
                        throw new Exception(
                            $"Can not read lock information; No data updated, Error: 0x{_lockDescriptorCmd.Status:X} ({_lockDescriptorCmd.StatusAsEnum})");
                    }

                    throw new Exception(
                        $"Can not read lock information; No data updated, Timeout: {_lockDescriptorCmd.TimeoutMs} ms");
                }

                if (_lockDescriptorCmd.Lock == DescriptorDefinitions.Lock.NotLocked)
                {
                    _lockDescriptorCmd.Lock = DescriptorDefinitions.Lock.Locked;
                    _lockDescriptorCmd.IsSetCmd = true;
                    if (!Frame.ExecuteCmd(_lockDescriptorCmd))
                    {
                        if (_lockDescriptorCmd.Status != 0)
                        {
                            throw new Exception(
                                $"Can not lock descriptor; No data updated, Error: 0x{_lockDescriptorCmd.Status:X} ({_lockDescriptorCmd.StatusAsEnum})");
                        }

                        throw new Exception(
                            $"Can not lock descriptor; No data updated, Timeout: {_lockDescriptorCmd.TimeoutMs} ms");
                    }

                    // Reads the lock state again after locking; a failed read aborts before
                    // anything is written.
                    _lockDescriptorCmd.Lock = DescriptorDefinitions.Lock.NotLocked;
                    _lockDescriptorCmd.IsSetCmd = false;
                    if (!Frame.ExecuteCmd(_lockDescriptorCmd))
                    {
                        if (_lockDescriptorCmd.Status != 0)
                        {
                            throw new Exception(
                                $"Can not read lock information; No data updated, Error: 0x{_lockDescriptorCmd.Status:X} ({_lockDescriptorCmd.StatusAsEnum})");
                        }
                        throw new Exception(
                            $"Can not read lock information; No data updated, Timeout: {_lockDescriptorCmd.TimeoutMs} ms");
                    }
                }

                // Write data to devices
                const char prefix = DescriptorDefinitions.Prefix.Descriptor; // N for nicht änderbar, P for änderbar,
                                                                             // D for Descriptor

                // Replace desired data ny new values
                var serviceId = DevicePropertyDefinitions.ServiceIds.Ofr104Led;
                foreach (var ledAndCurrent in currentMa)
                {
                    // Convert.ToByte throws if the entry number exceeds 255. For LED 8 the entry
                    // is 2+49+16+2=69.
                    byte idx = Convert.ToByte(GetLedKeyOffset((int)ledAndCurrent.Key, serviceId) + 2);
                    var prop = new Property($"[{prefix}:{serviceId}:{idx}]", ledAndCurrent.Value);
                    _writeDescriptorCmd.DescriptorId = serviceId;
                    _writeDescriptorCmd.EntryNumber = idx;
                    _writeDescriptorCmd.DescriptorEntry = prop;
                    if (!Frame.ExecuteCmd(_writeDescriptorCmd))
                    {
                        if (_writeDescriptorCmd.Status != 0)
                        {
                            var error = _writeDescriptorCmd.StatusAsEnum;
                            var msg =
                                $"Can not write descriptor on device -> {prop}, Error: 0x{_writeDescriptorCmd.Status:X} ({error})";
                            // Write-protected entries are tolerated and the loop moves on to the
                            // next LED; every other device error, and any timeout, aborts the
                            // whole save.
                            if (error != DeviceCmdStatus.ParWriteProtected)
                            {
                                throw new Exception(msg);
                            }
                        }
                        else
                        {
                            throw new Exception(
                                $"Can not write descriptor on device -> {prop}, Timeout: {_writeDescriptorCmd.TimeoutMs} ms");
                        }
                    }
                }

                // Write data from global RAM to non-volatile memory
                _updateDescriptorCmd.TimeoutMs = 5000;
                if (!Frame.ExecuteCmd(_updateDescriptorCmd))
                {
                    if (_updateDescriptorCmd.Status != 0)
                    {
                        throw new Exception(
                            $"Can not update descriptors on device, Error: 0x{_updateDescriptorCmd.Status:X} ({_updateDescriptorCmd.StatusAsEnum}");
                    }

                    throw new Exception(
                        $"Can not update descriptors on device, Timeout: {_updateDescriptorCmd.TimeoutMs} ms");
                }
            }
            finally
            {
                // Unlock descriptors
                _lockDescriptorCmd.Lock = DescriptorDefinitions.Lock.NotLocked;
                // The unlock is sent as a set request whatever state the lock had before this
                // method ran.
                _lockDescriptorCmd.IsSetCmd = true;
                if (Frame.ExecuteCmd(_lockDescriptorCmd))
                {
                    var tmp = _lockDescriptorCmd.Status;
                }
            }
        }

        /// <summary>
        /// Builds the halogen lamps statistic data from a bunch of properties or null of buid failed
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="props"></param>
        /// <returns></returns>
        private HalogenInfo BuildHalogenInfo(uint deviceId, PropertyCollection props)
        {
            // A null property set yields an info object that holds only the device id, not null.
            var result = new HalogenInfo
            {
                DeviceId = deviceId
            };
            if (props == null)
            {
                return result;
            }

            // Halogen values are always read from the LED service with the P prefix, so this
            // method is not used in descriptor mode.
            ushort serviceId = DevicePropertyDefinitions.ServiceIds.Led;
            char prefix = 'P';
            var errorOccurred = false;

            // Not included because the data also exists twice
            // PROP_KEY_LAMP1_VOLTAGE 0
            // PROP_KEY_LAMP2_VOLTAGE 1

            Property prop = null;
            string key = null;

            // VoltageMin, VoltageMax, Voltage, LampState and Lamp1Lifetime are required; if any is
            // missing, the result is null. Lamp2Lifetime and MaxTemperatureSeen are optional.
            try
            {
                // PROP_KEY_LED_VOLTAGE_MIN 2
                var propKey = DevicePropertyDefinitions.LedDataDefinitions.Entry.LampVoltageMin;
                key = $"[{prefix}:{serviceId}:{propKey}]";
                if (props.Contains(key))
                {
                    prop = props[key];
                    result.VoltageMin = Convert.ToUInt16(prop.Value);
                }
                else
                {
                    errorOccurred = true;
                }

                // PROP_KEY_LED_VOLTAGE_MAX 3
                propKey = DevicePropertyDefinitions.LedDataDefinitions.Entry.LampVoltageMax;
                key = $"[{prefix}:{serviceId}:{propKey}]";
                if (props.Contains(key))
                {
                    prop = props[key];
                    result.VoltageMax = Convert.ToUInt16(prop.Value);
                }
                else
                {
                    errorOccurred = true;
                }

                // PROP_KEY_LED_VOLTAGE 4
                propKey = DevicePropertyDefinitions.LedDataDefinitions.Entry.LampVoltage;
                key = $"[{prefix}:{serviceId}:{propKey}]";
                if (props.Contains(key))
                {
                    prop = props[key];
                    result.Voltage = Convert.ToUInt16(prop.Value);
                }
                else
                {
                    errorOccurred = true;
                }

                // PROP_KEY_LED_LAMP_STATE 7
                propKey = DevicePropertyDefinitions.LedDataDefinitions.Entry.LampState;
                key = $"[{prefix}:{serviceId}:{propKey}]";
                if (props.Contains(key))
                {
                    prop = props[key];
                    result.DefaultState = Convert.ToByte(prop.Value);
                }
                else
                {
                    errorOccurred = true;
                }

                // PROP_KEY_LED_LAMP1_LIFESPAN 8
                propKey = DevicePropertyDefinitions.LedDataDefinitions.Entry.Lamp1Lifetime;
                key = $"[{prefix}:{serviceId}:{propKey}]";
                if (props.Contains(key))
                {
                    prop = props[key];
                    result.Lifetime1InH = Convert.ToUInt32(prop.Value);
                    // Integer division by 4 converts quarter hours to whole hours: a stored 41
                    // becomes 10.
                    result.Lifetime1InH /= 4; // In the device the power on times has a quarter hour resolution
                }
                else
                {
                    errorOccurred = true;
                }

                // PROP_KEY_LED_LAMP2_LIFESPAN 9
                propKey = DevicePropertyDefinitions.LedDataDefinitions.Entry.Lamp2Lifetime;
                key = $"[{prefix}:{serviceId}:{propKey}]";
                if (props.Contains(key))
                {
                    prop = props[key];
                    result.Lifetime2InH = Convert.ToUInt32(prop.Value);
                    result.Lifetime2InH /= 4; // In the device the power on times has a quarter hourresolution
                }

                // PROP_KEY_LED_CPU_TEMP_MAX 10
                propKey = DevicePropertyDefinitions.LedDataDefinitions.Entry.MaxTemperatureSeen;
                key = $"[{prefix}:{serviceId}:{propKey}]";
                if (props.Contains(key))
                {
                    prop = props[key];
                    // A value that cannot be converted leaves this optional field null and does
                    // not fail the whole build.
                    try
                    {
                        result.MaxTemperatureSeenInC = Convert.ToUInt16(prop.Value);
                    }
                    catch (Exception)
                    {
                        result.MaxTemperatureSeenInC = null;
                        // Optional prop not written yet for OFR-A10c
                    }
                }
            }
            catch (Exception e)
            {
                // A conversion error in any required field is logged with the key and raw value
                // being processed, and the method then returns null.
                Logger.Warning($"{e.Message} (key: {key}, value: {prop?.Value ?? ""})");
                errorOccurred = true;
            }

            return errorOccurred ? null : result;
        }

        /// <summary>
        /// Builds the LED lamp statistic data from a bunch of properties or null of buid failed
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="props"></param>
        /// <returns></returns>
        private LedInfo BuildLedInfo(uint deviceId, PropertyCollection props,
            char prefix, ushort serviceId)
        {
            var result = new LedInfo
            {
                DeviceId = deviceId
            };
            // A null set yields an info object that holds only the device id.
            if (props == null)
            {
                return result;
            }

            Property prop;
            var offset = GetLedKeyOffset((int)deviceId, serviceId);

            // Not included because the data also exists twice
            // PROP_KEY_LAMP1_VOLTAGE 0
            // PROP_KEY_LAMP2_VOLTAGE 1

            var key = $"[{prefix}:{serviceId}:{offset++}]";
            if (props.Contains(key))
            {
                prop = props[key];
                result.CurrentMin = Convert.ToUInt16(prop.Value);
            }

            key = $"[{prefix}:{serviceId}:{offset++}]";
            if (props.Contains(key))
            {
                prop = props[key];
                result.CurrentMax = Convert.ToUInt16(prop.Value);
            }

            key = $"[{prefix}:{serviceId}:{offset++}]";
            if (props.Contains(key))
            {
                prop = props[key];
                result.CurrentDefault = Convert.ToUInt16(prop.Value);
            }

            key = $"[{prefix}:{serviceId}:{offset++}]";
            if (props.Contains(key))
            {
                prop = props[key];
                result.Wave = Convert.ToUInt16(prop.Value);
            }

            key = $"[{prefix}:{serviceId}:{offset++}]";
            if (props.Contains(key))
            {
                prop = props[key];
                result.DefaultState = Convert.ToByte(prop.Value);
            }

            key = $"[{prefix}:{serviceId}:{offset++}]";
            if (props.Contains(key))
            {
                prop = props[key];
                try
                {
                    result.LifetimeInH = Convert.ToUInt32(prop.Value);
                    // Quarter hours to hours, e.g. 400 stored gives 100 h.
                    result.LifetimeInH /= 4; // In the device the power on times has a quarter hour resolution
                }
                catch (Exception e)
                {
                    Logger.Warning($"{e.Message} (LED{deviceId} key: {key}, value: {prop?.Value ?? ""})");
                    // An unconvertible lifetime is marked with 65535 instead of failing the build.
                    // The callers in this class then replace LifetimeInH with a timer reading.
                    result.LifetimeInH = ushort.MaxValue;
                }
            }

            key = $"[{prefix}:{serviceId}:{offset++}]";
            if (props.Contains(key))
            {
                prop = props[key];
                result.MaximumLifetimeInH = Convert.ToUInt32(prop.Value);
            }

            return result;
        }

        /// <summary>
        /// Returns halogen statistics from the cached LED-service properties. It reads them again
        /// when a reset is requested or the cache is empty, and returns null in descriptor mode or
        /// when nothing could be read.
        /// </summary>
        public HalogenInfo GetHalogenInfoFromDeviceProperties(uint deviceId, bool resetResults)
        {
            if (_ledInfosAsDescriptors)
            {
                return null;
            }

            if (resetResults || (_ledDeviceProperties?.Count ?? 0) == 0)
            {
                const int indexToSet = 0; // Index to put rw-object to
                ushort result;
                result = _descriptorAndDevicePropertyHandling.ReadDeviceProperties(DevicePropertyDefinitions.ServiceIds.Led,
                    out var props, indexToSet);
                // A failed read clears the cache, so the next call tries the device again.
                _ledDeviceProperties = result == DataRwHandshake.DataRwReadWriteSuccess ? props : null;
            }

            if (_ledDeviceProperties?.Count > 0)
            {
                HalogenInfo result = BuildHalogenInfo(deviceId, _ledDeviceProperties);
                // With a new enough OFRA10c bundle, the two halogen lifetimes come from power-on
                // timers 1 and 6 rather than from the stored property values.
                if (result != null && Type == LampTypeContinousCen.OFRA10c && _bundleVersion >= _minBundleVersionForA10cCorrectPowerOnTime)
                {
                    result.Lifetime1InH = GetLedPowerOnTimeInHours(1);
                    result.Lifetime2InH = GetLedPowerOnTimeInHours(6);
                }
                return result;
            }

            return null;
        }

        /// <summary>
        /// Tries the LED-service device properties first and falls back to descriptors when they
        /// cannot be read. The fallback is recorded in _ledInfosAsDescriptors, so later calls go
        /// straight to descriptors.
        /// </summary>
        public LedInfo GetLedInfoFromDeviceProperties(uint deviceId, bool resetResults)
        {
            if (UseLED == false)
            {
                throw new NotSupportedException("LED not supported. Please check configuration");
            }

            if (!_ledInfosAsDescriptors)
            {
                if (resetResults || (_ledDeviceProperties?.Count ?? 0) == 0)
                {
                    const int indexToSet = 0; // Index to put rw-object to
                    ushort result;
                    result = _descriptorAndDevicePropertyHandling.ReadDeviceProperties(DevicePropertyDefinitions.ServiceIds.Led,
                        out var props, indexToSet);
                    _ledDeviceProperties = result == DataRwHandshake.DataRwReadWriteSuccess ? props : null;
                }

                if (_ledDeviceProperties?.Count > 0)
                {
                    LedInfo result = BuildLedInfo(deviceId, _ledDeviceProperties, 'P',
                        DevicePropertyDefinitions.ServiceIds.Led);
                    // Timer 2 is used unless the separate timers below apply.
                    uint lampId = 2; // Historically only one timer for both halogen lamps
                    // But after timer change for Cen A10c: A10c lamps have separate timers for Lamp0 and Lamp1,
                    // and LED lamps have separate timers for:
                    // * LED0: LED:SubAddr1:Perm1/Lamp2
                    // * LED1: LED:SubAddr1:Perm1/Lamp3
                    // * LED2: LED:SubAddr1:Perm1/Lamp4
                    // * LED3: LED:SubAddr1:Perm1/Lamp5
                    // * LED4: LED:SubAddr1:Perm2/Lamp2
                    // * LED5: LED:SubAddr1:Perm2/Lamp3
                    // * LED6: LED:SubAddr1:Perm2/Lamp4
                    // * LED7: LED:SubAddr1:Perm2/Lamp5
                    // and the firmware's upgrade on July 2019 to v1.3.2
                    if (Type == LampTypeContinousCen.OFRA10c && _bundleVersion >= _minBundleVersionForA10cCorrectPowerOnTime)
                    {
                        // Maps LED numbers to timer ids with timers 1 and 6 skipped: LEDs 1 to 4
                        // get 2 to 5, and LEDs 5 to 8 get 7 to 10. For example, LED 5 maps to 2 +
                        // 5 = 7.
                        lampId = deviceId <= 4 ? 1u : 2u;
                        lampId += deviceId;
                    }
                    result.LifetimeInH = GetLedPowerOnTimeInHours(lampId);
                    return result;
                }

                // Reached only when the property read gave nothing; this is where descriptor mode
                // is switched on.
                _ledInfosAsDescriptors = true;
            }

            return GetLedInfoFromDescriptorsOfr104155(deviceId, resetResults);
        }

        /// <summary>
        /// Builds LED info from the descriptor cache with the descriptor prefix and service id. It
        /// returns null when no descriptors could be read.
        /// </summary>
        public LedInfo GetLedInfoFromDescriptorsOfr104155(uint deviceId, bool resetResults)
        {
            if (UseLED == false)
            {
                throw new NotSupportedException("LED not enabled. Please check configuration");
            }

            if (resetResults || (_ledDescriptors?.Count ?? 0) == 0)
            {
                _ledDescriptors = _descriptorAndDevicePropertyHandling.ReadAllDescriptors();
            }

            if ((_ledDescriptors?.Count ?? 0) == 0)
            {
                return null;
            }

            var result =
                BuildLedInfo(deviceId, _ledDescriptors, DescriptorDefinitions.Prefix.Descriptor,
                             DevicePropertyDefinitions.ServiceIds.Ofr104Led);
            // The lifetime comes from timer deviceId + 1, so LED 1 reads timer 2 and LED 4 reads
            // timer 5.
            result.LifetimeInH = GetLedPowerOnTimeInHours(deviceId + 1); // Historically only one timer for both lamps
            return result;
        }

        public void SetDebugTemperature(double temperatureInC)
        {
            _debugTemperatureCmd.IsSetCmd = true;
            _debugTemperatureCmd.MaxRetryCount = 3;
            // The value is sent to the device as a single-precision float, so values with more
            // significant digits than a float holds are rounded.
            _debugTemperatureCmd.TemperatureInC = Convert.ToSingle(temperatureInC);
            if (!Frame.ExecuteCmd(_debugTemperatureCmd))
            {
                throw new DataServiceException(UniqueID,
                    "error setting debug temperature", Name);
            }
        }

        public double GetDebugTemperature()
        {
            _debugTemperatureCmd.IsSetCmd = false;
            _debugTemperatureCmd.MaxRetryCount = 3;
            // Cleared before the get request so a value left by SetDebugTemperature cannot be
            // returned if the reply does not set it.
            _debugTemperatureCmd.TemperatureInC = 0;
            if (!Frame.ExecuteCmd(_debugTemperatureCmd))
            {
                throw new DataServiceException(UniqueID,
                    "error getting debug temperature", Name);
            }

            return _debugTemperatureCmd.TemperatureInC;
        }

        /// <summary>
        /// LED statistics as filled by BuildLedInfo: currents in mA, lifetimes in hours, and a
        /// default state where 0 means off and any other value on.
        /// </summary>
        public class LedInfo
        {
            public uint DeviceId { get; set; }
            public ushort CurrentMin { get; set; }
            public ushort CurrentMax { get; set; }
            public ushort CurrentDefault { get; set; }
            public ushort Wave { get; set; }
            public ushort WaveActual { get; set; }
            public uint LifetimeInH { get; set; }
            public uint MaximumLifetimeInH { get; set; }
            public byte DefaultState { get; set; }
        }

        /// <summary>
        /// Halogen statistics as filled by BuildHalogenInfo: voltages in mV and lifetimes in hours.
        /// The two nullable fields are left null when their optional entries are absent.
        /// </summary>
        public class HalogenInfo
        {
            public uint DeviceId { get; set; }
            public ushort VoltageMin { get; set; }
            public ushort VoltageMax { get; set; }
            public ushort Voltage { get; set; }
            public uint Lifetime1InH { get; set; }
            public byte DefaultState { get; set; }
            public ushort? MaxTemperatureSeenInC { get; set; }
            public uint? Lifetime2InH { get; set; }
        }

        #endregion
    }
}
