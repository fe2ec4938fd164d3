/*
 * Drives one network spectrometer frame with four module slots through the native Ethspec API,
 * using a single device handle that init, reset and deinit open and close. OpenInternal connects
 * with escalating retries; PostSubcomponentsInit opens the handle, reads the slot mask and sets
 * the device clock base before any other call can succeed. A measurement runs as ResetBuffers
 * (registers the caller's result cache), StartMeasurement, repeated GetResult, then
 * StopMeasurement, sharing per-slot flag arrays and a per-caller result dictionary. Three locks
 * split the shared state: _lock guards measurement flags and the shared spectrum buffer,
 * _lockEthspec guards the handle and every native call, and _lockDict guards the dictionary, with
 * _lock always taken before the other two.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Driver.Spectrometer.HardwareScan;

namespace CALREFEN.Driver.MCS600
{
    /// <summary>
    /// Also serves IDeviceAddressHandling and IConnection through DeviceAddress, ConnectionType and
    /// the address scan near the end.
    /// </summary>
    [ComposableType(ComposableKind.SpectrometerFrame, "GARMERIO Frame",
        CompatibleNames = new[] { "GARMERIO Frame", "PelbeVel Frame" })]
    public class GarmerioSpectrometerFrame : SpectralFrameBase, IDeviceAddressHandling, IConnection
    {
        // Picks which clock sets InitTime and each result's start time, so spectrum timestamps and
        // start times share one base.
        private bool _useLocalTime; //if true, local time from SpectrometerPC instead of, UTC time from DisplayPC

        // Base time for every spectrum timestamp: set when SynchronizeTime writes a zero timestamp
        // to the device, so device timestamps count from this moment.
        public DateTime InitTime { get; private set; }

        // Read only by PostSubcomponentsInit, which passes it to SynchronizeTime; changing it
        // later has no effect until the next init.
        public bool UseLocalTime { get; set; }

        // Guards measurement state: the per-slot arrays, result caches and the shared _spec buffer
        // between a read and its conversion.
        private object _lock = new object();
        // Guards _dictResults only; taken inside _lock by the lookup and add helpers.
        private object _lockDict = new object();
        // Guards _hDev and every native call, whose outcome all lands in the one shared _result
        // field.
        private object _lockEthspec = new object();
       
        // Passed to eoSetTimeout at init, bounding how long each eoGetRawData in GetResult blocks.
        private uint _timeOutMs = 150; //according to OSAI millitm

        // INVALID_HANDLE_VALUE means closed; most public methods check it and return false or
        // throw instead of calling the device.
        private IntPtr _hDev = Ethspec.INVALID_HANDLE_VALUE; //Handle of the current device frame
        // Per-slot flag set by StopMeasurement and cleared by StartMeasurement; while set,
        // GetResult returns false without reading.
        private bool[] _abortReading = new bool[4];
        // Keyed by the caller Guid given to ResetBuffers, so each module keeps its own cached
        // spectra and start time.
        private Dictionary<Guid, Results4ModuleSlot> _dictResults;
        // Bit n set means slot n is present; filled from _result.var right after the handle opens.
        private uint _maskOfAvailableSlots;

        //pre-init
        private Ethspec.result_t _result;
        // Single receive buffer reused by every GetResult; its sample data is byte-swapped in
        // place, so each read must be converted exactly once.
        private Ethspec.spectrumbuffer_t _spec;
        // Per-slot time of the last completed stop, used by StartMeasurement to hold a 500 ms gap.
        private DateTime[] _lastStopTime = new DateTime[4];
        // Per-slot arrays have four entries and are indexed by slot number without bounds checks,
        // so a slot index of 4 or more throws IndexOutOfRangeException.
        private bool[] _isStreamMode = new bool[4];
        private bool[] _isAutomaticPlateRecognition = new bool[4];

        // Starting this at construction means a ResetHardware within 5 s of creating the object
        // returns without doing anything.
        DateTime _lastResetTime;

        public GarmerioSpectrometerFrame()
        {
            _maskOfAvailableSlots = 0;
            _result = new Ethspec.result_t();
            _dictResults = new Dictionary<Guid, Results4ModuleSlot>();
            _lastResetTime = CalrefenDateTime.UtcNow;
        }

        // Seeding each stop time with now makes the first StartMeasurement on a slot wait until
        // 500 ms after init.
        public override void PreSubcomponentsInit()
        {
            var now = CalrefenDateTime.UtcNow;
            for (var i = 0; i < 4; i++)
            {
                _lastStopTime[i] = now;
                _isStreamMode[i] = false;
                _isAutomaticPlateRecognition[i] = false;
            }
        }

                
        /// <summary>
        /// ipaddress - IP address
        /// device hardware reference ipaddress, e.g. "192.168.1.100", default "192.168.0.100"
        /// </summary>
        [Property("ipaddress", "IP address", "Hardware Reference", "IP adress of the interface", "192.168.0.100")]       
        public string IpAddress { get; set; }

        // Opens the device at IpAddress and returns the handle, retrying in several ways depending
        // on _result.code; throws for three codes and can still return INVALID_HANDLE_VALUE, which
        // callers must check.
        private IntPtr OpenInternal(IntPtr hOldDev)
        {
            Ethspec.conf_t conf = new Ethspec.conf_t();

            // Checked first, so a 64-bit process fails before any network access.
            if (Environment.Is64BitProcess)
            {
                throw new NotSupportedException("Not supported for 64 bit processes");
            }

            IntPtr hDev;
            conf.bufcount = 500;
            conf.reopen = 0; //First try -> normal initialization
            IpAddress = Regex.Replace(IpAddress, "0*([0-9]+)", "${1}");
            // First attempt passes 5000 as the last argument; the retries below use the default or
            // 2500.
            hDev = Ethspec.eoOpenDevice(IpAddress, conf, ref _result, 5000);
            // Code 36 with a previous handle: closing that handle first and opening again; on the
            // very first open there is no old handle, so this step is skipped.
            if (_result.code == 36 && hOldDev != Ethspec.INVALID_HANDLE_VALUE)
            {
                Ethspec.eoCloseDevice(hOldDev, ref _result); //Hardware not necessarily released -> second try
                hDev = Ethspec.eoOpenDevice(IpAddress, conf, ref _result);
            }

            // Checks the code left by whichever attempt ran last, so code 1247 from the second
            // attempt also triggers this forced reopen.
            if (_result.code == 1247)             //Second try -> second chance try
            {
                conf.reopen = 1; //Normal reint no longer working -> enforce it
                hDev = Ethspec.eoOpenDevice(IpAddress, conf, ref _result);
            }

            // These three codes end the open with an exception rather than another attempt; each
            // check sees only the latest _result.
            if (_result.code == 30)
            {
                throw new NotInitializedException(UniqueID, string.Format("Is there more than one spectrometer with the ip address {0} ?", IpAddress), this.Name);
            }
            else if (_result.code == 60)
            {
                throw new NotInitializedException(UniqueID, "Spectrometer not compatible", this.Name);
            }
            else if (_result.code == 29)
            {
                throw new NotInitializedException(UniqueID, String.Format("Cannot connect to spectrometer with ip address {0}", IpAddress), this.Name);
            }
            // Last attempt with reopen forced, reached for any other failure that left no handle.
            if (hDev == Ethspec.INVALID_HANDLE_VALUE) //Third try -> Init handle
            {
                conf.reopen = 1;
                hDev = Ethspec.eoOpenDevice(IpAddress, conf, ref _result, 2500);
            }

            return (hDev);
        }

        /// <summary>
        /// Establishes network connection, synchronizes the time and prepares device
        /// </summary>
        /// <exception cref="NotInitializedException"></exception>
        public override bool PostSubcomponentsInit()
        { 
            // Cleared first so a failed open leaves no slot reported as available.
            _maskOfAvailableSlots = 0;
            lock (_lockEthspec)
            {
                // Passing the current handle lets OpenInternal close a stale one when it gets code
                // 36.
                _hDev = OpenInternal(_hDev);
                if (_hDev == Ethspec.INVALID_HANDLE_VALUE)
                {
                    throw new NotInitializedException(UniqueID, String.Format("Cannot connect to spectrometer with ip address {0} ({1})", IpAddress, Ethspec.GetDescription(_result)), this.Name);
                }
                else if (String.Compare(Ethspec.GetDescription(_result), "MCON failure.", true) == 0) 
                {
                    Ethspec.eoCloseDevice(_hDev, ref _result);
                    _hDev = Ethspec.INVALID_HANDLE_VALUE;
                    throw new NotInitializedException(UniqueID, Ethspec.GetDescription(_result), this.Name);
                }

                // Must be read before SynchronizeTime and eoSetTimeout, because they overwrite the
                // shared _result.
                _maskOfAvailableSlots = _result.var;

                //Set Time Condition
                SynchronizeTime(UseLocalTime);

                //Set the new timeout. After it eoGetRawData return within this time with a timeout error if no new spectrum arrives
                Ethspec.eoSetTimeout(_hDev, _timeOutMs, ref _result);

                GetDllVersion(out string versionInfo);

                // Drops every caller's cached results, so each caller must call ResetBuffers again
                // after init.
                lock (_lockDict) { _dictResults.Clear(); }
            }
            return (true);
        }

        // Leaves the handle invalid, so later calls return false or throw until init runs again.
        public override void PreSubcomponentsDeInit()
        {
            lock (_lockEthspec)
            {
                if (_hDev != Ethspec.INVALID_HANDLE_VALUE)
                {
                    Ethspec.eoCloseDevice(_hDev, ref _result);
                    _hDev = Ethspec.INVALID_HANDLE_VALUE;
                }
            }
        }

        /// <summary>
        /// Synchronise time
        /// </summary>
        /// <param name="bLocal">synchronise time with local time otherwise use UTC time</param>
        /// <returns></returns>
        public bool SynchronizeTime(bool bLocal)
        {
            // Returns false without changing InitTime when the handle is closed.
            lock (_lockEthspec)
            {
                if (_hDev == Ethspec.INVALID_HANDLE_VALUE)
                {
                    return false;
                }

                _useLocalTime = bLocal;
                // Recorded right before the device timestamp is zeroed, so a device timestamp of n
                // maps to InitTime plus n steps.
                InitTime = bLocal ? CalrefenDateTime.Now : CalrefenDateTime.UtcNow;

                int timestamp = 0;
                // Container 1 receives a 4-byte zero as the new timestamp origin.
                Ethspec.eoPutContainer(_hDev, 1, ref timestamp, 4, ref _result);
                return (_result.code == (uint)Ethspec.TRC.TRCERR_OK);
            }
        }
        // Resets a single slot's device side; slot state arrays and cached results are left
        // unchanged.
        public bool ResetSlot(uint slotIndex)
        {
            lock (_lockEthspec)
            {
                if (_hDev == Ethspec.INVALID_HANDLE_VALUE)
                {
                    return (false);
                }

                Ethspec.eoResetDevice(_hDev, slotIndex, ref _result);
                return (_result.code == (uint)Ethspec.TRC.TRCERR_OK);
            }
        }

        // Closes the device, reopens it, resets the firmware, closes again and waits 25 s, then
        // reopens only if the handle was open on entry.
        public override void ResetHardware()
        {
            TimeSpan tdiff = CalrefenDateTime.UtcNow - _lastResetTime;
            // Calls within 5 s of the last completed reset return at once; because _lastResetTime
            // is updated after the 25 s sleep, the window counts from the end of the previous
            // reset.
            if (tdiff.TotalSeconds < 5)
            {
                return;
            }
            // Read before taking the lock; decides whether the handle is reopened after the wait.
            bool bOpen = (_hDev != Ethspec.INVALID_HANDLE_VALUE);
            //Prevent calling doOperation of all spectrometer channels
            lock (_lockEthspec)
            {
                try
                {
                    //Cleanup
                    if (bOpen)
                    {
                        Ethspec.eoCloseDevice(_hDev, ref _result);
                        _hDev = Ethspec.INVALID_HANDLE_VALUE;
                    }
                    //Initialize
                    try
                    {
                        _hDev = OpenInternal(_hDev);
                    }
                    catch (Exception)
                    {
                        // An exception from OpenInternal becomes an invalid handle, so the throw
                        // below reports it with one message.
                        _hDev = Ethspec.INVALID_HANDLE_VALUE;
                    }

                    if (_hDev == Ethspec.INVALID_HANDLE_VALUE)
                    {
                        throw new NotInitializedException(UniqueID, "Cannot connect to spectrometer with ip address " + IpAddress, this.Name);
                    }

                    Ethspec.eoResetFirmware(_hDev, ref _result);
                }
                finally 
                {
                    if (_hDev != Ethspec.INVALID_HANDLE_VALUE)
                    {
                        //We need to close the connection, otherwise the device would be lost for up to three minutes,
                        //since the device must boot again
                        Ethspec.eoCloseDevice(_hDev, ref _result);
                        _hDev = Ethspec.INVALID_HANDLE_VALUE;
                    }
                }
            }

            // Runs outside _lockEthspec, so other threads can take the lock meanwhile but find the
            // handle closed; if the reset threw, no sleep happens and _lastResetTime stays
            // unchanged.
            Thread.Sleep(25000);
            _lastResetTime = CalrefenDateTime.UtcNow;
            if (bOpen)
            {
                // Runs without _lockEthspec; _hDev is invalid here, so OpenInternal starts a fresh
                // open.
                _hDev = OpenInternal(_hDev);
            }
        }

        /// <summary>
        /// Indicates that a slot for a measurement module is available 
        /// with the index slotIndex. The index starts at 0.
        /// </summary>
        /// <param name="index">slot index</param>
        /// <returns>true if slot with given index is available</returns>        
        public bool IsSlotAvailable(uint index)
        {
            // Bit test against the mask from init, e.g. mask 0b0101 gives true for slots 0 and 2;
            // indices of 32 or more wrap, since C# masks int shift counts to five bits.
            return (_maskOfAvailableSlots & (1 << (int)index)) != 0;
        }

        public bool GetSlotInfoGeneral(uint index, ref Ethspec.slot_info_t info)
        {
            lock (_lockEthspec)
            {
                if (_hDev == Ethspec.INVALID_HANDLE_VALUE)
                {
                    return (false);
                }
                //Obtain infos about connected slot modules
                Ethspec.eoGetSlotInfo(_hDev, index, ref info, ref _result);
                return (_result.code == (uint)Ethspec.TRC.TRCERR_OK);
            }
        }

        public bool GetEepInfo(uint slotIndex, ref Ethspec.eepromIDMcs600 eep)
        {
            // The struct's marshalled size is passed so the native call reads or writes exactly
            // that many bytes.
            uint size = (uint)System.Runtime.InteropServices.Marshal.SizeOf(eep);
            lock (_lockEthspec)
            {
                if (_hDev == Ethspec.INVALID_HANDLE_VALUE)
                {
                    return (false);
                }
                //Obtain EEPROM infos about devices
                Ethspec.eoGetContainer(_hDev, slotIndex + 2, ref eep, size, ref _result);
                return (_result.code == (uint)Ethspec.TRC.TRCERR_OK);
            }
        }

        /// <summary>
        /// Sets a container with external MAC and version in the registry 
        /// of the connected device side by side with other EEPROM related variables.
        /// </summary>
        /// <param name="slotIndex"></param>
        /// <param name="eep"></param>
        /// <returns></returns>
        public bool SetEepInfo(uint slotIndex, ref Ethspec.eepromIDMcs600 eep)
        {
            uint size = (uint)System.Runtime.InteropServices.Marshal.SizeOf(eep);
            lock (_lockEthspec)
            {
                if (_hDev == Ethspec.INVALID_HANDLE_VALUE)
                {
                    return (false);
                }
                //Write EEPROM infos to device
                Ethspec.eoPutContainer(_hDev, slotIndex + 2, ref eep, size, ref _result);
                return (_result.code == (uint)Ethspec.TRC.TRCERR_OK);
            }
        }

        // Shifts the slot index by one, so slot 0 reads info entry 1 of GetSlotInfoGeneral's
        // numbering.
        public bool GetSlotInfo(uint slotIndex, ref Ethspec.slot_info_t info)
        {
            return (GetSlotInfoGeneral(slotIndex + 1, ref info));
        }


        
        public bool GetDeviceInfo(uint slotIndex, ref Ethspec.device_info_t info)
        {
            lock (_lockEthspec)
            {
                if (_hDev == Ethspec.INVALID_HANDLE_VALUE)
                {
                    return (false);
                }
                //Obtain infos about all connected devices
                Ethspec.eoGetDeviceInfo(_hDev, slotIndex, ref info, ref _result);
                return (_result.code == (uint)Ethspec.TRC.TRCERR_OK);
            }
        }        
        
        // Only reports a fixed name; the return value reflects whatever native call last set
        // _result.
        public bool GetDllVersion(out string versionDll)
        {
            lock (_lockEthspec)
            {
                if (_hDev == Ethspec.INVALID_HANDLE_VALUE)
                {
                    versionDll = string.Empty;
                    return false;
                }
                versionDll = "ethspec.dll";

                return (_result.code == (uint)Ethspec.TRC.TRCERR_OK);
            }
        }

        // Writes the working type to container slot + 6 (slot 0 uses 6, slot 3 uses 9) in network
        // byte order; a closed handle makes it a silent no-op.
        public void SetSlotDescription(uint slotIndexInFrame, int workingType)
        {
            lock (_lockEthspec)
            {
                if (_hDev == Ethspec.INVALID_HANDLE_VALUE)
                {
                    return;
                }
                workingType = IPAddress.HostToNetworkOrder(workingType);
                Ethspec.eoPutContainer(_hDev, slotIndexInFrame + 6, ref workingType, 4, ref _result);
            }
        }

        // Leaves res null when the caller has no entry; callers taking res must have called
        // ResetBuffers first.
        private bool GetValueFromResultDict(Guid callerId, out Results4ModuleSlot res)
        {
            lock (_lockDict)
            {
                if (_dictResults.TryGetValue(callerId, out res))
                {
                    return true;
                }
            }

            return false;
        }

        private void AddValueToResultDict(Guid callerId, Results4ModuleSlot value)
        {
            lock (_lockDict)
            {
                _dictResults.Add(callerId, value);
            }
        }

        // Registers a caller on first use, or clears its cached spectrum so the next GetResult
        // reads the device again; a bypass call clears the bypass cache, any other the sample
        // cache.
        public void ResetBuffers(uint slotIndexInFrame, System.Guid callerId, bool isBypass)
        {
            lock (_lock)
            {
                if (GetValueFromResultDict(callerId, out Results4ModuleSlot res))
                {
                    if (isBypass)
                    {
                        res._bypassValues = null;
                        res._hasBypass = true;
                        res._bypassSlotIndex = slotIndexInFrame;
                    }
                    else
                    {
                        res._sampleValues = null;
                    }
                }
                else
                {
                    res = new Results4ModuleSlot();
                    res._hasBypass = isBypass;
                    // A non-bypass caller gets 4, an index past the four slots, as its bypass
                    // slot; it is only read when _hasBypass is true.
                    res._bypassSlotIndex = (isBypass) ? slotIndexInFrame : 4;
                    res._startTime = _useLocalTime ? CalrefenDateTime.Now : CalrefenDateTime.UtcNow;
                    res._errorCount = 0;
                    AddValueToResultDict(callerId, res);
                }
            }
        }

        // Starts a stream or single-shot measurement on a slot, first enforcing 500 ms since that
        // slot's last stop; needs ResetBuffers for callerId beforehand, because the cached entry
        // is used without a null check.
        public void StartMeasurement(bool isStreamMode, bool isBypass, uint slotIndexInFrame, System.Guid callerId, ref Ethspec.dev_param_t para4eoStartMeasurement, ref Ethspec.userpara_t userPara4eoStartMeasurement)
        {
            lock (_lock)
            {
                // A second stream start on a streaming slot is ignored, while a single-shot start
                // there throws until StopMeasurement runs.
                if (_isStreamMode[slotIndexInFrame])
                {
                    if (isStreamMode)
                    {
                        return;
                    }
                    throw new DataServiceException(UniqueID, String.Format("Please stop measurement before (Slot index {0})", slotIndexInFrame + 1), Name);
                }

                //05.02.2013 Implicit waiting 500 (!!) ms after each measurement: hardware bug
                //03.03.2017 Implicit waiting 500ms(!!) after each measurement is not necessary anymore,
                //firmware SW v1.1.8.3 supports
                // "Any sampled buffer must not be requested for at least DarkCorrTime + 1ms after stop measure "
                TimeSpan tdiff = CalrefenDateTime.UtcNow - _lastStopTime[slotIndexInFrame];
                // E.g. a stop 120 ms ago gives a 380 ms sleep; after 500 ms or more Math.Max
                // yields 0 and no sleep happens.
                int nInMiliSeconds = (int)System.Math.Max(500 - tdiff.TotalMilliseconds, 0);
                if (nInMiliSeconds > 0)
                {
                    Thread.Sleep(nInMiliSeconds);
                }
                GetValueFromResultDict(callerId, out Results4ModuleSlot res);

                res._startTime = _useLocalTime ? CalrefenDateTime.Now : CalrefenDateTime.UtcNow;
                res._errorCount = 0;

                // Incremented through the ref, so the caller holds the id the device echoes back
                // and GetResult can compare it.
                userPara4eoStartMeasurement.nRequestID++;

                // A caller registered with bypass always takes the single-shot path, whatever was
                // requested.
                if (res._hasBypass)
                {
                    isStreamMode = false;
                }
                //Start
                if (isStreamMode)
                {
                    // Stream type combines 256 or 512 with 1 or 2: a sample start without bypass
                    // gives 257, a bypass start gives 514.
                    userPara4eoStartMeasurement.nCommonType = (short)(((isBypass) || res._hasBypass) ? 512 : 256);
                    userPara4eoStartMeasurement.nCommonType |= (short)((isBypass) ? 2 : 1);
                    para4eoStartMeasurement.mode = 0xFFFFFFFF; //UINT32_MAX channel data stream
                    para4eoStartMeasurement.count = 0xFFFFFFFF; //UINT32_MAX nearly infinite measurements 
                    SetSlotDescription(slotIndexInFrame, (isBypass) ? 2 : 1);
                }
                else
                {
                    //Embedded
                    userPara4eoStartMeasurement.nCommonType = 257;
                    userPara4eoStartMeasurement.nApplicationMode = 0;
                    para4eoStartMeasurement.mode = 1; //Stream single slot data (mode:=1), single shot
                    // Single shot asks for as many spectra as the averaging count; a value that
                    // doesn't fit uint makes Convert throw OverflowException.
                    para4eoStartMeasurement.count = Convert.ToUInt32(userPara4eoStartMeasurement.nAverage); //count:=2 single shot 2 spectra
                }

                Ethspec.userpara_t uPara = new Ethspec.userpara_t();
                // The device receives uPara, filled by the network-order conversion from the
                // caller's parameters.
                Ethspec.UserPara2NetworkOrder(ref userPara4eoStartMeasurement, ref uPara);

                // Slot flags are set before the device call; _abortReading is cleared so GetResult
                // reads again.
                _isStreamMode[slotIndexInFrame] = isStreamMode;
                _isAutomaticPlateRecognition[slotIndexInFrame] = isStreamMode && userPara4eoStartMeasurement.nOptoAutomaticPlateRecognition != 0;
                _abortReading[slotIndexInFrame] = false;

                lock (_lockEthspec)
                {
                    if (_hDev == Ethspec.INVALID_HANDLE_VALUE)
                    {
                        throw new NotInitializedException(UniqueID, "Device not initialized", this.Name);
                    }

                    Ethspec.eoStartMeasurement(_hDev, slotIndexInFrame, ref para4eoStartMeasurement, ref uPara, ref _result);
                    if (_result.code != (uint)Ethspec.TRC.TRCERR_OK)
                    {
                        throw new DataServiceException(UniqueID, String.Format("{0} (Slot index {1})", Ethspec.GetDescription(_result), slotIndexInFrame + 1), Name);
                    }
                }
            }
        }

        // Ends a slot's measurement, stops and flushes the device slot and records the stop time
        // for the next start's 500 ms wait; a bypass stop on a streaming slot only clears the
        // stream flag.
        public void StopMeasurement(bool isBypass, uint slotIndexInFrame, System.Guid callerId)
        {
            // Takes _lockEthspec on its own, before _lock, and resets the slot's working type to
            // 0.
            SetSlotDescription(slotIndexInFrame, 0);
            if (isBypass && _isStreamMode[slotIndexInFrame])
            {
                _isStreamMode[slotIndexInFrame] = false;
            }
            else
            {
                lock (_lock)
                {
                    // Set before the device is touched, so a GetResult waiting on _lock returns
                    // false once it gets in.
                    _abortReading[slotIndexInFrame] = true;
                    lock (_lockEthspec)
                    {
                        if (_hDev == Ethspec.INVALID_HANDLE_VALUE)
                        {
                            // Closed handle or unknown caller return here, leaving _lastStopTime
                            // unchanged, so the next start's wait is timed from the older stop.
                            return;
                        }

                        if (!GetValueFromResultDict(callerId, out Results4ModuleSlot res))
                        {
                            return;
                        }

                        uint nSlotIndex;
                        //Bypass needs to be stopped before the sample channel!
                        if ((_isStreamMode[slotIndexInFrame]) && (res._hasBypass))
                        {
                            nSlotIndex = res._bypassSlotIndex;
                            Ethspec.eoStopMeasurement(_hDev, nSlotIndex, ref _result);
                            Ethspec.eoFlushBuffers(_hDev, nSlotIndex, ref _result);
                        }
                        nSlotIndex = slotIndexInFrame;
                        Ethspec.eoStopMeasurement(_hDev, nSlotIndex, ref _result);
                        Ethspec.eoFlushBuffers(_hDev, nSlotIndex, ref _result);

                        _isStreamMode[slotIndexInFrame] = false;
                    }
                    _lastStopTime[slotIndexInFrame] = CalrefenDateTime.UtcNow;
                }
            }
        }

        // Out-of-range slots return false instead of throwing, unlike the other per-slot members.
        public bool IsAutomaticPlateRecognition(uint nSlotIndex)
        {
            //CALREFEN only supports automatic plate recognition with stream mode measurements
            return (nSlotIndex < 4 && _isStreamMode[nSlotIndex] && _isAutomaticPlateRecognition[nSlotIndex]);
        }

        // Hands out the cached bypass spectrum and its time; the cache holds until ResetBuffers
        // clears it.
        private static bool AlreadyMeasuredBypassValues(ref Results4ModuleSlot res, ref double[] spec, ref DateTime measTime)
        {
            if (res._bypassValues != null)
            {
                spec = res._bypassValues;
                measTime = res._bypassTime;
                return true;
            }
            return false;

        }
        // Same for the sample cache, which lets one device read serve both sample and bypass
        // callers.
        private static bool AlreadyMeasuredSampleValues(ref Results4ModuleSlot res, ref double[] spec, ref DateTime measTime)
        {
            if (res._sampleValues != null)
            {
                spec = res._sampleValues;
                measTime = res._sampleTime;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Evaluates a failed read and throws if the measurement cannot be continued.
        /// </summary>
        /// <returns>always false</returns>
        private bool HandleMeasurementErrors(uint slotIndexInFrame, long timeoutTickcount)
        {
            bool doRetry = false;
            if (_result.code == 259)
            {
                if (Ethspec.GetDescription(_result).Contains("Call StartMeas"))
                {
                    throw new DataServiceException(UniqueID, String.Format("Measurement not started before or parameter were reset implicitly ({0})", slotIndexInFrame + 1), Name);
                }
                // In single-shot mode codes 259 and 1460 count as retryable; in stream mode they
                // just give false without a deadline check.
                doRetry = !(_isStreamMode[slotIndexInFrame]); //Start Measurement did not wait correctly -> Thus retry                    
            }
            else if (_result.code == 1460)
            {
                doRetry = !(_isStreamMode[slotIndexInFrame]);
            }
            else
            {
                throw new DataServiceException(UniqueID, String.Format("Internal measurement error ({0})", slotIndexInFrame + 1), Name);
            }

            if (doRetry)
            {
                // timeoutTickcount is compared with UtcNow.Ticks, so it must be an absolute
                // DateTime tick value, e.g. UtcNow.Ticks plus 10 s times 10^7.
                if (CalrefenDateTime.UtcNow.Ticks > timeoutTickcount)
                {
                    //Abort to prevent endless loops
                    throw new DataServiceException(UniqueID, String.Format("Measurement timeout ({0}). Maybe the wrong module type was configured.", slotIndexInFrame + 1), Name);
                }
            }
            return false;
        }

        // Turns device timestamps into times and checks them against the caller's start time,
        // storing the sample time in res even when the check fails.
        private bool TimestampsOk(uint slotIndexInFrame, ref Ethspec.userdefvalue_t userdefvalue, ref Results4ModuleSlot res, ref DateTime measTime)
        {
            bool timestampsOk = true;
            long n = userdefvalue.nTimestamp;
            // Each timestamp unit adds 100000 ticks of 100 ns, i.e. 10 ms: n = 250 gives InitTime
            // plus 2.5 s.
            res._sampleTime = this.InitTime.AddTicks(n * 100000); //spectrum time is given in 1/10^-3
            measTime = res._sampleTime;
            TimeSpan dtdiff = res._sampleTime - res._startTime;

            // A sample up to 200 ms before the start is still accepted; older ones fail the check.
            if (dtdiff.TotalMilliseconds < -200)
            {
                timestampsOk = false;
            }
            if ((res._hasBypass) && (_isStreamMode[slotIndexInFrame]))
            {
                n = userdefvalue.nTimestampBypass;
                res._bypassTime = this.InitTime.AddTicks(n * 100000); //spectrum time is given in 1/10^-3
                // The bypass time has no tolerance: any time before the start fails.
                if (res._startTime > res._bypassTime)
                {
                    timestampsOk = false;
                }
            }

            if (!timestampsOk)
            {
                // Counted on every failure; only single-shot mode turns a failure into an
                // exception.
                res._errorCount++;
                if (!_isStreamMode[slotIndexInFrame])
                {
                    throw new DataServiceException(UniqueID, String.Format("Internal error. Spectrum too old. Please try it again ({0}).", slotIndexInFrame + 1), Name);
                }
            }
            return timestampsOk;
        }

        /// <summary>
        /// Function designed to get buffer for the result from Ethspec.
        /// </summary>
        /// <param name="isBypass">true to read the bypass channel</param>
        /// <param name="slotIndexInFrame">slot index in the frame</param>
        /// <param name="callerId">id of the calling module</param>
        /// <param name="wait4RequestId">expected request id</param>
        /// <param name="invertedWavelengthOrder">MultiTrend: Checkbox = Invertierte Wellenlängenreihenfolge</param>
        /// <param name="pixelNumb">number of pixels</param>
        /// <param name="timeoutTickcount">measurementTimeOut</param>
        /// <param name="spec">measured values from frame/slot</param>
        /// <param name="measTime">measurement time</param>        
        /// <param name="spectrumTypeTag4Automatic">spectrum type tag for automatic plate recognition</param>        
        /// <returns>true = measurement ok, false = measurement failed</returns>
        public bool GetResult(bool isBypass, uint slotIndexInFrame, System.Guid callerId, ref ushort wait4RequestId, bool invertedWavelengthOrder, int pixelNumb, long timeoutTickcount, ref double[] spec, ref DateTime measTime, ref uint spectrumTypeTag4Automatic)
        {
            lock (_lock)
            {
                if (_abortReading[slotIndexInFrame])
                {
                    return false;
                }

                Results4ModuleSlot res = null;
                spectrumTypeTag4Automatic = 0;

                // In stream mode a bypass caller never reads the device: it gets the bypass half
                // stored by the sample caller's last read, or false if none yet.
                if (_isStreamMode[slotIndexInFrame])
                {
                    // res comes from ResetBuffers; without that registration it stays null and the
                    // stream path below fails on it.
                    GetValueFromResultDict(callerId, out res);
                    if (isBypass)
                    {
                        return AlreadyMeasuredBypassValues(ref res, ref spec, ref measTime);
                    }
                    else if (AlreadyMeasuredSampleValues(ref res, ref spec, ref measTime))
                    {
                        return (true);
                    }
                }

                lock (_lockEthspec)
                {
                    if (_hDev == Ethspec.INVALID_HANDLE_VALUE)
                    {
                        return false;
                    }
                    //Get data from buffer -> Wait until finished as set in "eoSetTimeout"
                    Ethspec.eoGetRawData(_hDev, slotIndexInFrame, ref _spec, ref _result);
                    if (_result.code != (uint)Ethspec.TRC.TRCERR_OK)
                    {
                        return HandleMeasurementErrors(slotIndexInFrame, timeoutTickcount);
                    }
                    // Converts the header to host order before its request id, timestamps and tag
                    // are read.
                    Ethspec.UserDefValues2NetworkOrder(ref _spec.userdefvalue);
                    //Received spectra are not in expected order?
                    if (wait4RequestId != _spec.userdefvalue.nRequestIDSigned)
                    {
                        Logger.Warning(String.Format("Delivered spectra are in a wrong order (Slotindex {2}, requested id: {0}, delivered id {1})",
                          wait4RequestId, _spec.userdefvalue.nRequestIDSigned, slotIndexInFrame + 1));
                    }
                }

                // Conversion runs outside _lockEthspec but inside _lock, which is what keeps the
                // next read from overwriting _spec mid-conversion.
                bool bReadingSucc = false;
                if (_isStreamMode[slotIndexInFrame])
                {
                    if (TimestampsOk(slotIndexInFrame, ref _spec.userdefvalue, ref res, ref measTime))
                    {
                        if (_isAutomaticPlateRecognition[slotIndexInFrame])
                        {
                            spectrumTypeTag4Automatic = _spec.userdefvalue.nSpectrumTypeTag4Automatic;
                        }
                        // Fresh arrays each read, since arrays already handed out stay referenced
                        // by callers and the cache.
                        res._sampleValues = new double[pixelNumb];
                        res._bypassValues = (res._hasBypass) ? new double[pixelNumb] : null;
                        BuildResultArrays(invertedWavelengthOrder, pixelNumb, res._sampleValues, res._bypassValues);
                        spec = res._sampleValues;
                        bReadingSucc = true;
                    }
                }
                else
                {
                    // Single-shot results skip timestamp checks and caching, so each call needs
                    // its own device read.
                    long n = _spec.userdefvalue.nTimestamp;
                    measTime = this.InitTime.AddTicks(n * 100000); //spectrum time is given in 1/10^-3
                    spec = new double[pixelNumb];
                    BuildResultArrays(invertedWavelengthOrder, pixelNumb, spec, null);
                    bReadingSucc = true;
                }

                return bReadingSucc;
            }
        }

        // Pins the fixed sample buffers of _spec and converts them into module1, and the bypass
        // buffers into module2 when one is given.
        private unsafe void BuildResultArrays(bool invertedWavelengthOrder, int pixelNumb, double[] module1, double[] module2)
        {
            fixed (int* pnSample = &_spec.nSample.FixedElementField)
            fixed (float* pfSample = &_spec.fSample.FixedElementField)
            {
                ValuesToHostOrder(invertedWavelengthOrder, module1, pnSample, pfSample);
            }
            if (module2 != null)
            {
                fixed (int* pnSample = &_spec.nBypass.FixedElementField)
                fixed (float* pfSample = &_spec.fBypass.FixedElementField)
                {
                    ValuesToHostOrder(invertedWavelengthOrder, module2, pnSample, pfSample);
                }
            }
        }

        // Swaps each 32-bit word to host order in place through the int view, then reads the same
        // index through the float view, so both pointers must address the same bytes.
        private static unsafe void ValuesToHostOrder(bool invertedOrder, double[] dest, int * pSrcAsInt, float * pSrcAsSingle)
        {
            // dest.Length values are read through unchecked pointers, so it must not exceed the
            // fixed buffer length.
            int size = dest.Length;
            long i = 0;
            if (invertedOrder)
            {
                // Inverted order writes source index i to dest[size-1-i]: with size 3, source 0,
                // 1, 2 land in dest 2, 1, 0.
                for (long k = size - 1; k >= 0; k--)
                {
                    *(pSrcAsInt + i) = IPAddress.NetworkToHostOrder(*(pSrcAsInt + i));
                    dest[k] = *(pSrcAsSingle + i);
                    i++;
                }
            }
            else
            {
                for (long k = 0; k < size; k++)
                {
                    *(pSrcAsInt + i) = IPAddress.NetworkToHostOrder(*(pSrcAsInt + i));
                    dest[k] = *(pSrcAsSingle + i);
                    i++;
                }
            }
        }

        public bool SwitchLamp(uint slotIndexInFrame, bool bOn)
        {
            bool ret = true;
            lock (_lockEthspec)
            {
                if (_hDev == Ethspec.INVALID_HANDLE_VALUE)
                {
                    return (false);
                }
                // Switching on sends 0 and switching off sends 1 as the software trigger value.
                Ethspec.eoSetSwTrigger(_hDev, slotIndexInFrame, (uint)((bOn) ? 0 : 1), ref _result);
                ret = (_result.code == (uint)Ethspec.TRC.TRCERR_OK);
            }
            return (ret);
        }

        public static void Swap<T>(ref T lhs, ref T rhs)
        {
            T temp = lhs;
            lhs = rhs;
            rhs = temp;
        }

        public void ChangeDeviceAddress(string newIpAddress)
        {
            throw new NotImplementedException();
        }
        // Aliases IpAddress, so the address handling interface and the property editor share one
        // value.
        public string DeviceAddress { get => IpAddress; set { IpAddress = value; } }

        public DeviceConnectionType ConnectionType => DeviceConnectionType.Ip; 

        public string[] GetAvailableDeviceAdresses()
        {
            // Returns the IP address of each interface the hardware scan matches against the
            // MCS600 uid pattern.
            return (HardwareAutoScan.ScanInterfaces(SpectrometerDeviceBase.HardwareUidPatternMcs600, true).Select(n => n.DeviceIPAddress)).ToArray();
        }

        public bool CanScanForDeviceAddress => true;

        public bool CanChangeDeviceAddress => true;

        // Refuses two enabled frames configured with the same address text.
        protected override void AdvertiseAndCheckInternal(IComposable composable)
        {
            base.AdvertiseAndCheckInternal(composable);
                        
            if (!(composable is GarmerioSpectrometerFrame checkedComposable))
            {
                return;
            }            

            if (IpAddress == checkedComposable.IpAddress) 
            {
                if ((IsParentDeviceEnabled()) && (composable.IsParentDeviceEnabled()))
                {
                    throw new DuplicateObjectException(UniqueID, composable.UniqueID, "Same IP address", Name, composable.Name);
                }
            }
        }
    }
}
