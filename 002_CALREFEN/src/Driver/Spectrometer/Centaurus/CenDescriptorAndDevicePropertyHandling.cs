/*
 * Wraps a fixed set of reusable command objects that read and write device descriptors and device
 * properties through a frame connection. Init must run first: it stores the frame and copies one
 * device id into every command. Most methods then reconfigure one shared command instance, run it
 * through the frame's ExecuteCmd and interpret the result, so each call overwrites settings left
 * by the previous one. Descriptor reads return a fallback value (empty string, 0, 1, false or
 * null) on failure. Descriptor writes read the entry first, then lock if needed, write, update and
 * always send an unlock. Device property methods return 0 on success and a non-zero code from the
 * command status otherwise.
 */
namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    using System;

    using CALREFEN.Common.Data;
    using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia;
    using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands;
    using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Descriptor;
    using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement;
    using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants;

    /// <summary>
    /// Helper class for descriptor and device property handling
    /// </summary>
    public class CenDescriptorAndDevicePropertyHandling
    {
        /// <summary>
        /// Timeout for single-entry descriptor reads and for device property lock and unlock;
        /// broadcast reads and several device property commands set 5000 or 10000 ms instead.
        /// </summary>
        private int _defaultTimeoutMs = 2000;
        #region private data
        /// <summary>
        /// Reference to the CAN-Frame to communicate with the hardware.
        /// </summary>
        private ICenFrame _frame;

        /// <summary>
        /// Command to read descriptors
        /// </summary>
        protected readonly ReadDescriptorCmd _readDescriptorCmd = new ReadDescriptorCmd();

        /// <summary>
        /// Command to lock descriptors
        /// </summary>
        protected readonly LockDescriptorCmd _lockDescriptorCmd = new LockDescriptorCmd();
        
        /// <summary>
        /// Command to write an entry to descriptors
        /// </summary>
        protected readonly DescriptorEntryCmd _writeDescriptorCmd = new DescriptorEntryCmd();

        /// <summary>
        /// Device will update the changed descriptor
        /// </summary>
        protected readonly UpdateDescriptorCmd _updateDescriptorCmd = new UpdateDescriptorCmd();

        /// <summary>
        /// This command is used to get calibration coefficient data.
        /// </summary>
        protected readonly DevicePropertyCmd _devicePropertyCmd = new DevicePropertyCmd();
        /// <summary>
        /// One command object serves both LockDeviceProperties and UnlockDeviceProperties; only the
        /// Lock value set in each method tells them apart.
        /// </summary>
        protected readonly DevicePropertyLockCmd _devicePropertyLockCmd = new DevicePropertyLockCmd();
        protected readonly DevicePropertyUpdateCmd _devicePropertyUpdateCmd = new DevicePropertyUpdateCmd();
        protected readonly DevicePropertyResetCmd _devicePropertyResetCmd = new DevicePropertyResetCmd();
        protected readonly DevicePropertyClearCmd _devicePropertyClearCmd = new DevicePropertyClearCmd();
        #endregion // private data

        /// <summary>
        /// Initialization of the helper class
        /// </summary>
        /// <param name="frame">frame, that is connected to the hardware frame</param>
        /// <param name="deviceId">ID of the addressed CAN device</param>
        public void Init(ICenFrame frame, byte deviceId = 0)
        {
            // Must be called before any member that uses the frame: until then _frame is null and
            // any ExecuteCmd call fails with a NullReferenceException. With the default argument,
            // every command addresses device 0.
            _frame = frame;
            _readDescriptorCmd.DeviceId = deviceId;
            _lockDescriptorCmd.DeviceId = deviceId;
            _writeDescriptorCmd.DeviceId = deviceId;
            _updateDescriptorCmd.DeviceId = deviceId;
            _devicePropertyCmd.DeviceId = deviceId;
            _devicePropertyLockCmd.DeviceId = deviceId;
            _devicePropertyUpdateCmd.DeviceId = deviceId;
            _devicePropertyResetCmd.DeviceId = deviceId;
            _devicePropertyClearCmd.DeviceId = deviceId;
        }

        #region Read Descriptors
        public byte DestAddressCan => _readDescriptorCmd.DestAddr;

        /// <summary>
        /// Read hardware name descriptor
        /// </summary>
        /// <returns>read hardware name, empty if fail</returns>
        public string ReadHwName()
        {
            // Each read method sets retry count, descriptor, entry and timeout anew, because the
            // read command is shared and keeps whatever the previous call left in it.
            _readDescriptorCmd.MaxRetryCount = 3;
            _readDescriptorCmd.DescriptorId = DevicePropertyDefinitions.ServiceIds.Descriptor;
            _readDescriptorCmd.EntryNumber = 1;
            _readDescriptorCmd.TimeoutMs = _defaultTimeoutMs;
            // The null and Count checks cover an exchange that reports success but delivers no
            // entries; only the first entry is used because a single entry number was requested.
            if (_frame.ExecuteCmd(_readDescriptorCmd) && _readDescriptorCmd.Descriptors != null && _readDescriptorCmd.Descriptors.Count > 0)
            {
                return _readDescriptorCmd.Descriptors[0].ToAsciiString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Read device revision descriptor
        /// </summary>
        /// <returns>read device revision, 1 if fail</returns>
        public uint ReadDeviceRevision()
        {
            uint revision = 0;
            _readDescriptorCmd.MaxRetryCount = 3;
            _readDescriptorCmd.DescriptorId = DevicePropertyDefinitions.ServiceIds.Descriptor;
            _readDescriptorCmd.EntryNumber = 19;
            _readDescriptorCmd.TimeoutMs = _defaultTimeoutMs;
            if (_frame.ExecuteCmd(_readDescriptorCmd) && _readDescriptorCmd.Descriptors != null && _readDescriptorCmd.Descriptors.Count > 0)
            {
                // Convert.ToUInt32 accepts any convertible numeric type here, unlike the exact
                // type check in ReadFirmwareBundleVersion.
                revision = Convert.ToUInt32(_readDescriptorCmd.Descriptors[0].Value);
            }

            // A missing or zero revision is reported as 1, so callers never see 0: after a failed
            // read, revision stays 0 and Math.Max(0, 1) returns 1.
            return Math.Max(revision, 1);
        }

        /// <summary>
        /// Read firmware bundle revision descriptor
        /// </summary>
        /// <returns>read firmware bundle revision, 1 if fail</returns>
        public uint ReadFirmwareBundleVersion()
        {
            uint revision = 0;
            _readDescriptorCmd.MaxRetryCount = 3;
            _readDescriptorCmd.DescriptorId = DevicePropertyDefinitions.ServiceIds.Descriptor;
            _readDescriptorCmd.EntryNumber = 20;
            _readDescriptorCmd.TimeoutMs = _defaultTimeoutMs;
            if (_frame.ExecuteCmd(_readDescriptorCmd) && _readDescriptorCmd.Descriptors != null && _readDescriptorCmd.Descriptors.Count > 0)
            {
                // descriptor contains data of type UInt32
                Property prop = _readDescriptorCmd.Descriptors[0];
                // A value of any other type is ignored and leaves revision at 0, which the return
                // then turns into 1.
                if (prop.Type == typeof(uint))
                {
                    revision = (uint)prop.Value;
                }
            }

            return Math.Max(revision, 1);
        }

        /// <summary>
        /// Get firmware version string, from ID command
        /// </summary>
        /// <returns>firmware name, version and date</returns>
        public string GetInterfaceFirmwareVersion()
        {
            // Uses values the frame already holds and sends no device command; the three parts are
            // joined by single spaces.
            return _frame.FwName + " " + _frame.FwVersion + " " + _frame.FwDate;
        }

        /// <summary>
        /// Read product revision descriptor
        /// </summary>
        /// <returns>read product revision, empty if fail</returns>
        public string ReadProductRevision()
        {
            _readDescriptorCmd.MaxRetryCount = 3;
            _readDescriptorCmd.DescriptorId = DevicePropertyDefinitions.ServiceIds.Descriptor;
            _readDescriptorCmd.EntryNumber = 23;
            _readDescriptorCmd.TimeoutMs = _defaultTimeoutMs;
            if (_frame.ExecuteCmd(_readDescriptorCmd) && _readDescriptorCmd.Descriptors != null && _readDescriptorCmd.Descriptors.Count > 0)
            {
                return _readDescriptorCmd.Descriptors[0].ToAsciiString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Write product revision descriptor
        /// </summary>
        /// <param name="value">product revision to write</param>
        public void WriteProductRevision(string value)
        {
            // Writes the same entry that ReadProductRevision reads; if the preceding read of entry
            // 23 fails, nothing is written and no error is raised.
            WriteStringDescriptor(DevicePropertyDefinitions.ServiceIds.Descriptor, 23, value);
        }

        /// <summary>
        /// Read firmware Bundle revision descriptor
        /// </summary>
        /// <returns>read firmware bundle revision, interface firmware version if fail</returns>
        public string ReadFirmwareBundleInfo()
        {
            _readDescriptorCmd.MaxRetryCount = 3;
            _readDescriptorCmd.DescriptorId = DevicePropertyDefinitions.ServiceIds.Descriptor;
            _readDescriptorCmd.EntryNumber = 27;
            _readDescriptorCmd.TimeoutMs = _defaultTimeoutMs;
            if (_frame.ExecuteCmd(_readDescriptorCmd) && _readDescriptorCmd.Descriptors != null && _readDescriptorCmd.Descriptors.Count > 0)
            {
                string result = _readDescriptorCmd.Descriptors[0].ToAsciiString();
                // A successful read that yields an empty or whitespace-only string also falls
                // through to the interface firmware version.
                if (!string.IsNullOrWhiteSpace(result))
                {
                    return result;
                }
            }

            // works also for older interface-controller; in this case the firmware bundle is the same as the interface-controller
            return GetInterfaceFirmwareVersion();
        }

        /// <summary>
        /// Read sap no descriptor
        /// </summary>
        /// <returns>read sap no, empty if fail</returns>
        public string ReadSapNo()
        {
            _readDescriptorCmd.MaxRetryCount = 3;
            _readDescriptorCmd.DescriptorId = DevicePropertyDefinitions.ServiceIds.Descriptor;
            _readDescriptorCmd.EntryNumber = 26;
            _readDescriptorCmd.TimeoutMs = _defaultTimeoutMs;
            if (_frame.ExecuteCmd(_readDescriptorCmd) && _readDescriptorCmd.Descriptors != null && _readDescriptorCmd.Descriptors.Count > 0)
            {
                // Leading '0' and '-' characters are stripped in any mix until another character
                // appears, e.g. "00-12345" becomes "12345"; a value made only of zeros and dashes
                // becomes empty.
                return _readDescriptorCmd.Descriptors[0].ToAsciiString().TrimStart(new[] { '0', '-' });
            }

            return string.Empty;
        }

        /// <summary>
        /// Read serial number descriptor
        /// </summary>
        /// <returns>read serial number, empty if fail</returns>
        public string ReadSerialNo()
        {
            _readDescriptorCmd.MaxRetryCount = 3;
            _readDescriptorCmd.DescriptorId = DevicePropertyDefinitions.ServiceIds.Descriptor;
            _readDescriptorCmd.EntryNumber = 18;
            _readDescriptorCmd.TimeoutMs = _defaultTimeoutMs;
            if (_frame.ExecuteCmd(_readDescriptorCmd) && _readDescriptorCmd.Descriptors != null && _readDescriptorCmd.Descriptors.Count > 0)
            {
                return _readDescriptorCmd.Descriptors[0].ToAsciiString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Read all descriptor.
        /// </summary>
        /// <returns>PropertyCollection with all descriptors from the device</returns>
        public PropertyCollection ReadAllDescriptors()
        {
            _readDescriptorCmd.MaxRetryCount = 3;
            // The broadcast id and entry number request every descriptor in one exchange, which is
            // why the timeout is raised to 10000 ms.
            _readDescriptorCmd.DescriptorId = ReadDescriptorCmd.BroadcastDescriptorId;
            _readDescriptorCmd.EntryNumber = ReadDescriptorCmd.BroadcastEntryNumber;
            _readDescriptorCmd.TimeoutMs = 10000;
            if (!_frame.ExecuteCmd(_readDescriptorCmd))
            {
                // Null signals failure here, unlike the single-entry readers; on success the
                // collection is returned without the null or Count checks those readers apply.
                return null;
            }

            return _readDescriptorCmd.Descriptors;
        }

        /// <summary>
        /// Returns 0 on failure, which cannot be told apart from a stored 0. The value must be
        /// boxed as uint, because the unboxing cast throws InvalidCastException for any other type,
        /// such as int.
        /// </summary>
        public uint ReadUint32Descriptor(ushort descriptorId, byte entryNumber)
        {
            _readDescriptorCmd.MaxRetryCount = 3;
            _readDescriptorCmd.DescriptorId = descriptorId;
            _readDescriptorCmd.EntryNumber = entryNumber;
            _readDescriptorCmd.TimeoutMs = _defaultTimeoutMs;
            if (_frame.ExecuteCmd(_readDescriptorCmd) && _readDescriptorCmd.Descriptors != null && _readDescriptorCmd.Descriptors.Count > 0)
            {
                return (uint)_readDescriptorCmd.Descriptors[0].Value;
            }

            return 0;
        }

        /// <summary>
        /// Reads the entry first and reuses the returned Property with only its Value replaced, so
        /// every other field is written back as read from the device. If the read fails, nothing is
        /// written and no error is raised.
        /// </summary>
        public void WriteUint32Descriptor(ushort descriptorId, byte entryNumber, uint value)
        {
            _readDescriptorCmd.MaxRetryCount = 3;
            _readDescriptorCmd.DescriptorId = descriptorId;
            _readDescriptorCmd.EntryNumber = entryNumber;
            _readDescriptorCmd.TimeoutMs = _defaultTimeoutMs;
            if (_frame.ExecuteCmd(_readDescriptorCmd) && _readDescriptorCmd.Descriptors != null && _readDescriptorCmd.Descriptors.Count > 0)
            {
                Property prop = _readDescriptorCmd.Descriptors[0];
                prop.Value = value;
                WriteDescriptor(descriptorId, entryNumber, prop);
            }
        }

        /// <summary>
        /// Follows the same read-modify-write sequence as WriteUint32Descriptor, but with a string
        /// value.
        /// </summary>
        public void WriteStringDescriptor(ushort descriptorId, byte entryNumber, string value)
        {
            _readDescriptorCmd.MaxRetryCount = 3;
            _readDescriptorCmd.DescriptorId = descriptorId;
            _readDescriptorCmd.EntryNumber = entryNumber;
            _readDescriptorCmd.TimeoutMs = _defaultTimeoutMs;
            if (_frame.ExecuteCmd(_readDescriptorCmd) && _readDescriptorCmd.Descriptors != null && _readDescriptorCmd.Descriptors.Count > 0)
            {
                Property prop = _readDescriptorCmd.Descriptors[0];
                prop.Value = value;
                WriteDescriptor(descriptorId, entryNumber, prop);
            }
        }

        /// <summary>
        /// Writes one entry in sequence: query the descriptor lock, lock it and read the state back
        /// if it was unlocked, write the entry, then send the update command. Any failure throws,
        /// except a write-protected status, and the finally block sends an unlock in every case.
        /// </summary>
        private void WriteDescriptor(ushort descriptorId, byte entryNumber, Property prop)
        {
            try
            {
                // read current lock value
                _lockDescriptorCmd.Lock = 0; // just request current lock state
                // A get command with Lock 0 only queries; after a successful exchange, Lock is
                // tested as the device's current state.
                _lockDescriptorCmd.IsSetCmd = false; // read lock
                _lockDescriptorCmd.MaxRetryCount = 3;
                if (!_frame.ExecuteCmd(_lockDescriptorCmd))
                {
                    // A non-zero Status means the device answered with an error code; a failed
                    // exchange with Status 0 is reported as a timeout.
                    if (_lockDescriptorCmd.Status != 0)
                    {
                        throw new Exception(string.Format("Can not read lock information; No data updated, Error: 0x{0:X} ({1})", _lockDescriptorCmd.Status, _lockDescriptorCmd.StatusAsEnum));
                    }
                    else
                    {
                        throw new Exception(string.Format("Can not read lock information; No data updated, Timeout: {0} ms", _lockDescriptorCmd.TimeoutMs));
                    }
                }
                else if (_lockDescriptorCmd.Lock == 0)
                {
                    // lock descriptors
                    _lockDescriptorCmd.Lock = 1;
                    // Locking happens only when the query found the descriptors unlocked; if they
                    // were already locked, the method goes straight to the write.
                    _lockDescriptorCmd.IsSetCmd = true; // set locked
                    if (!_frame.ExecuteCmd(_lockDescriptorCmd))
                    {
                        if (_lockDescriptorCmd.Status != 0)
                        {
                            throw new Exception(string.Format("Can not lock descriptor; No data updated, Error: 0x{0:X} ({1})", _lockDescriptorCmd.Status, _lockDescriptorCmd.StatusAsEnum));
                        }
                        else
                        {
                            throw new Exception(string.Format("Can not lock descriptor; No data updated, Timeout: {0} ms", _lockDescriptorCmd.TimeoutMs));
                        }
                    }

                    // read back lock state
                    _lockDescriptorCmd.Lock = 0;
                    // The read-back only checks that the query succeeds; the returned Lock value
                    // is not examined.
                    _lockDescriptorCmd.IsSetCmd = false; // read lock
                    if (!_frame.ExecuteCmd(_lockDescriptorCmd))
                    {
                        if (_lockDescriptorCmd.Status != 0)
                        {
                            throw new Exception(string.Format("Can not read lock information; No data updated, Error: 0x{0:X} ({1})", _lockDescriptorCmd.Status, _lockDescriptorCmd.StatusAsEnum));
                        }

                        throw new Exception(string.Format("Can not read lock information; No data updated, Timeout: {0} ms", _lockDescriptorCmd.TimeoutMs));
                    }
                }

                _writeDescriptorCmd.DescriptorId = descriptorId;
                _writeDescriptorCmd.EntryNumber = entryNumber;
                _writeDescriptorCmd.DescriptorEntry = prop;
                if (!_frame.ExecuteCmd(_writeDescriptorCmd))
                {
                    if (_writeDescriptorCmd.Status != 0)
                    {
                        var status = _writeDescriptorCmd.StatusAsEnum;
                        string errorText = string.Format("Can not write descriptor on device -> {0}, Error: 0x{1:X} ({2})", prop, _writeDescriptorCmd.Status, status);

                        // A write-protected status is not thrown: the method continues to the
                        // update command as it would after a successful write, and the error text
                        // is discarded.
                        if (status != DeviceCmdStatus.ParWriteProtected)
                        {
                            throw new Exception(errorText);
                        }
                    }
                    else
                    {
                        throw new Exception(string.Format("Can not write descriptor on device -> {0}, Timeout: {1} ms", prop, _writeDescriptorCmd.TimeoutMs));
                    }
                }

                // The update waits up to 5000 ms, longer than the default used for reads.
                _updateDescriptorCmd.TimeoutMs = 5000;
                if (!_frame.ExecuteCmd(_updateDescriptorCmd))
                {
                    if (_updateDescriptorCmd.Status != 0)
                    {
                        throw new Exception(string.Format("Can not update descriptors on device, Error: 0x{0:X} ({1}", _updateDescriptorCmd.Status, _updateDescriptorCmd.StatusAsEnum));
                    }
                    else
                    {
                        throw new Exception(string.Format("Can not update descriptors on device, Timeout: {0} ms", _updateDescriptorCmd.TimeoutMs));
                    }
                }
            }
            finally
            {
                // if we can not unlock, it is probaply locked already so just ignore it
                _lockDescriptorCmd.Lock = 0; // unlock descriptors
                // Runs after success and after any exception, whether or not this call set the
                // lock; the return value of this unlock is ignored.
                _lockDescriptorCmd.IsSetCmd = true; // set unlocked
                _frame.ExecuteCmd(_lockDescriptorCmd);
            }
        }

        /// <summary>
        /// Read the lamp default set point 1 descriptor
        /// </summary>
        /// <returns>lamp default set point 1 or 0 if fail</returns>
        public uint ReadLampDefaultSetPoint1()
        {
            // Goes through ReadUint32Descriptor, so 0 also means a failed read, and a value that
            // is not a boxed uint throws.
            return ReadUint32Descriptor(DevicePropertyDefinitions.ServiceIds.LampDescriptor, 19);
        }

        /// <summary>
        /// Read the lamp default set point 2 descriptor
        /// </summary>
        /// <returns>lamp default set point 2 or 0 if fail</returns>
        public uint ReadLampDefaultSetPoint2()
        {
            return ReadUint32Descriptor(DevicePropertyDefinitions.ServiceIds.LampDescriptor, 20);
        }

        /// <summary>
        /// Write the lamp default set point 1 descriptor
        /// </summary>
        /// <param name="voltageMv">is the default value for setpoint 1 given in mV</param>
        public void WriteLampDefaultSetPoint1(uint voltageMv)
        {
            // Goes through WriteUint32Descriptor: entry 19 is read first, and the write is skipped
            // without error if that read fails.
            WriteUint32Descriptor(DevicePropertyDefinitions.ServiceIds.LampDescriptor, 19, voltageMv);
        }

        /// <summary>
        /// Write the lamp default set point 2 descriptor
        /// </summary>
        /// <param name="voltageMv">is the default value for setpoint 2 given in mV</param>
        public void WriteLampDefaultSetPoint2(uint voltageMv)
        {
            WriteUint32Descriptor(DevicePropertyDefinitions.ServiceIds.LampDescriptor, 20, voltageMv);
        }

        /// <summary>
        /// Read the lamp maximum ignition time descriptor
        /// </summary>
        /// <returns>lamp maximum ignition time (in hours) or 0 if fail</returns>
        public uint ReadLampMaximumLifeTimeHours()
        {
            return ReadUint32Descriptor(DevicePropertyDefinitions.ServiceIds.LampDescriptor, 21);
        }

        /// <summary>
        /// Read the lamp inactivity timeout enabled value
        /// </summary>
        /// <returns>value for lamp inactivity timeout enabled, means 0 = disabled; 1 = enabled</returns>
        public uint ReadLampInactivityTimeoutEnabled()
        {
            return ReadUint32Descriptor(DevicePropertyDefinitions.ServiceIds.LampDescriptor, 23);
        }

        /// <summary>
        /// Read the lamp inactivity timeout seconds descriptor
        /// </summary>
        /// <returns>value for lamp inactivity timeout seconds till lamp turns off</returns>
        public uint ReadLampInactivityTimeoutSeconds()
        {
            return ReadUint32Descriptor(DevicePropertyDefinitions.ServiceIds.LampDescriptor, 24);
        }

        /// <summary>
        /// Read the garmerio descriptor
        /// </summary>
        /// <returns>enabled value or false if fail</returns>
        public bool ReadIsGarmerioEnabled()
        {
            _readDescriptorCmd.MaxRetryCount = 3;
            _readDescriptorCmd.DescriptorId = DevicePropertyDefinitions.ServiceIds.Garmerio;
            _readDescriptorCmd.EntryNumber = 16;
            _readDescriptorCmd.TimeoutMs = _defaultTimeoutMs;
            if (_frame.ExecuteCmd(_readDescriptorCmd) && _readDescriptorCmd.Descriptors != null && _readDescriptorCmd.Descriptors.Count > 0)
            {
                // Any non-zero value counts as enabled; a failed read gives false, the same result
                // as a stored 0.
                uint garmerioEnable = Convert.ToUInt32(_readDescriptorCmd.Descriptors[0].Value);
                return garmerioEnable != 0;
            }

            return false;
        }

        /// <summary>
        /// Read the maximum allowed increment for the driver motor
        /// </summary>
        /// <returns>max. allowed increment for the driver motor or 0 if fail</returns>
        public int ReadMaxIncrement()
        {
            _readDescriptorCmd.MaxRetryCount = 3;
            _readDescriptorCmd.DescriptorId = DevicePropertyDefinitions.ServiceIds.OssMotor;
            // The entry number depends on the device id set by Init: device 2 reads entry 64, and
            // any other device reads entry 41.
            _readDescriptorCmd.EntryNumber = Convert.ToByte(_readDescriptorCmd.DeviceId == 2 ? 64 : 41);
            _readDescriptorCmd.TimeoutMs = _defaultTimeoutMs;
            if (_frame.ExecuteCmd(_readDescriptorCmd) && _readDescriptorCmd.Descriptors != null && _readDescriptorCmd.Descriptors.Count > 0)
            {
                // Convert.ToInt32 throws OverflowException if the stored value exceeds
                // int.MaxValue, e.g. a uint of 3000000000.
                return Convert.ToInt32(_readDescriptorCmd.Descriptors[0].Value);
            }

            return 0;
        }

        #endregion // Read Descriptors

        #region DeviceProperty: calibration data
        public ushort ReadDeviceProperties(ushort serviceId, out PropertyCollection props, int forceDeviceId = -1)
        {
            // The current device id is saved and restored after the exchange, so a forced id
            // applies to this call only.
            byte deviceIdBackup = _devicePropertyCmd.DeviceId;

            _devicePropertyCmd.IsSetCmd = false;
            _devicePropertyCmd.ServiceID = serviceId;
            if (forceDeviceId >= 0)
            {
                _devicePropertyCmd.DeviceId = (byte)forceDeviceId;
            }

            // The broadcast entry number requests every entry of the service in one exchange, with
            // a 5000 ms timeout.
            _devicePropertyCmd.EntryNumber = DevicePropertyDefinitions.CalibrationDataDefinitions.Entry.BroadcastAllEntryNumber;
            _devicePropertyCmd.TimeoutMs = 5000;

            bool success = _frame.ExecuteCmd(_devicePropertyCmd);

            _devicePropertyCmd.DeviceId = deviceIdBackup;
            // props is null whenever the exchange failed, so callers must check the return code
            // before using it.
            props = success ? _devicePropertyCmd.DeviceProperties : null;

            if (!success)
            {
                // Only the low byte of Status is returned, e.g. 0x1234 gives 0x34; a failure whose
                // low byte is zero (including a timeout) yields ushort.MaxValue, so 0 always means success.
                ushort errorCode = (ushort)(_devicePropertyCmd.Status & 0xFF);
                return errorCode != 0 ? errorCode : ushort.MaxValue;
            }
            else
            {
                return 0;
            }
        }

        public ushort WriteDeviceProperties(ushort serviceId, PropertyCollection props, int forceDeviceId = -1)
        {
            byte deviceIdBackup = _devicePropertyCmd.DeviceId;
            _devicePropertyCmd.IsSetCmd = true;
            _devicePropertyCmd.ServiceID = serviceId;
            if (forceDeviceId >= 0)
            {
                // As in ReadDeviceProperties, a forced device id is restored here, but not in the
                // lock, unlock, update, reset and clear methods, so it stays in effect for later
                // calls on those commands.
                _devicePropertyCmd.DeviceId = (byte)forceDeviceId;
            }
            // The caller's collection is handed to the command as is, and the write waits up to
            // 10000 ms, twice the read timeout.
            _devicePropertyCmd.DeviceProperties = props;
            _devicePropertyCmd.TimeoutMs = 10000;

            bool success = _frame.ExecuteCmd(_devicePropertyCmd);
            _devicePropertyCmd.DeviceId = deviceIdBackup;

            if (!success)
            {
                // The low byte of Status is returned as is, without the ushort.MaxValue substitute
                // that ReadDeviceProperties applies.
                return (ushort)(_devicePropertyCmd.Status & 0xFF);
            }
            else
            {
                return 0;
            }
        }

        #endregion // DeviceProperty: calibration data

        #region DeviceProperty: Advanced Device Property Management
        public ushort UpdateDeviceProperties(ushort serviceId, int forceDeviceId = -1)
        {
            // No timeout or retry count is set here, so the update command uses whatever values it
            // already holds.
            _devicePropertyUpdateCmd.IsSetCmd = true;
            _devicePropertyUpdateCmd.ServiceID = serviceId;
            if (forceDeviceId >= 0)
            {
                _devicePropertyUpdateCmd.DeviceId = (byte)forceDeviceId;
            }

            if (!_frame.ExecuteCmd(_devicePropertyUpdateCmd))
            {
                return (ushort)(_devicePropertyUpdateCmd.Status & 0xFF);
            }
            else
            {
                return 0;
            }
        }

        public ushort LockDeviceProperties(ushort serviceId, int forceDeviceId = -1)
        {
            // A retry count of 3 stays on the shared lock command, so later UnlockDeviceProperties
            // calls, which set none of their own, also use it.
            _devicePropertyLockCmd.MaxRetryCount = 3;
            _devicePropertyLockCmd.IsSetCmd = true;
            _devicePropertyLockCmd.ServiceID = serviceId;
            if (forceDeviceId >= 0)
            {
                _devicePropertyLockCmd.DeviceId = (byte)forceDeviceId;
            }

            _devicePropertyLockCmd.Lock = 1;
            _devicePropertyLockCmd.TimeoutMs = _defaultTimeoutMs;
            if (!_frame.ExecuteCmd(_devicePropertyLockCmd))
            {
                return (ushort)(_devicePropertyLockCmd.Status & 0xFF);
            }
            else
            {
                return 0;
            }
        }

        public ushort UnlockDeviceProperties(ushort serviceId, int forceDeviceId = -1)
        {
            _devicePropertyLockCmd.IsSetCmd = true;
            _devicePropertyLockCmd.ServiceID = serviceId;
            if (forceDeviceId >= 0)
            {
                _devicePropertyLockCmd.DeviceId = (byte)forceDeviceId;
            }

            // Lock 0 with IsSetCmd true unlocks, mirroring Lock 1 in LockDeviceProperties.
            _devicePropertyLockCmd.Lock = 0;
            _devicePropertyLockCmd.TimeoutMs = _defaultTimeoutMs;
            if (!_frame.ExecuteCmd(_devicePropertyLockCmd))
            {
                return (ushort)(_devicePropertyLockCmd.Status & 0xFF);
            }
            else
            {
                return 0;
            }
        }

        public ushort ResetDeviceProperties(ushort serviceId, int forceDeviceId = -1)
        {
            _devicePropertyResetCmd.IsSetCmd = true;
            _devicePropertyResetCmd.ServiceID = serviceId;
            if (forceDeviceId >= 0)
            {
                _devicePropertyResetCmd.DeviceId = (byte)forceDeviceId;
            }

            // Reset and clear each wait up to 5000 ms for the device.
            _devicePropertyResetCmd.TimeoutMs = 5000;
            if (!_frame.ExecuteCmd(_devicePropertyResetCmd))
            {
                return (ushort)(_devicePropertyResetCmd.Status & 0xFF);
            }

            return 0;
        }

        public ushort ClearDeviceProperties(ushort serviceId, byte clearType, int forceDeviceId = -1)
        {
            _devicePropertyClearCmd.IsSetCmd = true;
            _devicePropertyClearCmd.ServiceID = serviceId;
            if (forceDeviceId >= 0)
            {
                _devicePropertyClearCmd.DeviceId = (byte)forceDeviceId;
            }

            // clearType is passed to the command unchecked.
            _devicePropertyClearCmd.ClearType = clearType;
            _devicePropertyClearCmd.TimeoutMs = 5000;
            if (!_frame.ExecuteCmd(_devicePropertyClearCmd))
            {
                return (ushort)(_devicePropertyClearCmd.Status & 0xFF);
            }

            return 0;
        }
        #endregion // DeviceProperty: Advanced Device Property Management
    }
}
