using System;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using CALREFEN.Common;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Driver.Spectrometer.HardwareScan;
using CALREFEN.Common.Utility;

namespace CALREFEN.Driver.MCS600
{
	/// <summary>
	/// Implementation of the Spectral frame path for MCS600
	/// Contains the MCS600 specific ethernet interface
	/// </summary>
	[ComposableType(ComposableKind.SpectrometerFrame, "MCS600|CORONA PLUS Frame")]
	public class Mcs600SpectrometerFrame : SpectralFrameBase, IDeviceAddressHandling, IConnection
	{
		#region Members
		private readonly Mcs600ModuleSlot[] _slot;
		private uint _lastTriggerMask;
		// ReSharper disable once PrivateFieldCanBeConvertedToLocalVariable
		private readonly object _lock = new object();
		private readonly object _lockEthspecOem = new object();
		private uint _maskOfAvailableSlots;
		private EthspecOem.result_t _result;
		private bool _isHardwareTrigger;
		private EthspecOem.spectrumbuffer_t _spec;
		private nint _hDev = EthspecOem.INVALID_HANDLE_VALUE;
		private uint _timeOutMs = 150;
		private bool _possibleD2eLamp;
		private bool _switchInOutDirection;
		private const int ReservedBit4Lamp = 7;
		private const uint ResultCodeNone = 0;
		private const uint ResultCodeInUse = 36;
		private const uint ResultCodeAlreadyInitialized = 1247;
		private const uint ResultCodeNoConnection = 29;
		private const uint ResultCodeBusy = 30;
		private const uint ResultCodeNotCompatible = 60;
		private const uint ResultCodeNoData = 259;
		private const uint ResultCodeTimeout = 1460;
		private const uint ProcessingModeCounts = 8;
		private const uint TriggerEdgeFalling = 2;
		private EthspecOem.slot_information_t _infoEccu;
		private string _fwInfo;
		private readonly uint[] _statusIO = new uint[16];
		private DateTime _lastResetTime;

		#endregion

		#region Constructors

		/// <summary>
		/// Default constructor
		/// </summary>
		public Mcs600SpectrometerFrame()
		{
			_slot = new Mcs600ModuleSlot[5];

			for (int i = 0; i < _slot.Length; i++)
			{
				_slot[i] = new Mcs600ModuleSlot();
			}

            _lastResetTime = CalrefenDateTime.UtcNow;
		}

		#endregion

		#region Properties
		/// <summary>
		/// Gets the valid UTC time when the measurement were started
		/// <remarks>The time is only valid if Mcs600SpectrometerFrame.SynchronizeTime() was called</remarks>
		/// </summary>
		public DateTime InitTime { get; private set; }

		/// <summary>
		/// Gets or sets whether host time is transferred to MCS600 (true) or vice versa (false, default)
		/// </summary>
		public bool UseLocalTime { get; set; }

		/// <summary>
		/// Gets or sets whether device hat Corona Plus layout or not
		/// </summary>
		public bool IsCoronaPlus
		{
			get { return _switchInOutDirection; }
			set { _switchInOutDirection = value; }
		}

		/// <summary>
		/// Gets or sets the ip address
		/// </summary>
		[Property("ipaddress", "IP address", "Hardware Reference", "IP adress of the interface", "192.168.0.100")]
		public string IpAddress { get; set; }

		/// <summary>
		/// Allow spectrometer to reconnect if possible (default true)
		/// </summary>
		[Property("AllowReconnect", "Mcs600_AllowReconnect_Name", "Hardware Reference", "Mcs600_AllowReconnect_Description", true)]
		public bool AllowReconnect { get; set; }
		#endregion

		/// <summary>
		/// Internal startup configuration for Mcs600 spectrometer
		/// </summary>
		/// <param name="callerId"></param>
		/// <returns></returns>
		private Mcs600StartConfig GetStartConfig(Guid callerId)
		{
			lock (_lockStartConfig)
			{
				if (_startConfig == null)
				{
					_startConfig = new System.Collections.Generic.Dictionary<Guid, Mcs600StartConfig>();
				}

				if (_startConfig.TryGetValue(callerId, out Mcs600StartConfig config))
				{
                    return config;
                }

                config = new Mcs600StartConfig();
                _startConfig.Add(callerId, config);
                return config;
			}
        }

		/// <summary>
		/// Internal pre subcomponent initializing task
		/// </summary>
		/// <remarks>
		/// Check consistency of the configuration
		/// The Generic Framework has already checked for loops and closed child-parent-relations
		/// so we dont need to check for this already checked issues again. This leaves the check for the "forest"-structure
		/// in the calling framework
		/// At this point we can filter the '_childsAndParents' to the needed properties
		/// </remarks>
		public override void PreSubcomponentsInit()
		{
			// the frame is used by a dualmouse and a singlemouse at the same time --> error
			var driverList = new System.Collections.Generic.List<ISpectrometerDevice>();
			GetConnectedParentObjectsOfType<ISpectrometerDevice, DigitalInputChannelBase>(this, driverList);
			RemoveNonActiveProfiles(driverList);
			if (driverList.Count(dd => dd.IsAllChildsEnabled == true) > 1)
			{
				throw new Exceptions.SharedObjectException(driverList[0].UniqueID, driverList[1].UniqueID, "spectrometer frame '" + Name + "'", driverList[0].Name, driverList[1].Name);
			}
		}

