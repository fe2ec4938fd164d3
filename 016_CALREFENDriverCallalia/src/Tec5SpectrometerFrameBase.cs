/*
 * Drives a spectrometer's acquisition electronics through a native library wrapper held in
 * LibToUse, which a derived class chooses with InitLibraryForType before anything else runs.
 * PostSubcomponentsInit opens the electronics, initializes them and sets binning, sensor work
 * mode, raw-data channel, cooling and flash output. After that, a measurement is SetMeasPara, then
 * ExecuteMeasurement, then GetResult or GetPixels. PreSubcomponentsDeInit closes the device. The
 * methods share the raw-data channel handle, the working device index, the flash count used to
 * scale results and the burst read counters. Most device calls run under Tec5LockObject, and a
 * failed call is turned into an exception from the library's error code and function name.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;

namespace CALREFEN.Driver.Callalia
{
    /// <summary>
    /// Adds the device lifecycle and acquisition calls to SpectralFrameBase; derived classes supply
    /// the library instance, the device type and, where they can, alternative device types to open.
    /// </summary>
    public abstract class Tec5SpectrometerFrameBase : SpectralFrameBase, ITec5Frame
    {
        #region PropertyAttribute

        /// <summary>
        /// Copied into _deviceIndex whenever the electronics are opened, and compared between
        /// frames in AdvertiseAndCheckInternal to reject duplicates.
        /// </summary>
        [PropertyAttribute("DeviceIndex", "Device index", "Hardware Reference", "Index of the device", 1, 0, 15, SortOrder = 10)]
        public int DeviceIndex { get; set; }

        /// <summary>
        /// Cast to int in PostSubcomponentsInit; only a value above zero is sent to the device,
        /// followed by a re-initialization.
        /// </summary>
        [PropertyAttribute("RowNumber", "Used result rows", "Hardware Reference", "Number of rows in result spectrum", BinningModes.B_Default)]
        public BinningModes Binning { get; set; }

        /// <summary>
        /// Null leaves the device's cooling setting untouched; true or false is written as 1 or 0
        /// during initialization.
        /// </summary>
        [PropertyAttribute("CoolingEnabled", "Cooling enabled", "Hardware Reference", "CoolingEnabled_Description", null, SortOrder = 15)]
        public bool? CoolingEnabled { get; set; }

        /// <summary>
        /// Passed as doFlash to PrepareFlash at initialization; RefreshConfigurationProperties also
        /// uses it to show or hide the polarity and end-of-scan properties.
        /// </summary>
        [PropertyAttribute("OutputTriggerEnabled", "OutputTriggerEnabled", "Output trigger", "OutputTriggerEnabled_Description", false, SortOrder = 30, IsVisible = false, MayAffectOtherProperties = true)]
        public bool OutputTriggerEnabled { get; set; }

        /// <summary>
        /// Sent to the device only when the flash output is switched on.
        /// </summary>
        [PropertyAttribute("OutputTriggerPolarity", "OutputTriggerPolarity", "Output trigger", "OutputTriggerPolarity_Description", true, SortOrder = 31, IsVisible = false)]
        public bool OutputTriggerPolarity { get; set; }

        /// <summary>
        /// Passed to PrepareFlash as endOfScan.
        /// </summary>
        [PropertyAttribute("OutputTriggerSos", "OutputTriggerSos", "Output trigger", "OutputTriggerSos_Description", false, SortOrder = 32, IsVisible = false)]
        public bool OutputTriggerSos { get; set; }

        #endregion

        /// <summary>
        /// Set by InitLibraryForType and passed when opening the device; types 13 and 14 change the
        /// untriggered sensor work mode in InitSensorMode.
        /// </summary>
        protected int _deviceType;
        /// <summary>
        /// Null until InitLibraryForType runs, and every device call below goes through it without
        /// a null check.
        /// </summary>
        protected CSDACQ32MP LibToUse { get; set; }
        protected uint Address { get; set; }
        /// <summary>
        /// Raw-data channel handle from AllocRawData; 0 means no channel is held, which
        /// FreeResources and InitSensorMode test before freeing.
        /// </summary>
        private int _channelId;
        /// <summary>
        /// Physical channel that InitSensorMode maps the raw-data channel onto.
        /// </summary>
        private const int _physicalChannel = 1;
        /// <summary>
        /// Last average or burst count accepted by the device, already multiplied by the flash
        /// count; SetMeasPara skips the call when it is unchanged.
        /// </summary>
        private long _lastAverage;
        /// <summary>
        /// Last integration time accepted by the device, already divided by the flash count.
        /// </summary>
        private double _lastIntegTimeMs;
        /// <summary>
        /// Number of flashes per measurement; SetMeasPara multiplies the count and divides the time
        /// by it, and GetResult multiplies non-burst spectra by it.
        /// </summary>
        private uint _flashNumb;
        /// <summary>
        /// One-based index of the last burst spectrum read by GetResult; ExecuteMeasurement and
        /// InitSensorMode reset it to 0.
        /// </summary>
        private int _burstCount;
        /// <summary>
        /// Number of burst spectra GetResult may read after a measurement; set by SetMeasPara in
        /// burst mode, otherwise 0.
        /// </summary>
        private long _maxBurstCount;
        /// <summary>
        /// Used only in the trigger-timeout message of ExecuteMeasurement.
        /// </summary>
        private long _lastTriggerTimeoutMs = 60000;
        /// <summary>
        /// True only when InitSensorMode set a triggered burst mode; it switches SetMeasPara and
        /// the one-dimensional GetResult to their burst paths.
        /// </summary>
        private bool _isBurstMode;
        /// <summary>
        /// Working copy of DeviceIndex used for all device calls; OpenElectronic may change it to 3
        /// when it falls back to the processing-only type.
        /// </summary>
        private int _deviceIndex;

        /// <summary>
        /// Serializes calls on one instance so the channel handle, counters and caches are not
        /// changed by two threads at once.
        /// </summary>
        protected readonly object Tec5LockObject = new object();

        protected Tec5SpectrometerFrameBase()
        {
        }

        #region ITec5Frame

        /// <summary>
        /// The base class reports no hardware trigger support; derived classes override this.
        /// </summary>
        public virtual bool SupportsHardwareTrigger()
        {
            return false;
        }

        #endregion

        #region Composite methods

        /// <summary>
        /// Left empty here; the configured-value helpers call it before opening the device
        /// temporarily.
        /// </summary>
        public override void PreSubcomponentsInit()
        {
        }

        /// <summary>
        /// Open and initialize the device.
        /// </summary>
        public override bool PostSubcomponentsInit()
        {
            // Takes the instance lock for the whole open-and-configure sequence, so no measurement
            // call can run against a half-configured device.
            lock (Tec5LockObject)
            {
                _channelId = 0;
                _deviceIndex = DeviceIndex;
                LibToUse.ErrorMessages(0);
                _lastAverage = 0;
                _lastIntegTimeMs = 0;
                _flashNumb = 1; //default
                // True as long as every step has succeeded; each failure sets it false so the
                // finally blocks below de-initialize and free the device.
                bool closeElectronic = true;
                // Opens the device and can replace _deviceIndex; this happens before the try, so a
                // failure here leaves nothing to release in this method.
                OpenElectronic();
                try
                {
                    // A non-zero return means failure; the details come from GetErrorCode.
                    if (0 != LibToUse.InitializeOperationElectronics(0, _deviceIndex))
                    {
                        CSDACQ32MP.LLErrorCode llErrorCode = new CSDACQ32MP.LLErrorCode();
                        LibToUse.GetErrorCode(ref llErrorCode);
                        closeElectronic = false;
                        // Code 505 gets its own message suggesting another callalia frame; every other
                        // code gets the generic one.
                        if (llErrorCode.l_errorcode == 505 /* not valid in this mode */ ) // Not available
                        {
                            throw new NotInitializedException(UniqueID, string.Format("Error initializing electronic: {0} (Try to configure another callalia frame.)", llErrorCode.l_errorcode), Name);
                        }
                        else
                        {
                            throw new NotInitializedException(UniqueID, string.Format("Error initializing electronic: {0}", llErrorCode.l_errorcode), Name);
                        }
                    }
                    // Runs before binning and sensor mode are applied.
                    LibToUse.WarningMessagesEx(4, 0, _deviceIndex);
                    // Restores the default timeout value shown in trigger-timeout messages.
                    _lastTriggerTimeoutMs = 60000;

                    // Zero or a negative value keeps the device's current binning, and the second
                    // initialization is then skipped.
                    int bm = (int)Binning;
                    if (bm > 0)
                    {
                        if (0 != LibToUse.ParaSetBinningMode(bm, _deviceIndex))
                        {
                            CSDACQ32MP.LLErrorCode llErrorCode = new CSDACQ32MP.LLErrorCode();
                            LibToUse.GetErrorCode(ref llErrorCode);
                            closeElectronic = false;
                            throw new NotInitializedException(UniqueID, string.Format("Error set binning mode: {0}", llErrorCode.l_errorcode), Name);
                        }
                        //After binning has changed, the device has to be reset.
                        if (0 != LibToUse.InitializeOperationElectronics(0, _deviceIndex))
                        {
                            CSDACQ32MP.LLErrorCode llErrorCode = new CSDACQ32MP.LLErrorCode();
                            LibToUse.GetErrorCode(ref llErrorCode);
                            closeElectronic = false;
                            throw new NotInitializedException(UniqueID, string.Format("Error initializing electronic: {0}", llErrorCode.l_errorcode), Name);
                        }
                    }
                    // From here, any exception is rethrown as DataServiceException; the inner
                    // finally de-initializes the electronics, and the outer finally then frees the
                    // channel and closes the device, in that order.
                    try
                    {
                        // Burst mode is read from the first connected parent module; with no such
                        // parent it is off.
                        List<Tec5SpectrometerModule> parentList = new List<Tec5SpectrometerModule>();
                        GetConnectedParentObjectsOfType<Tec5SpectrometerModule, Tec5SpectrometerModule>(this, parentList);
                        bool useBurst = parentList.FirstOrDefault()?.UseBurstMode ?? false;
                        // Starts untriggered, with a timeout of -1 so the device's trigger timeout
                        // is left as it is; a later InitSensorMode call can switch to a triggered
                        // mode.
                        InitSensorMode(false, TriggerEdge.Any, false, useBurst, -1);

                        if (CoolingEnabled != null)
                        {
                            if (0 != LibToUse.ParaSetDZACoolingEnable(CoolingEnabled.Value ? 1 : 0, _deviceIndex))
                            {
                                CSDACQ32MP.LLErrorCode llErrorCode = new CSDACQ32MP.LLErrorCode();
                                LibToUse.GetErrorCode(ref llErrorCode);
                                throw new NotInitializedException(UniqueID, string.Format("Error {0}: {1}", llErrorCode.str_func_name.TrimEnd('\0'), llErrorCode.l_errorcode), Name);
                            }
                            // Pauses half a second after a cooling change, before the flash output
                            // is set up.
                            System.Threading.Thread.Sleep(500);
                        }
                        // _flashNumb was just reset to 1, so results start unscaled until
                        // PrepareFlash is called with a different count.
                        PrepareFlash(OutputTriggerEnabled, OutputTriggerPolarity, _flashNumb, OutputTriggerSos);
                    }
                    catch (Exception e)
                    {
                        closeElectronic = false;
                        throw new DataServiceException(UniqueID, e.Message, Name, null);
                    }
                    finally
                    {
                        // Reached after an inner failure, because the catch above sets the flag
                        // before rethrowing.
                        if (closeElectronic == false )
                        {
                            LibToUse.DeInitializeOperationElectronics(_deviceIndex);
                        }
                    }
                }
                finally
                {
                    // Also catches the earlier failures of initialization and binning, which were
                    // thrown outside the inner try and were never de-initialized.
                    if (closeElectronic == false)
                    {
                        FreeResources();
                    }
                }
                return true;
            }
        }        

        /// <summary>
        /// Reconfigure configuration properties on init.
        /// </summary>
        public override bool RefreshConfigurationProperties()
        {
            // The output-trigger properties are shown only in service mode, and polarity and
            // end-of-scan only when the output trigger is also enabled.
            base.RefreshConfigurationProperties();
            List<PropertyAttribute> attributes = ((IComposable)this).ComposableProperties;
            ShowConfigurationProperty(attributes, "OutputTriggerEnabled", ComposableBase.ServiceMode);
            ShowConfigurationProperty(attributes, "OutputTriggerPolarity", ComposableBase.ServiceMode && OutputTriggerEnabled);
            ShowConfigurationProperty(attributes, "OutputTriggerSos", ComposableBase.ServiceMode && OutputTriggerEnabled);
            return true;
        }

        /// <summary>
        /// Opens the configured device type at _deviceIndex. On failure, error 503 is reported as
        /// the device being in use; otherwise TryOpenAlternativeDeviceType is tried with type 12,
        /// then type 13 at index 3, then types 14 and 9. In the base class every alternative
        /// returns false, so the last branch always throws there.
        /// </summary>
        private int OpenElectronic()
        {
            int res = LibToUse.OpenOperationElectronicsDeviceEx(0, _deviceType, _deviceIndex, Address, 0);
            if (0 != res)
            {
                CSDACQ32MP.LLErrorCode llErrorCode = new CSDACQ32MP.LLErrorCode();
                res = LibToUse.GetErrorCode(ref llErrorCode);
                // Checked before the alternatives, so a device already opened elsewhere is not
                // retried with other types.
                if (llErrorCode.l_errorcode == 503) // Open failed
                {
                    throw new AlreadyInUseException(UniqueID, llErrorCode.str_func_name.TrimEnd('\0'), Name);
                }
                if(!TryOpenAlternativeDeviceType(_deviceIndex, Address, 12)) // spectrometer only
                {
                    int newIndex = 3;
                    if(TryOpenAlternativeDeviceType(newIndex, Address, 13)) // processing only
                    {
                        // Only the type 13 fallback changes the index; later calls then talk to
                        // index 3.
                        _deviceIndex = newIndex;
                    }
                    else if (!TryOpenAlternativeDeviceType(_deviceIndex, Address, 14) && !TryOpenAlternativeDeviceType(_deviceIndex, Address, 9)) // excitation only
                    {
                        throw new NotInitializedException(UniqueID, string.Format("Error connecting to electronic: {0}. Maybe the device index is wrong.", llErrorCode.l_errorcode), Name);
                    }
                }
            }
            // Holds 0 on a direct success; after a fallback it holds GetErrorCode's return value
            // instead.
            return res;
        }

        /// <summary>
        /// Returns the first sensor's pixel count from the hardware configuration. If the frame is
        /// not initialized, the device is only opened, not initialized, for this one read and is
        /// closed again in the finally.
        /// </summary>
        public int GetConfiguredPixelNumb()
        {
            lock (Tec5LockObject)
            {
                //handle the init
                bool wasInit = IsInitialized;
                //if `IsInit()==false`, the composite failed to initialized at least once yet
                if (!wasInit)
                {
                    PreSubcomponentsInit();
                    _channelId = 0;
                    _deviceIndex = DeviceIndex;
                    LibToUse.ErrorMessages(0);
                    OpenElectronic();
                }
                try
                {
                    CSDACQ32MP.HWSETTINGS_X hwConfig = new CSDACQ32MP.HWSETTINGS_X();
                    hwConfig.lSize = Marshal.SizeOf(hwConfig);
                    // Any non-negative return counts as success here, while most other calls in
                    // this class accept only 0.
                    if (0 <= LibToUse.HWConfig_ParaGetHWConfigurationEx2(0, ref hwConfig, _deviceIndex))
                    {
                        return hwConfig.scSensor[0].sSensorLength;
                    }
                    CSDACQ32MP.LLErrorCode llErrorCode = new CSDACQ32MP.LLErrorCode();
                    LibToUse.GetErrorCode(ref llErrorCode);
                    // Thrown inside the try, so the catch below wraps it again with the same
                    // message.
                    throw new DataServiceException(UniqueID, string.Format("Error {0}: {1}", llErrorCode.str_func_name.TrimEnd('\0'), llErrorCode.l_errorcode), Name, null);
                }
                catch (Exception e)
                {
                    throw new DataServiceException(UniqueID, e.Message, Name, null);
                }
                finally
                {
                    if(!wasInit)
                    {
                        FreeResources();
                    }
                }
            }
        }

        /// <summary>
        /// Writes the pixel count into the sensor parameters through WriteEeprom; the -1 arguments
        /// and null coefficients leave the other fields as they are.
        /// </summary>
        public void SetConfiguredPixelNumb(long pixelNumb)
        {
            lock (Tec5LockObject)
            {
                //handle the init
                bool wasInit = IsInitialized;
                //if `IsInit()==false`, the composite failed to initialized at least once yet
                if (!wasInit)
                {
                    PreSubcomponentsInit();
                    _channelId = 0;
                    _deviceIndex = DeviceIndex;
                    LibToUse.ErrorMessages(0);
                    OpenElectronic();
                }
                try
                {
                    // WriteEeprom's own DataServiceException propagates as is, because this method
                    // has no catch.
                    WriteEeprom(null, pixelNumb, -1, -1);
                }
                finally
                {
                    if (!wasInit)
                    {
                        FreeResources();
                    }
                }
            }
        }

        /// <summary>
        /// Same temporary-open pattern as GetConfiguredPixelNumb, but returns the first sensor's
        /// physical row count.
        /// </summary>
        public int GetConfiguredPhysicalRows()
        {
            lock (Tec5LockObject)
            {
                //handle the init
                bool wasInit = IsInitialized;
                //if `IsInit()==false`, the composite failed to initialized at least once yet
                if (!wasInit)
                {
                    PreSubcomponentsInit();
                    _channelId = 0;
                    _deviceIndex = DeviceIndex;
                    LibToUse.ErrorMessages(0);
                    OpenElectronic();
                }

                try
                {
                    CSDACQ32MP.HWSETTINGS_X hwConfig = new CSDACQ32MP.HWSETTINGS_X();
                    hwConfig.lSize = Marshal.SizeOf(hwConfig);
                    if (0 <= LibToUse.HWConfig_ParaGetHWConfigurationEx2(0, ref hwConfig, _deviceIndex))
                    {
                        return hwConfig.scSensor[0].sSensorPhysRows;
                    }
                    CSDACQ32MP.LLErrorCode llErrorCode = new CSDACQ32MP.LLErrorCode();
                    LibToUse.GetErrorCode(ref llErrorCode);
                    throw new DataServiceException(UniqueID, string.Format("Error {0}: {1}", llErrorCode.str_func_name.TrimEnd('\0'), llErrorCode.l_errorcode), Name, null);
                }
                catch (Exception e)
                {
                    throw new DataServiceException(UniqueID, e.Message, Name, null);
                }
                finally
                {
                    if (!wasInit)
                    {
                        FreeResources();
                    }
                }
            }
        }

        /// <summary>
        /// Changes only the physical row count in the sensor parameters; pixel count, binning areas
        /// and coefficients are kept.
        /// </summary>
        public void SetConfiguredPhysicalRows(long rowNumb)
        {
            lock (Tec5LockObject)
            {
                //handle the init
                bool wasInit = IsInitialized;
                //if `IsInit()==false`, the composite failed to initialized at least once yet
                if (!wasInit)
                {
                    PreSubcomponentsInit();
                    _channelId = 0;
                    _deviceIndex = DeviceIndex;
                    LibToUse.ErrorMessages(0);
                    OpenElectronic();
                }
                try
                {
                    WriteEeprom(null, -1, rowNumb, -1);
                }
                finally
                {
                    if (!wasInit)
                    {
                        FreeResources();
                    }
                }
            }
        }

        /// <summary>
        /// Same temporary-open pattern, returning the first sensor's binning area count; unlike
        /// GetHardwareInfo it does not raise 0 to 1.
        /// </summary>
        public int GetConfiguredBinningAreas()
        {
            lock (Tec5LockObject)
            {
                //handle the init
                bool wasInit = IsInitialized;
                //if `IsInit()==false`, the composite failed to initialized at least once yet
                if (!wasInit)
                {
                    PreSubcomponentsInit();
                    _channelId = 0;
                    _deviceIndex = DeviceIndex;
                    LibToUse.ErrorMessages(0);
                    OpenElectronic();
                }
                try
                {
                    CSDACQ32MP.HWSETTINGS_X hwConfig = new CSDACQ32MP.HWSETTINGS_X();
                    hwConfig.lSize = Marshal.SizeOf(hwConfig);
                    if (0 <= LibToUse.HWConfig_ParaGetHWConfigurationEx2(0, ref hwConfig, _deviceIndex))
                    {
                        return hwConfig.scSensor[0].sSensorBinAreas;
                    }
                    CSDACQ32MP.LLErrorCode llErrorCode = new CSDACQ32MP.LLErrorCode();
                    LibToUse.GetErrorCode(ref llErrorCode);
                    throw new DataServiceException(UniqueID, string.Format("Error {0}: {1}", llErrorCode.str_func_name.TrimEnd('\0'), llErrorCode.l_errorcode), Name, null);
                }
                catch (Exception e)
                {
                    throw new DataServiceException(UniqueID, e.Message, Name, null);
                }
                finally
                {
                    if (!wasInit)
                    {
                        FreeResources();
                    }
                }
            }
        }

        /// <summary>
        /// Changes only the binning area count in the sensor parameters.
        /// </summary>
        public void SetConfiguredBinningAreas(long nBinningAreas)
        {
            lock (Tec5LockObject)
            {
                //handle the init
                bool wasInit = IsInitialized;
                //if `IsInit()==false`, the composite failed to initialized at least once yet
                if (!wasInit)
                {
                    PreSubcomponentsInit();
                    _channelId = 0;
                    _deviceIndex = DeviceIndex;
                    LibToUse.ErrorMessages(0);
                    OpenElectronic();
                }
                try
                {
                    WriteEeprom(null, -1, -1, nBinningAreas);
                }
                finally
                {
                    if (!wasInit)
                    {
                        FreeResources();
                    }
                }
            }
        }

        /// <summary>
        /// Sets the sensor work mode from the trigger options, then re-allocates and configures the
        /// raw-data channel. Triggered work modes: Raising and Falling map the same way, burst
        /// gives 13 with cleaning or 5 without, and non-burst gives 51. Any gives 12 or 4 in burst
        /// and 50 otherwise. For example, triggered, Any, burst without cleaning gives 4.
        /// </summary>
        public void InitSensorMode(bool useTrigger, TriggerEdge mode, bool useTriggerWithCleaning, bool useBurstMode, long nTriggerTimeoutMs)
        {
            lock (Tec5LockObject)
            {
                // Resets the burst counters and the average cache; with _lastAverage at 0, the
                // next SetMeasPara resends any non-zero count.
                _burstCount = 0;
                _maxBurstCount = 0;
                _isBurstMode = false;
                _lastAverage = 0;
                // Untriggered mode: 3 for device types 13 and 14, 1 for all others; a trigger edge
                // outside the three cases also keeps this value.
                int sensorWorkMode = _deviceType == 13 /*Processing only*/ || _deviceType == 14 /*Reserved*/ ? 3 : 1;
                if (useTrigger)
                {
                    switch (mode)
                    {
                        case TriggerEdge.Raising:
                        {
                            if (useBurstMode)
                            {
                                sensorWorkMode = useTriggerWithCleaning ? 13 : 5;
                            }
                            else
                            {
                                sensorWorkMode = 51;
                            }
                            break;
                        }
                        case TriggerEdge.Falling:
                        {
                            if (useBurstMode)
                            {
                                sensorWorkMode = useTriggerWithCleaning ? 13 : 5;
                            }
                            else
                            {
                                sensorWorkMode = 51;
                            }
                            break;
                        }
                        case TriggerEdge.Any:
                        {
                            if (useBurstMode)
                            {
                                sensorWorkMode = useTriggerWithCleaning ? 12 : 4;
                            }
                            else
                            {
                                sensorWorkMode = 50;
                            }
                            break;
                        }
                    }
                }

                Stopwatch sw = new Stopwatch();
                sw.Start();
                // The first argument is 4 for triggered operation and 0 otherwise.
                int result = LibToUse.ParaSetSensorWorkMode(useTrigger ? 4 : 0, sensorWorkMode, _deviceIndex);
                if (0 != result)
                {
                    CSDACQ32MP.LLErrorCode llErrorCode = new CSDACQ32MP.LLErrorCode();
                    result = LibToUse.GetErrorCode(ref llErrorCode);
                    // Both 505 and 310 give a message that shows the rejected mode in hexadecimal,
                    // e.g. mode 51 appears as 33h.
                    if (llErrorCode.l_errorcode == 505) // Parameter not valid in this mode
                    {
                        throw new NotInitializedException(UniqueID, string.Format("Not supported sensor work mode {0:X}h (error: {1})", sensorWorkMode, llErrorCode.l_errorcode), Name);
                    }
                    else if (llErrorCode.l_errorcode == 310) // illegal value
                    {
                        throw new NotInitializedException(UniqueID, string.Format("Not supported sensor work mode {0:X}h (error: {1})", sensorWorkMode, llErrorCode.l_errorcode), Name);
                    }
                    throw new NotInitializedException(UniqueID, string.Format("Error {0}: {1}", llErrorCode.str_func_name.TrimEnd('\0'), llErrorCode.l_errorcode), Name);
                }
                // A burst request without a trigger is ignored, so SetMeasPara and GetResult use
                // the averaging path.
                _isBurstMode = useBurstMode  && useTrigger;
                // Frees an existing channel first, because InitSensorMode can run again on an
                // initialized device and would otherwise hold two handles.
                if (_channelId != 0)
                {
                    result = LibToUse.FreeRawData(ref _channelId);
                }
                result = LibToUse.AllocRawData(ref _channelId);
                if (0 != result)
                {
                    CSDACQ32MP.LLErrorCode llErrorCode = new CSDACQ32MP.LLErrorCode();
                    result = LibToUse.GetErrorCode(ref llErrorCode);
                    throw new NotInitializedException(UniqueID, string.Format("Error {0}: {1}", llErrorCode.str_func_name.TrimEnd('\0'), llErrorCode.l_errorcode), Name);
                }
                // Maps the channel onto physical channel 1 of the current device index.
                result = LibToUse.ParaSetMapping(ref _channelId, _physicalChannel, _deviceIndex);
                if (0 != result)
                {
                    CSDACQ32MP.LLErrorCode llErrorCode = new CSDACQ32MP.LLErrorCode();
                    result = LibToUse.GetErrorCode(ref llErrorCode);
                    throw new NotInitializedException(UniqueID, string.Format("Error {0}: {1}", llErrorCode.str_func_name.TrimEnd('\0'), llErrorCode.l_errorcode), Name);
                }
                result = LibToUse.ParaSetDarkCurrentCorrectionMode(ref _channelId, 0);
                if (0 != result)
                {
                    CSDACQ32MP.LLErrorCode llErrorCode = new CSDACQ32MP.LLErrorCode();
                    result = LibToUse.GetErrorCode(ref llErrorCode);
                    throw new NotInitializedException(UniqueID, string.Format("Error {0}: {1}", llErrorCode.str_func_name.TrimEnd('\0'), llErrorCode.l_errorcode), Name);
                }
                // Error 506 from the input source call is tolerated; any other error stops
                // initialization.
                result = LibToUse.ParaSetInputSource(1, _deviceIndex);
                if (0 != result)
                {
                    CSDACQ32MP.LLErrorCode llErrorCode = new CSDACQ32MP.LLErrorCode();
                    result = LibToUse.GetErrorCode(ref llErrorCode);
                    if (llErrorCode.l_errorcode != 506) // Parameter out of range
                    {
                        throw new NotInitializedException(UniqueID, string.Format("Error {0}: {1}", llErrorCode.str_func_name.TrimEnd('\0'), llErrorCode.l_errorcode), Name);
                    } // else suppress the error
                }
                int shutterTriggerEnabled = 0;
                // Tries shutter mode 2 first and falls back to mode 0 only when the device rejects
                // it; an error is raised only when both fail.
                result = LibToUse.ParaSetShutterControlMode(2, shutterTriggerEnabled); // fast shutter with open/close for the time of integration
                if (0 != result)
                {
                    result = LibToUse.ParaSetShutterControlMode(0, shutterTriggerEnabled); // CLOSED _ GOT_ERROR_MSG : shutter operates like defined by timings of sensor control signals (PRE_FLASH, POST_FLASH, DARK_SIGN, SHUTTER)
                    if (0 != result)
                    {
                        CSDACQ32MP.LLErrorCode llErrorCode = new CSDACQ32MP.LLErrorCode();
                        result = LibToUse.GetErrorCode(ref llErrorCode);
                        throw new NotInitializedException(UniqueID, string.Format("Error {0}: {1}", llErrorCode.str_func_name.TrimEnd('\0'), llErrorCode.l_errorcode), Name);
                    }
                }
                // A timeout of -1 leaves the device's external-trigger timeout unchanged;
                // otherwise it is sent and remembered for the timeout message in
                // ExecuteMeasurement.
                if (0 == result && nTriggerTimeoutMs != -1)
                {
                    long zeeTriggerTimeoutMs = nTriggerTimeoutMs;
                    if (_deviceIndex == 3 /*usb3*/ )
                    {
                        nTriggerTimeoutMs = nTriggerTimeoutMs / 2;
                    }
                    result = LibToUse.ParaSetExtTriggTimeout(ref zeeTriggerTimeoutMs, _deviceIndex);
                    if (0 != result)
                    {
                        CSDACQ32MP.LLErrorCode llErrorCode = new CSDACQ32MP.LLErrorCode();
                        result = LibToUse.GetErrorCode(ref llErrorCode);
                        throw new NotInitializedException(UniqueID, string.Format("Error {0}: {1}", llErrorCode.str_func_name.TrimEnd('\0'), llErrorCode.l_errorcode), Name);
                    }
                    _lastTriggerTimeoutMs = nTriggerTimeoutMs;
                }
            }
        }

        /// <summary>
        /// Hook for OpenElectronic's fallbacks; an override should open the device with the given
        /// type, index and address and return true on success.
        /// </summary>
        protected virtual bool TryOpenAlternativeDeviceType(int deviceIndex, uint address, int deviceType)
        {
            return false;
        }

        /// <summary>
        /// Close device properly.
        /// </summary>
        public override void PreSubcomponentsDeInit()
        {
            // FreeResources runs even when de-initialization throws, so the channel handle and the
            // device connection are still released.
            lock (Tec5LockObject)
            {
                try
                {
                    LibToUse.DeInitializeOperationElectronics(_deviceIndex);
                }
                finally
                {
                    FreeResources();
                }
            }
        }

        /// <summary>
        /// Fills hwInfo from the hardware configuration, sensor parameters and device limits. The
        /// chain of res values means a failing read stops the later ones, and a non-zero res at the
        /// end becomes a DataServiceException.
        /// </summary>
        public void GetHardwareInfo(HwInfo hwInfo)
        {
            lock (Tec5LockObject)
            {
                int res = 0;
                try
                {
                    CSDACQ32MP.HWSETTINGS_X hwSettings = new CSDACQ32MP.HWSETTINGS_X();
                    hwSettings.lSize = Marshal.SizeOf(typeof(CSDACQ32MP.HWSETTINGS_X));
                    res = LibToUse.HWConfig_ParaGetHWConfigurationEx2(0, ref hwSettings, _deviceIndex);
                    // A negative return skips everything, and the check at the end then turns it
                    // into an error.
                    if(res >= 0)
                    {
                        hwInfo.Pixels = hwSettings.scSensor[0].sSensorLength;
                        // Binning and physical rows are raised to at least 1; a reported 0 becomes
                        // 1.
                        hwInfo.BinningRows = System.Math.Max(hwSettings.scSensor[0].sSensorBinAreas, (short)1);
                        hwInfo.PhysRows = System.Math.Max(hwSettings.scSensor[0].sSensorPhysRows, (short)1);
                        CSDACQ32MP.SENSORPARAMS_X sensorParams = new CSDACQ32MP.SENSORPARAMS_X();
                        sensorParams.lSize = Marshal.SizeOf(typeof(CSDACQ32MP.SENSORPARAMS_X));
                        // Calibration coefficients, then integration limits, then intensity limits
                        // are read only while each previous call returned 0.
                        res = LibToUse.HWConfig_GetSensorParamsEx2(0, ref sensorParams, 1, _deviceIndex);
                        if (res == 0)
                        {
                            hwInfo.CalibCoeff[0] = sensorParams.scoCoeffs.dC0;
                            hwInfo.CalibCoeff[1] = sensorParams.scoCoeffs.dC1;
                            hwInfo.CalibCoeff[2] = sensorParams.scoCoeffs.dC2;
                            hwInfo.CalibCoeff[3] = sensorParams.scoCoeffs.dC3;
                            hwInfo.CalibCoeff[4] = sensorParams.scoCoeffs.dC4;

                            res = LibToUse.ParaGetIntegrationTimeLimits(ref hwInfo.IntegMin, ref hwInfo.IntegMax, _deviceIndex);
                            if (res == 0)
                            {
                                res = LibToUse.ParaGetIntensityLimits(ref hwInfo.IntensityMin, ref hwInfo.IntensityMax, _deviceIndex);
                            }
                        }
                        // The average and burst limits start at 1 and their return values are not
                        // checked, so a failed read reports a limit of 1.
                        hwInfo.AverageMin = 1;
                        long avMax = 1;
                        LibToUse.ParaGetAverageNumberLimit(ref avMax, _deviceIndex);
                        hwInfo.AverageMax = (uint)avMax;
                        avMax = 1;
                        LibToUse.ParaGetBurstNumberLimit(ref avMax, _deviceIndex);
                        hwInfo.BurstMax = (uint)avMax;

                    }
                }
                catch (Exception e)
                {
                    throw new DataServiceException(UniqueID, e.Message, Name, null);
                }
                if (0 != res)
                {
                    CSDACQ32MP.LLErrorCode llErrorCode = new CSDACQ32MP.LLErrorCode();
                    res = LibToUse.GetErrorCode(ref llErrorCode);
                    throw new DataServiceException(UniqueID, string.Format("Error {0}: {1}", llErrorCode.str_func_name.TrimEnd('\0'), llErrorCode.l_errorcode), Name, null);
                }
            }
        }

        /// <summary>
        /// Records flashNumb for later scaling, then switches the hardware flash output only when
        /// the wanted state differs from the current one. For example, doFlash true with flash
        /// already active sends nothing.
        /// </summary>
        public void PrepareFlash(bool doFlash, bool polarity, uint flashNumb, bool endOfScan)
        {
            lock (Tec5LockObject)
            {
                int res = 0;
                try
                {
                    long flashState = 0;
                    // Stored before any device call, so the scaling applies even if the calls
                    // below fail.
                    _flashNumb = flashNumb;
                    res = LibToUse.ParaGetHardwareFlashMode(ref flashState, _deviceIndex);
                    bool isFlashActive = flashState != 0;
                    // The exclusive-or is true only when the wanted state and the device state
                    // differ.
                    if(doFlash ^ isFlashActive)
                    {
                        if (doFlash)
                        {
                            // Polarity is written only when the flash is being switched on.
                            LibToUse.ParaSetFlashPolarity(polarity ? 1 : 0, _deviceIndex);
                        }
                        LibToUse.ParaSetHardwareFlashMode2(doFlash ? 1 : 0, endOfScan ? 1 : 0, _deviceIndex);
                    }
                }
                catch (Exception e)
                {
                    throw new DataServiceException(UniqueID, e.Message, Name, null);
                }
                // Only the result of reading the flash mode is checked; the return values of the
                // two set calls are not kept.
                if (0 != res)
                {
                    CSDACQ32MP.LLErrorCode llErrorCode = new CSDACQ32MP.LLErrorCode();
                    res = LibToUse.GetErrorCode(ref llErrorCode);
                    throw new DataServiceException(UniqueID, string.Format("Error {0}: {1}", llErrorCode.str_func_name.TrimEnd('\0'), llErrorCode.l_errorcode), Name, null);
                }
            }
        }

        /// <summary>
        /// Starts an acquisition and resets the burst read index, so the following GetResult calls
        /// read burst spectra from index 1.
        /// </summary>
        public void ExecuteMeasurement()
        {
            lock (Tec5LockObject)
            {
                _burstCount = 0;
                int result = 0;
                try
                {
                    result = LibToUse.GetSpectra(_deviceIndex);
                }
                catch (Exception e)
                {
                    throw new DataServiceException(UniqueID, e.Message, Name, null);
                }
                if (0 != result)
                {
                    CSDACQ32MP.LLErrorCode llErrorCode = new CSDACQ32MP.LLErrorCode();
                    result = LibToUse.GetErrorCode(ref llErrorCode);
                    // Errors of level 51 are ignored; every other level raises an exception.
                    if (llErrorCode.l_errorlevel != 51)
                    {
                        // Code 113 gets a message with the last remembered trigger timeout, e.g.
                        // "within 60000 ms" after PostSubcomponentsInit.
                        if (llErrorCode.l_errorcode == 113) // External trigger timeout
                        {
                            throw new DataServiceException(UniqueID, string.Format("Could not detect trigger signal within {0} ms after start of measurement", _lastTriggerTimeoutMs), Name, null);
                        }
                        throw new DataServiceException(UniqueID, string.Format("Error {0}: {1}", llErrorCode.str_func_name.TrimEnd('\0'), llErrorCode.l_errorcode), Name, null);
                    }
                    // else suppress the error message, ADC buffer overflow
                }
            }
        }

        /// <summary>
        /// Copies the stored raw data into spec and stamps it with the host clock. With more than
        /// one flash, each value is multiplied by the flash count, e.g. 4 flashes turn a value of
        /// 100 into 400.
        /// </summary>
        public bool GetResult(double[,] spec, out DateTime dateTime, bool useLocalTime)
        {
            lock (Tec5LockObject)
            {
                dateTime = DateTime.MinValue;
                int result = 0;
                try
                {
                    // The channel must have been allocated by InitSensorMode, and a measurement
                    // started by ExecuteMeasurement.
                    result = LibToUse.GetStoredRawData(ref _channelId, spec);
                    if (result == 0)
                    {
                        dateTime = useLocalTime ? CalrefenDateTime.Now : CalrefenDateTime.UtcNow;
                        if (_flashNumb > 1)
                        {
                            double flashNumb = _flashNumb;
                            for (int i = 0; i < spec.GetLength(0); i++)
                            {
                                for (int j = 0; j < spec.GetLength(1); j++)
                                {
                                    spec[i, j] *= flashNumb;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    throw new DataServiceException(UniqueID, e.Message, Name, null);
                }
                if (0 != result)
                {
                    CSDACQ32MP.LLErrorCode llErrorCode = new CSDACQ32MP.LLErrorCode();
                    result = LibToUse.GetErrorCode(ref llErrorCode);
                    throw new DataServiceException(UniqueID, string.Format("Error {0}: {1}", llErrorCode.str_func_name.TrimEnd('\0'), llErrorCode.l_errorcode), Name, null);
                }
                return true;
            }
        }

        /// <summary>
        /// One-dimensional read. In burst mode it returns one burst spectrum per call and returns
        /// false once _maxBurstCount spectra have been read; otherwise it works like the
        /// two-dimensional overload.
        /// </summary>
        public bool GetResult(double[] spec, out DateTime dateTime, bool useLocalTime)
        {
            lock (Tec5LockObject)
            {
                dateTime = DateTime.MinValue;
                int result = 0;
                try
                {
                    if (_isBurstMode)
                    {
                        // With _maxBurstCount 3, calls read bursts 1, 2 and 3, and the fourth
                        // returns false without a device call.
                        if (_burstCount >= _maxBurstCount)
                        {
                            return false;
                        }
                        // Incremented before the read, so burst indices start at 1.
                        ++_burstCount;
                        result = LibToUse.GetStoredRawDataBurst(ref _channelId, _burstCount, spec);
                        if (result == 0)
                        {
                            // The host clock is used only when the device timestamp below cannot
                            // be read.
                            dateTime = useLocalTime ? CalrefenDateTime.Now : CalrefenDateTime.UtcNow;
                            CSDACQ32MP.TIMEDATE_EXT timedate = new CSDACQ32MP.TIMEDATE_EXT();
                            int physChannel = 0;
                            UInt64 channelIndex = 0;
                            int timeStampResult = LibToUse.GetStoredTimeStamp(ref _channelId, _burstCount, ref physChannel, ref timedate, ref channelIndex);
                            if (timeStampResult == 0)
                            {
                                // The device timestamp is taken as UTC and converted to local time
                                // only when useLocalTime is set.
                                dateTime = new DateTime((int)timedate.year, (int)timedate.month, (int)timedate.day, (int)timedate.hour, (int)timedate.min, (int)timedate.sec, (int)timedate.msec, DateTimeKind.Utc);
                                if (useLocalTime)
                                {
                                    dateTime = dateTime.ToLocalTime();
                                }
                            }
                        }
                    }
                    else
                    {
                        // Non-burst spectra are scaled by the flash count in the same way as in
                        // the two-dimensional overload; burst spectra are not scaled.
                        result = LibToUse.GetStoredRawData(ref _channelId, spec);
                        if (result == 0)
                        {
                            dateTime = useLocalTime ? CalrefenDateTime.Now : CalrefenDateTime.UtcNow;
                            if (_flashNumb > 1)
                            {
                                double flashNumb = _flashNumb;
                                for (int i = 0; i < spec.GetLength(0); i++)
                                {
                                    spec[i] *= flashNumb;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    throw new DataServiceException(UniqueID, e.Message, Name, null);
                }
                if (0 != result)
                {
                    CSDACQ32MP.LLErrorCode llErrorCode = new CSDACQ32MP.LLErrorCode();
                    result = LibToUse.GetErrorCode(ref llErrorCode);
                    throw new DataServiceException(UniqueID, string.Format("Error {0}: {1}", llErrorCode.str_func_name.TrimEnd('\0'), llErrorCode.l_errorcode), Name, null);
                }
                return true;
            }
        }

        /// <summary>
        /// Fills wave with the pixel numbers stored for the current channel.
        /// </summary>
        public void GetPixels(double[] wave)
        {
            lock (Tec5LockObject)
            {
                int result = 0;
                try
                {
                    result = LibToUse.GetStoredPixelnumber(ref _channelId, wave);
                }
                catch (Exception e)
                {
                    throw new DataServiceException(UniqueID, e.Message, Name, null);
                }
                if (0 != result)
                {
                    CSDACQ32MP.LLErrorCode llErrorCode = new CSDACQ32MP.LLErrorCode();
                    result = LibToUse.GetErrorCode(ref llErrorCode);
                    throw new DataServiceException(UniqueID, string.Format("Error {0}: {1}", llErrorCode.str_func_name.TrimEnd('\0'), llErrorCode.l_errorcode), Name, null);
                }
            }
        }

        /// <summary>
        /// Sends the average or burst count multiplied by the flash count, and the integration time
        /// divided by it. For example, 2 flashes with 10 averages at 100 ms send 20 and 50 ms. Each
        /// value is sent only when it differs from the cached one.
        /// </summary>
        public void SetMeasPara(double fIntegTimeMs, long nAverageOrBurst)
        {
            lock (Tec5LockObject)
            {
                int result = 0;
                try
                {
                    // Scaled before the comparison, so the cache holds the value the device
                    // actually received.
                    nAverageOrBurst *= _flashNumb;
                    // Skips the device call when the scaled count did not change; the cache is
                    // updated only when the call succeeded.
                    if (_lastAverage != nAverageOrBurst)
                    {
                        if (_isBurstMode)
                        {
                            result = LibToUse.ParaSetBurstNumber(ref nAverageOrBurst, _deviceIndex);
                        }
                        else
                        {
                            result = LibToUse.ParaSetAverageNumber(ref nAverageOrBurst, _deviceIndex);
                        }

                        if (0 == result)
                        {
                            _lastAverage = nAverageOrBurst;
                        }
                    }
                    // Set from the scaled count even when the device call was skipped, so it
                    // always matches the current setting.
                    _maxBurstCount = _isBurstMode ? nAverageOrBurst : 0;

                    fIntegTimeMs /= _flashNumb;
                    // The time is sent only after the count step succeeded, and only when it
                    // differs from the cache by more than 0.001 ms.
                    if (0 == result && System.Math.Abs(_lastIntegTimeMs - fIntegTimeMs) > 0.001)
                    {
                        result = LibToUse.ParaSetIntegrationTime(ref fIntegTimeMs, _deviceIndex);
                        if (0 == result)
                        {
                            _lastIntegTimeMs = fIntegTimeMs;
                        }
                    }
                }
                catch (Exception e)
                {
                    throw new DataServiceException(UniqueID, e.Message, Name, null);
                }
                if (0 != result)
                {
                    CSDACQ32MP.LLErrorCode llErrorCode = new CSDACQ32MP.LLErrorCode();
                    result = LibToUse.GetErrorCode(ref llErrorCode);
                    throw new DataServiceException(UniqueID, string.Format("Error {0}: {1}", llErrorCode.str_func_name.TrimEnd('\0'), llErrorCode.l_errorcode), Name, null);
                }
            }
        }

        /// <summary>
        /// Reads the sensor parameters, replaces the fields whose argument is 0 or more, and writes
        /// them back. Coefficients are replaced only when exactly five are given. The casts to
        /// short are unchecked, so 40000 is written as -25536.
        /// </summary>
        public void WriteEeprom(double[] coeffs, long nSensorLength, long nPhysicalRows, long nBinningAreas)
        {
            lock (Tec5LockObject)
            {
                try
                {
                    CSDACQ32MP.SENSORPARAMS_X sensorParameters = new CSDACQ32MP.SENSORPARAMS_X();
                    sensorParameters.lSize = Marshal.SizeOf(typeof(CSDACQ32MP.SENSORPARAMS_X));
                    // A negative read result skips the write and falls through to the error below.
                    if (0 <= LibToUse.HWConfig_GetSensorParamsEx2(0, ref sensorParameters, 1, _deviceIndex))
                    {
                        if (nSensorLength >= 0)
                        {
                            sensorParameters.scfConfig.sSensorLength = (short)nSensorLength;
                        }
                        if (nPhysicalRows >= 0)
                        {
                            sensorParameters.scfConfig.sSensorPhysRows = (short)nPhysicalRows;
                        }
                        if (nBinningAreas >= 0)
                        {
                            sensorParameters.scfConfig.sSensorBinAreas = (short)nBinningAreas;
                        }
                        if ((coeffs?.Length ?? 0) == 5)
                        {
                            sensorParameters.scoCoeffs.dC0 = coeffs[0];
                            sensorParameters.scoCoeffs.dC1 = coeffs[1];
                            sensorParameters.scoCoeffs.dC2 = coeffs[2];
                            sensorParameters.scoCoeffs.dC3 = coeffs[3];
                            sensorParameters.scoCoeffs.dC4 = coeffs[4];
                        }
                        if (0 == LibToUse.HWConfig_ChangeSensorParamsEx2(0, ref sensorParameters, 1, _deviceIndex))
                        { // successful
                            // Returning here is the only way out without an exception; a failed
                            // write or read reaches the GetErrorCode call after the try.
                            return; // exit
                        }
                    }
                }
                catch (Exception e)
                {
                    throw new DataServiceException(UniqueID, e.Message, Name, null);
                }
                CSDACQ32MP.LLErrorCode llErrorCode = new CSDACQ32MP.LLErrorCode();
                LibToUse.GetErrorCode(ref llErrorCode);
                throw new DataServiceException(UniqueID, string.Format("Error {0}: {1}", llErrorCode.str_func_name.TrimEnd('\0'), llErrorCode.l_errorcode), Name, null);
            }
        }

        /// <summary>
        /// Reads eight digital inputs and sets setBits[i] from bit i, e.g. state 5 gives true,
        /// false, true for the first three entries. It runs without Tec5LockObject.
        /// </summary>
        public bool ReadDigitalIn(bool[] setBits)
        {
            int inputState = 0;
            int inputMask = 255; // 8 bits
            bool success = LibToUse.IOGetDigInputs(ref inputState, inputMask, _deviceIndex) == 0;
            if (success)
            {
                short bit = 1;
                for (short index = 0; index < setBits.Length; index++)
                {
                    setBits[index] = (inputState & bit) != 0;
                    bit <<= 1;
                }
            }
            return success;
        }

        /// <summary>
        /// Builds a mask and a state from the two arrays; only entries whose maskToSet value is
        /// true go into the mask. For example, setBits true,false with both masked gives mask 3 and
        /// state 1. maskToSet needs at least as many entries as setBits.
        /// </summary>
        public bool WriteDigitalOut(bool[] setBits, bool[] maskToSet)
        {
            int outputState = 0;
            int outputMask = 0;
            int bit = 0x1;
            for (short index = 0; index < setBits.Length; index++)
            {
                if (maskToSet[index])
                {
                    outputMask |= bit;
                    if (setBits[index])
                    {
                        outputState |= bit;
                    }
                    else
                    {
                        // Clears the bit for a false entry while its mask bit stays set, so the
                        // device drives that output low.
                        outputState &= Convert.ToInt16(~bit);
                    }
                }
                bit <<= 1;
            }
            return LibToUse.IOSetDigOutputs(outputState, outputMask, _deviceIndex) == 0;
        }

        /// <summary>
        /// Sets output 1 directly and returns true when the library reports 0; the next two methods
        /// do the same for outputs 2 and 3.
        /// </summary>
        public bool WriteDigitalOut1(bool setBit)
        {
            return LibToUse.IOSetDigOutput1(setBit ? 1 : 0, _deviceIndex) == 0;
        }

        public bool WriteDigitalOut2(bool setBit)
        {
            return LibToUse.IOSetDigOutput2(setBit ? 1 : 0, _deviceIndex) == 0;
        }

        public bool WriteDigitalOut3(bool setBit)
        {
            return LibToUse.IOSetDigOutput3(setBit ? 1 : 0, _deviceIndex) == 0;
        }

        /// <summary>
        /// Initializes the library only once per flag the caller passes by reference, guarded by
        /// the static lock shared by all frames. It then binds the library and device type to this
        /// instance, so it has to run before any other method that uses LibToUse.
        /// </summary>
        protected void InitLibraryForType(CSDACQ32MP lib, int deviceType, ref bool libraryLoaded)
        {
            // The upgradeable read lock lets only one thread at a time check the flag and then
            // upgrade to the write lock, so two frames cannot initialize the same library at once.
            _lock.EnterUpgradeableReadLock();
            try
            {
                if (!libraryLoaded)
                {
                    try
                    {
                        _lock.EnterWriteLock();
                        lib.InitLibrary(0, deviceType, 0);
                        libraryLoaded = true;
                    }
                    finally
                    {
                        _lock.ExitWriteLock();
                    }
                }
            }
            finally
            {
                _lock.ExitUpgradeableReadLock();
            }

            // Assigned outside the lock, because these fields belong to this instance only.
            LibToUse = lib;
            _deviceType = deviceType;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Frees the raw-data channel, if any, and closes the electronics at the current
        /// _deviceIndex; a close error is fetched but not raised, so cleanup never throws for it.
        /// </summary>
        protected void FreeResources()
        {
            if (_channelId != 0)
            {
                LibToUse.FreeRawData(ref _channelId);
                // Reset to 0 so a second call, or a later InitSensorMode, does not free the same
                // handle again.
                _channelId = 0;
            }

            if (0 != LibToUse.CloseOperationElectronics(_deviceIndex))
            {
                CSDACQ32MP.LLErrorCode llErrorCode = new CSDACQ32MP.LLErrorCode();
                LibToUse.GetErrorCode(ref llErrorCode);
            }
        }

        /// <summary>
        /// Static, so the library initialization in InitLibraryForType is serialized across every
        /// instance of every derived class.
        /// </summary>
        private static readonly System.Threading.ReaderWriterLockSlim _lock = new System.Threading.ReaderWriterLockSlim();

        /// <summary>
        /// Two enabled callalia frames with the same device index are rejected as duplicates.
        /// </summary>
        protected override void AdvertiseAndCheckInternal(IComposable composable)
        {
            // The base check runs first; composables that are not frames of this kind are then
            // skipped.
            base.AdvertiseAndCheckInternal(composable);

            Tec5SpectrometerFrameBase parent = composable as Tec5SpectrometerFrameBase;

            if (parent == null)
            {
                return;
            }
            // Compares the configured DeviceIndex values, not the working indices, and only when
            // both frames' parent devices are enabled.
            if (this.DeviceIndex == parent.DeviceIndex && IsParentDeviceEnabled() && composable.IsParentDeviceEnabled())
            {
                throw new DuplicateObjectException(UniqueID, composable.UniqueID, "Same device index", Name, composable.Name);
            }
        }

        #endregion
    }
}
