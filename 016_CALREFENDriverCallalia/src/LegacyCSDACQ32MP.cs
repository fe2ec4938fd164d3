/*
 * Wraps the native SD-ACQ32MP acquisition library in one managed class. The constant groups name
 * the integer codes that the native calls take. The protected static extern declarations bind each
 * native export by its exact name with the stdcall convention. The public instance methods forward
 * to those externs and return the native int result unchanged, and a few of them catch
 * EntryPointNotFoundException so that a DLL without a given export still answers. The structs copy
 * native memory layouts field by field. The only state the class keeps is the _tryDigInMask flag,
 * and it enforces no order of calls; handles such as l_ID and channel_ID pass straight through.
 */
namespace CALREFEN.Driver.Callalia
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    // ReSharper disable InconsistentNaming
    // ReSharper disable IdentifierTypo

    /// <summary>
    /// The legacy driver for the SD-ACQ32MP device.
    /// </summary>
    public class LegacyCSDACQ32MP
    {
        /// <summary>
        /// The path to the legacy driver library.
        /// </summary>
        private const string _dll = "sdacq32mpLegacy.dll";

        /// <summary>
        /// The PD_PCI01V1.
        /// </summary>
        public const int PD_PCI01V1 = 4;

        /// <summary>
        /// The PD_USB01.
        /// </summary>
        public const int PD_USB01 = 6;

        /// <summary>
        /// The PD_ETH01.
        /// </summary>
        public const int PD_ETH01 = 7;

        /// <summary>
        /// The COE_USB11.
        /// </summary>
        public const int COE_USB11 = 9;

        /// <summary>
        /// The SEU_CGS.
        /// </summary>
        public const int SEU_CGS = 12;

        /// <summary>
        /// The DEFAULT_INTERFACECARD.
        /// </summary>
        public const int DEFAULT_INTERFACECARD = 6;

        // FRONTENDTYPES
        /// <summary>
        /// The D i n_ fee.
        /// </summary>
        public const int DIN_FEE = 0;

        /// <summary>
        /// The D i n_ dsub.
        /// </summary>
        public const int DIN_DSUB = 1;

        /// <summary>
        /// The D i n_ aux.
        /// </summary>
        public const int DIN_AUX = 3;

        /// <summary>
        /// The FE e_ hs.
        /// </summary>
        public const int FEE_HS = 3;

        /// <summary>
        /// The FE e_ hsmo.
        /// </summary>
        public const int FEE_HSMO = 6;

        /// <summary>
        /// The FE e_1 m_ nmos.
        /// </summary>
        public const int FEE_1M_NMOS = 9;

        /// <summary>
        /// The FE e_1 m_ nir.
        /// </summary>
        public const int FEE_1M_NIR = 10;

        /// <summary>
        /// The FE e_1 m_ ccd.
        /// </summary>
        public const int FEE_1M_CCD = 11;

        /// <summary>
        /// The DEFAUL t_ feetype.
        /// </summary>
        public const int DEFAULT_FEETYPE = 3;

        // MUXTYPES
        /// <summary>
        /// The N o_ mux.
        /// </summary>
        public const int NO_MUX = 0;

        /// <summary>
        /// The MUX_4P.
        /// </summary>
        public const int MUX_4P = 4;

        /// <summary>
        /// The MUX_8A.
        /// </summary>
        public const int MUX_8A = 5;

        /// <summary>
        /// The MUX_2OPT.
        /// </summary>
        public const int MUX_2OPT = 6;

        /// <summary>
        /// The MUX_FSM.
        /// </summary>
        public const int MUX_FSM = 7;

        /// <summary>
        /// The DEFAUL t_ muxtype.
        /// </summary>
        public const int DEFAULT_MUXTYPE = 0;

        // SENSORTYPES
        /// <summary>
        /// The SE n_ pd a_ h a_ s390 x.
        /// </summary>
        public const int SEN_PDA_HA_S390X = 0;

        /// <summary>
        /// The SE n_ cd d_ h a_ s7030 4.
        /// </summary>
        public const int SEN_CCD_HA_S7030_4 = 7;

        /// <summary>
        /// The SE n_ cd d_ h a_ s701 0_1.
        /// </summary>
        public const int SEN_CCD_HA_S7010_1 = 8;

        /// <summary>
        /// The SE n_ cd d_ h a_ s9840.
        /// </summary>
        public const int SEN_CCD_HA_S9840 = 23;

        /// <summary>
        /// The SE n_ cd d_ h a_ s11071.
        /// </summary>
        public const int SEN_CCD_HA_S11071 = 24;

        /// <summary>
        /// The SE n_ pd a_ s u_ l x_ ld.
        /// </summary>
        public const int SEN_PDA_SU_LX_LD = 5;

        /// <summary>
        /// The SE n_ pd a_ h a_ g92 xx.
        /// </summary>
        public const int SEN_PDA_HA_G92XX = 13;

        /// <summary>
        /// The SE n_ pd a_ h a_ g921 2_14.
        /// </summary>
        public const int SEN_PDA_HA_G9212_14 = 21;

        /// <summary>
        /// The SE n_ pd a_ j u_ mb.
        /// </summary>
        public const int SEN_PDA_JU_MB = 3;

        /// <summary>
        /// The SE n_ s s_ c z_ mms.
        /// </summary>
        public const int SEN_SS_CZ_MMS = 16;

        /// <summary>
        /// The SE n_ s s_ c z_ mm s_ u v.
        /// </summary>
        public const int SEN_SS_CZ_MMS_UV = 1;

        /// <summary>
        /// The SE n_ s s_ c z_ mc s_.
        /// </summary>
        public const int SEN_SS_CZ_MCS = 2;

        /// <summary>
        /// The SE n_ s s_ c z_ mc s_ ccd.
        /// </summary>
        public const int SEN_SS_CZ_MCS_CCD = 17;

        /// <summary>
        /// The SE n_ s s_ c z_ pg s_ ni r_17_ sui.
        /// </summary>
        public const int SEN_SS_CZ_PGS_NIR_17_SUI = 14;

        /// <summary>
        /// The SE n_ s s_ c z_ pg s_ ni r_22_ hpk.
        /// </summary>
        public const int SEN_SS_CZ_PGS_NIR_22_HPK = 15;

        /// <summary>
        /// The SE n_ s s_ c z_ mm s_ ni r_17.
        /// </summary>
        public const int SEN_SS_CZ_MMS_NIR_17 = 18;

        /// <summary>
        /// The SE n_ s s_ c z_ mm s_ ni r_17_ hr.
        /// </summary>
        public const int SEN_SS_CZ_MMS_NIR_17_HR = 19;

        /// <summary>
        /// The SE n_ s s_ c z_ mm s_ ni r_17_ ju.
        /// </summary>
        public const int SEN_SS_CZ_MMS_NIR_17_JU = 20;

        /// <summary>
        /// The SE n_ hea d_ h a_ c806 x.
        /// </summary>
        public const int SEN_HEAD_HA_C806X = 10;

        /// <summary>
        /// The SE n_ hea d_ h a_ c7221.
        /// </summary>
        public const int SEN_HEAD_HA_C7221 = 4;

        /// <summary>
        /// The SE n_ hea d_ h a_ c702 x.
        /// </summary>
        public const int SEN_HEAD_HA_C702X = 9;

        /// <summary>
        /// The SE n_ hea d_ h a_ c704 x.
        /// </summary>
        public const int SEN_HEAD_HA_C704X = 6;

        /// <summary>
        /// The SE n_ hea d_ h a_ c5964.
        /// </summary>
        public const int SEN_HEAD_HA_C5964 = 11;

        /// <summary>
        /// The SE n_ ge n_ x x_ cfgfile.
        /// </summary>
        public const int SEN_GEN_XX_CFGFILE = 128;

        // SENSORLENGTH (PIXELNUMBERS)
        /// <summary>
        /// The PX128.
        /// </summary>
        public const int PX128 = 128;

        /// <summary>
        /// The PX256.
        /// </summary>
        public const int PX256 = 256;

        /// <summary>
        /// The PX512.
        /// </summary>
        public const int PX512 = 512;

        /// <summary>
        /// The PX532.
        /// </summary>
        public const int PX532 = 532;

        /// <summary>
        /// The PX1024.
        /// </summary>
        public const int PX1024 = 1024;

        /// <summary>
        /// The PX1044.
        /// </summary>
        public const int PX1044 = 1044;

        /// <summary>
        /// The PX2048.
        /// </summary>
        public const int PX2048 = 2048;

        /// <summary>
        /// The PX2068.
        /// </summary>
        public const int PX2068 = 2068;

        /// <summary>
        /// The PX2080.
        /// </summary>
        public const int PX2080 = 2080;

        /// <summary>
        /// The PX 8 x532.
        /// </summary>
        public const int PX8X532 = 4256;

        /// <summary>
        /// The PX 8 x1044.
        /// </summary>
        public const int PX8X1044 = 8352;

        /// <summary>
        /// The PX738.
        /// </summary>
        public const int PX738 = 738;

        /// <summary>
        /// The DEFAUL t_ sensorlength.
        /// </summary>
        public const int DEFAULT_SENSORLENGTH = PX256;

        // SENSORROWS (PHYSICAL_PIXELROWS)
        /// <summary>
        /// The DEFAUL t_ sensorrows.
        /// </summary>
        public const int DEFAULT_SENSORROWS = 1;

        // MUXMODES
        /// <summary>
        /// The NOT_AVAILABLE.
        /// </summary>
        public const int NOT_AVAILABLE = 0;

        /// <summary>
        /// The SEQUENTIELL.
        /// </summary>
        public const int SEQUENTIELL = 1;

        /// <summary>
        /// The SIMULTAN.
        /// </summary>
        public const int SIMULTAN = 2;

        /// <summary>
        /// The DEFAULT_MUXMODE.
        /// </summary>
        public const int DEFAULT_MUXMODE = 1;

        // CHANNELS
        /// <summary>
        /// The CHANNEL_1.
        /// </summary>
        public const int CHANNEL_1 = 1;

        /// <summary>
        /// The CHANNEL_2.
        /// </summary>
        public const int CHANNEL_2 = 2;

        /// <summary>
        /// The CHANNEL_3.
        /// </summary>
        public const int CHANNEL_3 = 3;

        /// <summary>
        /// The CHANNEL_4.
        /// </summary>
        public const int CHANNEL_4 = 4;

        /// <summary>
        /// The CHANNEL_5.
        /// </summary>
        public const int CHANNEL_5 = 5;

        /// <summary>
        /// The CHANNEL_6.
        /// </summary>
        public const int CHANNEL_6 = 6;

        /// <summary>
        /// The CHANNEL_7.
        /// </summary>
        public const int CHANNEL_7 = 7;

        /// <summary>
        /// The CHANNEL_8.
        /// </summary>
        public const int CHANNEL_8 = 8;

        /// <summary>
        /// The MAX_CHANNEL_NUMBER.
        /// </summary>
        public const int MAX_CHANNEL_NUMBER = 8;

        /// <summary>
        /// The MUX_FSM_3CH.
        /// </summary>
        public const int MUX_FSM_3CH = 1;

        /// <summary>
        /// The MUX_FSM_4CH.
        /// </summary>
        public const int MUX_FSM_4CH = 2;

        /// <summary>
        /// The MUX_FSM_6CH.
        /// </summary>
        public const int MUX_FSM_6CH = 3;

        /// <summary>
        /// The MUX_FSM_9CH.
        /// </summary>
        public const int MUX_FSM_9CH = 4;

        // MEASUREMENT DEFAULTS
        /// <summary>
        /// The DEFAULT_AVERAGE.
        /// </summary>
        public const int DEFAULT_AVERAGE = 1;

        /// <summary>
        /// The DEFAULT_TIMEOUTTIME.
        /// </summary>
        public const int DEFAULT_TIMEOUTTIME = 60000;

        /// <summary>
        /// The SHUTTER_POL_POSITIV.
        /// </summary>
        public const int SHUTTER_POL_POSITIV = 0;

        /// <summary>
        /// The SHUTTER_POL_NEGATIV.
        /// </summary>
        public const int SHUTTER_POL_NEGATIV = 1;

        /// <summary>
        /// The DEFAULT_SHUTTER_POL.
        /// </summary>
        public const int DEFAULT_SHUTTER_POL = 0;

        /// <summary>
        /// The DEFAULT_CHANNEL_NUMBER.
        /// </summary>
        public const int DEFAULT_CHANNEL_NUMBER = 1;

        // SENSOR WORK MODES
        /// <summary>
        /// The StartNewScanWithCleaning.
        /// </summary>
        public const int StartNewScanWithCleaning = 1;

        /// <summary>
        /// The StartNewScanWithoutCleaning.
        /// </summary>
        public const int StartNewScanWithoutCleaning = 2;

        /// <summary>
        /// The SyncToContScan.
        /// </summary>
        public const int SyncToContScan = 3;

        /// <summary>
        /// The ExternalTriggerSlope.
        /// </summary>
        public const int ExternalTriggerSlope = 4;

        /// <summary>
        /// The ExternalTriggerPulse.
        /// </summary>
        public const int ExternalTriggerPulse = 5;

        /// <summary>
        /// The GetLastScan.
        /// </summary>
        public const int GetLastScan = 6;

        /// <summary>
        /// The GetBufferedScan.
        /// </summary>
        public const int GetBufferedScan = 7;

        /// <summary>
        /// The ExternalTriggerSlopeWithCleaning.
        /// </summary>
        public const int ExternalTriggerSlopeWithCleaning = 8;

        /// <summary>
        /// The ExternalTriggerPulseWithCleaning.
        /// </summary>
        public const int ExternalTriggerPulseWithCleaning = 9;

        /// <summary>
        /// The ExternalTriggerScanSlope.
        /// </summary>
        public const int ExternalTriggerScanSlope = 10;

        /// <summary>
        /// The ExternalTriggerScanPulse.
        /// </summary>
        public const int ExternalTriggerScanPulse = 11;

        /// <summary>
        /// The ExternalTriggerCycleSlope_WithCleaningSync.
        /// </summary>
        public const int ExternalTriggerCycleSlope_WithCleaningSync = 12;

        /// <summary>
        /// The ExternalTriggerCyclePulse_WithCleaningSync.
        /// </summary>
        public const int ExternalTriggerCyclePulse_WithCleaningSync = 13;

        /// <summary>
        /// The ExternalTriggerScanSlope_Buffered.
        /// </summary>
        public const int ExternalTriggerScanSlope_Buffered = 48;

        /// <summary>
        /// The ExternalTriggerScanPulse_Buffered.
        /// </summary>
        public const int ExternalTriggerScanPulse_Buffered = 49;

        /// <summary>
        /// The ExternalTriggerCycleSlope_Buffered.
        /// </summary>
        public const int ExternalTriggerCycleSlope_Buffered = 50;

        /// <summary>
        /// The ExternalTriggerCyclePulse_Buffered.
        /// </summary>
        public const int ExternalTriggerCyclePulse_Buffered = 51;

        /// <summary>
        /// The DEFAULT_SENSOR_WORK_MODE.
        /// </summary>
        public const int DEFAULT_SENSOR_WORK_MODE = 3;

        // SENSOR WORK FLAGS
        /// <summary>
        /// The SWM_SUPPRESS_ERROR_MESSAGES.
        /// </summary>
        public const int SWM_SUPPRESS_ERROR_MESSAGES = 1;

        /// <summary>
        /// The SWM_SUPPRESS_FIFO_OVERFLOW_PROT.
        /// </summary>
        public const int SWM_SUPPRESS_FIFO_OVERFLOW_PROT = 2;

        /// <summary>
        /// The SWM_ENABLE_EXTTRIG_READY_SIGNAL.
        /// </summary>
        public const int SWM_ENABLE_EXTTRIG_READY_SIGNAL = 4;

        // WARNINGS
        /// <summary>
        /// The WARNING_SPECTRAL_DATA_LOST.
        /// </summary>
        public const int WARNING_SPECTRAL_DATA_LOST = 51;

        /// <summary>
        /// The WNG_DISABLE_ALL.
        /// </summary>
        public const int WNG_DISABLE_ALL = 0;

        /// <summary>
        /// The WNG_ADC_OVERFLOW.
        /// </summary>
        public const int WNG_ADC_OVERFLOW = 1;

        /// <summary>
        /// The WNG_SPEC_BUFFER_OVERFLOW.
        /// </summary>
        public const int WNG_SPEC_BUFFER_OVERFLOW = 2;

        /// <summary>
        /// The WNG_FIFO_OVERFLOW.
        /// </summary>
        public const int WNG_FIFO_OVERFLOW = 4;

        // LIGHT SOURCE
        /// <summary>
        /// The LS_DEF_TIMEOUT_LAMPS.
        /// </summary>
        public const int LS_DEF_TIMEOUT_LAMPS = 80000;

        /// <summary>
        /// The LS_DEF_TIMEOUT_SHUTTER.
        /// </summary>
        public const int LS_DEF_TIMEOUT_SHUTTER = 1000;

        /// <summary>
        /// The LS_HAL_ONLY.
        /// </summary>
        public const int LS_HAL_ONLY = 1;

        /// <summary>
        /// The LS_D2_ONLY.
        /// </summary>
        public const int LS_D2_ONLY = 2;

        /// <summary>
        /// The LS_HAL_AND_D2.
        /// </summary>
        public const int LS_HAL_AND_D2 = 3;

        /// <summary>
        /// The LS_FLASH.
        /// </summary>
        public const int LS_FLASH = 4;

        /// <summary>
        /// The LS_FLASH_STATE_MANUALLY.
        /// </summary>
        public const int LS_FLASH_STATE_MANUALLY = 0;

        /// <summary>
        /// The LS_FLASH_STATE_REMOTE.
        /// </summary>
        public const int LS_FLASH_STATE_REMOTE = 1;

        // SHUTTER CONTROL MODES
        /// <summary>
        /// The SCM_DEFAULT_OPEN.
        /// </summary>
        public const int SCM_DEFAULT_OPEN = 0;

        /// <summary>
        /// The SCM_DEFAULT_CLOSED.
        /// </summary>
        public const int SCM_DEFAULT_CLOSED = 1;

        /// <summary>
        /// The SCM_DEFAULT_OPEN_V1.
        /// </summary>
        public const int SCM_DEFAULT_OPEN_V1 = 2;

        /// <summary>
        /// The SCM_DEFAULT_MODE.
        /// </summary>
        public const int SCM_DEFAULT_MODE = 0;

        // ELECTRONICS COMPONENTS
        /// <summary>
        /// The ELC_INTERFACE.
        /// </summary>
        public const int ELC_INTERFACE = 1;

        /// <summary>
        /// The ELC_FRONTEND.
        /// </summary>
        public const int ELC_FRONTEND = 2;

        /// <summary>
        /// The ELC_MUX.
        /// </summary>
        public const int ELC_MUX = 3;

        #region ===== extern function definitions ==========================================
        //**********************************************************************************
        // Library initialisation and error handling functions
        //**********************************************************************************
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall, EntryPoint = "SDACQMP_InitLibrary"), PreserveSig]
        protected static extern int SDACQMP_InitLibrary(int lFlags, int lDeviceType, int lRes);

        /// <summary>
        /// The partner of SDACQMP_InitLibrary. Every import in this class is bound by its exact
        /// export name. If the loaded DLL lacks that name, the runtime throws
        /// EntryPointNotFoundException at the moment of the call, and UnInitLibrary catches it.
        /// PreserveSig keeps the int return as a plain value, so a failure status never becomes an
        /// exception.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_UnInitLibrary"), PreserveSig]
        protected static extern int SDACQMP_UnInitLibrary(int lRes);

        /// <summary>
        /// The error record is passed by reference. The marshaller copies LLErrorCodeInternal into
        /// native memory, lets the library fill it and copies it back, which produces the
        /// 50-element str_func_name array on the managed side. GetErrorCode is the public route,
        /// and it turns that array into a string.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_GetErrorCode"), PreserveSig]
        protected static extern int SDACQMP_GetErrorCode(ref LLErrorCodeInternal p_errors);

        /// <summary>
        /// Takes one int switch and returns the library's status. Nothing is written back to
        /// managed memory.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_ErrorMessages"), PreserveSig]
        protected static extern int SDACQMP_ErrorMessages(int l_errMessages);

        /// <summary>
        /// The last of the three values is the device ID, which most imports in this class take as
        /// their final parameter l_ID.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_WarningMessagesEx"), PreserveSig]
        protected static extern int SDACQMP_WarningMessagesEx(int l_warnings, int l_dialog, int l_ID);

        //**********************************************************************************
        // Open and close operation electronics
        //**********************************************************************************
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_OpenOperationElectronicsDevice"), PreserveSig]
        protected static extern int SDACQMP_OpenOperationElectronicsDevice(int l_initflags, int l_cardtype, int l_ID);

        /// <summary>
        /// The Ex form adds two unsigned 32-bit values, ulAddress and ulPIN, to the arguments of
        /// SDACQMP_OpenOperationElectronicsDevice. OpenOperationElectronicsDeviceEx tries this
        /// export first and uses the shorter one only when the DLL lacks it.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_OpenOperationElectronicsDeviceEx"), PreserveSig]
        protected static extern int SDACQMP_OpenOperationElectronicsDeviceEx(
                                                                             int l_initflags,
                                                                             int l_cardtype,
                                                                             int l_ID,
                                                                             uint ulAddress,
                                                                             uint ulPIN);

        /// <summary>
        /// Takes init flags and the device ID by value. Like the deinitialize and close imports
        /// below, it only takes and returns ints.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_InitializeOperationElectronics"), PreserveSig]
        protected static extern int SDACQMP_InitializeOperationElectronics(int l_initflags, int l_ID);

        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_DeInitializeOperationElectronics"), PreserveSig]
        protected static extern int SDACQMP_DeInitializeOperationElectronics(int l_ID);

        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_CloseOperationElectronics"), PreserveSig]
        protected static extern int SDACQMP_CloseOperationElectronics(int l_ID);

        //**********************************************************************************
        // Channel-memory allocation
        //**********************************************************************************
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_AllocRawData"), PreserveSig]
        protected static extern int SDACQMP_AllocRawData(ref int channel_ID);

        /// <summary>
        /// channel_ID is passed by reference, as in SDACQMP_AllocRawData, so any value the library
        /// stores in it during the call appears in the caller's variable afterwards.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_FreeRawData"), PreserveSig]
        protected static extern int SDACQMP_FreeRawData(ref int channel_ID);

        /// <summary>
        /// Takes the channel_ID by reference plus two plain ints, a channel number and the device
        /// ID. The library can therefore both read and update the caller's channel_ID.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_ParaSetMapping"), PreserveSig]
        protected static extern int SDACQMP_ParaSetMapping(ref int channel_ID, int l_channel, int l_ID);

        //**********************************************************************************
        // Get spectra
        //**********************************************************************************
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_GetSpectra"), PreserveSig]
        protected static extern int SDACQMP_GetSpectra(int l_ID);

        /// <summary>
        /// Differs from SDACQMP_GetSpectra only by the extra lWithShutterCtrl int that comes before
        /// the device ID.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_GetSpectraEx"), PreserveSig]
        protected static extern int SDACQMP_GetSpectraEx(int lWithShutterCtrl, int l_ID);

        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_GetDarkCurrent"), PreserveSig]
        protected static extern int SDACQMP_GetDarkCurrent(int l_ID);

        /// <summary>
        /// The delay time comes before the device ID. The managed side fixes no unit and passes the
        /// int through.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_GetDarkCurrentWithShutter"), PreserveSig]
        protected static extern int SDACQMP_GetDarkCurrentWithShutter(int l_delaytime, int l_ID);

        /// <summary>
        /// Two ref ints let the library report a pair of counts through the caller's variables.
        /// Because ref marshals both ways, their starting values are also passed in.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_GetBufferedSpectra"), PreserveSig]
        protected static extern int SDACQMP_GetBufferedSpectra(ref int pl_AcquiredSpectra, ref int pl_LostSpectra, int l_ID);

        //**********************************************************************************
        // Change parameters
        //**********************************************************************************
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_HWConfig_ParaGetHWConfigurationEx2"), PreserveSig]
        protected static extern int SDACQMP_HWConfig_ParaGetHWConfigurationEx2(
                                                                               int l_Reserved,
                                                                               ref HWSETTINGS_X phwsdata,
                                                                               int l_ID);

        /// <summary>
        /// l_workflags and l_sensorworkmode are separate ints. The SENSOR WORK FLAGS constants are
        /// powers of two that combine with OR, for example SWM_SUPPRESS_ERROR_MESSAGES |
        /// SWM_ENABLE_EXTTRIG_READY_SIGNAL = 1 | 4 = 5. The SENSOR WORK MODES constants are single
        /// values; DEFAULT_SENSOR_WORK_MODE is 3, the same value as SyncToContScan.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_ParaSetSensorWorkMode"), PreserveSig]
        protected static extern int SDACQMP_ParaSetSensorWorkMode(int l_workflags, int l_sensorworkmode, int l_ID);

        /// <summary>
        /// Both limits come back through ref doubles, which travel as pointers to 64-bit
        /// floating-point values in the caller's variables.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_ParaGetIntegrationTimeLimits"), PreserveSig]
        protected static extern int SDACQMP_ParaGetIntegrationTimeLimits(
                                                                         ref double pd_low,
                                                                         ref double pd_high,
                                                                         int l_ID);

        /// <summary>
        /// The integration time is passed by reference. After the call, pd_inttime holds whatever
        /// value the library left there, and the caller can read it back.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_ParaSetIntegrationTime"), PreserveSig]
        protected static extern int SDACQMP_ParaSetIntegrationTime(ref double pd_inttime, int l_ID);

        /// <summary>
        /// Has the same shape as SDACQMP_ParaSetIntegrationTime, a ref double and the device ID,
        /// but binds a different export.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_ParaSetIntegrationTimeForDeleting"), PreserveSig]
        protected static extern int SDACQMP_ParaSetIntegrationTimeForDeleting(ref double pd_inttime, int l_ID);

        /// <summary>
        /// The 2 and 3 variants take the time as a ref int instead of a ref double, so only whole
        /// values can be passed.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_ParaSetIntegrationTime2"), PreserveSig]
        protected static extern int SDACQMP_ParaSetIntegrationTime2(ref int pl_inttime, int l_ID);

        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_ParaSetIntegrationTime3"), PreserveSig]
        protected static extern int SDACQMP_ParaSetIntegrationTime3(ref int pl_inttime, int l_ID);

        /// <summary>
        /// These limits come back as ints, unlike the integration time limits, which come back as
        /// doubles.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_ParaGetIntensityLimits"), PreserveSig]
        protected static extern int SDACQMP_ParaGetIntensityLimits(ref int pl_low, ref int pl_high, int l_ID);

        /// <summary>
        /// A C# long is 64 bits, so pl_average is marshalled as a pointer to a 64-bit integer. The
        /// same holds for every ref long in this class: average, burst, flash mode and trigger
        /// timeout.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_ParaSetAverageNumber"), PreserveSig]
        protected static extern int SDACQMP_ParaSetAverageNumber(ref long pl_average, int l_ID);

        /// <summary>
        /// ParaGetAverageNumberLimit wraps this import and reports 100 when the DLL lacks the
        /// export.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_ParaGetAverageNumberLimit"), PreserveSig]
        protected static extern int SDACQMP_ParaGetAverageNumberLimit(ref long pl_MaxAverage, int l_ID);

        /// <summary>
        /// ParaSetBurstNumber wraps this import and returns 0 without touching pl_burst when the
        /// DLL lacks the export.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_ParaSetBurstNumber"), PreserveSig]
        protected static extern int SDACQMP_ParaSetBurstNumber(ref long pl_burst, int l_ID);

        /// <summary>
        /// ParaGetBurstNumberLimit wraps this import and reports 1 when the DLL lacks the export.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_ParaGetBurstNumberLimit"), PreserveSig]
        protected static extern int SDACQMP_ParaGetBurstNumberLimit(ref long pl_MaxBurst, int l_ID);

        /// <summary>
        /// Flash mode is set with two ints, active and mode, but SDACQMP_ParaGetHardwareFlashMode
        /// reads it back through a single ref long.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_ParaSetHardwareFlashMode2"), PreserveSig]
        protected static extern int SDACQMP_ParaSetHardwareFlashMode2(int l_active, int l_mode, int l_ID);

        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_ParaSetFlashPolarity"), PreserveSig]
        protected static extern int SDACQMP_ParaSetFlashPolarity(int l_mode, int l_ID);

        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_ParaGetHardwareFlashMode"), PreserveSig]
        protected static extern int SDACQMP_ParaGetHardwareFlashMode(ref long pl_active, int l_ID);

        /// <summary>
        /// The timeout travels by reference as a 64-bit value. DEFAULT_TIMEOUTTIME is an int
        /// constant and converts implicitly when stored in a long variable for this call.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_ParaSetExtTriggTimeout"), PreserveSig]
        protected static extern int SDACQMP_ParaSetExtTriggTimeout(ref long pl_timeouttime, int l_ID);

        /// <summary>
        /// This call is addressed by channel_ID rather than by device ID, and it has no l_ID
        /// parameter.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_ParaSetDarkCurrentCorrectionMode"), PreserveSig]
        protected static extern int SDACQMP_ParaSetDarkCurrentCorrectionMode(ref int channel_ID, int l_darkcorr);

        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_ParaSetInputSource"), PreserveSig]
        protected static extern int SDACQMP_ParaSetInputSource(int l_InSource, int l_ID);

        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_ParaSetInputLatchMode"), PreserveSig]
        protected static extern int SDACQMP_ParaSetInputLatchMode(int l_flags, int l_ID);

        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_ParaSetShutterPolarity"), PreserveSig]
        protected static extern int SDACQMP_ParaSetShutterPolarity(int l_shutterpolarity, int l_ID);

        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_ParaSetSpecBuffer"), PreserveSig]
        protected static extern int SDACQMP_ParaSetSpecBuffer(int l_SpecBufferSize, int l_ID);

        /// <summary>
        /// This import has no device ID. Its second parameter is a delay time, so the signature
        /// gives no way to direct the mode to a particular l_ID.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_ParaSetShutterControlMode"), PreserveSig]
        protected static extern int SDACQMP_ParaSetShutterControlMode(int l_shutter_ctrl_mode, int l_delaytime);

        /// <summary>
        /// The three single-output setters each take one level and the device ID.
        /// SDACQMP_IOSetDigOutputs sets several outputs in one call from a value and a mask.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_IOSetDigOutput1"), PreserveSig]
        protected static extern int SDACQMP_IOSetDigOutput1(int l_level, int l_ID);

        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_IOSetDigOutput2"), PreserveSig]
        protected static extern int SDACQMP_IOSetDigOutput2(int l_level, int l_ID);

        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_IOSetDigOutput3"), PreserveSig]
        protected static extern int SDACQMP_IOSetDigOutput3(int l_level, int l_ID);

        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_IOSetDigOutputs"), PreserveSig]
        protected static extern int SDACQMP_IOSetDigOutputs(int l_outputs, int l_mask, int l_ID);

        /// <summary>
        /// The single-input getters return the level through a ref int. IOGetDigInputsLegacy calls
        /// all three and packs each nonzero result into its own bit.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_IOGetDigInput1"), PreserveSig]
        protected static extern int SDACQMP_IOGetDigInput1(ref int pl_polarity, int l_ID);

        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_IOGetDigInput2"), PreserveSig]
        protected static extern int SDACQMP_IOGetDigInput2(ref int pl_polarity, int l_ID);

        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_IOGetDigInput3"), PreserveSig]
        protected static extern int SDACQMP_IOGetDigInput3(ref int pl_polarity, int l_ID);

        /// <summary>
        /// Reads several inputs at once under a mask. IOGetDigInputs prefers this export and
        /// switches to IOGetDigInputsLegacy for good the first time the DLL lacks it.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_IOGetDigInputs"), PreserveSig]
        protected static extern int SDACQMP_IOGetDigInputs(ref int pl_inputs, int l_mask, int l_ID);

        /// <summary>
        /// Takes a MUX mode and a channel number. The MUXMODES constants are NOT_AVAILABLE 0,
        /// SEQUENTIELL 1 and SIMULTAN 2, and DEFAULT_MUXMODE equals SEQUENTIELL.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_ParaSetMUXMode"), PreserveSig]
        protected static extern int SDACQMP_ParaSetMUXMode(int l_muxmode, int l_channelnr, int l_ID);

        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_ParaSetMUXActiveChannel"), PreserveSig]
        protected static extern int SDACQMP_ParaSetMUXActiveChannel(int l_channelnr, int l_ID);

        /// <summary>
        /// The activate and deactivate imports take only the device ID.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_SetInterfaceActive"), PreserveSig]
        protected static extern int SDACQMP_SetInterfaceActive(int l_ID);

        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_SetInterfaceInActive"), PreserveSig]
        protected static extern int SDACQMP_SetInterfaceInActive(int l_ID);

        //**********************************************************************************
        // Get data from internal memory
        //**********************************************************************************

        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_GetStoredRawData"), PreserveSig]
        protected static extern int SDACQMP_GetStoredRawData(
            ref int channel_ID,
            [In, Out] double[] pd_data);

        /// <summary>
        /// A second binding of the same export, for a two-dimensional array. A double[,] is stored
        /// contiguously in row-major order, and LPArray passes a pointer to its first element, so
        /// the library sees the rows laid end to end. For example, a [4, 256] array reaches it as
        /// 1024 consecutive doubles.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_GetStoredRawData"), PreserveSig]
        protected static extern int SDACQMP_GetStoredRawData(
            ref int channel_ID,
            [In, Out, MarshalAs(UnmanagedType.LPArray)]
            double[,] pd_data);

        /// <summary>
        /// The burst variant adds an index before the buffer. Doubles are blittable, so every
        /// double[] here is pinned and the library writes straight into the caller's storage. No
        /// length travels with the array, so the caller must size it for what the library writes.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_GetStoredRawDataBurst"), PreserveSig]
        protected static extern int SDACQMP_GetStoredRawDataBurst(
            ref int channel_ID,
            int l_index,
            [In, Out] double[] pd_data);

        /// <summary>
        /// Pixel numbers and dark-current data come back through caller-supplied double arrays, in
        /// the same way as raw data.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_GetStoredPixelnumber"), PreserveSig]
        protected static extern int SDACQMP_GetStoredPixelnumber(ref int channel_ID, [In, Out] double[] pd_data);

        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_GetStoredDarkcurrentData"), PreserveSig]
        protected static extern int SDACQMP_GetStoredDarkcurrentData(ref int channel_ID, [In, Out] double[] pd_data);

        /// <summary>
        /// Takes only the channel_ID, by reference.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_DeleteDarkcurrentData"), PreserveSig]
        protected static extern int SDACQMP_DeleteDarkcurrentData(ref int channel_ID);

        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_GetStoredDarkModeSettings"), PreserveSig
        ]
        protected static extern int SDACQMP_GetStoredDarkModeSettings(ref int channel_ID, ref int pl_darkcorr_done);

        /// <summary>
        /// The stored average and burst numbers come back as ref int, while the matching setters
        /// take ref long.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_GetStoredAverageNumber"), PreserveSig]
        protected static extern int SDACQMP_GetStoredAverageNumber(ref int channel_ID, ref int pl_average);

        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_GetStoredBurstNumber"), PreserveSig]
        protected static extern int SDACQMP_GetStoredBurstNumber(ref int channel_ID, ref int pl_burst);

        /// <summary>
        /// The stored integration time comes back as a double, matching
        /// SDACQMP_ParaSetIntegrationTime rather than the int variants.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_GetStoredIntegrationtime"), PreserveSig]
        protected static extern int SDACQMP_GetStoredIntegrationtime(ref int channel_ID, ref double pd_integrationtime);

        /// <summary>
        /// lIndex is passed by value. plCounter, the TIMEDATE_EXT and the ulong come back by
        /// reference. TIMEDATE_EXT holds only ushorts, so it travels as a plain pointer to 16
        /// bytes.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_GetStoredTimeStamp"), PreserveSig]
        protected static extern int SDACQMP_GetStoredTimeStamp(
                                                               ref int channel_ID,
                                                               int lIndex,
                                                               ref int plCounter,
                                                               ref TIMEDATE_EXT pTimeDateExt,
                                                               ref ulong pllTimeStampRelative_us);

        /// <summary>
        /// Four ref doubles carry results back. The caller's variables must be assigned before the
        /// call, and their starting values are passed in as well.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_GetStoredIntensity"), PreserveSig]
        protected static extern int SDACQMP_GetStoredIntensity(
                                                               ref int channel_ID,
                                                               ref double pd_MinCounts,
                                                               ref double pd_MaxCounts,
                                                               ref double pd_MinPercent,
                                                               ref double pd_MaxPercent);

        //**********************************************************************************
        // Operation electronics configuration
        //**********************************************************************************

        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_HWConfig_ChangeSensorParamsEx2"), PreserveSig]
        protected static extern int SDACQMP_HWConfig_ChangeSensorParamsEx2(
                                                                           int l_Reserved,
                                                                           ref SENSORPARAMS_X pspdata,
                                                                           int l_channel,
                                                                           int l_ID);

        /// <summary>
        /// Reading and changing use the same SENSORPARAMS_X shape and the same channel and device
        /// parameters. A caller can therefore read the struct, edit its fields and pass it back to
        /// SDACQMP_HWConfig_ChangeSensorParamsEx2.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_HWConfig_GetSensorParamsEx2"), PreserveSig]
        protected static extern int SDACQMP_HWConfig_GetSensorParamsEx2(
                                                                        int l_Reserved,
                                                                        ref SENSORPARAMS_X pspdata,
                                                                        int l_channel,
                                                                        int l_ID);

        /// <summary>
        /// MUX parameters go out as three ints, in the order type, port, assembly. The getter below
        /// returns them through three ref ints in the same order.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_HWConfig_ChangeMUXParams"), PreserveSig]
        protected static extern int SDACQMP_HWConfig_ChangeMUXParams(
                                                                     int l_MUXType,
                                                                     int l_port,
                                                                     int l_assembly,
                                                                     int l_ID);

        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_HWConfig_GetMUXParams"), PreserveSig]
        protected static extern int SDACQMP_HWConfig_GetMUXParams(
                                                                  ref int pl_MUXType,
                                                                  ref int pl_port,
                                                                  ref int pl_assembly,
                                                                  int l_ID);
        #endregion ===== extern function definitions ==========================================

        #region ===== Light Source function declarations =======================================
        //**********************************************************************************
        // Light Source interface through operation electronics
        //**********************************************************************************

        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_LS_Initialize"), PreserveSig]
        protected static extern int SDACQMP_LS_Initialize(int l_IF_ID, int l_LS_ID, int l_dummy, ref int pl_result);

        /// <summary>
        /// Every light-source import is addressed by a pair of IDs, l_IF_ID and l_LS_ID, instead of
        /// the single l_ID used elsewhere. The shutter and power calls add a timeout int.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_LS_OpenShutter"), PreserveSig]
        protected static extern int SDACQMP_LS_OpenShutter(int l_IF_ID, int l_LS_ID, int l_timeout);

        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_LS_CloseShutter"), PreserveSig]
        protected static extern int SDACQMP_LS_CloseShutter(int l_IF_ID, int l_LS_ID, int l_timeout);

        /// <summary>
        /// l_LS selects the source. The declared values are LS_HAL_ONLY 1, LS_D2_ONLY 2,
        /// LS_HAL_AND_D2 3 and LS_FLASH 4, and 3 is the same value as 1 | 2.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_LS_PowerON"), PreserveSig]
        protected static extern int SDACQMP_LS_PowerON(int l_IF_ID, int l_LS_ID, int l_LS, int l_timeout);

        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_LS_PowerOFF"), PreserveSig]
        protected static extern int SDACQMP_LS_PowerOFF(int l_IF_ID, int l_LS_ID, int l_LS, int l_timeout);

        /// <summary>
        /// Shutter position, status, temperature, remote status and flash rate all come back
        /// through a single ref int each.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_LS_GetShutterPosition"), PreserveSig]
        protected static extern int SDACQMP_LS_GetShutterPosition(int l_IF_ID, int l_LS_ID, ref int pl_position);

        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_LS_GetStatus"), PreserveSig]
        protected static extern int SDACQMP_LS_GetStatus(int l_IF_ID, int l_LS_ID, ref int pl_status);

        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_LS_GetActualTemperature"), PreserveSig]
        protected static extern int SDACQMP_LS_GetActualTemperature(int l_IF_ID, int l_LS_ID, ref int pl_temperature);

        /// <summary>
        /// Two ints follow the IDs and are passed by value, so nothing is written back.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_LS_SetTemperatureAlarm"), PreserveSig]
        protected static extern int SDACQMP_LS_SetTemperatureAlarm(int l_IF_ID, int l_LS_ID, int l_Tos, int l_Thyst);

        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_LS_GetRemoteStatus"), PreserveSig]
        protected static extern int SDACQMP_LS_GetRemoteStatus(int l_IF_ID, int l_LS_ID, ref int pl_rem_status);

        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_LS_SavePowerStatus"), PreserveSig]
        protected static extern int SDACQMP_LS_SavePowerStatus(int l_IF_ID, int l_LS_ID);

        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_LS_ReadFlashRate"), PreserveSig]
        protected static extern int SDACQMP_LS_ReadFlashRate(int l_IF_ID, int l_LS_ID, ref int pl_flashrate);

        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_LS_SetFlashCounter"), PreserveSig]
        protected static extern int SDACQMP_LS_SetFlashCounter(int l_IF_ID, int l_LS_ID, int l_counter);
        #endregion ===== Light Source function declarations =======================================

        #region ===== Operation electronics function declarations ==================================
        //**********************************************************************************
        // I2C extension
        //**********************************************************************************
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_I2C_Write_1"), PreserveSig]
        protected static extern int SDACQMP_I2C_Write_1(
            int l_device_address,
            [In, Out, MarshalAs(UnmanagedType.LPArray)] byte[] puc_wbuf,
            int l_bytes,
            int l_ID);

        /// <summary>
        /// Byte arrays are blittable, so [In, Out] with LPArray pins the buffer and the library
        /// reads or writes it in place. l_bytes is passed separately, and nothing here checks it
        /// against the array length.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_I2C_Read_1"), PreserveSig]
        protected static extern int SDACQMP_I2C_Read_1(
            int l_device_address,
            [In, Out, MarshalAs(UnmanagedType.LPArray)] byte[] puc_rbuf,
            int l_bytes,
            int l_ID);

        /// <summary>
        /// The _N forms and SDACQMP_I2C_Programming add l_index between the buffer and the byte
        /// count.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_I2C_Write_N"), PreserveSig]
        protected static extern int SDACQMP_I2C_Write_N(
            int l_device_address,
            [In, Out, MarshalAs(UnmanagedType.LPArray)] byte[] puc_wbuf,
            int l_index,
            int l_bytes,
            int l_ID);

        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_I2C_Read_N"), PreserveSig]
        protected static extern int SDACQMP_I2C_Read_N(
            int l_device_address,
            [In, Out, MarshalAs(UnmanagedType.LPArray)] byte[] puc_rbuf,
            int l_index,
            int l_bytes,
            int l_ID);

        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_I2C_Programming"), PreserveSig]
        protected static extern int SDACQMP_I2C_Programming(
            int l_device_address,
            [In, Out, MarshalAs(UnmanagedType.LPArray)] byte[] puc_wbuf,
            int l_index,
            int l_bytes,
            int l_ID);

        /// <summary>
        /// TEMPERATURE_RESULTS contains arrays, so the marshaller copies it into native memory and
        /// back rather than pinning it.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_I2C_GetAllTemperatures"), PreserveSig]
        protected static extern int SDACQMP_I2C_GetAllTemperatures(
                                                                   int l_reserved,
                                                                   ref TEMPERATURE_RESULTS p_temperature_results,
                                                                   int l_ID);

        /// <summary>
        /// Returns one reading through a ref float, a 32-bit value.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_I2C_GetTemperature"), PreserveSig]
        protected static extern int SDACQMP_I2C_GetTemperature(
                                                               int l_reserved,
                                                               int l_index,
                                                               ref float pf_temperature,
                                                               int l_ID);
        #endregion ===== Operation electronics function declarations ==============================


        //**********************************************************************************
        // FIFO data correction of raw data
        //**********************************************************************************
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_Linearization"), PreserveSig]
        protected static extern int SDACQMP_Linearization(int l_Enable, int l_ID);

        /// <summary>
        /// The per-channel linearization calls take the channel_ID by reference and have no device
        /// ID.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_LinearizationChannel"), PreserveSig]
        protected static extern int SDACQMP_LinearizationChannel(ref int channel_ID, int l_Enable);

        /// <summary>
        /// The file name is marshalled as LPStr, a null-terminated copy in the current ANSI code
        /// page, made only for the duration of the call.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_LinearizationChannelEx"), PreserveSig]
        protected static extern int SDACQMP_LinearizationChannelEx(
            ref int channel_ID,
            int l_Enable,
            [MarshalAs(UnmanagedType.LPStr)] string pszFileName);

        /// <summary>
        /// ParaLock and ParaUnlock take a reserved int and the device ID. The class does not pair
        /// them, so the caller must match each lock with an unlock.
        /// </summary>
        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_ParaLock"), PreserveSig]
        protected static extern int SDACQMP_ParaLock(int l_Reserved, int l_ID);

        [DllImport(_dll, CallingConvention = CallingConvention.StdCall,
                   EntryPoint = "SDACQMP_ParaUnlock"), PreserveSig]
        protected static extern int SDACQMP_ParaUnlock(int l_Reserved, int l_ID);


        #region HWSETTINGS struct

        /// <summary>
        /// Managed copy of the library's hardware-settings record, filled by
        /// SDACQMP_HWConfig_ParaGetHWConfigurationEx2. Under the default sequential layout it has a
        /// 16-byte header (4 + 4 × 2 + 4) followed by 16 SENSORCONFIG_X entries of 8 bytes each,
        /// 144 bytes in all. Changing the order, type or SizeConst of any field moves every offset
        /// after it.
        /// </summary>
        public struct HWSETTINGS_X
        {
            public int lSize;
            public short sIFType; // InterfaceType : PD_PCI01V1, PD_USB01, PD_ETH01, COE_USB11
            public short sFEEType; // FrontendType  : DIN_FEE, DIN_DSUB, DIN_AUX, FEE_HS, FEE_HSMO, FEE_1M_NMOS, FEE_1M_NIR, FEE_1M_CCD
            public short sMUXType; // MUXType       : NO_MUX, MUX_4P, MUX_8A, MUX_2OPT
            public short sNumSensorChannels;
            public int lReserved;

            /// <summary>
            /// ByValArray places the 16 entries inline in the struct rather than behind a pointer.
            /// This inline array is one reason HWSETTINGS_X is marshalled by copying.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public SENSORCONFIG_X[] scSensor;
            // SensorType       : SEN_PDA_JU_MB, ...
            // SensorLength     : PX256, PX512, PX1024
            // SensorPhysRows   : DEFAULT_SENSORROWS
        }

        #endregion

        #region TEMPERATURE_RESULTS struct

        /// <summary>
        /// Its layout is an int, two shorts, eight shorts and eight floats: 4 + 4 + 16 + 32 = 56
        /// bytes. This code never reads sNumVal, so the caller decides how many of the eight slots
        /// to use. The field named sReserrved is spelled as the code has it.
        /// </summary>
        public struct TEMPERATURE_RESULTS
        {
            public int lSize;
            public short sNumVal;
            public short sReserrved;

            /// <summary>
            /// Both arrays are fixed at 8 inline slots by SizeConst, so the layout does not change
            /// with the number of readings.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public short[] sAddress;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public float[] fTemperature;
        }

        #endregion

        #region TIMEDATE_EXT struct

        /// <summary>
        /// Eight ushort fields make 16 bytes with no padding, so the struct is blittable and
        /// GetStoredTimeStamp passes it by pointer without conversion. The order runs from usec to
        /// year and must stay as declared.
        /// </summary>
        public struct TIMEDATE_EXT
        {
            public ushort usec;
            public ushort msec;
            public ushort sec;
            public ushort min;
            public ushort hour;
            public ushort day;
            public ushort month;
            public ushort year;
        }

        #endregion

        #region structure declarations ==============================================

        //**********************************************************************************
        // Operation electronics configuration
        //**********************************************************************************
        public struct SENSORCOEFFS_X
        {
            /// <summary>
            /// Five consecutive doubles, 40 bytes. SENSORPARAMS_X embeds one of these as its last
            /// member.
            /// </summary>
            public double dC0;
            public double dC1;
            public double dC2;
            public double dC3;
            public double dC4;
        }

        /// <summary>
        /// Four shorts, 8 bytes. It serves both as the 16-slot array in HWSETTINGS_X and as the
        /// single config inside SENSORPARAMS_X. sSensorLength is a short, so its upper bound is
        /// 32767; the largest PX constant, PX8X1044 = 8 × 1044 = 8352, fits, as does PX8X532 = 8 ×
        /// 532 = 4256.
        /// </summary>
        public struct SENSORCONFIG_X
        {
            public short sSensorType;
            public short sSensorLength;
            public short sSensorBinAreas;
            public short sSensorPhysRows;
        }

        /// <summary>
        /// The layout is lSize 4 bytes, scfConfig 8, lReserved 4, then scoCoeffs at offset 16. The
        /// doubles therefore sit on an 8-byte boundary without padding, and the struct totals 16 +
        /// 40 = 56 bytes.
        /// </summary>
        public struct SENSORPARAMS_X
        {
            public int lSize;
            public SENSORCONFIG_X scfConfig;
            public int lReserved;
            public SENSORCOEFFS_X scoCoeffs;
        }

        //**********************************************************************************
        // Errorhandling
        //**********************************************************************************
        public struct LLErrorCodeInternal
        {
            public int l_errorlevel;
            public int l_errorcode;

            /// <summary>
            /// Under the default ANSI character set for structures, each char of this array travels
            /// as one byte, so the native block is 50 bytes. With the two ints before it, 8 + 50 =
            /// 58 pads to 60, so l_errorinfo sits at offset 60 and the struct totals 68 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50)]
            public char[] str_func_name;
            public int l_errorinfo;
            public int l_interfacenumber;
        }

        /// <summary>
        /// The record GetErrorCode hands to callers. It has the same ints, but the function name is
        /// a managed string. It is never passed to native code, so its layout carries no interop
        /// weight.
        /// </summary>
        public struct LLErrorCode
        {
            public int l_errorlevel;

            public int l_errorcode;

            public string str_func_name;
            public int l_errorinfo;
            public int l_interfacenumber;
        };

        #endregion

        /// <summary>
        /// Reads the library's error record into a temporary LLErrorCodeInternal, copies the four
        /// int fields across by name and turns the fixed name buffer into str_func_name. The fields
        /// are copied whatever status SDACQMP_GetErrorCode returns, and that status is returned
        /// unchanged.
        /// </summary>
        public int GetErrorCode(ref LLErrorCode p_errors)
        {
            LLErrorCodeInternal tmpInfo = new LLErrorCodeInternal();
            StringBuilder sb = new StringBuilder();
            int iResult = SDACQMP_GetErrorCode(ref tmpInfo);
            p_errors.l_errorcode = tmpInfo.l_errorcode;
            p_errors.l_errorinfo = tmpInfo.l_errorinfo;
            p_errors.l_errorlevel = tmpInfo.l_errorlevel;
            p_errors.l_interfacenumber = tmpInfo.l_interfacenumber;

            // Append copies exactly 50 chars, the whole SizeConst buffer, rather than stopping at
            // the first null. str_func_name is therefore always 50 characters long and keeps any
            // null characters after the name; trimming at the first '\0' gives the bare name.
            sb.Append(tmpInfo.str_func_name, 0, 50);

            p_errors.str_func_name = sb.ToString();

            return iResult;
        }

        public int ErrorMessages(int l_errMessages)
        {
            return SDACQMP_ErrorMessages(l_errMessages);
        }

        /// <summary>
        /// Forwards the three values in order. The last is the device ID.
        /// </summary>
        public int WarningMessagesEx(int l_warnings, int l_dialog, int l_ID)
        {
            return SDACQMP_WarningMessagesEx(l_warnings, l_dialog, l_ID);
        }

        /// <summary>
        /// Returns the native result, or 0 when the DLL lacks the SDACQMP_InitLibrary export, so a
        /// caller cannot tell those two cases apart. Only the missing-export case is caught. If the
        /// DLL itself cannot be loaded, the DllNotFoundException reaches the caller.
        /// </summary>
        public int InitLibrary(int lFlags, int lDeviceType, int lRes)
        {
            try
            {
                return SDACQMP_InitLibrary(lFlags, lDeviceType, lRes);
            }
            catch (EntryPointNotFoundException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Follows the same pattern as InitLibrary: a DLL without this export yields 0, and any
        /// other exception propagates.
        /// </summary>
        public int UnInitLibrary(int lRes)
        {
            try
            {
                return SDACQMP_UnInitLibrary(lRes);
            }
            catch (EntryPointNotFoundException)
            {
                return 0;
            }
        }

        //**********************************************************************************
        // Open and close operation electronics
        //**********************************************************************************
        public int OpenOperationElectronicsDeviceEx(
                                                    int l_initflags,
                                                    int l_cardtype,
                                                    int l_ID,
                                                    uint ulAddress,
                                                    uint ulPIN)
        {
            // Calls the Ex export with all five arguments. If the DLL lacks it, the catch retries
            // SDACQMP_OpenOperationElectronicsDevice with only l_initflags, l_cardtype and l_ID,
            // so ulAddress and ulPIN have no effect with such a DLL. The retry is not inside a
            // try, so if that export is absent too its exception reaches the caller.
            // DEFAULT_INTERFACECARD is 6, the same value as PD_USB01.
            int result;
            try
            {
                result = SDACQMP_OpenOperationElectronicsDeviceEx(l_initflags, l_cardtype, l_ID, ulAddress, ulPIN);
            }
            catch (EntryPointNotFoundException)
            {
                // Try old function
                result = SDACQMP_OpenOperationElectronicsDevice(l_initflags, l_cardtype, l_ID);
            }
            return result;
        }

        /// <summary>
        /// Initialize, deinitialize and close forward the device ID unchanged. The class keeps no
        /// record of opened devices, so pairing these calls is up to the caller.
        /// </summary>
        public int InitializeOperationElectronics(int l_initflags, int l_ID)
        {
            return SDACQMP_InitializeOperationElectronics(l_initflags, l_ID);
        }

        public int DeInitializeOperationElectronics(int l_ID)
        {
            return SDACQMP_DeInitializeOperationElectronics(l_ID);
        }

        public int CloseOperationElectronics(int l_ID)
        {
            return SDACQMP_CloseOperationElectronics(l_ID);
        }

        //**********************************************************************************
        // Channel-memory allocation
        //**********************************************************************************
        public int AllocRawData(ref int channel_ID)
        {
            // channel_ID is forwarded by reference, so any value the library writes into it
            // reaches the caller's variable. Later channel-addressed calls such as
            // GetStoredRawData receive whatever the caller then passes back.
            return SDACQMP_AllocRawData(ref channel_ID);
        }

        public int FreeRawData(ref int channel_ID)
        {
            return SDACQMP_FreeRawData(ref channel_ID);
        }

        /// <summary>
        /// The channel_ID goes by reference, and the channel number and device ID go by value, in
        /// the same order as the import.
        /// </summary>
        public int ParaSetMapping(ref int channel_ID, int l_channel, int l_ID)
        {
            return SDACQMP_ParaSetMapping(ref channel_ID, l_channel, l_ID);
        }

        //**********************************************************************************
        // Get spectra
        //**********************************************************************************
        public int GetSpectra(int l_ID)
        {
            return SDACQMP_GetSpectra(l_ID);
        }

        /// <summary>
        /// Passes lWithShutterCtrl through unchanged, so any int the caller chooses reaches the
        /// library.
        /// </summary>
        public int GetSpectraEx(int lWithShutterCtrl, int l_ID)
        {
            return SDACQMP_GetSpectraEx(lWithShutterCtrl, l_ID);
        }

        public int GetDarkCurrent(int l_ID)
        {
            return SDACQMP_GetDarkCurrent(l_ID);
        }

        public int GetDarkCurrentWithShutter(int l_delaytime, int l_ID)
        {
            return SDACQMP_GetDarkCurrentWithShutter(l_delaytime, l_ID);
        }

        /// <summary>
        /// Both counters are forwarded by reference, so the caller reads the results from its own
        /// variables after the call.
        /// </summary>
        public int GetBufferedSpectra(ref int pl_AcquiredSpectra, ref int pl_LostSpectra, int l_ID)
        {
            return SDACQMP_GetBufferedSpectra(ref pl_AcquiredSpectra, ref pl_LostSpectra, l_ID);
        }

        //**********************************************************************************
        // Change parameters
        //**********************************************************************************
        public int HWConfig_ParaGetHWConfigurationEx2(int l_Reserved, ref HWSETTINGS_X phwsdata, int l_ID)
        {
            // phwsdata is copied into native memory and back, so fields set by the library appear
            // in the caller's struct after the call returns.
            return SDACQMP_HWConfig_ParaGetHWConfigurationEx2(l_Reserved, ref phwsdata, l_ID);
        }

        /// <summary>
        /// Forwards the flag set and the mode as two separate ints, in that order. Combining flags
        /// with OR is left to the caller.
        /// </summary>
        public int ParaSetSensorWorkMode(int l_workflags, int l_sensorworkmode, int l_ID)
        {
            return SDACQMP_ParaSetSensorWorkMode(l_workflags, l_sensorworkmode, l_ID);
        }

        public int ParaGetIntegrationTimeLimits(ref double pd_low, ref double pd_high, int l_ID)
        {
            return SDACQMP_ParaGetIntegrationTimeLimits(ref pd_low, ref pd_high, l_ID);
        }

        /// <summary>
        /// Forwards pd_inttime by reference, so the caller sees any value the library leaves in it.
        /// </summary>
        public int ParaSetIntegrationTime(ref double pd_inttime, int l_ID)
        {
            return SDACQMP_ParaSetIntegrationTime(ref pd_inttime, l_ID);
        }

        public int ParaSetIntegrationTimeForDeleting(ref double pd_inttime, int l_ID)
        {
            return SDACQMP_ParaSetIntegrationTimeForDeleting(ref pd_inttime, l_ID);
        }

        public int ParaSetIntegrationTime2(ref int pl_inttime, int l_ID)
        {
            return SDACQMP_ParaSetIntegrationTime2(ref pl_inttime, l_ID);
        }

        public int ParaSetIntegrationTime3(ref int pl_inttime, int l_ID)
        {
            return SDACQMP_ParaSetIntegrationTime3(ref pl_inttime, l_ID);
        }

        public int ParaGetIntensityLimits(ref int pl_low, ref int pl_high, int l_ID)
        {
            return SDACQMP_ParaGetIntensityLimits(ref pl_low, ref pl_high, l_ID);
        }

        /// <summary>
        /// pl_average is a long here, but GetStoredAverageNumber returns an int, so the stored
        /// number is read back through a narrower type.
        /// </summary>
        public int ParaSetAverageNumber(ref long pl_average, int l_ID)
        {
            return SDACQMP_ParaSetAverageNumber(ref pl_average, l_ID);
        }

        /// <summary>
        /// If the DLL lacks the export, pl_MaxAverage is set to 100 and 0 is returned. A caller
        /// that uses the limit then works against 100 instead of a value from the library.
        /// </summary>
        public int ParaGetAverageNumberLimit(ref long pl_MaxAverage, int l_ID)
        {
            try
            {
                return SDACQMP_ParaGetAverageNumberLimit(ref pl_MaxAverage, l_ID);
            }
            catch (EntryPointNotFoundException)
            {
                pl_MaxAverage = 100;
                return 0;
            }
        }

        /// <summary>
        /// If the DLL lacks the export, it returns 0 and leaves pl_burst as passed.
        /// ParaGetBurstNumberLimit reports 1 in that same case.
        /// </summary>
        public int ParaSetBurstNumber(ref long pl_burst, int l_ID)
        {
            try
            {
                return SDACQMP_ParaSetBurstNumber(ref pl_burst, l_ID);
            }
            catch (EntryPointNotFoundException)
            {
                return 0;
            }
        }

        /// <summary>
        /// If the DLL lacks the export, pl_MaxBurst becomes 1 and 0 is returned. A caller bounded
        /// by this limit then uses a burst number of 1.
        /// </summary>
        public int ParaGetBurstNumberLimit(ref long pl_MaxBurst, int l_ID)
        {
            try
            {
                return SDACQMP_ParaGetBurstNumberLimit(ref pl_MaxBurst, l_ID);
            }
            catch (EntryPointNotFoundException)
            {
                pl_MaxBurst = 1;
                return 0;
            }
        }

        public int ParaSetHardwareFlashMode2(int l_active, int l_mode, int l_ID)
        {
            return SDACQMP_ParaSetHardwareFlashMode2(l_active, l_mode, l_ID);
        }

        public int ParaSetFlashPolarity(int l_polarity, int l_ID)
        {
            return SDACQMP_ParaSetFlashPolarity(l_polarity, l_ID);
        }

        /// <summary>
        /// The active state comes back as a 64-bit long, although ParaSetHardwareFlashMode2 sets it
        /// from an int.
        /// </summary>
        public int ParaGetHardwareFlashMode(ref long pl_active, int l_ID)
        {
            return SDACQMP_ParaGetHardwareFlashMode(ref pl_active, l_ID);
        }

        public int ParaSetExtTriggTimeout(ref long pl_timeouttime, int l_ID)
        {
            return SDACQMP_ParaSetExtTriggTimeout(ref pl_timeouttime, l_ID);
        }

        /// <summary>
        /// Addressed by the channel_ID, which is forwarded by reference, rather than by a device
        /// ID.
        /// </summary>
        public int ParaSetDarkCurrentCorrectionMode(ref int channel_ID, int l_darkcorr)
        {
            return SDACQMP_ParaSetDarkCurrentCorrectionMode(ref channel_ID, l_darkcorr);
        }

        public int ParaSetInputSource(int l_InSource, int l_ID)
        {
            return SDACQMP_ParaSetInputSource(l_InSource, l_ID);
        }

        public int ParaSetInputLatchMode(int l_flags, int l_ID)
        {
            return SDACQMP_ParaSetInputLatchMode(l_flags, l_ID);
        }

        public int ParaSetShutterPolarity(int l_shutterpolarity, int l_ID)
        {
            return SDACQMP_ParaSetShutterPolarity(l_shutterpolarity, l_ID);
        }

        public int ParaSetSpecBuffer(int l_SpecBufferSize, int l_ID)
        {
            return SDACQMP_ParaSetSpecBuffer(l_SpecBufferSize, l_ID);
        }

        /// <summary>
        /// No device ID is forwarded, because the second argument is a delay time. SCM_DEFAULT_MODE
        /// is 0, the same value as SCM_DEFAULT_OPEN.
        /// </summary>
        public int ParaSetShutterControlMode(int l_shutter_ctrl_mode, int l_delaytime)
        {
            return SDACQMP_ParaSetShutterControlMode(l_shutter_ctrl_mode, l_delaytime);
        }

        public int IOSetDigOutput1(int l_level, int l_ID)
        {
            return SDACQMP_IOSetDigOutput1(l_level, l_ID);
        }

        public int IOSetDigOutput2(int l_level, int l_ID)
        {
            return SDACQMP_IOSetDigOutput2(l_level, l_ID);
        }

        public int IOSetDigOutput3(int l_level, int l_ID)
        {
            return SDACQMP_IOSetDigOutput3(l_level, l_ID);
        }

        /// <summary>
        /// l_outputs and l_mask are forwarded unchanged. Unlike IOGetDigInputs, this wrapper has no
        /// fallback to the single-output calls.
        /// </summary>
        public int IOSetDigOutputs(int l_outputs, int l_mask, int l_ID)
        {
            return SDACQMP_IOSetDigOutputs(l_outputs, l_mask, l_ID);
        }

        public int IOGetDigInput1(ref int pl_polarity, int l_ID)
        {
            return SDACQMP_IOGetDigInput1(ref pl_polarity, l_ID);
        }

        public int IOGetDigInput2(ref int pl_polarity, int l_ID)
        {
            return SDACQMP_IOGetDigInput2(ref pl_polarity, l_ID);
        }

        public int IOGetDigInput3(ref int pl_polarity, int l_ID)
        {
            return SDACQMP_IOGetDigInput3(ref pl_polarity, l_ID);
        }

        /// <summary>
        /// Starts true and is only ever cleared, by IOGetDigInputs on the first
        /// EntryPointNotFoundException. Once false it stays false for the life of this instance, so
        /// later reads skip the masked export. The flag belongs to each instance, and the static
        /// IOGetDigInputsLegacy never touches it.
        /// </summary>
        bool _tryDigInMask = true;

        /// <summary>
        /// Tries the masked multi-input export while _tryDigInMask is true. When the DLL lacks it,
        /// the method clears the flag and answers from IOGetDigInputsLegacy, which ignores l_mask.
        /// For example, with inputs 1 and 2 high, the legacy path returns 3 whatever l_mask is.
        /// </summary>
        public int IOGetDigInputs(ref int pl_inputs, int l_mask, int l_ID)
        {
            if (_tryDigInMask)
            {
                try
                {
                    return SDACQMP_IOGetDigInputs(ref pl_inputs, l_mask, l_ID);
                }
                catch (EntryPointNotFoundException)
                {
                    // The flag is cleared before the fallback runs, so every later call goes
                    // straight to the else branch.
                    _tryDigInMask = false;
                    return IOGetDigInputsLegacy(ref pl_inputs, l_ID);
                }
            }
            else
                return IOGetDigInputsLegacy(ref pl_inputs, l_ID);
        }

        /// <summary>
        /// Builds the input bit mask from the three single-input calls, for libraries that lack
        /// SDACQMP_IOGetDigInputs. Input 1 adds 1, input 2 adds 2 and input 3 adds 4. For example,
        /// with inputs 1 and 3 high, the result is 1 + 4 = 5. pl_inputs is cleared first, so a value
        /// passed in is written over, as the masked call does. The mask is not applied here, and the
        /// return is always 0.
        /// </summary>
        public static int IOGetDigInputsLegacy(ref int pl_inputs, int l_ID)
        {
            pl_inputs = 0;
            // Each input read sits in its own try, so if the DLL lacks one input's export, only
            // that bit stays 0 and the other inputs are still read. For example, if only
            // SDACQMP_IOGetDigInput2 exists and reports high, the result is 2. The native return
            // codes are discarded.
            try
            { // IN_PIN_1
                // tempInValue is reset to 0 before each call, so an input whose call leaves it
                // unchanged counts as low.
                int tempInValue = 0;
                SDACQMP_IOGetDigInput1(ref tempInValue, l_ID);
                // Any nonzero level counts as high. Only the bit is kept, not the value itself.
                pl_inputs += (tempInValue != 0) ? 1 : 0;
            }
            catch (EntryPointNotFoundException) { }
            try
            { // IN_PIN_2
                int tempInValue = 0;
                SDACQMP_IOGetDigInput2(ref tempInValue, l_ID);
                // Input 2 sets bit 1, value 2.
                pl_inputs += (tempInValue != 0) ? 2 : 0;
            }
            catch (EntryPointNotFoundException) { }

            try
            { // IN_PIN_3
                int tempInValue = 0;
                SDACQMP_IOGetDigInput3(ref tempInValue, l_ID);
                // Input 3 sets bit 2, value 4. With all three inputs high, the result is 1 + 2 + 4
                // = 7.
                pl_inputs += (tempInValue != 0) ? 4 : 0;
            }
            catch (EntryPointNotFoundException) { }

            return 0;
        }

        public int ParaSetMUXMode(int l_muxmode, int l_channelnr, int l_ID)
        {
            return SDACQMP_ParaSetMUXMode(l_muxmode, l_channelnr, l_ID);
        }

        /// <summary>
        /// MAX_CHANNEL_NUMBER is 8, but nothing here checks l_channelnr against it, so any int
        /// reaches the library unchanged.
        /// </summary>
        public int ParaSetMUXActiveChannel(int l_channelnr, int l_ID)
        {
            return SDACQMP_ParaSetMUXActiveChannel(l_channelnr, l_ID);
        }

        /// <summary>
        /// Takes only the device ID, like SetInterfaceInActive below.
        /// </summary>
        public int SetInterfaceActive(int l_ID)
        {
            return SDACQMP_SetInterfaceActive(l_ID);
        }

        public int SetInterfaceInActive(int l_ID)
        {
            return SDACQMP_SetInterfaceInActive(l_ID);
        }

        //**********************************************************************************
        // Get data from internal memory
        //**********************************************************************************
        public int GetStoredRawData(
            ref int channel_ID,
            [In, Out] double[] pd_data)
        {
            // pd_data is pinned for the call and filled in place. No length is passed, so the
            // array must already be large enough for the channel's data. The [In, Out] attributes
            // on these managed parameters have no effect on managed-to-managed calls; the extern
            // declaration governs the marshalling.
            return SDACQMP_GetStoredRawData(ref channel_ID, pd_data);
        }

        public int GetStoredRawData(
            ref int channel_ID,
            [In, Out] double[,] pd_data)
        {
            // The 2D overload hands the same export a pointer to the first element of the
            // rectangular array. For example, a [2, 1024] array is seen as 2048 consecutive
            // doubles, row 0 first.
            return SDACQMP_GetStoredRawData(ref channel_ID, pd_data);
        }

        public int GetStoredRawDataBurst(
            ref int channel_ID,
            int l_index,
            [In, Out] double[] pd_data)
        {
            // l_index is forwarded between the channel_ID and the buffer, which is filled in place
            // like the raw-data buffer.
            return SDACQMP_GetStoredRawDataBurst(ref channel_ID, l_index, pd_data);
        }

        public int GetStoredPixelnumber(ref int channel_ID, [In, Out] double[] pd_data)
        {
            return SDACQMP_GetStoredPixelnumber(ref channel_ID, pd_data);
        }

        public int GetStoredDarkcurrentData(ref int channel_ID, [In, Out] double[] pd_data)
        {
            return SDACQMP_GetStoredDarkcurrentData(ref channel_ID, pd_data);
        }

        /// <summary>
        /// Forwards only the channel_ID, by reference.
        /// </summary>
        public int DeleteDarkcurrentData(ref int channel_ID)
        {
            return SDACQMP_DeleteDarkcurrentData(ref channel_ID);
        }

        public int GetStoredDarkModeSettings(ref int channel_ID, ref int pl_darkcorr_done)
        {
            return SDACQMP_GetStoredDarkModeSettings(ref channel_ID, ref pl_darkcorr_done);
        }

        /// <summary>
        /// pl_average is an int here, while ParaSetAverageNumber takes a long.
        /// </summary>
        public int GetStoredAverageNumber(ref int channel_ID, ref int pl_average)
        {
            return SDACQMP_GetStoredAverageNumber(ref channel_ID, ref pl_average);
        }

        public int GetStoredBurstNumber(ref int channel_ID, ref int pl_burst)
        {
            // pl_burst is an int here, while ParaSetBurstNumber takes a long.
            return SDACQMP_GetStoredBurstNumber(ref channel_ID, ref pl_burst);
        }

        public int GetStoredIntegrationtime(ref int channel_ID, ref double pd_integrationtime)
        {
            return SDACQMP_GetStoredIntegrationtime(ref channel_ID, ref pd_integrationtime);
        }

        public int GetStoredTimeStamp(
                                      ref int channel_ID,
                                      int lIndex,
                                      ref int plCounter,
                                      ref TIMEDATE_EXT pTimeDateExt,
                                      ref ulong pllTimeStampRelative_us)
        {
            // All four output arguments are forwarded by reference, so the caller's variables
            // receive the results directly. lIndex is passed by value.
            return SDACQMP_GetStoredTimeStamp(
                                              ref channel_ID,
                                              lIndex,
                                              ref plCounter,
                                              ref pTimeDateExt,
                                              ref pllTimeStampRelative_us);
        }

        public int GetStoredIntensity(ref int channel_ID, ref double pd_MinCounts, ref double pd_MaxCounts, ref double pd_MinPercent, ref double pd_MaxPercent)
        {
            // All four doubles are forwarded by reference, in the same order as the import.
            return SDACQMP_GetStoredIntensity(ref channel_ID, ref pd_MinCounts, ref pd_MaxCounts, ref pd_MinPercent, ref pd_MaxPercent);
        }

        //**********************************************************************************
        // Operation electronics configuration
        //**********************************************************************************
        public int HWConfig_ChangeSensorParamsEx2(int l_Reserved, ref SENSORPARAMS_X pspdata, int l_channel, int l_ID)
        {
            // The struct is copied to native memory and back, so the caller also sees any field
            // values the library leaves in it.
            return SDACQMP_HWConfig_ChangeSensorParamsEx2(l_Reserved, ref pspdata, l_channel, l_ID);
        }

        public int HWConfig_GetSensorParamsEx2(int l_Reserved, ref SENSORPARAMS_X pspdata, int l_channel, int l_ID)
        {
            return SDACQMP_HWConfig_GetSensorParamsEx2(l_Reserved, ref pspdata, l_channel, l_ID);
        }

        public int HWConfig_ChangeMUXParams(int l_MUXType, int l_port, int l_assembly, int l_ID)
        {
            // The three MUX values and the device ID are forwarded by value. HWConfig_GetMUXParams
            // reads them back in the same order.
            return SDACQMP_HWConfig_ChangeMUXParams(l_MUXType, l_port, l_assembly, l_ID);
        }

        public int HWConfig_GetMUXParams(ref int pl_MUXType, ref int pl_port, ref int pl_assembly, int l_ID)
        {
            return SDACQMP_HWConfig_GetMUXParams(ref pl_MUXType, ref pl_port, ref pl_assembly, l_ID);
        }


        //**********************************************************************************
        // Operation electronics function definitions
        //**********************************************************************************
        #region ===== Light Source interface functions through the operation electronics ===========

        public int Initialize(int l_IF_ID, int l_LS_ID, int l_dummy, ref int pl_result)
        {
            // Named Initialize, without the LS_ prefix that the other light-source wrappers use.
            // pl_result is passed by reference, and l_dummy is forwarded as given.
            return SDACQMP_LS_Initialize(l_IF_ID, l_LS_ID, l_dummy, ref pl_result);
        }

        public int LS_OpenShutter(int l_IF_ID, int l_LS_ID, int l_timeout)
        {
            return SDACQMP_LS_OpenShutter(l_IF_ID, l_LS_ID, l_timeout);
        }

        public int LS_CloseShutter(int l_IF_ID, int l_LS_ID, int l_timeout)
        {
            return SDACQMP_LS_CloseShutter(l_IF_ID, l_LS_ID, l_timeout);
        }

        public int LS_PowerON(int l_IF_ID, int l_LS_ID, int l_LS, int l_timeout)
        {
            // l_LS and l_timeout are passed through unchanged. LS_PowerOFF below takes the same
            // four arguments.
            return SDACQMP_LS_PowerON(l_IF_ID, l_LS_ID, l_LS, l_timeout);
        }

        public int LS_PowerOFF(int l_IF_ID, int l_LS_ID, int l_LS, int l_timeout)
        {
            return SDACQMP_LS_PowerOFF(l_IF_ID, l_LS_ID, l_LS, l_timeout);
        }

        public int LS_GetShutterPosition(int l_IF_ID, int l_LS_ID, ref int pl_position)
        {
            return SDACQMP_LS_GetShutterPosition(l_IF_ID, l_LS_ID, ref pl_position);
        }

        public int LS_GetStatus(int l_IF_ID, int l_LS_ID, ref int pl_status)
        {
            return SDACQMP_LS_GetStatus(l_IF_ID, l_LS_ID, ref pl_status);
        }

        public int LS_GetActualTemperature(int l_IF_ID, int l_LS_ID, ref int pl_temperature)
        {
            return SDACQMP_LS_GetActualTemperature(l_IF_ID, l_LS_ID, ref pl_temperature);
        }

        public int LS_SetTemperatureAlarm(int l_IF_ID, int l_LS_ID, int l_Tos, int l_Thyst)
        {
            return SDACQMP_LS_SetTemperatureAlarm(l_IF_ID, l_LS_ID, l_Tos, l_Thyst);
        }

        public int LS_GetRemoteStatus(int l_IF_ID, int l_LS_ID, ref int pl_rem_status)
        {
            return SDACQMP_LS_GetRemoteStatus(l_IF_ID, l_LS_ID, ref pl_rem_status);
        }

        public int LS_SavePowerStatus(int l_IF_ID, int l_LS_ID)
        {
            return SDACQMP_LS_SavePowerStatus(l_IF_ID, l_LS_ID);
        }

        public int LS_ReadFlashRate(int l_IF_ID, int l_LS_ID, ref int pl_flashrate)
        {
            // The flash rate comes back through the caller's ref int.
            return SDACQMP_LS_ReadFlashRate(l_IF_ID, l_LS_ID, ref pl_flashrate);
        }
        public int LS_SetFlashCounter(int l_IF_ID, int l_LS_ID, int l_counter)
        {
            return SDACQMP_LS_SetFlashCounter(l_IF_ID, l_LS_ID, l_counter);
        }
        #endregion ===== Light Source interface functions through the operation electronics ...========

        #region ===== operation electronics functions: Low level functions of the I2C extension ...===
        /// <summary>
        /// The buffer and byte count pass straight through. The array is pinned for the call, so
        /// the library works directly on the caller's bytes.
        /// </summary>
        public int I2C_Write_1(int l_device_address, [In, Out] byte[] puc_wbuf, int l_bytes, int l_ID)
        {
            return SDACQMP_I2C_Write_1(l_device_address, puc_wbuf, l_bytes, l_ID);
        }

        public int I2C_Read_1(int l_device_address, [In, Out] byte[] puc_rbuf, int l_bytes, int l_ID)
        {
            return SDACQMP_I2C_Read_1(l_device_address, puc_rbuf, l_bytes, l_ID);
        }

        /// <summary>
        /// l_index and l_bytes are forwarded without being checked against the buffer length.
        /// </summary>
        public int I2C_Write_N(int l_device_address, [In, Out] byte[] puc_wbuf, int l_index, int l_bytes, int l_ID)
        {
            return SDACQMP_I2C_Write_N(l_device_address, puc_wbuf, l_index, l_bytes, l_ID);
        }

        public int I2C_Read_N(int l_device_address, [In, Out] byte[] puc_rbuf, int l_index, int l_bytes, int l_ID)
        {
            return SDACQMP_I2C_Read_N(l_device_address, puc_rbuf, l_index, l_bytes, l_ID);
        }

        public int I2C_Programming(int l_device_address, [In, Out] byte[] puc_wbuf, int l_index, int l_bytes, int l_ID)
        {
            return SDACQMP_I2C_Programming(l_device_address, puc_wbuf, l_index, l_bytes, l_ID);
        }

        public int I2C_GetAllTemperatures(
                                          int l_reserved,
                                          ref TEMPERATURE_RESULTS p_temperature_results,
                                          int l_ID)
        {
            // TEMPERATURE_RESULTS is copied in and out because of its inline arrays. The caller
            // reads sNumVal and both arrays from its own variable afterwards.
            return SDACQMP_I2C_GetAllTemperatures(l_reserved, ref p_temperature_results, l_ID);
        }

        /// <summary>
        /// The wrapper's parameter is named l_address, but it goes into the import's l_index slot
        /// unchanged.
        /// </summary>
        public int I2C_GetTemperature(int l_reserved, int l_address, ref float pf_temperature, int l_ID)
        {
            return SDACQMP_I2C_GetTemperature(l_reserved, l_address, ref pf_temperature, l_ID);
        }
        #endregion ===== operation electronics functions: Low level functions of the I2C extension =====

        //**********************************************************************************
        // FIFO data correction of raw data
        //**********************************************************************************
        public int Linearization(int l_Enable, int l_ID)
        {
            return SDACQMP_Linearization(l_Enable, l_ID);
        }

        public int LinearizationChannel(ref int channel_ID, int l_Enable)
        {
            return SDACQMP_LinearizationChannel(ref channel_ID, l_Enable);
        }

        public int LinearizationChannelEx(ref int channel_ID, int l_Enable, string pszFileName)
        {
            // pszFileName is converted to an ANSI string only for the duration of the call.
            // channel_ID is forwarded by reference.
            return SDACQMP_LinearizationChannelEx(ref channel_ID, l_Enable, pszFileName);
        }

        //**********************************************************************************
        // exclusive access support
        //**********************************************************************************

        public int ParaLock(int l_Reserved, int l_ID)
        {
            // Forwards the reserved value and the device ID. ParaUnlock takes the same pair.
            return SDACQMP_ParaLock(l_Reserved, l_ID);
        }

        public int ParaUnlock(int l_Reserved, int l_ID)
        {
            return SDACQMP_ParaUnlock(l_Reserved, l_ID);
        }
    }
}
