/*
 * Drives a spectrometer through the native acquisition library held in LibToUse and presents it as
 * a spectral frame. A subclass first calls InitLibraryForType, which initializes the library under
 * a static lock and records the device type. PostSubcomponentsInit then opens the electronics,
 * initializes them, allocates a raw-data channel into _channelId, and configures mapping,
 * dark-current mode, shutter, flash output and sensor work mode, undoing its work if any step
 * fails. During acquisition, callers set parameters with SetMeasPara, trigger with
 * ExecuteMeasurement, and read back with GetResult and GetPixels through that channel. Each native
 * call signals failure with a nonzero status (negative for the configuration reads), after which
 * GetErrorCode supplies the function name and code for the exception text.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;


namespace CALREFEN.Driver.Callalia
{
    /// <summary>
    /// Binning, cooling and hardware triggering are fixed here: the getters report defaults, and
    /// the setters throw NotSupportedException.
    /// </summary>
    public abstract class LegacyTec5SpectrometerFrameBase : SpectralFrameBase, ITec5Frame
    {
        #region Fields

        /// <summary>
        /// Static, so it is shared by every instance and subclass. It serializes the one-time
        /// library initialization in InitLibraryForType across all frames.
        /// </summary>
        private static readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();
        /// <summary>
        /// Set by InitLibraryForType and passed to OpenOperationElectronicsDeviceEx. Types 13 and
        /// 14 also select sensor work mode 3 in PostSubcomponentsInit.
        /// </summary>
        protected int _deviceType;
        /// <summary>
        /// Handle returned by AllocRawData, where 0 means nothing is allocated. FreeResources frees
        /// it only when it is nonzero, then resets it to 0, so calling FreeResources twice is
        /// harmless.
        /// </summary>
        private int _channelId;
        /// <summary>
        /// Physical channel number handed to ParaSetMapping when the raw-data channel is created.
        /// </summary>
        private const int _physicalChannel = 1;
        /// <summary>
        /// Last scaled average count accepted by the library. SetMeasPara skips the native call
        /// when the new value equals it. It is reset to 0 on init.
        /// </summary>
        private long _lastAverage;
        /// <summary>
        /// Last per-flash integration time accepted by the library. SetMeasPara resends only when
        /// the new value differs by more than 0.001 ms.
        /// </summary>
        private double _lastIntegTimeMs;
        /// <summary>
        /// Flash count stored by PrepareFlash. SetMeasPara multiplies averages by it and divides
        /// integration time by it. GetResult multiplies the returned spectra by it when it is above
        /// 1.
        /// </summary>
        private uint _flashNumb;

        #endregion


        #region Properties

        /// <summary>
        /// Assigned only by InitLibraryForType. Nearly every method dereferences it, so that call
        /// must happen before any other use.
        /// </summary>
        protected LegacyCSDACQ32MP LibToUse { get; set; }

        /// <summary>
        /// Address handed to OpenOperationElectronicsDeviceEx together with DeviceIndex.
        /// </summary>
        protected uint Address { get; set; }

        /// <summary>
        /// Passed as the device index to almost every native call. AdvertiseAndCheckInternal also
        /// compares it to reject two enabled frames on the same index.
        /// </summary>
        [PropertyAttribute("DeviceIndex", "Device index", "Hardware Reference", "Index of the device", 1, 0, 15, SortOrder = 10)]
        public int DeviceIndex { get; set; }

        /// <summary>
        /// Passed to PrepareFlash during init as the flash on/off flag.
        /// RefreshConfigurationProperties shows the polarity and end-of-scan settings only while
        /// this is true.
        /// </summary>
        [PropertyAttribute("OutputTriggerEnabled", "OutputTriggerEnabled", "Output trigger",
            "OutputTriggerEnabled_Description", false, IsVisible = false, SortOrder = 30, MayAffectOtherProperties = true)]
        public bool OutputTriggerEnabled { get; set; }

        [PropertyAttribute("OutputTriggerPolarity", "OutputTriggerPolarity", "Output trigger",
            "OutputTriggerPolarity_Description", true, IsVisible = false, SortOrder = 31)]
        public bool OutputTriggerPolarity { get; set; }

        [PropertyAttribute("OutputTriggerSos", "OutputTriggerSos", "Output trigger",
            "OutputTriggerSos_Description", false, IsVisible = false, SortOrder = 32)]
        public bool OutputTriggerSos { get; set; }

        #endregion


        #region Implementation of ISpectrometerFrame

        public BinningModes Binning
        {
            get => BinningModes.B_Default;
            set => throw new NotSupportedException("Binning");
        }

        public bool? CoolingEnabled
        {
            get => false;
            set => throw new NotSupportedException("CoolingEnabled");
        }

        public bool SupportsHardwareTrigger() => false;

        #endregion


        #region Overrides of ComposableBase

        /// <summary>
        /// Empty here. Subclasses override it to load the library and set Address before
        /// PostSubcomponentsInit opens the device.
        /// </summary>
        public override void PreSubcomponentsInit()
        {
        }

        /// <summary>
        /// Runs the full open-and-configure sequence. Any failing native step throws, and true is
        /// returned only on complete success. On failure after the open, the electronics are
        /// deinitialized and FreeResources releases the channel and closes the device.
        /// </summary>
        public override bool PostSubcomponentsInit()
        {
            // Cleared so a failure before AllocRawData does not make FreeResources free a stale
            // handle.
            _channelId = 0;
            LibToUse.ErrorMessages(0);

            LibToUse.WarningMessagesEx(4, 0, DeviceIndex);

            // Resetting both caches forces SetMeasPara to send its first nonzero values after each
            // init. A flash count of 1 means no scaling.
            _lastAverage = 0;
            _lastIntegTimeMs = 0;
            _flashNumb = 1;
            // Set to false on every failure path so both finally blocks know to clean up.
            bool result = true;
            // Called before the outer try, so if opening throws, FreeResources does not run for
            // this attempt.
            int retVal = OpenElectronic();
            try
            {
                // A failure here throws NotInitializedException directly, because it is outside
                // the inner try that rewraps exceptions.
                retVal = LibToUse.InitializeOperationElectronics(0, DeviceIndex);
                if (0 != retVal)
                {
                    var error = new LegacyCSDACQ32MP.LLErrorCode();
                    retVal = LibToUse.GetErrorCode(ref error);
                    result = false;
                    throw new NotInitializedException(UniqueID, "Error initializing electronic: " + error.l_errorcode, Name);
                }

                // Any exception from the steps below, including the NotInitializedExceptions they
                // throw themselves, reaches the caller as DataServiceException with the same
                // message.
                try
                {
                    // Fills _channelId with the new raw-data handle that GetResult, GetPixels and
                    // FreeResources use.
                    retVal = LibToUse.AllocRawData(ref _channelId);
                    if (0 != retVal)
                    {
                        var error = new LegacyCSDACQ32MP.LLErrorCode();
                        retVal = LibToUse.GetErrorCode(ref error);
                        result = false;
                        throw new NotInitializedException(UniqueID,
                            "Error " + error.str_func_name.TrimEnd('\0') + ": " + error.l_errorcode, Name);
                    }
                    retVal = LibToUse.ParaSetMapping(ref _channelId, _physicalChannel, DeviceIndex);
                    if (0 != retVal)
                    {
                        var error = new LegacyCSDACQ32MP.LLErrorCode();
                        retVal = LibToUse.GetErrorCode(ref error);
                        result = false;
                        throw new NotInitializedException(UniqueID,
                            "Error " + error.str_func_name.TrimEnd('\0') + ": " + error.l_errorcode, Name);
                    }
                    retVal = LibToUse.ParaSetDarkCurrentCorrectionMode(ref _channelId, 0);
                    if (0 != retVal)
                    {
                        var error = new LegacyCSDACQ32MP.LLErrorCode();
                        retVal = LibToUse.GetErrorCode(ref error);
                        result = false;
                        throw new NotInitializedException(UniqueID,
                            "Error " + error.str_func_name.TrimEnd('\0') + ": " + error.l_errorcode, Name);
                    }

                    // Shutter mode 2 is tried first, with mode 0 as a fallback. The error below
                    // fires only if both attempts fail.
                    retVal = LibToUse.ParaSetShutterControlMode(2, 0);
                    if (0 != retVal)
                        retVal = LibToUse.ParaSetShutterControlMode(0, 0);

                    if (0 != retVal)
                    {
                        var error = new LegacyCSDACQ32MP.LLErrorCode();
                        retVal = LibToUse.GetErrorCode(ref error);
                        result = false;
                        throw new NotInitializedException(UniqueID,
                            "Error " + error.str_func_name.TrimEnd('\0') + ": " + error.l_errorcode, Name);
                    }

                    // Always starts with a flash count of 1. PrepareFlash throws
                    // DataServiceException on failure, and the catch below rewraps it.
                    PrepareFlash(OutputTriggerEnabled, OutputTriggerPolarity, (uint) 1, OutputTriggerSos);


                    // Example: _deviceType 14 gives mode 3, while type 7 gives mode 1.
                    var mode = (_deviceType == 13 || _deviceType == 14) ? 3 : 1;
                    retVal = LibToUse.ParaSetSensorWorkMode(0, mode, DeviceIndex);
                    if (0 != retVal)
                    {
                        var error = new LegacyCSDACQ32MP.LLErrorCode();
                        retVal = LibToUse.GetErrorCode(ref error);
                        result = false;
                        throw new NotInitializedException(UniqueID,
                            "Error " + error.str_func_name.TrimEnd('\0') + ": " + error.l_errorcode, Name);
                    }
                }
                catch (Exception ex)
                {
                    result = false;
                    throw new DataServiceException(UniqueID, ex.Message, Name);
                }
                finally
                {
                    // Deinitialization runs before the outer finally, so on failure the order is
                    // deinit, then free channel, then close.
                    if (!result)
                        LibToUse.DeInitializeOperationElectronics(DeviceIndex);
                }
            }
            finally
            {
                if (!result)
                    FreeResources();
            }
            // Failures never return false; they always throw.
            return true;
        }

        #region RefreshConfigurationProperties

        /// <inheritdoc />
        public override bool RefreshConfigurationProperties()
        {
            // The base refresh runs first, then this adjusts visibility. OutputTriggerEnabled
            // appears only in service mode, and polarity and end-of-scan appear only when service
            // mode is on and the trigger is enabled.
            base.RefreshConfigurationProperties();

            var properties = ((IComposable)this).ComposableProperties;

            ShowConfigurationProperty(properties, "OutputTriggerEnabled", ServiceMode);
            ShowConfigurationProperty(properties, "OutputTriggerPolarity", ServiceMode && OutputTriggerEnabled);
            ShowConfigurationProperty(properties, "OutputTriggerSos", ServiceMode && OutputTriggerEnabled);

            return true;
        }

        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Opens the device with _deviceType, DeviceIndex and Address. Library error 503 becomes
        /// AlreadyInUseException. Other failures get one chance through
        /// TryOpenAlternativeDeviceType before NotInitializedException is thrown. After a failed
        /// open that the alternative recovers, the returned value is the GetErrorCode status, not
        /// 0.
        /// </summary>
        private int OpenElectronic()
        {
            int retVal = LibToUse.OpenOperationElectronicsDeviceEx(0, _deviceType, DeviceIndex, Address, 0);
            if (retVal != 0)
            {
                var error = new LegacyCSDACQ32MP.LLErrorCode();
                retVal = LibToUse.GetErrorCode(ref error);
                if (error.l_errorcode == 503)
                    throw new AlreadyInUseException(UniqueID, error.str_func_name.TrimEnd('\0'), Name);
                else if (!TryOpenAlternativeDeviceType(DeviceIndex, Address))
                    throw new NotInitializedException(UniqueID, "Error connecting to electronic: " + error.l_errorcode, Name);
            }
            return retVal;
        }

        /// <summary>
        /// Works whether or not the frame is initialized. When it is not, it loads the library
        /// through PreSubcomponentsInit, opens the electronics just for this read, and
        /// FreeResources closes them again in finally. Any status of 0 or above counts as success,
        /// and the first sensor entry's length is returned. Errors are thrown as
        /// DataServiceException, and the catch rewraps them with the same message.
        /// </summary>
        public int GetConfiguredPixelNumb()
        {
            bool isInitialized = IsInitialized;
            if (!isInitialized)
            {
                PreSubcomponentsInit();
                _channelId = 0;
                LibToUse.ErrorMessages(0);
                OpenElectronic();
            }
            try
            {
                var hw = new LegacyCSDACQ32MP.HWSETTINGS_X();
                // The library is given the marshalled size of the struct in lSize before filling
                // it.
                hw.lSize = Marshal.SizeOf(hw);

                int retVal = LibToUse.HWConfig_ParaGetHWConfigurationEx2(0, ref hw, DeviceIndex);
                if (retVal >= 0)
                    return hw.scSensor[0].sSensorLength;

                var error = new LegacyCSDACQ32MP.LLErrorCode();
                LibToUse.GetErrorCode(ref error);
                throw new DataServiceException(
                    UniqueID, "Error " + error.str_func_name.TrimEnd('\0') + ": " + error.l_errorcode, Name);
            }
            catch (Exception e)
            {
                throw new DataServiceException(UniqueID, e.Message, Name);
            }
            finally
            {
                if (!isInitialized)
                    FreeResources();
            }
        }

        /// <summary>
        /// Uses the same temporary-open pattern as GetConfiguredPixelNumb. WriteEeprom receives -1
        /// for the rows and binning areas so only the sensor length changes.
        /// </summary>
        public void SetConfiguredPixelNumb(long pixelNumb)
        {
            bool isInitialized = IsInitialized;
            if (!isInitialized)
            {
                PreSubcomponentsInit();
                _channelId = 0;
                LibToUse.ErrorMessages(0);
                OpenElectronic();
            }
            try
            {
                WriteEeprom(null, pixelNumb, -1, -1);
            }
            finally
            {
                if (!isInitialized)
                    FreeResources();
            }
        }

        /// <summary>
        /// Same temporary-open read as GetConfiguredPixelNumb, returning the first sensor's
        /// physical row count instead.
        /// </summary>
        public int GetConfiguredPhysicalRows()
        {
            bool isInitialized = IsInitialized;
            if (!isInitialized)
            {
                PreSubcomponentsInit();
                _channelId = 0;
                LibToUse.ErrorMessages(0);
                OpenElectronic();
            }
            try
            {
                var hw = new LegacyCSDACQ32MP.HWSETTINGS_X();
                hw.lSize = Marshal.SizeOf(hw);

                int retVal = LibToUse.HWConfig_ParaGetHWConfigurationEx2(0, ref hw, DeviceIndex);
                if (retVal >= 0)
                    return hw.scSensor[0].sSensorPhysRows;

                var error = new LegacyCSDACQ32MP.LLErrorCode();
                LibToUse.GetErrorCode(ref error);
                throw new DataServiceException(
                    UniqueID, "Error " + error.str_func_name.TrimEnd('\0') + ": " + error.l_errorcode, Name);
            }
            catch (Exception e)
            {
                throw new DataServiceException(UniqueID, e.Message, Name);
            }
            finally
            {
                if (!isInitialized)
                    FreeResources();
            }
        }

        /// <summary>
        /// Writes only the physical row count; the other EEPROM fields are passed as -1 and left
        /// unchanged.
        /// </summary>
        public void SetConfiguredPhysicalRows(long rowNumb)
        {
            bool isInitialized = IsInitialized;
            if (!isInitialized)
            {
                PreSubcomponentsInit();
                _channelId = 0;
                LibToUse.ErrorMessages(0);
                OpenElectronic();
            }
            try
            {
                WriteEeprom(null, -1, rowNumb, -1);
            }
            finally
            {
                if (!isInitialized)
                    FreeResources();
            }
        }

        /// <summary>
        /// Same temporary-open read, returning the first sensor's binning-area count.
        /// </summary>
        public int GetConfiguredBinningAreas()
        {
            bool isInitialized = IsInitialized;
            if (!isInitialized)
            {
                PreSubcomponentsInit();
                _channelId = 0;
                LibToUse.ErrorMessages(0);
                OpenElectronic();
            }
            try
            {
                var hw = new LegacyCSDACQ32MP.HWSETTINGS_X();
                hw.lSize = Marshal.SizeOf(hw);

                int retVal = LibToUse.HWConfig_ParaGetHWConfigurationEx2(0, ref hw, DeviceIndex);
                if (retVal >= 0)
                    return hw.scSensor[0].sSensorBinAreas;

                var error = new LegacyCSDACQ32MP.LLErrorCode();
                LibToUse.GetErrorCode(ref error);
                throw new DataServiceException(
                    UniqueID, "Error " + error.str_func_name.TrimEnd('\0') + ": " + error.l_errorcode, Name);
            }
            catch (Exception e)
            {
                throw new DataServiceException(UniqueID, e.Message, Name);
            }
            finally
            {
                if (!isInitialized)
                    FreeResources();
            }
        }

        /// <summary>
        /// Writes only the binning-area count through WriteEeprom, leaving length and rows
        /// untouched.
        /// </summary>
        public void SetConfiguredBinningAreas(long binningAreas)
        {
            bool isInitialized = IsInitialized;
            if (!isInitialized)
            {
                PreSubcomponentsInit();
                _channelId = 0;
                LibToUse.ErrorMessages(0);
                OpenElectronic();
            }
            try
            {
                WriteEeprom(null, -1, -1, binningAreas);
            }
            finally
            {
                if (!isInitialized)
                    FreeResources();
            }
        }

        /// <summary>
        /// Only the useTrigger flag is checked: true throws, and false does nothing. The other
        /// arguments are ignored.
        /// </summary>
        public void InitSensorMode(bool useTrigger, TriggerEdge mode, bool useTriggerWithCleaning, bool useBurstMode, long nTriggerTimeoutMs)
        {
            if (useTrigger)
                throw new NotSupportedException("Triggering not supported");
        }

        /// <summary>
        /// Hook for subclasses to retry opening under another device type. Returning false makes
        /// OpenElectronic throw.
        /// </summary>
        protected virtual bool TryOpenAlternativeDeviceType(int deviceIndex, uint address) => false;

        /// <summary>
        /// FreeResources runs even if deinitialization throws, so the channel is released and the
        /// device closed either way.
        /// </summary>
        public override void PreSubcomponentsDeInit()
        {
            try
            {
                LibToUse.DeInitializeOperationElectronics(DeviceIndex);
            }
            finally
            {
                FreeResources();
            }
        }

        /// <summary>
        /// Fills the caller's HwInfo from an already open device; it does not open the electronics
        /// itself. The calibration coefficients, integration limits and intensity limits are
        /// chained so each call runs only if the previous one returned 0. The final status check
        /// throws if any of them failed, but only after the pixel and row fields have been written.
        /// </summary>
        public void GetHardwareInfo(HwInfo hwInfo)
        {
            int retVal;

            try
            {
                var hw = new LegacyCSDACQ32MP.HWSETTINGS_X();
                hw.lSize = Marshal.SizeOf(hw);

                retVal = LibToUse.HWConfig_ParaGetHWConfigurationEx2(0, ref hw, DeviceIndex);
                if (retVal >= 0)
                {
                    hwInfo.Pixels = hw.scSensor[0].sSensorLength;
                    // Row counts are clamped to at least 1. For example, a reported 0 binning
                    // areas becomes 1.
                    hwInfo.BinningRows = System.Math.Max(hw.scSensor[0].sSensorBinAreas, (short)1);
                    hwInfo.PhysRows = System.Math.Max(hw.scSensor[0].sSensorPhysRows, (short)1);

                    var sp = new LegacyCSDACQ32MP.SENSORPARAMS_X();
                    sp.lSize = Marshal.SizeOf(sp);
                    retVal = LibToUse.HWConfig_GetSensorParamsEx2(0, ref sp, 1, DeviceIndex);
                    if (retVal == 0)
                    {
                        hwInfo.CalibCoeff[0] = sp.scoCoeffs.dC0;
                        hwInfo.CalibCoeff[1] = sp.scoCoeffs.dC1;
                        hwInfo.CalibCoeff[2] = sp.scoCoeffs.dC2;
                        hwInfo.CalibCoeff[3] = sp.scoCoeffs.dC3;
                        hwInfo.CalibCoeff[4] = sp.scoCoeffs.dC4;

                        retVal = LibToUse.ParaGetIntegrationTimeLimits(
                            ref hwInfo.IntegMin, ref hwInfo.IntegMax, DeviceIndex);
                        if (retVal == 0)
                            retVal = LibToUse.ParaGetIntensityLimits(
                                ref hwInfo.IntensityMin, ref hwInfo.IntensityMax, DeviceIndex);
                    }

                    // The average and burst limit calls ignore their return status. Each output
                    // starts at 1 before being cast to uint.
                    hwInfo.AverageMin = 1;
                    long nTmp = 1;
                    LibToUse.ParaGetAverageNumberLimit(ref nTmp, DeviceIndex);
                    hwInfo.AverageMax = (uint) nTmp;

                    nTmp = 1;
                    LibToUse.ParaGetBurstNumberLimit(ref nTmp, DeviceIndex);
                    hwInfo.BurstMax = (uint) nTmp;
                }
            }
            catch (Exception e)
            {
                throw new DataServiceException(UniqueID, e.Message, Name);
            }

            if (0 != retVal)
            {
                var error = new LegacyCSDACQ32MP.LLErrorCode();
                retVal = LibToUse.GetErrorCode(ref error);
                throw new DataServiceException(
                    UniqueID, "Error " + error.str_func_name.TrimEnd('\0') + ": " + error.l_errorcode, Name);
            }
        }

        /// <summary>
        /// The new flash count is stored before any native call, so it takes effect in SetMeasPara
        /// and GetResult even if the calls below fail. The hardware is reprogrammed only when the
        /// on/off state differs from the current one. While the state stays the same, new polarity
        /// or end-of-scan values are not sent. Polarity is written only when switching on. Only the
        /// read of the current mode sets retVal, so failures of the two set calls are not reported.
        /// </summary>
        public void PrepareFlash(bool doFlash, bool polarity, uint flashNumb, bool endOfScan)
        {
            int retVal;

            try
            {
                long nPrevFlash = 0;

                _flashNumb = flashNumb;

                retVal = LibToUse.ParaGetHardwareFlashMode(ref nPrevFlash, DeviceIndex);
                bool prevDoFlash = nPrevFlash != 0;
                if (doFlash != prevDoFlash)
                {
                    if (doFlash)
                        LibToUse.ParaSetFlashPolarity(polarity ? 1 : 0, DeviceIndex);

                    LibToUse.ParaSetHardwareFlashMode2(doFlash ? 1 : 0, endOfScan ? 1 : 0, DeviceIndex);
                }
            }
            catch (Exception e)
            {
                throw new DataServiceException(UniqueID, e.Message, Name);
            }

            if (0 != retVal)
            {
                var error = new LegacyCSDACQ32MP.LLErrorCode();
                retVal = LibToUse.GetErrorCode(ref error);
                throw new DataServiceException(
                    UniqueID, "Error " + error.str_func_name.TrimEnd('\0') + ": " + error.l_errorcode, Name);
            }
        }

        /// <summary>
        /// Triggers acquisition for DeviceIndex. A nonzero status whose error level is 51 is
        /// tolerated; any other level throws.
        /// </summary>
        public void ExecuteMeasurement()
        {
            int retVal;
            try
            {
                retVal = LibToUse.GetSpectra(DeviceIndex);
            }
            catch (Exception e)
            {
                throw new DataServiceException(UniqueID, e.Message, Name);
            }
            if (0 != retVal)
            {
                var error = new LegacyCSDACQ32MP.LLErrorCode();
                retVal = LibToUse.GetErrorCode(ref error);
                if (error.l_errorlevel != 51)
                {
                    throw new DataServiceException(
                        UniqueID, "Error " + error.str_func_name.TrimEnd('\0') + ": " + error.l_errorcode, Name);
                }
            }
        }

        /// <summary>
        /// Copies the latest raw data from _channelId into the caller's array and stamps it with
        /// local or UTC time. For example, with _flashNumb 4 each value is multiplied by 4,
        /// restoring the total that SetMeasPara split across flashes. It returns true on success
        /// and throws otherwise, so dateTime stays MinValue only when an exception is thrown.
        /// </summary>
        public bool GetResult(double[,] spec, out DateTime dateTime, bool useLocalTime)
        {
            dateTime = DateTime.MinValue;
            int retVal;
            try
            {
                retVal = LibToUse.GetStoredRawData(ref _channelId, spec);
                if (0 == retVal)
                {
                    dateTime = useLocalTime ? CalrefenDateTime.Now : CalrefenDateTime.UtcNow;
                    if (_flashNumb > 1)
                    {
                        double fFlashNumb = _flashNumb;
                        for (int i = 0; i < spec.GetLength(0); ++i)
                        for (int j = 0; j < spec.GetLength(1); ++j)
                            spec[i, j] *= fFlashNumb;
                    }
                }
            }
            catch (Exception e)
            {
                throw new DataServiceException(UniqueID, e.Message, Name);
            }

            if (0 != retVal)
            {
                var error = new LegacyCSDACQ32MP.LLErrorCode();
                retVal = LibToUse.GetErrorCode(ref error);
                throw new DataServiceException(
                    UniqueID, "Error " + error.str_func_name.TrimEnd('\0') + ": " + error.l_errorcode, Name);
            }
            return true;
        }

        /// <summary>
        /// One-dimensional version of the overload above, with the same timestamping and
        /// flash-count scaling.
        /// </summary>
        public bool GetResult(double[] spec, out DateTime dateTime, bool useLocalTime)
        {
            dateTime = DateTime.MinValue;
            int retVal;
            try
            {
                retVal = LibToUse.GetStoredRawData(ref _channelId, spec);
                if (0 == retVal)
                {
                    dateTime = useLocalTime ? CalrefenDateTime.Now : CalrefenDateTime.UtcNow;
                    if (_flashNumb > 1)
                    {
                        double fFlashNumb = _flashNumb;
                        for (int i = 0; i < spec.GetLength(0); ++i)
                            spec[i] *= fFlashNumb;
                    }
                }
            }
            catch (Exception e)
            {
                throw new DataServiceException(UniqueID, e.Message, Name);
            }

            if (0 != retVal)
            {
                var error = new LegacyCSDACQ32MP.LLErrorCode();
                retVal = LibToUse.GetErrorCode(ref error);
                throw new DataServiceException(
                    UniqueID, "Error " + error.str_func_name.TrimEnd('\0') + ": " + error.l_errorcode, Name);
            }
            return true;
        }

        /// <summary>
        /// Fills wave with the stored pixel numbers for the allocated channel and throws
        /// DataServiceException on a nonzero status.
        /// </summary>
        public void GetPixels(double[] wave)
        {
            int retVal;
            try
            {
                retVal = LibToUse.GetStoredPixelnumber(ref _channelId, wave);
            }
            catch (Exception e)
            {
                throw new DataServiceException(UniqueID, e.Message, Name);
            }
            if (0 != retVal)
            {
                var error = new LegacyCSDACQ32MP.LLErrorCode();
                retVal = LibToUse.GetErrorCode(ref error);
                throw new DataServiceException(
                    UniqueID, "Error " + error.str_func_name.TrimEnd('\0') + ": " + error.l_errorcode, Name);
            }
        }

        /// <summary>
        /// Spreads each requested exposure across _flashNumb flashes. For example, with _flashNumb
        /// 4, a call with 100 ms and 2 averages sends 8 averages at 25 ms. Each value is sent only
        /// when it changed from the cached one. The integration time is skipped if the average
        /// update failed. The caches hold the values as they stand after a successful native call.
        /// </summary>
        public void SetMeasPara(double fIntegTimeMs, long nAverage)
        {
            int retVal = 0;
            try
            {
                nAverage *= _flashNumb;
                if (_lastAverage != nAverage)
                {
                    retVal = LibToUse.ParaSetAverageNumber(ref nAverage, DeviceIndex);
                    if (0 == retVal)
                    {
                        _lastAverage = nAverage;
                    }
                }

                fIntegTimeMs /= _flashNumb;
                // The 0.001 ms tolerance keeps rounding noise from resending the same integration
                // time.
                if (0 == retVal && System.Math.Abs(_lastIntegTimeMs - fIntegTimeMs) > 0.001)
                {
                    retVal = LibToUse.ParaSetIntegrationTime(ref fIntegTimeMs, DeviceIndex);
                    if (0 == retVal)
                    {
                        _lastIntegTimeMs = fIntegTimeMs;
                    }
                }
            }
            catch (Exception e)
            {
                throw new DataServiceException(UniqueID, e.Message, Name);
            }

            if (0 != retVal)
            {
                var error = new LegacyCSDACQ32MP.LLErrorCode();
                retVal = LibToUse.GetErrorCode(ref error);
                throw new DataServiceException(
                    UniqueID, "Error " + error.str_func_name.TrimEnd('\0') + ": " + error.l_errorcode, Name);
            }
        }

        /// <summary>
        /// Does a read-modify-write of the sensor parameters. Negative size arguments leave that
        /// field unchanged, and coefficients are applied only when exactly five are given; null or
        /// any other count leaves them as read. A read counts as successful at 0 or above, but the
        /// write must return exactly 0. Either failure falls through to the error report below.
        /// </summary>
        public void WriteEeprom(double[] coeffs, long nSensorLength, long nPhysicalRows, long nBinningAreas)
        {
            try
            {
                var sp = new LegacyCSDACQ32MP.SENSORPARAMS_X();
                sp.lSize = Marshal.SizeOf(sp);
                if (LibToUse.HWConfig_GetSensorParamsEx2(0, ref sp, 1, DeviceIndex) >= 0)
                {
                    if (nSensorLength >= 0) sp.scfConfig.sSensorLength = (short) nSensorLength;
                    if (nPhysicalRows >= 0) sp.scfConfig.sSensorPhysRows = (short) nPhysicalRows;
                    if (nBinningAreas >= 0) sp.scfConfig.sSensorBinAreas = (short) nBinningAreas;
                    if ((coeffs?.Length ?? 0) == 5)
                    {
                        sp.scoCoeffs.dC0 = coeffs[0];
                        sp.scoCoeffs.dC1 = coeffs[1];
                        sp.scoCoeffs.dC2 = coeffs[2];
                        sp.scoCoeffs.dC3 = coeffs[3];
                        sp.scoCoeffs.dC4 = coeffs[4];
                    }

                    if (LibToUse.HWConfig_ChangeSensorParamsEx2(0, ref sp, 1, DeviceIndex) == 0)
                        return;
                }
            }
            catch (Exception e)
            {
                throw new DataServiceException(UniqueID, e.Message, Name);
            }

            LegacyCSDACQ32MP.LLErrorCode error = new LegacyCSDACQ32MP.LLErrorCode();
            LibToUse.GetErrorCode(ref error);
            throw new DataServiceException(
                UniqueID, "Error " + error.str_func_name.TrimEnd('\0') + ": " + error.l_errorcode, Name);
        }

        /// <summary>
        /// Reads the inputs with mask 0xFF and maps bit i to setBits[i]. For example, inputs 0b101
        /// with a 3-element array give true, false, true. The array is left untouched when the call
        /// fails.
        /// </summary>
        public bool ReadDigitalIn(bool[] setBits)
        {
            int digitin = 0;
            int mask = 0xFF; // FPGA trigger ports (on e.g. uMCi-SMA) work with mask 0xFF
            bool success = LibToUse.IOGetDigInputs(ref digitin, mask, DeviceIndex) == 0;
            if (success)
            {
                short setBitVal = 1;
                for (short channelNum = 0; channelNum < setBits.Length; channelNum++)
                {
                    setBits[channelNum] = 0 != (digitin & setBitVal);
                    setBitVal <<= 1;
                }
            }
            return success;
        }

        /// <summary>
        /// Builds one output word and mask from the per-channel flags. maskToSet must be at least
        /// as long as setBits. For example, setBits true,false with maskToSet true,true gives mask
        /// 3 and output 1. Channels whose mask flag is false are excluded, so the library is not
        /// asked to change them.
        /// </summary>
        public bool WriteDigitalOut(bool[] setBits, bool[] maskToSet)
        {
            int digitalOut = 0;
            int mask = 0;
            int setBitVal = 1;
            for (short channelNum = 0; channelNum < setBits.Length; channelNum++)
            {
                if (maskToSet[channelNum])
                {
                    mask |= setBitVal;
                    if (setBits[channelNum])
                        digitalOut |= setBitVal;
                    else
                        digitalOut &= Convert.ToInt16(~setBitVal);
                }

                setBitVal <<= 1;
            }

            return LibToUse.IOSetDigOutputs(digitalOut, mask, DeviceIndex) == 0;
        }

        /// <summary>
        /// This and the next two methods set a single output line to 1 or 0 and return whether the
        /// library reported status 0.
        /// </summary>
        public bool WriteDigitalOut1(bool setBit)
        {
            return LibToUse.IOSetDigOutput1(setBit ? 1 : 0, DeviceIndex) == 0;
        }

        public bool WriteDigitalOut2(bool setBit)
        {
            return LibToUse.IOSetDigOutput2(setBit ? 1 : 0, DeviceIndex) == 0;
        }

        public bool WriteDigitalOut3(bool setBit)
        {
            return LibToUse.IOSetDigOutput3(setBit ? 1 : 0, DeviceIndex) == 0;
        }

        #endregion

        /// <summary>
        /// Takes the shared lock as upgradeable read, then upgrades to write to call InitLibrary
        /// once per caller-owned flag. A later caller holding the same flag skips initialization.
        /// If InitLibrary throws, the flag stays false, so the next call retries. The library and
        /// device type are assigned even when initialization was already done.
        /// </summary>
        protected void InitLibraryForType(LegacyCSDACQ32MP lib, int deviceType, ref bool libraryLoaded)
        {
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

            LibToUse = lib;
            _deviceType = deviceType;
        }

        /// <summary>
        /// Frees the raw-data channel if one is allocated, then closes the electronics. A failed
        /// close only fetches the error details and does not throw.
        /// </summary>
        protected void FreeResources()
        {
            if (_channelId != 0)
            {
                LibToUse.FreeRawData(ref _channelId);
                _channelId = 0;
            }

            if (LibToUse.CloseOperationElectronics(DeviceIndex) != 0)
            {
                var error = new LegacyCSDACQ32MP.LLErrorCode();
                LibToUse.GetErrorCode(ref error);
            }
        }

        /// <summary>
        /// Only composables of type Tec5SpectrometerFrameBase are compared. A duplicate is reported
        /// only when the device indices match and both parent devices are enabled.
        /// </summary>
        protected override void AdvertiseAndCheckInternal(IComposable composable)
        {
            if (!(composable is Tec5SpectrometerFrameBase callalia))
                return;

            if (DeviceIndex == callalia.DeviceIndex && IsParentDeviceEnabled() && composable.IsParentDeviceEnabled())
                throw new DuplicateObjectException(UniqueID, composable.UniqueID, "Same device index",
                    Name, composable.Name);
        }
    }
}