        private nint OpenInternal(IntPtr hOldDev)
		{
			EthspecOem.conf_t settings;
			settings = new EthspecOem.conf_t();
			settings.bufcount = 500;
			IpAddress = System.Text.RegularExpressions.Regex.Replace(IpAddress, "0*([0-9]+)", "${1}");
			var hDev = EthspecOem.eoOpenDevice(IpAddress, settings, ref _result);
			// "In use" is only resolved by closing our own earlier handle and opening again. On a
			// first open there is no handle to close, so the call throws instead.
			if (_result.code == ResultCodeInUse)
			{
				if (hOldDev == EthspecOem.INVALID_HANDLE_VALUE)
				{
					throw new Exceptions.AlreadyInUseException(UniqueID, EthspecOem.GetDescription(_result), Name);
				}

				_result.code = ResultCodeNone;
				EthspecOem.eoCloseDevice(hOldDev, ref _result);
				hDev = EthspecOem.eoOpenDevice(IpAddress, settings, ref _result);
			}

			// A one-second pause and a forced reopen are used to recover from "already
			// initialized" (only when AllowReconnect is set) or from "no connection". If the retry
			// still reports no connection, a ping decides which error is thrown.
			if ((AllowReconnect) && ( _result.code == ResultCodeAlreadyInitialized)) //this is unfortunately required to circumvent some MCS600 issues
			{
				settings.reopen = 1; //force reopen first
				_result.code = ResultCodeNone;
				Thread.Sleep(1000);
				hDev = EthspecOem.eoOpenDevice(IpAddress, settings, ref _result);
			}
			else if (_result.code == ResultCodeNoConnection)
			{
				settings.reopen = 1; //force reopen first
				_result.code = ResultCodeNone;
				Thread.Sleep(1000);
				hDev = EthspecOem.eoOpenDevice(IpAddress, settings, ref _result);
            }

			if (_result.code == ResultCodeBusy)
			{
				throw new Exceptions.InitializationFailedException(UniqueID, "Is there more than one spectrometer with the ip address " + IpAddress + " ?", Name);
			}
			else if(_result.code == ResultCodeNotCompatible)
			{
                throw new Exceptions.InitializationFailedException(UniqueID, "Spectrometer not compatible", Name);
            }
			else if(_result.code == ResultCodeNoConnection)
			{
				// A successful ping means the host is up but the device does not answer, so a
				// different exception type is thrown than for an unreachable address.
				using (System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping())
				{
					System.Net.NetworkInformation.PingReply pr = ping.Send(IpAddress, 2000);
					if (pr?.Status == System.Net.NetworkInformation.IPStatus.Success)
					{
						throw new Exceptions.InitializationFailedException(UniqueID, "Connection timeout for IP address " + IpAddress + " (ping successful, maybe spectrometer must be switched off and on again).", Name);
					}
                }

				throw new Exceptions.ConnectionFailedException(UniqueID, "IP address " + IpAddress + " not reachable (ping failed)", Name);
            }
            else
            {
				return hDev;
            }
        }

		/// <summary>
		/// Internal post subcomponent initializing task
		/// </summary>
		/// <remarks>Doing some drivers hardware checks, initializing</remarks>
		public override bool PostSubcomponentsInit()
		{
			// Guid.Empty clears all caller configurations at once, while keeping the same
			// dictionary instance.
			ResetTriggerMask(Guid.Empty);
			_maskOfAvailableSlots = 0;
			_lastTriggerMask = 0;
			for (int i = 0; i < _slot.Length; i++)
			{
				_slot[i].LastMeasureCount = 0;
			}

			_isHardwareTrigger = false;
			_possibleD2eLamp = true;
			_switchInOutDirection = false;

			_result.code = ResultCodeNone;

			// Avoid major timeout delays when there is no ECCU available (which have caused hang ups of many seconds)
			if (CalrefenDateTime.UtcNow - _timeOfLastInitError < _timeBetweenTwoInits)
			{
				throw new Exceptions.NotInitializedException(UniqueID, string.Format("Time period since last error was less than {0} seconds", _timeBetweenTwoInits.TotalSeconds), Name);
			}

            try
            {
                lock (_lockEthspecOem)
                {
					_hDev = OpenInternal(_hDev);
                    if (_hDev != EthspecOem.INVALID_HANDLE_VALUE)
                    {
                        // A handle can be returned even though the driver reports this failure
                        // text. The handle is closed before throwing so that it does not leak.
                        if (string.Compare(EthspecOem.GetDescription(_result), "MCON failure.", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            EthspecOem.eoCloseDevice(_hDev, ref _result);
                            _hDev = EthspecOem.INVALID_HANDLE_VALUE;
                            throw new Exceptions.InitializationFailedException(UniqueID, EthspecOem.GetDescription(_result), Name);
                        }

                        // On a successful open, the result's var field holds the bitmask of the
                        // slots that are present. Bit n stands for slot n, as tested in
                        // IsSlotAvailable.
                        _maskOfAvailableSlots = _result.var;
						// synchronize starttime
						SynchronizeTime(UseLocalTime); //sets initTime in addition

						_result.code = ResultCodeNone;
                        EthspecOem.eoSetProcessingMode(_hDev, ProcessingModeCounts, ref _result);
                            
						_result.code = ResultCodeNone;
                        EthspecOem.eoSetTimeout(_hDev, _timeOutMs, ref _result);

                        _infoEccu = new EthspecOem.slot_information_t();
						// Index 0 of the general slot info is the frame controller itself. Module
						// slots are queried with the slot index plus 1, as in GetSlotInfo.
						GetSlotInfoGeneral(0, ref _infoEccu);

                        const int fwInfoLen = 256;
                        var bufInfo = new System.Text.StringBuilder(fwInfoLen);
                        EthspecOem.eoGetInfo(_hDev, bufInfo, ref _result);

                        if (_result.var != 0)
                        {
                            throw new Exceptions.InitializationFailedException(UniqueID, EthspecOem.GetDescription(_result), Name);
                        }

                        _fwInfo = bufInfo.ToString();
						GetDllVersion(out _);
                    }
                    else
                    {
                         throw new Exceptions.NotInitializedException(UniqueID, EthspecOem.GetDescription(_result), Name);
                    }
                }
            }
            catch (Exception)
            {
                _timeOfLastInitError = CalrefenDateTime.UtcNow;
                throw;
            }
			
			return true;
		}

		/// <summary>
		/// Internal pre subcomponent deinitializing task
		/// </summary>
		public override void PreSubcomponentsDeInit()
		{
			lock (_lockEthspecOem)
			{
                if (_hDev != EthspecOem.INVALID_HANDLE_VALUE)
                {
                     EthspecOem.eoCloseDevice(_hDev, ref _result);
                     _hDev = EthspecOem.INVALID_HANDLE_VALUE;
                }
            }
		}


		/// <summary>
		/// Synchronize the time of the Ethernet spectrometer hardware with host time
		/// </summary>
		/// <param name="bLocal">If true the local host time is used as start time, else the UTC host time</param>
		/// <returns>True if succcessful, else false</returns>
		public bool SynchronizeTime(bool bLocal)
		{
			lock (_lockEthspecOem)
			{
                if (_hDev == EthspecOem.INVALID_HANDLE_VALUE)
                {
                        return false;
                }

				InitTime = bLocal ? CalrefenDateTime.Now : CalrefenDateTime.UtcNow;

				_result.code = ResultCodeNone;
				EthspecOem.eoSetFwTime(_hDev, 0, 0, ref _result);

				return _result.code == ResultCodeNone;
			}
		}

		/// <summary>
		/// Get firmware time couner of spectrometer hardware
		/// </summary>
		/// <param name="slotIndexInFrame">Index of slot 0...3 in spectrometer hardware</param>
		/// <returns>Microsecond counter of spectrometer hardware since syncronizaiton</returns>
		private int GetFwTimeCounter(uint slotIndexInFrame)
		{
            if (_hDev == EthspecOem.INVALID_HANDLE_VALUE)
            {
				return -1;
			}

			_result.code = ResultCodeNone;
		    EthspecOem.eoGetFwTime(_hDev, slotIndexInFrame, out uint us, ref _result);
		    return _result.code != ResultCodeNone ? -1 : (int) us;
        }

		/// <summary>
		/// Reset slot
		/// </summary>
		/// <param name="slotIndex">Index of slot 0...3 in spectrometer hardware</param>
		/// <returns>True if successfull</returns>
		public bool ResetSlot(uint slotIndex)
		{
			lock (_lockEthspecOem)
			{
                if (_hDev == EthspecOem.INVALID_HANDLE_VALUE)
                {
                    return false;
                }

                // Triggering is disabled before the reset. The reset is attempted even if
                // disabling fails, but the first failure wins the return value.
                EthspecOem.eoTriggerEnable(_hDev, slotIndex, 0, ref _result);
				bool success = _result.code == ResultCodeNone;

                EthspecOem.eoResetDevice(_hDev, slotIndex, ref _result);
				if (success)
				{
					success = _result.code == ResultCodeNone;
				}

				return success;
			}
		}

		/// <summary>
		/// Reset the complete device Ethernet device
		/// </summary>
		public override void ResetHardware()
		{

            //this method hangs up the runtime
			//as well as eoResetFirmware. Thus a workaround is to
			//close and reopen the device several times

			//avoid unnecessary resets until firmware hang up
			if ((CalrefenDateTime.UtcNow - _lastResetTime).TotalSeconds < 5)
			{
				return;
			}
			
            // This is sampled before the lock. Only a device that was open before the reset is
            // reinitialized afterwards, and its module parameters are marked for retransmission.
            bool wasValid = (_hDev != EthspecOem.INVALID_HANDLE_VALUE);
			lock (_lockEthspecOem)
			{ 
				try
				{
					if (wasValid)
					{
						// The firmware is reset through a fresh handle, which is always closed
						// afterwards. The device must then be reopened by PostSubcomponentsInit.
						EthspecOem.eoCloseDevice (_hDev, ref _result);
					}
					try
					{
						_hDev = OpenInternal (_hDev);
					}
					catch (Exception)
					{
						_hDev = EthspecOem.INVALID_HANDLE_VALUE;
					}
					
					if (_hDev == EthspecOem.INVALID_HANDLE_VALUE)
					{
						throw new Exceptions.NotInitializedException (UniqueID, "Cannot connect to spectrometer with ip address " + IpAddress, Name);
					}

					EthspecOem.eoResetFirmware (_hDev, ref _result);
				}
				finally
				{
                    if (_hDev != EthspecOem.INVALID_HANDLE_VALUE)
                    {
		                EthspecOem.eoCloseDevice (_hDev, ref _result);
						_hDev = EthspecOem.INVALID_HANDLE_VALUE;
    	            }
                }
			}

			// Waits for the firmware to reboot. This blocks the calling thread for 25 s with no
			// lock held.
			Thread.Sleep (25000); //Waiting...

			_lastResetTime = CalrefenDateTime.UtcNow;
			if (wasValid)
			{
				PostSubcomponentsInit ();
				for (uint i = 0; i < _slot.Length; i++)
				{
					// Forces the next TransmitPara call on each slot to resend, because the
					// firmware lost its job parameters.
					ForceParameterTransmission2Module (i);
				}
			}
		}

		/// <summary>
		/// Check whether slot is available or not
		/// </summary>
		/// <param name="index">Index of slot 0...3 in spectrometer hardware</param>
		/// <returns>True if available, else false</returns>
		public bool IsSlotAvailable(uint index)
		{
			// Bit n of the availability mask marks slot n. Indexes of 32 or more wrap around in
			// the shift and test the wrong bit.
			return (_maskOfAvailableSlots & (1 << (int)index)) != 0;
		}

		/// <summary>
		/// Get slot info
		/// </summary>
		/// <param name="index">Index of slot 0...3 in spectrometer hardware</param>
		/// <param name="info">Gets slot information</param>
		/// <returns>True if successfull</returns>
		public bool GetSlotInfoGeneral(uint index, ref EthspecOem.slot_information_t info)
		{
			lock (_lockEthspecOem)
			{
                if (_hDev == EthspecOem.INVALID_HANDLE_VALUE)
                {
                    return false;
                }

                EthspecOem.eoGetSlotInfo(_hDev, index, ref info, ref _result);
				return _result.code == ResultCodeNone;
			}
		}

		/// <summary>
		/// Set offset
		/// </summary>
		/// <param name="slotIndex">Index of slot 0...3 in spectrometer hardware</param>
		/// <param name="moduleIndex">0 or 1 for dual mouse</param>
		/// <param name="offset">Offset for wave length calibration</param>
		/// <returns>True if successfull</returns>
		public bool SetOffset(uint slotIndex, uint moduleIndex, int offset)
		{
			lock (_lockEthspecOem)
			{
                if (_hDev == Ethspec.INVALID_HANDLE_VALUE)
                {
                    return false;
                }

                // Any index other than 0 is mapped to module 1.
                uint module = (moduleIndex == 0 ? 0u : 1u);

				EthspecOem.eoSetOffset(_hDev, slotIndex, module, offset, ref _result);
				bool success = _result.code == ResultCodeNone;
				if (success)
				{
					// The offset is saved to the device only after it was set successfully.
					EthspecOem.eoSaveSettings(_hDev, slotIndex, module, 0, ref _result);
					success = _result.code == ResultCodeNone;
				}

				return success;
			}
		}

		/// <summary>
		/// Get serial of the module
		/// </summary>
		/// <param name="slotIndex">Index of slot 0...3 in spectrometer hardware</param>
		/// <param name="moduleIndex">0 or 1 for dual mouse</param>
		/// <param name="bDualMouse">True if module is in a dual mouse</param>
		/// <param name="eep">Gets module eprom information</param>
		/// <returns>True if successfull</returns>
		public bool GetEepInfo(uint slotIndex, uint moduleIndex, bool bDualMouse, ref EthspecOem.eepromIDMcs600 eep)
		{
			var size = (uint)Marshal.SizeOf(eep);
			lock (_lockEthspecOem)
			{
                if (_hDev == Ethspec.INVALID_HANDLE_VALUE)
                {
                    return false;
                }

				// User data addresses slots as the slot index plus 1, because index 0 is the frame
				// controller.
				EthspecOem.eoGetUserData(_hDev, slotIndex+1, 0, 8, ref eep, size, 0, ref _result);
				bool success = _result.code == ResultCodeNone;

				if (success)
				{
					if (bDualMouse)
					{
                        var uid1 = new EthspecOem.eepromIDMcs600();
                        EthspecOem.eoGetUserData(_hDev, slotIndex+1, 1, 8, ref uid1, size, 0, ref _result);
						success = _result.code == ResultCodeNone;

						// For a dual mouse, module 0 is always read first and module 1 after it.
						// eep only holds module 1's data when that second read succeeds.
						if (success && moduleIndex == 1)
						{
							eep = uid1;
						}
					}
                    else if (moduleIndex == 1)
					{
						throw new Exceptions.MissingObjectException(UniqueID, $"Module '{moduleIndex}' does not belong to a dual mouse", Name);
					}
				}

				return success;
			}
		}

		/// <summary>
		/// Set serial and calibration date of the module
		/// </summary>
		/// <param name="slotIndex">Index of slot 0...3 in spectrometer hardware</param>
		/// <param name="moduleIndex">0 or 1 for dual mouse</param>
		/// <param name="bDualMouse">True if module is in a dual mouse</param>
		/// <param name="eepWrite">New module eprom information</param>
		/// <returns>True if successfull</returns>
		public bool SetEepInfo(uint slotIndex, uint moduleIndex, bool bDualMouse, ref EthspecOem.eepromIDMcs600 eepWrite)
		{
			var size = (uint)Marshal.SizeOf(eepWrite);
			lock (_lockEthspecOem)
			{
                if (_hDev == Ethspec.INVALID_HANDLE_VALUE)
                {
                    return false;
                }

                var eepRead = new EthspecOem.eepromIDMcs600();
				EthspecOem.eoGetUserData(_hDev, slotIndex + 1, 0, 8, ref eepRead, size, 0, ref _result);
				bool success = _result.code == ResultCodeNone;

				if (success)
				{
					// Module 0's data is always read back before any write. For module 1 on a dual
					// mouse, that module's data is also read back before the write, and a failed
					// read skips the write.
					if (moduleIndex == 0)
					{
						EthspecOem.eoSetUserData(_hDev, slotIndex + 1, 0, 8, ref eepWrite, size, 0, ref _result);
						success = _result.code == ResultCodeNone;
					}

					if (success)
					{
						if (bDualMouse)
						{
							EthspecOem.eoGetUserData(_hDev, slotIndex + 1, 1, 8, ref eepRead, size, 0, ref _result);
							success = _result.code == ResultCodeNone;

							if (success && moduleIndex == 1)
							{
								EthspecOem.eoSetUserData(_hDev, slotIndex + 1, 1, 8, ref eepWrite, size, 0, ref _result);
								success = _result.code == ResultCodeNone;
							}
						}
                        else if (moduleIndex == 1)
					    {
						    throw new Exceptions.MissingObjectException(UniqueID, $"Module '{moduleIndex}' does not belong to a dual mouse", Name);
					    }
                    }
				}

				return success;
			}
		}

		/// <summary>
		/// Get slot info
		/// </summary>
		/// <param name="slotIndex">Index of slot 0...3 in spectrometer hardware</param>
		/// <param name="info">Gets slot information</param>
		/// <returns>True if successfull</returns>
		public bool GetSlotInfo(uint slotIndex, ref EthspecOem.slot_information_t info)
		{
			// Shifts the slot index by 1, because general index 0 is the frame controller.
			return GetSlotInfoGeneral(slotIndex + 1, ref info);
		}


		/// <summary>
		/// Get version of the used Dll
		/// </summary>
		/// <param name="versionDll">Gets the version string</param>
		/// <returns>True if successfull</returns>
		public bool GetDllVersion(out string versionDll)
		{
			lock (_lockEthspecOem)
			{
                if (_hDev == EthspecOem.INVALID_HANDLE_VALUE)
                {
					versionDll = string.Empty;
                    return false;
                }

                var bufInfo = new System.Text.StringBuilder(256);
				EthspecOem.eoGetInfo(_hDev, bufInfo, ref _result);
				versionDll = bufInfo.ToString();
				return _result.code == ResultCodeNone;
			}
		}


		#region Members for starting measurements
		// ReSharper disable once PrivateFieldCanBeConvertedToLocalVariable
		private readonly object _lockStartConfig = new object();

		private System.Collections.Generic.Dictionary<Guid, Mcs600StartConfig> _startConfig;

        /// <summary>
        /// Reset TriggerMask
        /// </summary>
        /// <param name="callerId">Id of calling driver</param>
        public void ResetTriggerMask(Guid callerId)
		{
			lock (_lockStartConfig)
			{
				if (callerId == Guid.Empty)
				{
					if (_startConfig == null)
					{
						_startConfig = new System.Collections.Generic.Dictionary<Guid, Mcs600StartConfig>();
					}
					else
					{
						// The instance is kept because other components hold a reference to this
						// dictionary.
						_startConfig.Clear(); //order is requested to be the same instance in composabledictionary
					}
				}
				else
				{
					var startConfig = GetStartConfig(callerId);
					startConfig.TriggerMask = 0;
					startConfig.CountSlotsRegistered4Measurement = 0;
				}
			}
		}

		/// <summary>
		/// Registers the trigger mask
		/// </summary>
		/// <param name="callerId">Id of calling driver</param>
		/// <param name="mask">Mask of slots to be registered</param>
		public void Register4Trigger(Guid callerId, uint mask)
		{
			var startConfig = GetStartConfig(callerId);
			startConfig.TriggerMask |= mask;
			// Each registered slot adds one to the count. StartMeasurement(Guid) decrements it,
			// and only the last caller actually starts the measurement.
			startConfig.CountSlotsRegistered4Measurement++;
		}

		private void ResetBuffers(Guid callerId)
		{
			int mask = 1;
            var startConfig = GetStartConfig(callerId);
            // Only the four lowest mask bits are considered, so slot index 4 of the five-slot
            // array is never cleared here.
            for (int i = 0; i < 4; ++i)
			{
				if ((startConfig.TriggerMask & mask) != 0)
				{
					_slot[i].Module1Values = null;
					_slot[i].Module2Values = null;
				}

				mask <<= 1;
			}
		}

		/// <summary>
		/// Starts a measurement
		/// </summary>
		/// <param name="triggerMask">The trigger mask</param>
		/// <param name="isHardwareTrigger">If true then it is a hardware trigger else a software trigger</param>
		public void StartMeasurement(uint triggerMask, bool isHardwareTrigger)
		{
			lock (_lockEthspecOem)
			{
                if (_hDev == EthspecOem.INVALID_HANDLE_VALUE)
                {
					throw new Exceptions.NotInitializedException(UniqueID, "Device not initialized", Name);
				}

				_result.code = ResultCodeNone;

				// The trigger mask is resent only when it changed, or for every hardware-triggered
				// start.
				if ((_lastTriggerMask != triggerMask) || isHardwareTrigger)
				{
					EthspecOem.eoTriggerEnableMask(_hDev, triggerMask, isHardwareTrigger ? 1u : 0u, ref _result);
					_lastTriggerMask = triggerMask;
				}


				if (!isHardwareTrigger && (_result.code == ResultCodeNone))
				{
					// A software trigger is fired on the falling edge, and only if enabling the
					// mask succeeded.
					EthspecOem.eoSetSwTriggerMask(_hDev, triggerMask, TriggerEdgeFalling, ref _result);
				}

                _isHardwareTrigger = isHardwareTrigger;

				if (_result.code != ResultCodeNone)
				{
					throw new Exceptions.DataServiceException(UniqueID, EthspecOem.GetDescription(_result), Name);
				}
			}
		}

		/// <summary>
		/// Starts the measurement
		/// </summary>
		/// <param name="callerId">Id of calling driver</param>
		/// <param name="isHardwareTrigger">If true then it is a hardware trigger else a software trigger</param>
		public void StartMeasurement(Guid callerId, bool isHardwareTrigger)
		{
			lock (_lock)
			{
				var startConfig = GetStartConfig(callerId);

				ResetBuffers(callerId); // note: can handle _startConfig == null
				startConfig.CountSlotsRegistered4Measurement--;
				// The count reaches 0 once every registered slot has called in. Extra calls push
				// it below zero and then never start anything.
				if (startConfig.CountSlotsRegistered4Measurement == 0)
				{
					StartMeasurement(startConfig.TriggerMask, isHardwareTrigger);
				}
			}
		}
		#endregion

		/// <summary>
		/// Stops the measurement
		/// </summary>
		/// <param name="slotIndexInFrame">The slot index in the spectral frame</param>
		public void StopMeasurement(uint slotIndexInFrame)
		{
			lock (_lockEthspecOem)
			{
                if (_hDev == EthspecOem.INVALID_HANDLE_VALUE)
                {
					return;
				}

				// The hardware trigger mask is disabled so that a pending external trigger does
				// not start another measurement.
				if (_isHardwareTrigger && (_lastTriggerMask != 0))
				{
						EthspecOem.eoTriggerEnableMask(_hDev, _lastTriggerMask, 0, ref _result); // reset the mask to skip the next measurement
						_lastTriggerMask = 0;
				}

				EthspecOem.eoStopMeasurement(_hDev, slotIndexInFrame, ref _result);
				// Buffers are flushed after stopping so that stale spectra are not delivered by
				// the next GetResult.
				EthspecOem.eoFlushBuffers(_hDev, slotIndexInFrame, ref _result);
			}
		}

        /// <summary>
        /// Force parameter retransmission because module has retrieved parameters implicitly
        /// </summary>
        /// <param name="slotIndex">Slot index</param>
        public void ForceParameterTransmission2Module(uint slotIndex)
        {
            // Zeroing the cached values forces a resend. LastMeasureCount is reset because the
            // module restarts its counter.
            _slot[slotIndex].LastBurstDelay = 0;
            _slot[slotIndex].LastBurstCount = 0;

            _slot[slotIndex].LastMeasureCount = 0;
        }

        /// <summary>
        /// Force parameter retransmission because module has retrieved parameters implicitly
        /// </summary>
        /// <param name="slotIndex">Slot index</param>
        public void ForceParameterTransmission2FlashLamp(uint slotIndex)
        {
            _slot[slotIndex].LastBurstDelay = 0;
            _slot[slotIndex].LastBurstCount = 0;

            _slot[slotIndex].LastMeasureCount = 0;
        }

        /// <summary>
        /// Transmit parameter para for double beam spectrometer head (spectral module)
        /// </summary>		
        /// <param name="slotIndexInFrame">The slot index in the spectral frame</param>
        /// <param name="para4eoSetJobParameters">Parameters for eoSetJobParameters()</param>
        /// <param name="para4eoStartMeasurement">Parameters for eoStartMeasurement()</param>
        /// <param name="userPara4eoStartMeasurement">Parameters for eoStartMeasurement()</param>
        /// <returns>True if successfull</returns>
        public bool TransmitPara(uint slotIndexInFrame, ref EthspecOem.job_param_t para4eoSetJobParameters, ref EthspecOem.dev_param_t para4eoStartMeasurement, ref EthspecOem.userpara_t userPara4eoStartMeasurement)
        {
            bool successful = true;

		    // Device calls are made only when a job parameter differs from the last values sent
		    // successfully. A null sequence count or period always counts as a change.
		    if ((_slot[slotIndexInFrame].LastBurstDelay != para4eoSetJobParameters.burst_delay) ||
                 (_slot[slotIndexInFrame].LastBurstCount != para4eoSetJobParameters.burst_count) ||
                 (!_slot[slotIndexInFrame].LastSequenceCount.HasValue || _slot[slotIndexInFrame].LastSequenceCount.Value != para4eoSetJobParameters.sequence_count)
                 || (!_slot[slotIndexInFrame].LastPeriod.HasValue || _slot[slotIndexInFrame].LastPeriod.Value != para4eoSetJobParameters.period)
                )
	        {
				lock (_lockEthspecOem)
	            {
					if (_hDev == EthspecOem.INVALID_HANDLE_VALUE)
	                {
						throw new Exceptions.NotInitializedException(UniqueID, "Device not initialized", Name);
					}

					EthspecOem.eoSetJobParameters(_hDev, slotIndexInFrame, para4eoSetJobParameters, ref _result);
	                if (_result.code == ResultCodeNone)
	                {
						EthspecOem.eoStartMeasurement(_hDev, slotIndexInFrame, ref para4eoStartMeasurement, ref userPara4eoStartMeasurement, ref _result);
	                }

	                successful = _result.code == ResultCodeNone;
	            }

                if (successful)
                {
                     // note: only store successfull parameters!
                     _slot[slotIndexInFrame].LastBurstDelay = para4eoSetJobParameters.burst_delay;
                     _slot[slotIndexInFrame].LastBurstCount = para4eoSetJobParameters.burst_count;
                     _slot[slotIndexInFrame].LastSequenceCount = para4eoSetJobParameters.sequence_count;
                     _slot[slotIndexInFrame].LastPeriod = para4eoSetJobParameters.period;
                }
                else
                {
                     // note: It is an error of the DLL if we get an error, but we have written the parameters to the register
                     // This means they are possibly not retrieved by spectrometer if they have been set before
                     ForceParameterTransmission2Module(slotIndexInFrame);                     
                }

                 
            }
                 
		    return successful;
        }

		/// <summary>
		/// Transmit parameter para for single beam spectrometer head (e.g. flash lamp)
		/// </summary>		
		/// <param name="slotIndexInFrame">The slot index in the spectral frame</param>
		/// <param name="para4eoSetJobParameters">Parameters for eoSetJobParameters()</param>
		/// <returns>True if successfull</returns>
		public bool TransmitPara(uint slotIndexInFrame, ref EthspecOem.job_param_t para4eoSetJobParameters)
		{
             bool successful = true;

		    if ((_slot[slotIndexInFrame].LastBurstDelay != para4eoSetJobParameters.burst_delay) ||
                 (_slot[slotIndexInFrame].LastBurstCount != para4eoSetJobParameters.burst_count) ||
                 (!_slot[slotIndexInFrame].LastSequenceCount.HasValue || _slot[slotIndexInFrame].LastSequenceCount.Value != para4eoSetJobParameters.sequence_count)
                 || (!_slot[slotIndexInFrame].LastPeriod.HasValue || _slot[slotIndexInFrame].LastPeriod.Value != para4eoSetJobParameters.period)
                )
	        {
                lock(_lockEthspecOem)
                {
					if (_hDev == EthspecOem.INVALID_HANDLE_VALUE)
	                {
						throw new Exceptions.NotInitializedException(UniqueID, "Device not initialized", Name);
					}

		            var oldPara = new EthspecOem.job_param_t();
		            // The previous parameters are read, but the value read is not used by the code
		            // shown.
		            EthspecOem.eoGetJobParameters(_hDev, slotIndexInFrame, ref oldPara, ref _result);

					EthspecOem.eoSetJobParameters(_hDev, slotIndexInFrame, para4eoSetJobParameters, ref _result);
                    successful = _result.code == ResultCodeNone;
	            }

                if (successful)
                {
                     // note: only store successfull parameters!
                     _slot[slotIndexInFrame].LastBurstDelay = para4eoSetJobParameters.burst_delay;
                     _slot[slotIndexInFrame].LastBurstCount = para4eoSetJobParameters.burst_count;
                     _slot[slotIndexInFrame].LastSequenceCount = para4eoSetJobParameters.sequence_count;
                     _slot[slotIndexInFrame].LastPeriod = para4eoSetJobParameters.period;
                }
                else
                {
                     // note: It is an error of the DLL if we get an error, but we have written the parameters to the register
                     // This means they are possibly not retrieved by spectrometer if they have been set before
                     ForceParameterTransmission2FlashLamp(slotIndexInFrame);                     
                }

                 
            }
                 
		    return successful;
        }

		/// <summary>
		/// reset result
		/// </summary>		
		/// <param name="slotIndexInFrame">The slot index in the spectral frame</param>
		/// <param name="moduleIndex">The module index in the slot</param>
		/// <param name="isDualMouse">Signals a dual or single beam spectrometer head</param>
		public void ResetResult(uint slotIndexInFrame, uint moduleIndex, bool isDualMouse)
		{
			lock (_lock)
			{
				if (moduleIndex == 0)
				{
					_slot[slotIndexInFrame].Module1Values = null;
				}

				if (moduleIndex == 1)
				{
					_slot[slotIndexInFrame].Module2Values = null;
				}
			}
		}


		/// <summary>
		/// Get the result
		/// </summary>
		/// <param name="slotIndexInFrame">The slot index in the spectral frame</param>
		/// <param name="moduleIndex">The module index in the slot</param>
		/// <param name="isDualMouse">Signals a dual or single mouse</param>
		/// <param name="invertedWavelengthOrder">Signals an inverted wavelength order (spectra are transmitted from small to big wavelengths)</param>
		/// <param name="pixelNumb">Gets the number of pixels in the arrays</param>
		/// <param name="timeoutTickcount">The measurement timeout in Ticks</param>
		/// <param name="spec">Gets the values for the first module</param>
		/// <param name="measTime">Gets the meas time</param>
		/// <returns>True if the measurement succeeded</returns>
		public bool GetResult(uint slotIndexInFrame, uint moduleIndex, bool isDualMouse, bool invertedWavelengthOrder, int pixelNumb, long timeoutTickcount, ref double[] spec, ref DateTime measTime)
		{
			lock (_lock)
			{
				// Optimization: Some implementations get the results of the second head in the first call to the GetResult()
				// In this case we can return the buffered values 

				if ((moduleIndex == 0) && (_slot[slotIndexInFrame].Module1Values != null))
				{
					spec = _slot[slotIndexInFrame].Module1Values;
					measTime = _slot[slotIndexInFrame].MeasTime;
					_slot[slotIndexInFrame].Module1Values = null;
					return true;
				}

				if ((moduleIndex == 1) && (_slot[slotIndexInFrame].Module2Values != null))
				{
					spec = _slot[slotIndexInFrame].Module2Values;
					measTime = _slot[slotIndexInFrame].MeasTime;
					_slot[slotIndexInFrame].Module2Values = null;
					return true;
				}

				// Default case: Get a new measurement

				bool getNewValuesSucceeded;
				// _lockEthspecOem is always taken inside _lock here. Any other code that takes
				// both locks must use the same order.
				lock (_lockEthspecOem)
				{
                    if (_hDev == EthspecOem.INVALID_HANDLE_VALUE)
                    {
						return false;
					}

					EthspecOem.eoGetRawData(_hDev, slotIndexInFrame, ref _spec, ref _result);
					if (_result.code != ResultCodeNone)
					{
						bool inWaitingLoop;
						if (_result.code == ResultCodeNoData)
						{
							// The driver description text is checked to tell a measurement that
							// was never started apart from data that is simply not ready yet.
							if (EthspecOem.GetDescription(_result).Contains("Call StartMeas"))
							{
								throw new Exceptions.DataServiceException(UniqueID, "Measurement not started before or parameter were reset implicitly", Name);
							}
							else
							{
                                inWaitingLoop = !_isHardwareTrigger;
							}
						}
						else if (_result.code == ResultCodeTimeout)
						{
                            inWaitingLoop = !_isHardwareTrigger;
						}
						else
						{
							throw new Exceptions.DataServiceException(UniqueID, "Internal measurement error", Name);
						}

						// With a hardware trigger, "no data" and "timeout" never raise an error,
						// because the trigger may simply not have fired yet. Only
						// software-triggered waits are checked against the caller's deadline.
						if (inWaitingLoop && (CalrefenDateTime.UtcNow.Ticks > timeoutTickcount))
						{
							throw new Exceptions.DataServiceException(UniqueID, "Measurement timeout", Name);
						}

						// Returning false with no exception tells the caller to poll again.
						getNewValuesSucceeded = false;
					}
					else
					{
						getNewValuesSucceeded = true;
					}
				}

				if (getNewValuesSucceeded)
				{
					// The measure count and the timestamp arrive in network byte order and must be
					// swapped before they are compared or used.
					int number = IPAddress.NetworkToHostOrder(_spec.userdefvalue.nMeasureCount);
					// Counts must rise strictly per slot. A repeated or older spectrum throws, so
					// LastMeasureCount has to be reset to 0 whenever the device or its parameters
					// restart.
					if (number > _slot[slotIndexInFrame].LastMeasureCount)
					{
						_slot[slotIndexInFrame].LastMeasureCount = number;

						_slot[slotIndexInFrame].Module1Values = new double[pixelNumb];
						if (isDualMouse)
						{
							_slot[slotIndexInFrame].Module2Values = new double[pixelNumb];
						}

						BuildResultArrays(isDualMouse, invertedWavelengthOrder, pixelNumb, _slot[slotIndexInFrame].Module1Values, _slot[slotIndexInFrame].Module2Values);

						// One device read fills both module buffers of a dual mouse. Only the
						// buffer that is handed out is cleared here; the other one stays cached
						// for the next GetResult call on that module.
						spec = (isDualMouse && (moduleIndex == 1)) ?  _slot[slotIndexInFrame].Module2Values : _slot[slotIndexInFrame].Module1Values;
						if (moduleIndex == 1)
						{
							_slot[slotIndexInFrame].Module2Values = null;
						}
						else
						{
							_slot[slotIndexInFrame].Module1Values = null;
						}

						// Calculate absolute time
						long timestampHost;

						timestampHost = IPAddress.NetworkToHostOrder(_spec.userdefvalue.nTimestamp);
						// The timestamp is taken as milliseconds since the time sync, at 10000
						// ticks per millisecond. For example, 1500 gives InitTime plus 1.5 s.
						_slot[slotIndexInFrame].MeasTime = InitTime.AddTicks((timestampHost * 10000));
						measTime = _slot[slotIndexInFrame].MeasTime;
					}
					else
					{
						throw new Exceptions.DataServiceException(UniqueID, "Delivered spectra are in a wrong order", Name);
					}
				}
				return getNewValuesSucceeded;
			}
		}


		/// <summary>
		/// Unpacks one raw buffer into per-module spectra. Each 32-bit word is byte-swapped in
		/// place in _spec.nBuffer and then read back as a float through the aliased fBuffer, so the
		/// two fixed pointers must address the same storage and each word may be swapped only once
		/// per buffer.
		/// </summary>
		private unsafe void BuildResultArrays(bool isDualMouse, bool invertedWavelengthOrder, int pixelNumb, double[] module1, double[] module2)
		{
			fixed (int* pbuf = _spec.nBuffer)
			{
				fixed (float* pfloat = _spec.fBuffer)
				{
					long index;
					// A dual mouse interleaves both modules word by word: module 1 sits on even
					// words and module 2 on odd words. For example, with pixelNumb 3 module 1
					// reads words 0, 2, 4 and module 2 reads words 1, 3, 5.
					long step = isDualMouse ? 2 : 1;

					if (isDualMouse)
					{
						// Module 2 starts at word 1 so that its stride of 2 never touches the even
						// words that the module 1 pass swaps later.
						index = 1;
						if (invertedWavelengthOrder)
						{
							// With inverted order the first word in the buffer fills the last
							// pixel. For example, with pixelNumb 4 the words go to pixels 3, 2, 1,
							// 0.
							for (long i = (pixelNumb - 1); i >= 0; i--, index += step)
							{
								*(pbuf + index) = IPAddress.NetworkToHostOrder(*(pbuf + index)); // for 32bit application on 64bit systems
								module2[i] = *(pfloat + index);
							}
						}
						else
						{
							for (long i = 0; i < pixelNumb; i++, index += step)
							{
								*(pbuf + index) = IPAddress.NetworkToHostOrder(*(pbuf + index)); // for 32bit application on 64bit systems
								module2[i] = *(pfloat + index);
							}
						}
					}

					// Module 1 always starts at word 0, both for a single mouse (step 1) and for a
					// dual mouse (step 2).
					index = 0;
					if (invertedWavelengthOrder)
					{
						for (long i = (pixelNumb - 1); i >= 0; i--, index += step)
						{
							*(pbuf + index) = IPAddress.NetworkToHostOrder(*(pbuf + index)); // for 32bit application on 64bit systems
							module1[i] = *(pfloat + index);
						}
					}
					else
					{
						for (long i = 0; i < pixelNumb; i++, index += step)
						{
							*(pbuf + index) = IPAddress.NetworkToHostOrder(*(pbuf + index)); // for 32bit application on 64bit systems
							module1[i] = *(pfloat + index);
						}
					}
				}
			}
		}

		/// <summary>
		/// Switch the lamp
		/// </summary>
		/// <param name="slotIndexInFrame">The slot index</param>
		/// <param name="bOn">Gets if the lamp should swith on</param>
		/// <returns>True if successful</returns>
		public bool SwitchLamp(uint slotIndexInFrame, bool bOn)
		{
			bool success = true;
			// A missing slot returns success without any call to the device.
			if (IsSlotAvailable(slotIndexInFrame))
			{
				lock (_lockEthspecOem)
				{
                    if (_hDev == EthspecOem.INVALID_HANDLE_VALUE)
                    {
						return false;
					}

					EthspecOem.eoSetLamp(_hDev, slotIndexInFrame, 0, bOn ? 1u : 0u, ref _result);
					success = _result.code == ResultCodeNone;
				}
			}

			return success;
		}

		/// <summary>
		/// Switch the shutter
		/// </summary>
		/// <param name="slotIndexInFrame">The slot index</param>
		/// <param name="moduleIndexInSlot">The module index in the slot</param>
		/// <param name="bOpen">Gets if the shutter should open</param>
		/// <returns>True if successfull</returns>
		public bool SwitchShutter(uint slotIndexInFrame, uint moduleIndexInSlot, bool bOpen)
		{
			bool success = true;

			lock (_lockEthspecOem)
			{
                if (_hDev == EthspecOem.INVALID_HANDLE_VALUE)
                {
                    return false;
                }

                if (IsSlotAvailable(slotIndexInFrame))
				{

					EthspecOem.eoSetShutter(_hDev, slotIndexInFrame, moduleIndexInSlot == 1 ? 1u : 0u, bOpen ? 1u : 0u, ref _result);
					success = _result.code == ResultCodeNone;
				}
				else if (_possibleD2eLamp)
				{
					// try to switch D2e lamp (always on D2e has no shutter)
					EthspecOem.eoSetSwTrigger(_hDev, slotIndexInFrame, bOpen ? 1u : 0u, ref _result);
					success = _result.code == ResultCodeNone;
					_possibleD2eLamp = success;
				}
			}

			return success;
		}

		/// <summary>
		/// Switch external lamp
		/// </summary>
		/// <param name="reservedBit4Lamp">Number of reserved bit for external lamp</param>
		/// <param name="bOpen">Gets if the extern lamp should swith on</param>
		/// <returns>True if successful</returns>
		public bool SwitchExternLamp(int reservedBit4Lamp, bool bOpen)
		{
			// External I/O outputs start at bit 8. For example, reservedBit4Lamp 7 gives mask
			// 0x8000.
			uint channelMask = 1U << (reservedBit4Lamp + 8);
			bool success;

			lock (_lockEthspecOem)
			{
                if (_hDev == EthspecOem.INVALID_HANDLE_VALUE)
                {
                    return false;
                }

                if (bOpen)
				{
					EthspecOem.eoSetExtioChannelMask(_hDev, channelMask, ref _result);
				}
				else
				{
					EthspecOem.eoClearExtioChannelMask(_hDev, channelMask, ref _result);
				}

			    success = _result.code == ResultCodeNone;
			}

			return success;
		}

		/// <summary>
		/// Read the digital in lines
		/// </summary>
		/// <param name="setBits">Gets the digital in state</param>
		/// <returns>True if successfull</returns>
		public bool ReadDigitalIn(bool[] setBits)
		{
			bool success;

			lock (_lockEthspecOem)
			{
                if (_hDev == EthspecOem.INVALID_HANDLE_VALUE)
                {
                    return false;
                }

                EthspecOem.eoGetExtioStatus(_hDev, _statusIO, ref _result);
				success = _result.code == ResultCodeNone;

			    if (success)
			    {
			        for (int i = 0; i < setBits.Length; ++i)
			        {
			            // On the Corona Plus layout the input levels are inverted.
			            setBits[i] = _switchInOutDirection ? ((_statusIO[i] & 1) == 0) : ((_statusIO[i] & 1) != 0);
			        }
			    }
			}
			return success;
		}

		/// <summary>
		/// Write the digital out lines
		/// </summary>
		/// <param name="setBits">Gets the digital out state</param>
		/// <param name="maskToSet">Gets the lines to be set</param>
		/// <returns>True if successfull</returns>
		public bool WriteDigitalOut(bool[] setBits, bool[] maskToSet)
		{
			uint clearMask = 0u;
			uint setMask = 0u;
			uint probeMask = 0x1;

			for (int i = 0; i < setBits.Length; ++i)
			{
				// Bit 7 is reserved for the lamp and is skipped without moving the probe mask.
				// Output bits after it therefore shift down one position in the mask.
				if (i != ReservedBit4Lamp)
				{
				    if (maskToSet[i])
				    {
				        if (setBits[i])
				        {
				            setMask |= probeMask;
				        }
				        else
				        {
				            clearMask |= probeMask;
				        }
				    }
				    probeMask <<= 1;
				}
			}

			clearMask <<= 8; // eo output 1 is LSB on byte 1
			setMask <<= 8; // eo output 1 is LSB on byte 1

			// if control lines and status lines are connected inverted then swap set and clear masks
		    if (_switchInOutDirection)
		    {
		        Swap(ref clearMask, ref setMask);
		    }

			bool success;
			lock (_lockEthspecOem)
			{
                if (_hDev == EthspecOem.INVALID_HANDLE_VALUE)
                {
                    return false;
                }

                _result.code = ResultCodeNone;
				// Clearing happens before setting, and setting is skipped if clearing failed.
				if (clearMask != 0)
				{
					EthspecOem.eoClearExtioChannelMask(_hDev, clearMask, ref _result);
				}

				if ((_result.code == ResultCodeNone) && (setMask != 0))
				{
					EthspecOem.eoSetExtioChannelMask(_hDev, setMask, ref _result);
				}

				success = _result.code == ResultCodeNone;
			}
			return success;
		}

		/// <summary>
		/// Helper for swapping 2 variables
		/// </summary>
		/// <typeparam name="T">Generic type</typeparam>
		/// <param name="lhs">Gets the first variable</param>
		/// <param name="rhs">Gets the second variable</param>
		public static void Swap<T>(ref T lhs, ref T rhs)
		{
			T temp = lhs;
			lhs = rhs;
			rhs = temp;
		}
        
		/// <summary>
		/// Internal task for writing the HardwareInfo
		/// </summary>
		/// <param name="ini">The ini file wrapper</param>
		/// <param name="section">The section where the hardware info will be written</param>
		public override void WriteHardwareInfoToIni(IIniFileWrapper ini, string section)
		{
			// When no controller info is present, nothing at all is written to the INI file.
			if (_infoEccu.ident_info.device_present == 0) //not available
			{
				return;
			}
			ini.WriteIniValue(section, "Type", "ECCU");
			ini.WriteIniValue(section, "Board-serial", EthspecOem.GetSerialIBM(_infoEccu));
			var splits = _fwInfo.Split(new char[] { ',' });
			// The firmware version is taken as the second comma-separated field of the info
			// string.
			if (splits.Length > 1)
			{
				ini.WriteIniValue(section, "FW-version", splits[1]);
			}
		}

		/// <summary>
		/// Advertises a composable to this instance and let check the whole configuration for consistency
		/// </summary>
		/// <param name="composable">The composable that should be advertised to this composable instance</param>
		protected override void AdvertiseAndCheckInternal(IComposable composable)
		{
			base.AdvertiseAndCheckInternal(composable);

			if ((composable is not Mcs600SpectrometerFrame otherDriver))
			{
				return;
			}

			// Two enabled frames with the same address would fight over the same device.
			if ((IpAddress == otherDriver.IpAddress) && IsParentDeviceEnabled() && composable.IsParentDeviceEnabled())
			{
				throw new Exceptions.DuplicateObjectException(UniqueID, composable.UniqueID, "Same IP address", Name, composable.Name);
			}
		}

		#region IDeviceAddressHandling implementation
		/// <summary>
		/// Gets or sets the current address
		/// </summary>
		public string DeviceAddress
		{
			get { return IpAddress; }
			set { IpAddress = value; }
		}

		/// <summary>
		/// Gets the connection type
		/// </summary>
		public DeviceConnectionType ConnectionType
		{
			get { return DeviceConnectionType.ETHERNET; }
		}

        /// <summary>
        /// This device offers the ability to scan the hardware for connected devices
        /// </summary>
        public bool CanScanForDeviceAddress => true;

		/// <summary>
		/// This device driver offers the ability to change the device address itself (otherwise it must be handled manually)
		/// </summary>
		public bool CanChangeDeviceAddress => true;

		/// <summary>
		/// Change the device address and (if possible) take over changes directly to device driver or reinitialize the connection to the device
		/// </summary>
		/// <param name="newIpAddress"></param>
		public void ChangeDeviceAddress(string newIpAddress)
		{
			// This throws, even though CanChangeDeviceAddress reports true.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Check the hardware and return a list of available device addresses which can be used to connect to driver
		/// </summary>
		/// <returns></returns>
		public string[] GetAvailableDeviceAdresses()
		{
			var availableDevices = HardwareAutoScan.ScanInterfaces(SpectrometerDeviceBase.HardwareUidPatternMcs600, true);
			return availableDevices.Select(n => n.DeviceIPAddress).ToArray();
		}
		#endregion
	}
}
