/*
 * Wraps a native acquisition library, exported under the same function names by a 32-bit DLL and a
 * 64-bit DLL, as instance methods that return the native int result unchanged. Each native
 * function is declared twice as a protected static extern, once per DLL, and each public method
 * checks Environment.Is64BitProcess on every call to pick the matching import. The class keeps no
 * state of its own: devices and channels are addressed by the l_ID and channel_ID integers the
 * caller passes in, and all state lives in the native library. The nested structs mirror native
 * memory layouts for the calls that exchange records, and the constants name the codes and flags
 * passed as plain ints. Four methods catch EntryPointNotFoundException and answer with a fixed
 * result or a fallback call instead of throwing.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace CALREFEN.Driver.Callalia {
	/// <summary>
	/// Holds no fields, and every public method only forwards to static externs, so any number of
	/// instances behave the same and share whatever the native library holds. Methods are instance
	/// methods, so callers need an object even though nothing per-instance is read.
	/// </summary>
	public class CSDACQ32MP {
		/// <summary>
		/// Four shorts with the default sequential layout, 8 bytes in all with no padding. The same
		/// record sits inline in SENSORPARAMS_X and sixteen times in HWSETTINGS_X, so its field
		/// order and types must stay in step with the native definition or both outer records
		/// shift.
		/// </summary>
		public struct SENSORCONFIG_X {
			public short sSensorType;
			public short sSensorLength;
			public short sSensorBinAreas;
			public short sSensorPhysRows;
		}

		/// <summary>
		/// Five doubles, 40 bytes, laid out in declaration order; it occupies the tail of
		/// SENSORPARAMS_X, so adding or reordering a member moves every byte after it on the native
		/// side.
		/// </summary>
		public struct SENSORCOEFFS_X {
			public double dC0;
			public double dC1;
			public double dC2;
			public double dC3;
			public double dC4;
		}

		/// <summary>
		/// Sequential layout with natural alignment: lSize at offset 0, scfConfig at 4 to 11,
		/// lReserved at 12 to 15, and scoCoeffs at 16, which keeps the doubles 8-byte aligned
		/// without padding, giving 56 bytes total. HWConfig_GetSensorParamsEx2 and
		/// HWConfig_ChangeSensorParamsEx2 both pass this record by reference.
		/// </summary>
		public struct SENSORPARAMS_X {
			/// <summary>
			/// Nothing in this class fills lSize; it reaches the native side exactly as the caller
			/// set it.
			/// </summary>
			public int lSize;
			public SENSORCONFIG_X scfConfig;
			public int lReserved;
			public SENSORCOEFFS_X scoCoeffs;
		}

		/// <summary>
		/// Laid out as lSize (4 bytes), four shorts (8 bytes), lReserved (4 bytes), then 16 inline
		/// SENSORCONFIG_X records of 8 bytes each, so 4 + 8 + 4 + 128 = 144 bytes cross the
		/// boundary. It travels by reference through HWConfig_ParaGetHWConfigurationEx2.
		/// </summary>
		public struct HWSETTINGS_X {
			public int lSize;
			public short sIFType;
			public short sFEEType;
			public short sMUXType;
			public short sNumSensorChannels;
			public int lReserved;
			/// <summary>
			/// ByValArray embeds all 16 records directly in the structure rather than passing a
			/// pointer, so the native side sees one contiguous block; after the call the marshaler
			/// hands back a managed array of 16 entries.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16, ArraySubType = UnmanagedType.Struct)]
			public SENSORCONFIG_X[] scSensor;
		}

		/// <summary>
		/// Caller-facing error record: GetErrorCode fills it by copying the numeric fields from
		/// LLErrorCodeInternal and turning the fixed character buffer into a string. It is never
		/// handed to native code, so its string field needs no marshaling attributes.
		/// </summary>
		public struct LLErrorCode {
			public int l_errorlevel;
			public int l_errorcode;
			public string str_func_name;
			public int l_errorinfo;
			public int l_interfacenumber;
		}

		/// <summary>
		/// The record the native error call actually writes into; explicit sequential layout keeps
		/// the four ints and the inline text buffer in the order given here.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct LLErrorCodeInternal {
			public int l_errorlevel;
			public int l_errorcode;
			/// <summary>
			/// Inline 50-element character buffer between l_errorcode and l_errorinfo, rather than
			/// a pointer; the count GetErrorCode passes to StringBuilder.Append has the same value,
			/// 50.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 50)]public char[] str_func_name;
			public int l_errorinfo;
			public int l_interfacenumber;
		}

		/// <summary>
		/// Marshaled size is 4 + 2 + 2 + 16 + 32 = 56 bytes: lSize, two shorts, 8 inline shorts,
		/// then 8 inline floats. I2C_GetAllTemperatures fills it by reference.
		/// </summary>
		public struct TEMPERATURE_RESULTS {
			public int lSize;
			public short sNumVal;
			public short sReserrved;
			/// <summary>
			/// Both arrays are fixed at 8 inline slots, with I2 giving 2-byte elements here and R4
			/// giving 4-byte floats below, so neither can hold more than 8 values.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8, ArraySubType = UnmanagedType.I2)]
			public short[] sAddress;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8, ArraySubType = UnmanagedType.R4)]
			public float[] fTemperature;
		}

		/// <summary>
		/// Eight 16-bit unsigned fields, 16 bytes in declaration order; GetStoredTimeStamp fills
		/// one by reference alongside a counter and a 64-bit relative stamp.
		/// </summary>
		public struct TIMEDATE_EXT {
			public ushort usec;
			public ushort msec;
			public ushort sec;
			public ushort min;
			public ushort hour;
			public ushort day;
			public ushort month;
			public ushort year;
		}

		/// <summary>
		/// DllImport binds a library lazily at the first call of an import, so as long as every
		/// wrapper keeps its Is64BitProcess check, a 32-bit process only ever loads _dll and a
		/// 64-bit process only _dll64. Calling an import of the other bitness would make the
		/// runtime try to load a DLL the process cannot use.
		/// </summary>
		private const string _dll64 = @"sdacq64mp.dll";
		private const string _dll = @"sdacq32mp.dll";

		/// <summary>
		/// Card-type codes; DEFAULT_INTERFACECARD aliases PD_USB01, so it equals 6, and changing
		/// the alias changes the default without touching callers.
		/// </summary>
		public const int PD_PCI01V1 = 4;
		public const int PD_USB01 = 6;
		public const int PD_ETH01 = 7;
		public const int COE_USB11 = 9;
		public const int DEV_SIMUL = 10;
		public const int SEU_CGS = 12;
		public const int CME_USB = 13;
		public const int CFE_USB11 = 14;
		public const int DEFAULT_INTERFACECARD = PD_USB01;

		/// <summary>
		/// Input-source codes; the values are not contiguous, so code that loops over a range of
		/// them would hit the unused value 2.
		/// </summary>
		public const int DIN_FEE = 0;
		public const int DIN_DSUB = 1;
		public const int DIN_AUX = 3;

		/// <summary>
		/// Front-end type codes; DEFAULT_FEETYPE aliases FEE_HS, giving 3.
		/// </summary>
		public const int FEE_HS = 3;
		public const int FEE_HSMO = 6;
		public const int FEE_1M_NMOS = 9;
		public const int FEE_1M_NIR = 10;
		public const int FEE_1M_CCD = 11;
		public const int DEFAULT_FEETYPE = FEE_HS;

		/// <summary>
		/// MUX type codes; the default is NO_MUX, value 0, and sMUXType in HWSETTINGS_X is a short,
		/// so all of these fit it.
		/// </summary>
		public const int NO_MUX = 0;
		public const int MUX_4P = 4;
		public const int MUX_8A = 5;
		public const int MUX_2OPT = 6;
		public const int MUX_FSM = 7;
		public const int DEFAULT_MUXTYPE = NO_MUX;

		/// <summary>
		/// Sensor type codes, listed out of numeric order; the largest, SEN_GEN_XX_CFGFILE at 128,
		/// still fits the short sSensorType field of SENSORCONFIG_X.
		/// </summary>
		public const int SEN_PDA_HA_S390X = 0;
		public const int SEN_CCD_HA_S7030_4 = 7;
		public const int SEN_CCD_HA_S7010_1 = 8;
		public const int SEN_CCD_HA_S9840 = 23;
		public const int SEN_CCD_HA_S11071 = 24;
		public const int SEN_PDA_SU_LX_LD = 5;
		public const int SEN_PDA_HA_G92XX = 13;
		public const int SEN_PDA_HA_G9212_14 = 21;
		public const int SEN_PDA_JU_MB = 3;
		public const int SEN_SS_CZ_MMS = 16;
		public const int SEN_SS_CZ_MMS_UV = 1;
		public const int SEN_SS_CZ_MCS = 2;
		public const int SEN_SS_CZ_MCS_CCD = 17;
		public const int SEN_SS_CZ_PGS_NIR_17_SUI = 14;
		public const int SEN_SS_CZ_PGS_NIR_22_HPK = 15;
		public const int SEN_SS_CZ_MMS_NIR_17 = 18;
		public const int SEN_SS_CZ_MMS_NIR_17_HR = 19;
		public const int SEN_SS_CZ_MMS_NIR_17_JU = 20;
		public const int SEN_HEAD_HA_C806X = 10;
		public const int SEN_HEAD_HA_C7221 = 4;
		public const int SEN_HEAD_HA_C702X = 9;
		public const int SEN_HEAD_HA_C704X = 6;
		public const int SEN_HEAD_HA_C5964 = 11;
		public const int SEN_GEN_XX_CFGFILE = 128;

		/// <summary>
		/// Pixel counts; the two multiplied entries work out to 8 * 532 = 4256 and 8 * 1044 = 8352,
		/// both well inside the short range of sSensorLength.
		/// </summary>
		public const int PX128 = 128;
		public const int PX256 = 256;
		public const int PX512 = 512;
		public const int PX532 = 532;
		public const int PX1024 = 1024;
		public const int PX1044 = 1044;
		public const int PX2048 = 2048;
		public const int PX2068 = 2068;
		public const int PX2080 = 2080;     
		public const int PX8X532 = 8 * PX532;
		public const int PX8X1044 = 8 * PX1044;
		public const int PX738 = 738;
		public const int DEFAULT_SENSORLENGTH = PX256;
   
		/// <summary>
		/// One row by default, matching the short sSensorPhysRows field.
		/// </summary>
		public const int DEFAULT_SENSORROWS = 1;

		/// <summary>
		/// Modes for ParaSetMUXMode-style values; DEFAULT_MUXMODE aliases SEQUENTIELL, so it is 1,
		/// and NOT_AVAILABLE is 0.
		/// </summary>
		public const int NOT_AVAILABLE = 0;
		public const int SEQUENTIELL = 1;
		public const int SIMULTAN = 2;
		public const int DEFAULT_MUXMODE = SEQUENTIELL;

		/// <summary>
		/// Channel numbers start at 1, not 0, so CHANNEL_8 and MAX_CHANNEL_NUMBER are both 8; code
		/// that indexes a zero-based array with them must subtract one.
		/// </summary>
		public const int CHANNEL_1 = 1;
		public const int CHANNEL_2 = 2;
		public const int CHANNEL_3 = 3;
		public const int CHANNEL_4 = 4;
		public const int CHANNEL_5 = 5;
		public const int CHANNEL_6 = 6;
		public const int CHANNEL_7 = 7;
		public const int CHANNEL_8 = 8;
		public const int MAX_CHANNEL_NUMBER = CHANNEL_8;
		/// <summary>
		/// A separate numbering from the CHANNEL_ values: MUX_FSM_3CH through MUX_FSM_9CH are 1 to
		/// 4, so they overlap CHANNEL_1 through CHANNEL_4 numerically and only the constant name
		/// tells them apart.
		/// </summary>
		public const int MUX_FSM_3CH = 1;
		public const int MUX_FSM_4CH = 2;
		public const int MUX_FSM_6CH = 3;
		public const int MUX_FSM_9CH = 4;
   
		/// <summary>
		/// An average count of 1 and a timeout value of 60000; the units of the timeout are not
		/// stated here.
		/// </summary>
		public const int DEFAULT_AVERAGE = 1;
		public const int DEFAULT_TIMEOUTTIME = 60000;

		/// <summary>
		/// Two polarity codes, 0 and 1; the default is the 0 entry.
		/// </summary>
		public const int SHUTTER_POL_POSITIV = 0;
		public const int SHUTTER_POL_NEGATIV = 1;
		public const int DEFAULT_SHUTTER_POL = SHUTTER_POL_POSITIV;

		public const int DEFAULT_CHANNEL_NUMBER = CHANNEL_1;

		/// <summary>
		/// Acquisition and trigger mode codes form one running series from 1 to 13 across this
		/// block and the next, so each value is unique among them.
		/// </summary>
		public const int StartNewScanWithCleaning = 1;
		public const int StartNewScanWithoutCleaning = 2;
		public const int SyncToContScan = 3;

		public const int ExternalTriggerSlope = 4;
		public const int ExternalTriggerPulse = 5;
		public const int GetLastScan = 6;
		public const int GetBufferedScan = 7;
		public const int ExternalTriggerSlopeWithCleaning = 8;
		public const int ExternalTriggerPulseWithCleaning = 9;
		public const int ExternalTriggerScanSlope = 10;
		public const int ExternalTriggerScanPulse = 11;
		public const int ExternalTriggerCycleSlope_WithCleaningSync = 12;
		public const int ExternalTriggerCyclePulse_WithCleaningSync = 13;

		//Just for internal usage , shows , that the function is called by the GetBuffered function ...
		public const int ExternalTriggerScanSlope_Buffered = 48;
		/// <summary>
		/// The buffered variants continue as a contiguous run, 48 to 51, well apart from the 1 to
		/// 13 series above, so they cannot collide with it.
		/// </summary>
		public const int ExternalTriggerScanPulse_Buffered = 49;
		public const int ExternalTriggerCycleSlope_Buffered = 50;
		public const int ExternalTriggerCyclePulse_Buffered = 51;

		/// <summary>
		/// A C# const may refer to constants declared after it, so this resolves to 0x0001 | 0x0002
		/// = 0x0003, leaving SWM_ENABLE_EXTTRIG_READY_SIGNAL (0x0004) off by default.
		/// </summary>
		public const int DEFAULT_SENSOR_WORK_MODE = SWM_SUPPRESS_ERROR_MESSAGES | SWM_SUPPRESS_FIFO_OVERFLOW_PROT;
		/// <summary>
		/// Single-bit flags, 1, 2 and 4, so they combine with bitwise OR without overlap; all three
		/// together make 0x0007.
		/// </summary>
		public const int SWM_SUPPRESS_ERROR_MESSAGES = 0x0001;
		public const int SWM_SUPPRESS_FIFO_OVERFLOW_PROT = 0x0002;
		public const int SWM_ENABLE_EXTTRIG_READY_SIGNAL = 0x0004;

		/// <summary>
		/// Named numeric error and warning codes.
		/// </summary>
		public const int WARNING_SPECTRAL_DATA_LOST = 51;
		public const int TIMEOUT_EXT_TRIGG = 113;
		public const int FIRMWARE_OR_DRIVER_DOES_NOT_SUPPORT_FUNCTION = 310;
		public const int INVALID_PARAMETER_VALUE = 505;
		public const int FUNCTION_NOT_AVAILABLE = 506;

		/// <summary>
		/// Single-bit warning flags plus an all-clear value of 0; for example WNG_ADC_OVERFLOW |
		/// WNG_FIFO_OVERFLOW gives 0x05, and WNG_DISABLE_ALL sets no bit.
		/// </summary>
		public const int WNG_DISABLE_ALL = 0x00;
		public const int WNG_ADC_OVERFLOW = 0x01;
		public const int WNG_SPEC_BUFFER_OVERFLOW = 0x02;
		public const int WNG_FIFO_OVERFLOW = 0x04;

		/// <summary>
		/// Default timeouts, 80000 and 1000; the units are not stated here.
		/// </summary>
		public const int LS_DEF_TIMEOUT_LAMPS = 80000;
		public const int LS_DEF_TIMEOUT_SHUTTER = 1000;

		/// <summary>
		/// LS_HAL_AND_D2 is numerically LS_HAL_ONLY | LS_D2_ONLY (1 | 2 = 3), while LS_FLASH at 4
		/// stands on a bit of its own.
		/// </summary>
		public const int LS_HAL_ONLY = 1;
		public const int LS_D2_ONLY = 2;
		public const int LS_HAL_AND_D2 = 3;
		public const int LS_FLASH = 4;

		/// <summary>
		/// Flash state codes, 0 and 1.
		/// </summary>
		public const int LS_FLASH_STATE_MANUALLY = 0;
		public const int LS_FLASH_STATE_REMOTE = 1;

		/// <summary>
		/// Control mode codes; SCM_DEFAULT_MODE aliases SCM_DEFAULT_OPEN, giving 0.
		/// </summary>
		public const int SCM_DEFAULT_OPEN = 0;
		public const int SCM_DEFAULT_CLOSED = 1;
		public const int SCM_DEFAULT_OPEN_V1 = 2;
		public const int SCM_DEFAULT_MODE = SCM_DEFAULT_OPEN;

		/// <summary>
		/// Written in hex like flags, but the values run 1, 2, 3, so ELC_MUX carries the same bits
		/// as ELC_INTERFACE and ELC_FRONTEND together; testing by equality tells the three apart,
		/// masking does not.
		/// </summary>
		public const int ELC_INTERFACE = 0x00001;
		public const int ELC_FRONTEND = 0x00002;
		public const int ELC_MUX = 0x00003;

		/// <summary>
		/// Reads the last error through the internal record, copies its four ints into the caller's
		/// p_errors, and converts the fixed character buffer into a string. The native int result
		/// is returned as is; p_errors is written even when that result signals a failure.
		/// </summary>
		public int GetErrorCode(ref LLErrorCode p_errors) {
			// A fresh internal record is handed in by reference, so the native call writes into
			// zeroed fields rather than leftovers from an earlier call.
			LLErrorCodeInternal errInternal = new LLErrorCodeInternal();
			StringBuilder sb = new StringBuilder();

			// The same bitness check as every other wrapper; either import reaches the same native
			// entry point name.
			int ret = Environment.Is64BitProcess ?
					SDACQMP_GetErrorCode_64(ref errInternal) :
					SDACQMP_GetErrorCode(ref errInternal);

			// The public record is filled field by field because its string member has a different
			// shape from the internal char array and cannot be copied in one assignment.
			p_errors.l_errorcode = errInternal.l_errorcode;
			p_errors.l_errorinfo = errInternal.l_errorinfo;
			p_errors.l_errorlevel = errInternal.l_errorlevel;
			p_errors.l_interfacenumber = errInternal.l_interfacenumber;

			// The count argument is the constant ExternalTriggerCycleSlope_Buffered, whose value
			// 50 equals the buffer's SizeConst, so all 50 characters are appended and the
			// resulting string is 50 characters long, including whatever follows the function name
			// inside the buffer.
			sb.Append(errInternal.str_func_name, 0, ExternalTriggerCycleSlope_Buffered);

			p_errors.str_func_name = sb.ToString();

			return ret;
		}

		/// <summary>
		/// Every native function below is imported as a pair: the first from _dll under its own
		/// name, the second from _dll64 with EntryPoint naming the same export, because C# needs
		/// distinct method names while the DLLs use one. StdCall matters for the 32-bit import; on
		/// x64 there is a single calling convention and the setting has no effect.
		/// </summary>
		[DllImport(_dll, CallingConvention = CallingConvention.StdCall)]
		protected static extern int SDACQMP_InitLibrary(int lFlags, int lDeviceType, int lRes);

		[DllImport(_dll64, EntryPoint = "SDACQMP_InitLibrary", CallingConvention = CallingConvention.StdCall)]
		protected static extern int SDACQMP_InitLibrary_64(int lFlags, int lDeviceType, int lRes);

		[DllImport(_dll, CallingConvention = CallingConvention.StdCall)]
		protected static extern int SDACQMP_UnInitLibrary(int lRes);

		[DllImport(_dll64, EntryPoint = "SDACQMP_UnInitLibrary", CallingConvention = CallingConvention.StdCall)]
		protected static extern int SDACQMP_UnInitLibrary_64(int lRes);

		[DllImport(_dll, CallingConvention = CallingConvention.StdCall)]
		protected static extern int SDACQMP_GetErrorCode(ref LLErrorCodeInternal p_errors);

		[DllImport(_dll64, EntryPoint = "SDACQMP_GetErrorCode", CallingConvention = CallingConvention.StdCall)]
		protected static extern int SDACQMP_GetErrorCode_64(ref LLErrorCodeInternal p_errors);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ErrorMessages(int l_errMessages);

		[DllImport(_dll64, EntryPoint="SDACQMP_ErrorMessages", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ErrorMessages_64(int l_errMessages);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_WarningMessagesEx(int l_warnings, int l_dialog, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_WarningMessagesEx", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_WarningMessagesEx_64(int l_warnings, int l_dialog, int l_ID);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_OpenOperationElectronicsDevice(int l_initflags, int l_cardtype, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_OpenOperationElectronicsDevice", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_OpenOperationElectronicsDevice_64(int l_initflags, int l_cardtype, int l_ID);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_OpenOperationElectronicsDeviceEx(int l_initflags, int l_cardtype, int l_ID, uint ulAddress, uint ulPIN);

		[DllImport(_dll64, EntryPoint="SDACQMP_OpenOperationElectronicsDeviceEx", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_OpenOperationElectronicsDeviceEx_64(int l_initflags, int l_cardtype, int l_ID, uint ulAddress, uint ulPIN);

		[DllImport (_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_InitializeOperationElectronics(int l_initflags, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_InitializeOperationElectronics", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_InitializeOperationElectronics_64(int l_initflags, int l_ID);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_DeInitializeOperationElectronics(int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_DeInitializeOperationElectronics", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_DeInitializeOperationElectronics_64(int l_ID);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_CloseOperationElectronics(int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_CloseOperationElectronics", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_CloseOperationElectronics_64(int l_ID);

		/// <summary>
		/// channel_ID travels by reference, so the native side receives a pointer and any value it
		/// writes there ends up in the caller's variable; the same holds for every ref channel_ID
		/// import below.
		/// </summary>
		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_AllocRawData(ref int channel_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_AllocRawData", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_AllocRawData_64(ref int channel_ID);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_FreeRawData(ref int channel_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_FreeRawData", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_FreeRawData_64(ref int channel_ID);

		/// <summary>
		/// Takes both a channel_ID reference and the two ints l_channel and l_ID, so this call is
		/// where a channel handle and a device number meet.
		/// </summary>
		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetMapping(ref int channel_ID, int l_channel, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_ParaSetMapping", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetMapping_64(ref int channel_ID, int l_channel, int l_ID);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_GetSpectra(int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_GetSpectra", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_GetSpectra_64(int l_ID);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_GetSpectraEx(int lWithShutterCtrl, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_GetSpectraEx", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_GetSpectraEx_64(int lWithShutterCtrl, int l_ID);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_GetDarkCurrent(int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_GetDarkCurrent", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_GetDarkCurrent_64(int l_ID);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_GetDarkCurrentWithShutter(int l_delaytime, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_GetDarkCurrentWithShutter", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_GetDarkCurrentWithShutter_64(int l_delaytime, int l_ID);

		/// <summary>
		/// Both counters are passed by pointer, so after the call they hold whatever the native
		/// side wrote, alongside the int result.
		/// </summary>
		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_GetBufferedSpectra(ref int pl_AcquiredSpectra, ref int pl_LostSpectra, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_GetBufferedSpectra", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_GetBufferedSpectra_64(ref int pl_AcquiredSpectra, ref int pl_LostSpectra, int l_ID);

		/// <summary>
		/// The record is passed by reference and, because it contains an embedded array, the
		/// marshaler copies it into native memory before the call and back into the caller's struct
		/// afterward.
		/// </summary>
		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_HWConfig_ParaGetHWConfigurationEx2(
				int l_Reserved,
				ref HWSETTINGS_X phwsdata,
				int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_HWConfig_ParaGetHWConfigurationEx2", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_HWConfig_ParaGetHWConfigurationEx2_64(
				int l_Reserved,
				ref HWSETTINGS_X phwsdata,
				int l_ID);

		/// <summary>
		/// Takes two separate ints, l_workflags and l_sensorworkmode, ahead of the device number.
		/// </summary>
		[DllImport(_dll, CallingConvention = CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetSensorWorkMode(int l_workflags, 
				int l_sensorworkmode,
				int l_ID);

		[DllImport(_dll64, EntryPoint = "SDACQMP_ParaSetSensorWorkMode", CallingConvention = CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetSensorWorkMode_64(int l_workflags,
				int l_sensorworkmode,
				int l_ID);

		/// <summary>
		/// The two limits come back through pointers to doubles.
		/// </summary>
		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaGetIntegrationTimeLimits(ref double pd_low, ref double pd_high, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_ParaGetIntegrationTimeLimits", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaGetIntegrationTimeLimits_64(ref double pd_low, ref double pd_high, int l_ID);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetIntegrationTime(ref double pd_inttime, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_ParaSetIntegrationTime", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetIntegrationTime_64(ref double pd_inttime, int l_ID);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetIntegrationTimeForDeleting(ref double pd_inttime, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_ParaSetIntegrationTimeForDeleting", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetIntegrationTimeForDeleting_64(ref double pd_inttime, int l_ID);

		/// <summary>
		/// The 2 and 3 variants take the integration time as a ref int, while
		/// ParaSetIntegrationTime and ParaSetIntegrationTimeForDeleting take a ref double.
		/// </summary>
		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetIntegrationTime2(ref int pl_inttime, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_ParaSetIntegrationTime2", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetIntegrationTime2_64(ref int pl_inttime, int l_ID);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetIntegrationTime3(ref int pl_inttime, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_ParaSetIntegrationTime3", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetIntegrationTime3_64(ref int pl_inttime, int l_ID);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaGetIntensityLimits(ref int pl_low, ref int pl_high, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_ParaGetIntensityLimits", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaGetIntensityLimits_64(ref int pl_low, ref int pl_high, int l_ID);

		/// <summary>
		/// ref long is a pointer to an 8-byte C# long; the same type is used for the burst, flash
		/// mode and trigger timeout values below.
		/// </summary>
		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetAverageNumber(ref long pl_average, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_ParaSetAverageNumber", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetAverageNumber_64(ref long pl_average, int l_ID);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaGetAverageNumberLimit(ref long pl_MaxAverage, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_ParaGetAverageNumberLimit", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaGetAverageNumberLimit_64(ref long pl_MaxAverage, int l_ID);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetBurstNumber(ref long pl_burst, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_ParaSetBurstNumber", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetBurstNumber_64(ref long pl_burst, int l_ID);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaGetBurstNumberLimit(ref long pl_MaxBurst, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_ParaGetBurstNumberLimit", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaGetBurstNumberLimit_64(ref long pl_MaxBurst, int l_ID);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetHardwareFlashMode2(int l_active, int l_mode, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_ParaSetHardwareFlashMode2", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetHardwareFlashMode2_64(int l_active, int l_mode, int l_ID);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetFlashPolarity(int l_mode, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_ParaSetFlashPolarity", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetFlashPolarity_64(int l_mode, int l_ID);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaGetHardwareFlashMode(ref long pl_active, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_ParaGetHardwareFlashMode", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaGetHardwareFlashMode_64(ref long pl_active, int l_ID);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetExtTriggTimeout(ref long pl_timeouttime, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_ParaSetExtTriggTimeout", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetExtTriggTimeout_64(ref long pl_timeouttime, int l_ID);

		/// <summary>
		/// Dark-current correction is set through the channel reference, not the device number used
		/// by most setters.
		/// </summary>
		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetDarkCurrentCorrectionMode(ref int channel_ID, int l_darkcorr);

		[DllImport(_dll64, EntryPoint="SDACQMP_ParaSetDarkCurrentCorrectionMode", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetDarkCurrentCorrectionMode_64(ref int channel_ID, int l_darkcorr);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetInputSource(int l_InSource, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_ParaSetInputSource", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetInputSource_64(int l_InSource, int l_ID);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetInputLatchMode(int l_flags, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_ParaSetInputLatchMode", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetInputLatchMode_64(int l_flags, int l_ID);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetShutterPolarity(int l_shutterpolarity, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_ParaSetShutterPolarity", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetShutterPolarity_64(int l_shutterpolarity, int l_ID);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetSpecBuffer(int l_SpecBufferSize, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_ParaSetSpecBuffer", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetSpecBuffer_64(int l_SpecBufferSize, int l_ID);

		/// <summary>
		/// Unlike its neighbours this import takes no device number; the second int is a delay
		/// time.
		/// </summary>
		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetShutterControlMode(int l_shutter_ctrl_mode, int l_delaytime);

		[DllImport(_dll64, EntryPoint="SDACQMP_ParaSetShutterControlMode", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetShutterControlMode_64(int l_shutter_ctrl_mode, int l_delaytime);

		/// <summary>
		/// The DZA binning import is exposed publicly as ParaSetBinningMode, without the DZA in its
		/// name.
		/// </summary>
		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetDZABinningMode(int l_BinningMode, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_ParaSetDZABinningMode", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetDZABinningMode_64(int l_BinningMode, int l_ID);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetDZACoolingEnable(int l_enable, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_ParaSetDZACoolingEnable", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetDZACoolingEnable_64(int l_enable, int l_ID);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_IOSetDigOutput1(int l_level, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_IOSetDigOutput1", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_IOSetDigOutput1_64(int l_level, int l_ID);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_IOSetDigOutput2(int l_level, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_IOSetDigOutput2", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_IOSetDigOutput2_64(int l_level, int l_ID);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_IOSetDigOutput3(int l_level, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_IOSetDigOutput3", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_IOSetDigOutput3_64(int l_level, int l_ID);

		/// <summary>
		/// l_mask sits alongside l_outputs, so a single call carries both the output bits and a
		/// mask.
		/// </summary>
		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_IOSetDigOutputs(int l_outputs, int l_mask, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_IOSetDigOutputs", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_IOSetDigOutputs_64(int l_outputs, int l_mask, int l_ID);

		/// <summary>
		/// Each single-input read returns its value through one ref int.
		/// </summary>
		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_IOGetDigInput1(ref int pl_polarity, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_IOGetDigInput1", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_IOGetDigInput1_64(ref int pl_polarity, int l_ID);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_IOGetDigInput2(ref int pl_polarity, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_IOGetDigInput2", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_IOGetDigInput2_64(ref int pl_polarity, int l_ID);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_IOGetDigInput3(ref int pl_polarity, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_IOGetDigInput3", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_IOGetDigInput3_64(ref int pl_polarity, int l_ID);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_IOGetDigInputs(ref int pl_inputs, int l_mask, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_IOGetDigInputs", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_IOGetDigInputs_64(ref int pl_inputs, int l_mask, int l_ID);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetMUXMode(int l_muxmode, int l_channelnr, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_ParaSetMUXMode", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetMUXMode_64(int l_muxmode, int l_channelnr, int l_ID);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetMUXActiveChannel(int l_channelnr, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_ParaSetMUXActiveChannel", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaSetMUXActiveChannel_64(int l_channelnr, int l_ID);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_SetInterfaceActive(int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_SetInterfaceActive", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_SetInterfaceActive_64(int l_ID);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_SetInterfaceInActive(int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_SetInterfaceInActive", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_SetInterfaceInActive_64(int l_ID);

		/// <summary>
		/// Two overload pairs share the GetStoredRawData export; C# overload resolution by the
		/// array's rank, one or two dimensions, decides which declaration a wrapper reaches. A
		/// double array is blittable, so the marshaler pins it and passes its address, and values
		/// the native side writes land directly in the caller's array.
		/// </summary>
		[DllImport(_dll, CallingConvention = CallingConvention.StdCall)]
		protected static extern int SDACQMP_GetStoredRawData(ref int channel_ID, [In, Out]double[] pd_data);

		[DllImport(_dll64, EntryPoint = "SDACQMP_GetStoredRawData", CallingConvention = CallingConvention.StdCall)]
		protected static extern int SDACQMP_GetStoredRawData_64(ref int channel_ID, [In, Out]double[] pd_data);

		/// <summary>
		/// LPArray on a two-dimensional array passes its storage as one contiguous block in
		/// row-major order, so pd_data[r, c] sits at offset r * columns + c as the native side sees
		/// it; no element count is passed with it.
		/// </summary>
		[DllImport(_dll, CallingConvention = CallingConvention.StdCall)]
		protected static extern int SDACQMP_GetStoredRawData(ref int channel_ID, [In, Out, MarshalAs(UnmanagedType.LPArray)]double[,] pd_data);

		[DllImport(_dll64, EntryPoint = "SDACQMP_GetStoredRawData", CallingConvention = CallingConvention.StdCall)]
		protected static extern int SDACQMP_GetStoredRawData_64(ref int channel_ID, [In, Out, MarshalAs(UnmanagedType.LPArray)]double[,] pd_data);

		/// <summary>
		/// l_index chooses which stored entry of a burst is copied into pd_data.
		/// </summary>
		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_GetStoredRawDataBurst(ref int channel_ID, int l_index, [In, Out]double[] pd_data);

		[DllImport(_dll64, EntryPoint="SDACQMP_GetStoredRawDataBurst", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_GetStoredRawDataBurst_64(ref int channel_ID, int l_index, [In, Out]double[] pd_data);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_GetStoredPixelnumber(ref int channel_ID, [In, Out]double[] pd_data);

		[DllImport(_dll64, EntryPoint="SDACQMP_GetStoredPixelnumber", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_GetStoredPixelnumber_64(ref int channel_ID, [In, Out]double[] pd_data);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_GetStoredDarkcurrentData(ref int channel_ID, [In, Out]double[] pd_data);

		[DllImport(_dll64, EntryPoint="SDACQMP_GetStoredDarkcurrentData", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_GetStoredDarkcurrentData_64(ref int channel_ID, [In, Out]double[] pd_data);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_DeleteDarkcurrentData(ref int channel_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_DeleteDarkcurrentData", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_DeleteDarkcurrentData_64(ref int channel_ID);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_GetStoredDarkModeSettings(ref int channel_ID, ref int pl_darkcorr_done);

		[DllImport(_dll64, EntryPoint="SDACQMP_GetStoredDarkModeSettings", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_GetStoredDarkModeSettings_64(ref int channel_ID, ref int pl_darkcorr_done);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_GetStoredAverageNumber(ref int channel_ID, ref int pl_average);

		[DllImport(_dll64, EntryPoint="SDACQMP_GetStoredAverageNumber", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_GetStoredAverageNumber_64(ref int channel_ID, ref int pl_average);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_GetStoredBurstNumber(ref int channel_ID, ref int pl_burst);

		[DllImport(_dll64, EntryPoint="SDACQMP_GetStoredBurstNumber", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_GetStoredBurstNumber_64(ref int channel_ID, ref int pl_burst);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_GetStoredIntegrationtime(ref int channel_ID, ref double pd_integrationtime);

		[DllImport(_dll64, EntryPoint="SDACQMP_GetStoredIntegrationtime", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_GetStoredIntegrationtime_64(ref int channel_ID, ref double pd_integrationtime);

		/// <summary>
		/// Four outputs come back through pointers: an int counter, a TIMEDATE_EXT record, and an
		/// unsigned 64-bit value, alongside the index passed in.
		/// </summary>
		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_GetStoredTimeStamp(ref int channel_ID,
				int lIndex, ref int plCounter, ref TIMEDATE_EXT pTimeDateExt,
				ref ulong pllTimeStampRelative_us);

		[DllImport(_dll64, EntryPoint="SDACQMP_GetStoredTimeStamp", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_GetStoredTimeStamp_64(ref int channel_ID,
				int lIndex, ref int plCounter, ref TIMEDATE_EXT pTimeDateExt,
				ref ulong pllTimeStampRelative_us);

		/// <summary>
		/// Four doubles come back through pointers, two in counts and two in percent by their
		/// names.
		/// </summary>
		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_GetStoredIntensity(ref int channel_ID,
				ref double pd_MinCounts, ref double pd_MaxCounts,
				ref double pd_MinPercent, ref double pd_MaxPercent);

		[DllImport(_dll64, EntryPoint="SDACQMP_GetStoredIntensity", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_GetStoredIntensity_64(ref int channel_ID,
				ref double pd_MinCounts, ref double pd_MaxCounts,
				ref double pd_MinPercent, ref double pd_MaxPercent);

		/// <summary>
		/// Change and Get share SENSORPARAMS_X and take an extra l_channel between the record and
		/// the device number.
		/// </summary>
		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_HWConfig_ChangeSensorParamsEx2(
				int l_Reserved,
				ref SENSORPARAMS_X pspdata,
				int l_channel,
				int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_HWConfig_ChangeSensorParamsEx2", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_HWConfig_ChangeSensorParamsEx2_64(
				int l_Reserved,
				ref SENSORPARAMS_X pspdata,
				int l_channel,
				int l_ID);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_HWConfig_GetSensorParamsEx2(
				int l_Reserved,
				ref SENSORPARAMS_X pspdata,
				int l_channel,
				int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_HWConfig_GetSensorParamsEx2", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_HWConfig_GetSensorParamsEx2_64(
				int l_Reserved,
				ref SENSORPARAMS_X pspdata,
				int l_channel,
				int l_ID);

		/// <summary>
		/// The change call takes the MUX type, port and assembly by value; the matching get call
		/// below returns the same three through pointers.
		/// </summary>
		[DllImport (_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_HWConfig_ChangeMUXParams(
				int l_MUXType, int l_port, int l_assembly, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_HWConfig_ChangeMUXParams", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_HWConfig_ChangeMUXParams_64(
				int l_MUXType, int l_port, int l_assembly, int l_ID);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_HWConfig_GetMUXParams(
				ref int pl_MUXType, ref int pl_port,
				ref int pl_assembly, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_HWConfig_GetMUXParams", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_HWConfig_GetMUXParams_64(
				ref int pl_MUXType, ref int pl_port, ref int pl_assembly, int l_ID);

		/// <summary>
		/// The light-source block takes two ids, l_IF_ID and l_LS_ID, instead of the single l_ID
		/// used elsewhere.
		/// </summary>
		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_LS_Initialize(int l_IF_ID, int l_LS_ID, int l_dummy, ref int pl_result);

		[DllImport(_dll64, EntryPoint="SDACQMP_LS_Initialize", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_LS_Initialize_64(int l_IF_ID, int l_LS_ID, int l_dummy, ref int pl_result);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_LS_OpenShutter(int l_IF_ID, int l_LS_ID, int l_timeout);

		[DllImport(_dll64, EntryPoint="SDACQMP_LS_OpenShutter", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_LS_OpenShutter_64(int l_IF_ID, int l_LS_ID, int l_timeout);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_LS_CloseShutter(int l_IF_ID, int l_LS_ID, int l_timeout);

		[DllImport(_dll64, EntryPoint="SDACQMP_LS_CloseShutter", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_LS_CloseShutter_64(int l_IF_ID, int l_LS_ID, int l_timeout);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_LS_PowerON(int l_IF_ID, int l_LS_ID, int l_LS, int l_timeout);

		[DllImport(_dll64, EntryPoint="SDACQMP_LS_PowerON", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_LS_PowerON_64(int l_IF_ID, int l_LS_ID, int l_LS, int l_timeout);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_LS_PowerOFF(int l_IF_ID, int l_LS_ID, int l_LS, int l_timeout);

		[DllImport(_dll64, EntryPoint="SDACQMP_LS_PowerOFF", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_LS_PowerOFF_64(int l_IF_ID, int l_LS_ID, int l_LS, int l_timeout);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_LS_GetShutterPosition(int l_IF_ID, int l_LS_ID, ref int pl_position);

		[DllImport(_dll64, EntryPoint="SDACQMP_LS_GetShutterPosition", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_LS_GetShutterPosition_64(int l_IF_ID, int l_LS_ID, ref int pl_position);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_LS_GetStatus(int l_IF_ID, int l_LS_ID, ref int pl_status);

		[DllImport(_dll64, EntryPoint="SDACQMP_LS_GetStatus", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_LS_GetStatus_64(int l_IF_ID, int l_LS_ID, ref int pl_status);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_LS_GetActualTemperature(int l_IF_ID, int l_LS_ID, ref int pl_temperature);

		[DllImport(_dll64, EntryPoint="SDACQMP_LS_GetActualTemperature", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_LS_GetActualTemperature_64(int l_IF_ID, int l_LS_ID, ref int pl_temperature);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_LS_SetTemperatureAlarm(int l_IF_ID, int l_LS_ID, int l_Tos, int l_Thyst);

		[DllImport(_dll64, EntryPoint="SDACQMP_LS_SetTemperatureAlarm", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_LS_SetTemperatureAlarm_64(int l_IF_ID, int l_LS_ID, int l_Tos, int l_Thyst);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_LS_GetRemoteStatus(int l_IF_ID, int l_LS_ID, ref int pl_rem_status);

		[DllImport(_dll64, EntryPoint="SDACQMP_LS_GetRemoteStatus", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_LS_GetRemoteStatus_64(int l_IF_ID, int l_LS_ID, ref int pl_rem_status);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_LS_SavePowerStatus(int l_IF_ID, int l_LS_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_LS_SavePowerStatus", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_LS_SavePowerStatus_64(int l_IF_ID, int l_LS_ID);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_LS_ReadFlashRate(int l_IF_ID, int l_LS_ID, ref int pl_flashrate);

		[DllImport(_dll64, EntryPoint="SDACQMP_LS_ReadFlashRate", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_LS_ReadFlashRate_64(int l_IF_ID, int l_LS_ID, ref int pl_flashrate);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_LS_SetFlashCounter(int l_IF_ID, int l_LS_ID, int l_counter);

		[DllImport(_dll64, EntryPoint="SDACQMP_LS_SetFlashCounter", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_LS_SetFlashCounter_64(int l_IF_ID, int l_LS_ID, int l_counter);

		/// <summary>
		/// Byte arrays are blittable, so each I2C call pins the caller's buffer and passes its
		/// address; l_bytes travels separately, and the buffer is expected to hold at least that
		/// many bytes starting at the element the native side reads or writes.
		/// </summary>
		[DllImport(_dll, CallingConvention = CallingConvention.StdCall)]
		protected static extern int SDACQMP_I2C_Write_1(int l_device_address,
				[In, Out, MarshalAs(UnmanagedType.LPArray)] byte[] puc_wbuf,
				int l_bytes, int l_ID);

		[DllImport(_dll64, EntryPoint = "SDACQMP_I2C_Write_1", CallingConvention = CallingConvention.StdCall)]
		protected static extern int SDACQMP_I2C_Write_1_64(int l_device_address,
				[In, Out, MarshalAs(UnmanagedType.LPArray)] byte[] puc_wbuf,
				int l_bytes, int l_ID);

		[DllImport(_dll, CallingConvention = CallingConvention.StdCall)]
		protected static extern int SDACQMP_I2C_Read_1(int l_device_address,
				[In, Out, MarshalAs(UnmanagedType.LPArray)] byte[] puc_rbuf,
				int l_bytes, int l_ID);

		[DllImport(_dll64, EntryPoint = "SDACQMP_I2C_Read_1", CallingConvention = CallingConvention.StdCall)]
		protected static extern int SDACQMP_I2C_Read_1_64(int l_device_address,
				[In, Out, MarshalAs(UnmanagedType.LPArray)] byte[] puc_rbuf,
				int l_bytes, int l_ID);

		[DllImport(_dll, CallingConvention = CallingConvention.StdCall)]
		protected static extern int SDACQMP_I2C_Write_N(int l_device_address,
				[In, Out, MarshalAs(UnmanagedType.LPArray)] byte[] puc_wbuf,
				int l_index, int l_bytes, int l_ID);

		[DllImport(_dll64, EntryPoint = "SDACQMP_I2C_Write_N", CallingConvention = CallingConvention.StdCall)]
		protected static extern int SDACQMP_I2C_Write_N_64(int l_device_address,
				[In, Out, MarshalAs(UnmanagedType.LPArray)] byte[] puc_wbuf,
				int l_index, int l_bytes, int l_ID);

		[DllImport(_dll, CallingConvention = CallingConvention.StdCall)]
		protected static extern int SDACQMP_I2C_Read_N(int l_device_address,
				[In, Out, MarshalAs(UnmanagedType.LPArray)] byte[] puc_rbuf,
				int l_index, int l_bytes, int l_ID);

		[DllImport(_dll64, EntryPoint = "SDACQMP_I2C_Read_N", CallingConvention = CallingConvention.StdCall)]
		protected static extern int SDACQMP_I2C_Read_N_64(int l_device_address,
				[In, Out, MarshalAs(UnmanagedType.LPArray)] byte[] puc_rbuf,
				int l_index, int l_bytes, int l_ID);

		[DllImport(_dll, CallingConvention = CallingConvention.StdCall)]
		protected static extern int SDACQMP_I2C_Programming(int l_device_address,
				[In, Out, MarshalAs(UnmanagedType.LPArray)] byte[] puc_wbuf,
				int l_index, int l_bytes, int l_ID);

		[DllImport(_dll64, EntryPoint = "SDACQMP_I2C_Programming", CallingConvention = CallingConvention.StdCall)]
		protected static extern int SDACQMP_I2C_Programming_64(int l_device_address,
				[In, Out, MarshalAs(UnmanagedType.LPArray)] byte[] puc_wbuf,
				int l_index, int l_bytes, int l_ID);

		/// <summary>
		/// The temperature record is copied in and back out, since it holds embedded arrays.
		/// </summary>
		[DllImport(_dll, CallingConvention = CallingConvention.StdCall)]
		protected static extern int SDACQMP_I2C_GetAllTemperatures(int l_reserved,
				ref TEMPERATURE_RESULTS p_temperature_results, int l_ID);

		[DllImport(_dll64, EntryPoint = "SDACQMP_I2C_GetAllTemperatures", CallingConvention = CallingConvention.StdCall)]
		protected static extern int SDACQMP_I2C_GetAllTemperatures_64(int l_reserved,
				ref TEMPERATURE_RESULTS p_temperature_results, int l_ID);

		[DllImport(_dll, CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_I2C_GetTemperature(int l_reserved,
				int l_index, ref float pf_temperature, int l_ID);

		[DllImport(_dll64, EntryPoint="SDACQMP_I2C_GetTemperature", CallingConvention=CallingConvention.StdCall)]
		protected static extern int SDACQMP_I2C_GetTemperature_64(int l_reserved,
				int l_index, ref float pf_temperature, int l_ID);

		[DllImport(_dll, CallingConvention = CallingConvention.StdCall)]
		protected static extern int SDACQMP_Linearization(int l_Enable, int l_ID);

		[DllImport(_dll64, EntryPoint = "SDACQMP_Linearization", CallingConvention = CallingConvention.StdCall)]
		protected static extern int SDACQMP_Linearization_64(int l_Enable, int l_ID);

		[DllImport(_dll, CallingConvention = CallingConvention.StdCall)]
		protected static extern int SDACQMP_LinearizationChannel(ref int channel_ID, int l_Enable);

		[DllImport(_dll64, EntryPoint = "SDACQMP_LinearizationChannel", CallingConvention = CallingConvention.StdCall)]
		protected static extern int SDACQMP_LinearizationChannel_64(ref int channel_ID, int l_Enable);

		/// <summary>
		/// LPStr converts the managed string into a null-terminated ANSI copy for the duration of
		/// the call; a null string arrives as a null pointer.
		/// </summary>
		[DllImport(_dll, CallingConvention = CallingConvention.StdCall)]
		protected static extern int SDACQMP_LinearizationChannelEx(ref int channel_ID, int l_Enable,
			[MarshalAs(UnmanagedType.LPStr)]string pszFileName);

		[DllImport(_dll64, EntryPoint = "SDACQMP_LinearizationChannelEx", CallingConvention = CallingConvention.StdCall)]
		protected static extern int SDACQMP_LinearizationChannelEx_64(ref int channel_ID, int l_Enable,
			[MarshalAs(UnmanagedType.LPStr)]string pszFileName);

		/// <summary>
		/// Lock and unlock take the same pair of ints, a reserved value and the device number.
		/// </summary>
		[DllImport(_dll, CallingConvention = CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaLock(int l_Reserved, int l_ID);

		[DllImport(_dll64, EntryPoint = "SDACQMP_ParaLock", CallingConvention = CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaLock_64(int l_Reserved, int l_ID);

		[DllImport(_dll, CallingConvention = CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaUnlock(int l_Reserved, int l_ID);

		[DllImport(_dll64, EntryPoint = "SDACQMP_ParaUnlock", CallingConvention = CallingConvention.StdCall)]
		protected static extern int SDACQMP_ParaUnlock_64(int l_Reserved, int l_ID);

		/// <summary>
		/// Dispatches to the import built for the current process bitness and returns the native
		/// result unchanged; the remaining wrappers follow the same pattern unless noted.
		/// </summary>
		public int WarningMessagesEx(int l_warnings, int l_dialog, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_WarningMessagesEx_64(l_warnings, l_dialog, l_ID) :
				SDACQMP_WarningMessagesEx(l_warnings, l_dialog, l_ID);
		}

		public int ErrorMessages(int l_errMessages) {
			return Environment.Is64BitProcess ?
				SDACQMP_ErrorMessages_64(l_errMessages) :
				SDACQMP_ErrorMessages(l_errMessages);
		}

		/// <summary>
		/// Only a missing export is absorbed here; any other failure, such as a DLL that cannot be
		/// found, still reaches the caller as an exception.
		/// </summary>
		public int InitLibrary(int lFlags, int lDeviceType, int lRes) {
			try {
				return Environment.Is64BitProcess ?
				SDACQMP_InitLibrary_64(lFlags, lDeviceType, lRes) :
				SDACQMP_InitLibrary(lFlags, lDeviceType, lRes);
			} catch (EntryPointNotFoundException) {
				// Essentially this is only for the IR Fibre Probe Station Simulator because
				// it does not support the InitLibrary.
				return 0;
			}
		}

		/// <summary>
		/// Mirrors InitLibrary: a missing export yields 0 and other exceptions propagate.
		/// </summary>
		public int UnInitLibrary(int lRes) {
			try {
				return Environment.Is64BitProcess ?
				SDACQMP_UnInitLibrary_64(lRes) :
				SDACQMP_UnInitLibrary(lRes);
			} catch (EntryPointNotFoundException) {
				// Essentially this is only for the IR Fibre Probe Station Simulator because
				// it does not support the UnInitLibrary.
				return 0;
			}
		}

		/// <summary>
		/// Tries the extended open first and, only if that export is missing, retries with the
		/// three-argument open.
		/// </summary>
		public int OpenOperationElectronicsDeviceEx(int l_initflags,
				int l_cardtype, int l_ID, uint ulAddress, uint ulPIN) {
			try {
				return Environment.Is64BitProcess ?
					SDACQMP_OpenOperationElectronicsDeviceEx_64(
						l_initflags, l_cardtype, l_ID, ulAddress, ulPIN) :
					SDACQMP_OpenOperationElectronicsDeviceEx(
						l_initflags, l_cardtype, l_ID, ulAddress, ulPIN);
			} catch (EntryPointNotFoundException) {
				// This is for the IR Fibre Probe Station Simulator because it
				// does not support this function.
				return Environment.Is64BitProcess ?
					SDACQMP_OpenOperationElectronicsDevice_64(l_initflags, l_cardtype, l_ID) :
					SDACQMP_OpenOperationElectronicsDevice(l_initflags, l_cardtype, l_ID);
			}
		}

		/// <summary>
		/// Takes l_initflags and the device number and forwards them unchanged.
		/// </summary>
		public int InitializeOperationElectronics(int l_initflags, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_InitializeOperationElectronics_64(l_initflags, l_ID) :
				SDACQMP_InitializeOperationElectronics(l_initflags, l_ID);
		}

		public int DeInitializeOperationElectronics(int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_DeInitializeOperationElectronics_64(l_ID) :
				SDACQMP_DeInitializeOperationElectronics(l_ID);
		}

		public int CloseOperationElectronics(int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_CloseOperationElectronics_64(l_ID) :
				SDACQMP_CloseOperationElectronics(l_ID);
		}

		/// <summary>
		/// Passes channel_ID by reference so a value written by the native side is visible to the
		/// caller after the call.
		/// </summary>
		public int AllocRawData(ref int channel_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_AllocRawData_64(ref channel_ID) :
				SDACQMP_AllocRawData(ref channel_ID);
		}

		/// <summary>
		/// Same pointer passing as AllocRawData, against the FreeRawData export.
		/// </summary>
		public int FreeRawData(ref int channel_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_FreeRawData_64(ref channel_ID) :
				SDACQMP_FreeRawData(ref channel_ID);
		}

		/// <summary>
		/// Hands the caller's channel_ID reference together with l_channel and l_ID to the mapping
		/// export.
		/// </summary>
		public int ParaSetMapping(ref int channel_ID, int l_channel, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_ParaSetMapping_64(ref channel_ID, l_channel, l_ID) :
				SDACQMP_ParaSetMapping(ref channel_ID, l_channel, l_ID);
		}

		/// <summary>
		/// Takes only the device number, unlike GetSpectraEx which adds a shutter flag.
		/// </summary>
		public int GetSpectra(int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_GetSpectra_64(l_ID) :
				SDACQMP_GetSpectra(l_ID);
		}

		public int GetSpectraEx(int lWithShutterCtrl, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_GetSpectraEx_64(lWithShutterCtrl, l_ID) :
				SDACQMP_GetSpectraEx(lWithShutterCtrl, l_ID);
		}

		public int GetDarkCurrent(int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_GetDarkCurrent_64(l_ID) :
				SDACQMP_GetDarkCurrent(l_ID);
		}

		public int GetDarkCurrentWithShutter(int l_delaytime, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_GetDarkCurrentWithShutter_64(l_delaytime, l_ID) :
				SDACQMP_GetDarkCurrentWithShutter(l_delaytime, l_ID);
		}

		/// <summary>
		/// The acquired and lost counts are returned through the two refs; the int result travels
		/// separately.
		/// </summary>
		public int GetBufferedSpectra(ref int pl_AcquiredSpectra,
				ref int pl_LostSpectra, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_GetBufferedSpectra_64(
						ref pl_AcquiredSpectra, ref pl_LostSpectra, l_ID) :
				SDACQMP_GetBufferedSpectra(
						ref pl_AcquiredSpectra, ref pl_LostSpectra, l_ID);
		}

		/// <summary>
		/// The HWSETTINGS_X record is copied into the native call and back, so after return the
		/// caller's struct holds what the native side left there.
		/// </summary>
		public int HWConfig_ParaGetHWConfigurationEx2(int l_Reserved,
				ref HWSETTINGS_X phwsdata, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_HWConfig_ParaGetHWConfigurationEx2_64(
						l_Reserved, ref phwsdata, l_ID) :
				SDACQMP_HWConfig_ParaGetHWConfigurationEx2(
						l_Reserved, ref phwsdata, l_ID);
		}

		/// <summary>
		/// Forwards both mode ints and the device number without checking them against the SWM_
		/// flags.
		/// </summary>
		public int ParaSetSensorWorkMode(int l_workflags,
				int l_sensorworkmode, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_ParaSetSensorWorkMode_64(l_workflags,
						l_sensorworkmode, l_ID) :
				SDACQMP_ParaSetSensorWorkMode(l_workflags, l_sensorworkmode, l_ID);
		}

		/// <summary>
		/// Both limit values come back through the refs; the caller's variables are overwritten
		/// with whatever the native call leaves.
		/// </summary>
		public int ParaGetIntegrationTimeLimits(ref double pd_low,
				ref double pd_high, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_ParaGetIntegrationTimeLimits_64(
						ref pd_low, ref pd_high, l_ID) :
				SDACQMP_ParaGetIntegrationTimeLimits(ref pd_low, ref pd_high, l_ID);
		}

		/// <summary>
		/// Passed by reference, so the variable the caller holds after the call is whatever the
		/// native side left in it, not necessarily the value passed in.
		/// </summary>
		public int ParaSetIntegrationTime(ref double pd_inttime, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_ParaSetIntegrationTime_64(ref pd_inttime, l_ID) :
				SDACQMP_ParaSetIntegrationTime(ref pd_inttime, l_ID);
		}

		public int ParaSetIntegrationTimeForDeleting(ref double pd_inttime,
				int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_ParaSetIntegrationTimeForDeleting_64(
						ref pd_inttime, l_ID) :
				SDACQMP_ParaSetIntegrationTimeForDeleting(ref pd_inttime, l_ID);
		}

		/// <summary>
		/// Integer form of the setter, forwarded by reference like the double version.
		/// </summary>
		public int ParaSetIntegrationTime2(ref int pl_inttime, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_ParaSetIntegrationTime2_64(ref pl_inttime, l_ID) :
				SDACQMP_ParaSetIntegrationTime2(ref pl_inttime, l_ID);
		}

		public int ParaSetIntegrationTime3(ref int pl_inttime, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_ParaSetIntegrationTime3_64(
						ref pl_inttime, l_ID) :
				SDACQMP_ParaSetIntegrationTime3(ref pl_inttime, l_ID);
		}

		public int ParaGetIntensityLimits(
				ref int pl_low, ref int pl_high, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_ParaGetIntensityLimits_64(
						ref pl_low, ref pl_high, l_ID) :
				SDACQMP_ParaGetIntensityLimits(ref pl_low, ref pl_high, l_ID);
		}

		/// <summary>
		/// The long is passed by pointer, so the caller's variable reflects any value the native
		/// side writes back.
		/// </summary>
		public int ParaSetAverageNumber(ref long pl_average, int l_ID) {
			return Environment.Is64BitProcess ? 
				SDACQMP_ParaSetAverageNumber_64(ref pl_average, l_ID) :
				SDACQMP_ParaSetAverageNumber(ref pl_average, l_ID);
		}

		/// <summary>
		/// Of the limit getters only this one guards against a missing export;
		/// ParaGetBurstNumberLimit below lets EntryPointNotFoundException through.
		/// </summary>
		public int ParaGetAverageNumberLimit(ref long pl_MaxAverage, int l_ID) {
			try {
				return Environment.Is64BitProcess ?
					SDACQMP_ParaGetAverageNumberLimit_64(ref pl_MaxAverage, l_ID) :
					SDACQMP_ParaGetAverageNumberLimit(ref pl_MaxAverage, l_ID);
			} catch (EntryPointNotFoundException) {
				// SDACQ does not export this function if the firmware does not
				// implement it, so we treat this as not available and return
				// some likely value here.
				pl_MaxAverage = 100;

				return 0;
			}
		}

		public int ParaSetBurstNumber(ref long pl_burst, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_ParaSetBurstNumber_64(ref pl_burst, l_ID) :
				SDACQMP_ParaSetBurstNumber(ref pl_burst, l_ID);
		}

		/// <summary>
		/// No catch here, so a DLL without this export raises EntryPointNotFoundException to the
		/// caller.
		/// </summary>
		public int ParaGetBurstNumberLimit(ref long pl_MaxBurst, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_ParaGetBurstNumberLimit_64(ref pl_MaxBurst, l_ID) :
				SDACQMP_ParaGetBurstNumberLimit(ref pl_MaxBurst, l_ID);
		}

		public int ParaSetHardwareFlashMode2(int l_active, int l_mode, int l_ID)
		{
			return Environment.Is64BitProcess ?
				SDACQMP_ParaSetHardwareFlashMode2_64(l_active, l_mode, l_ID) :
				SDACQMP_ParaSetHardwareFlashMode2(l_active, l_mode, l_ID);
		}

		/// <summary>
		/// The public parameter is named l_polarity while the import calls it l_mode; the value is
		/// forwarded unchanged.
		/// </summary>
		public int ParaSetFlashPolarity(int l_polarity, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_ParaSetFlashPolarity_64(l_polarity, l_ID) :
				SDACQMP_ParaSetFlashPolarity(l_polarity, l_ID);
		}

		public int ParaGetHardwareFlashMode(ref long pl_active, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_ParaGetHardwareFlashMode_64(ref pl_active, l_ID) :
				SDACQMP_ParaGetHardwareFlashMode(ref pl_active, l_ID);
		}

		/// <summary>
		/// The timeout travels by pointer to a 64-bit long.
		/// </summary>
		public int ParaSetExtTriggTimeout(ref long pl_timeouttime, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_ParaSetExtTriggTimeout_64(ref pl_timeouttime, l_ID) :
				SDACQMP_ParaSetExtTriggTimeout(ref pl_timeouttime, l_ID);
		}

		/// <summary>
		/// Addressed by channel reference plus a mode int, with no device number.
		/// </summary>
		public int ParaSetDarkCurrentCorrectionMode(ref int channel_ID, int l_darkcorr) {
			return Environment.Is64BitProcess ?
				SDACQMP_ParaSetDarkCurrentCorrectionMode_64(ref channel_ID, l_darkcorr) :
				SDACQMP_ParaSetDarkCurrentCorrectionMode(ref channel_ID, l_darkcorr);
		}

		public int ParaSetInputSource(int l_InSource, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_ParaSetInputSource_64(l_InSource, l_ID) :
				SDACQMP_ParaSetInputSource(l_InSource, l_ID);
		}

		public int ParaSetInputLatchMode(int l_flags, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_ParaSetInputLatchMode_64(l_flags, l_ID) :
				SDACQMP_ParaSetInputLatchMode(l_flags, l_ID);
		}

		public int ParaSetShutterPolarity(int l_shutterpolarity, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_ParaSetShutterPolarity_64(l_shutterpolarity, l_ID) :
				SDACQMP_ParaSetShutterPolarity(l_shutterpolarity, l_ID);
		}

		public int ParaSetSpecBuffer(int l_SpecBufferSize, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_ParaSetSpecBuffer_64(l_SpecBufferSize, l_ID) :
				SDACQMP_ParaSetSpecBuffer(l_SpecBufferSize, l_ID);
		}

		/// <summary>
		/// No device number is passed, so the setting is not tied to a particular l_ID here.
		/// </summary>
		public int ParaSetShutterControlMode(
				int l_shutter_ctrl_mode, int l_delaytime) {
			return Environment.Is64BitProcess ?
				SDACQMP_ParaSetShutterControlMode_64(l_shutter_ctrl_mode, l_delaytime) :
				SDACQMP_ParaSetShutterControlMode(l_shutter_ctrl_mode, l_delaytime);
		}

		public int IOSetDigOutput1(int l_level, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_IOSetDigOutput1_64(l_level, l_ID) :
				SDACQMP_IOSetDigOutput1(l_level, l_ID);
		}

		public int IOSetDigOutput2(int l_level, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_IOSetDigOutput2_64(l_level, l_ID) :
				SDACQMP_IOSetDigOutput2(l_level, l_ID);
		}

		public int IOSetDigOutput3(int l_level, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_IOSetDigOutput3_64(l_level, l_ID) :
				SDACQMP_IOSetDigOutput3(l_level, l_ID);
		}

		/// <summary>
		/// Outputs and mask are forwarded together in one call.
		/// </summary>
		public int IOSetDigOutputs(int l_outputs, int l_mask, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_IOSetDigOutputs_64(l_outputs, l_mask, l_ID) :
				SDACQMP_IOSetDigOutputs(l_outputs, l_mask, l_ID);
		}

		public int IOGetDigInput1(ref int pl_polarity, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_IOGetDigInput1_64(ref pl_polarity, l_ID) :
				SDACQMP_IOGetDigInput1(ref pl_polarity, l_ID);
		}

		public int IOGetDigInput2(ref int pl_polarity, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_IOGetDigInput2_64(ref pl_polarity, l_ID) :
				SDACQMP_IOGetDigInput2(ref pl_polarity, l_ID);
		}

		public int IOGetDigInput3(ref int pl_polarity, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_IOGetDigInput3_64(ref pl_polarity, l_ID) :
				SDACQMP_IOGetDigInput3(ref pl_polarity, l_ID);
		}

		/// <summary>
		/// The input bits come back through pl_inputs while l_mask goes in by value.
		/// </summary>
		public int IOGetDigInputs(ref int pl_inputs, int l_mask, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_IOGetDigInputs_64(ref pl_inputs, l_mask, l_ID) :
				SDACQMP_IOGetDigInputs(ref pl_inputs, l_mask, l_ID);
		}

		/// <summary>
		/// Forwards the mode and channel number; the MUX mode constants and CHANNEL_ values above
		/// are the named values for these two ints.
		/// </summary>
		public int ParaSetMUXMode(int l_muxmode, int l_channelnr, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_ParaSetMUXMode_64(l_muxmode, l_channelnr, l_ID) :
				SDACQMP_ParaSetMUXMode(l_muxmode, l_channelnr, l_ID);
		}

		public int ParaSetMUXActiveChannel(int l_channelnr, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_ParaSetMUXActiveChannel_64(l_channelnr, l_ID) :
				SDACQMP_ParaSetMUXActiveChannel(l_channelnr, l_ID);
		}

		/// <summary>
		/// Takes only the device number; SetInterfaceInActive below has the same shape.
		/// </summary>
		public int SetInterfaceActive(int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_SetInterfaceActive_64(l_ID) :
				SDACQMP_SetInterfaceActive(l_ID);
		}

		public int SetInterfaceInActive(int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_SetInterfaceInActive_64(l_ID) :
				SDACQMP_SetInterfaceInActive(l_ID);
		}

		/// <summary>
		/// The array is passed straight through to the pinned import, so the caller allocates it
		/// and receives the data in place; no length is forwarded.
		/// </summary>
		public int GetStoredRawData(ref int channel_ID, [In, Out]double[] pd_data) {
			return Environment.Is64BitProcess ?
				SDACQMP_GetStoredRawData_64(ref channel_ID, pd_data) :
				SDACQMP_GetStoredRawData(ref channel_ID, pd_data);
		}

		/// <summary>
		/// Same as the one-dimensional overload, but the rows and columns of a rectangular array
		/// are filled as one row-major block.
		/// </summary>
		public int GetStoredRawData(ref int channel_ID, [In, Out, MarshalAs(UnmanagedType.LPArray)]double[,] pd_data) {
			return Environment.Is64BitProcess ?
				SDACQMP_GetStoredRawData_64(ref channel_ID, pd_data) :
				SDACQMP_GetStoredRawData(ref channel_ID, pd_data);
		}

		/// <summary>
		/// l_index selects the stored entry that is copied into the caller's array.
		/// </summary>
		public int GetStoredRawDataBurst(ref int channel_ID, int l_index,
				[In, Out]double[] pd_data) {
			return Environment.Is64BitProcess ?
				SDACQMP_GetStoredRawDataBurst_64(ref channel_ID, l_index, pd_data) :
				SDACQMP_GetStoredRawDataBurst(ref channel_ID, l_index, pd_data);
		}

		public int GetStoredPixelnumber(ref int channel_ID, [In, Out]double[] pd_data) {
			return Environment.Is64BitProcess ?
				SDACQMP_GetStoredPixelnumber_64(ref channel_ID, pd_data) :
				SDACQMP_GetStoredPixelnumber(ref channel_ID, pd_data);
		}

		public int GetStoredDarkcurrentData(ref int channel_ID, [In, Out]double[] pd_data) {
			return Environment.Is64BitProcess ?
				SDACQMP_GetStoredDarkcurrentData_64(ref channel_ID, pd_data) :
				SDACQMP_GetStoredDarkcurrentData(ref channel_ID, pd_data);
		}

		/// <summary>
		/// Forwards only the channel reference.
		/// </summary>
		public int DeleteDarkcurrentData(ref int channel_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_DeleteDarkcurrentData_64(ref channel_ID) :
				SDACQMP_DeleteDarkcurrentData(ref channel_ID);
		}

		/// <summary>
		/// The flag comes back through pl_darkcorr_done.
		/// </summary>
		public int GetStoredDarkModeSettings(ref int channel_ID,
				ref int pl_darkcorr_done) {
			return Environment.Is64BitProcess ?
				SDACQMP_GetStoredDarkModeSettings_64(ref channel_ID, ref pl_darkcorr_done) :
				SDACQMP_GetStoredDarkModeSettings(ref channel_ID, ref pl_darkcorr_done);
		}

		/// <summary>
		/// The stored average here is a ref int, whereas ParaSetAverageNumber takes a ref long.
		/// </summary>
		public int GetStoredAverageNumber(ref int channel_ID,
				ref int pl_average) {
			return Environment.Is64BitProcess ?
				SDACQMP_GetStoredAverageNumber_64(ref channel_ID, ref pl_average) :
				SDACQMP_GetStoredAverageNumber(ref channel_ID, ref pl_average);
		}

		public int GetStoredBurstNumber(ref int channel_ID, ref int pl_burst) {
			return Environment.Is64BitProcess ?
				SDACQMP_GetStoredBurstNumber_64(ref channel_ID, ref pl_burst) :
				SDACQMP_GetStoredBurstNumber(ref channel_ID, ref pl_burst);
		}

		public int GetStoredIntegrationtime(ref int channel_ID,
				ref double pd_integrationtime) {
			return Environment.Is64BitProcess ?
				SDACQMP_GetStoredIntegrationtime_64(
						ref channel_ID, ref pd_integrationtime) :
				SDACQMP_GetStoredIntegrationtime(ref channel_ID, ref pd_integrationtime);
		}

		/// <summary>
		/// All four outputs come back in the caller's variables; lIndex picks which stored entry is
		/// described.
		/// </summary>
		public int GetStoredTimeStamp(ref int channel_ID, int lIndex,
				ref int plCounter, ref TIMEDATE_EXT pTimeDateExt,
				ref ulong pllTimeStampRelative_us) {
			return Environment.Is64BitProcess ?
				SDACQMP_GetStoredTimeStamp_64(ref channel_ID, lIndex,
						ref plCounter, ref pTimeDateExt, ref pllTimeStampRelative_us) :
				SDACQMP_GetStoredTimeStamp(ref channel_ID, lIndex,
						ref plCounter, ref pTimeDateExt, ref pllTimeStampRelative_us);
		}

		/// <summary>
		/// Four doubles are returned through the refs.
		/// </summary>
		public int GetStoredIntensity(ref int channel_ID, ref double pd_MinCounts,
		ref double pd_MaxCounts, ref double pd_MinPercent, ref double pd_MaxPercent) {
			return Environment.Is64BitProcess ?
				SDACQMP_GetStoredIntensity_64(ref channel_ID, ref pd_MinCounts,
						ref pd_MaxCounts, ref pd_MinPercent, ref pd_MaxPercent) :
				SDACQMP_GetStoredIntensity(ref channel_ID, ref pd_MinCounts,
						ref pd_MaxCounts, ref pd_MinPercent, ref pd_MaxPercent);
		}

		/// <summary>
		/// Both sensor-parameter calls copy the record in and out, so even the change call may
		/// leave altered values in the caller's struct.
		/// </summary>
		public int HWConfig_ChangeSensorParamsEx2(int l_Reserved,
				ref SENSORPARAMS_X pspdata, int l_channel, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_HWConfig_ChangeSensorParamsEx2_64(
						l_Reserved, ref pspdata, l_channel, l_ID) :
				SDACQMP_HWConfig_ChangeSensorParamsEx2(
						l_Reserved, ref pspdata, l_channel, l_ID);
		}

		public int HWConfig_GetSensorParamsEx2(int l_Reserved,
				ref SENSORPARAMS_X pspdata, int l_channel, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_HWConfig_GetSensorParamsEx2_64(
						l_Reserved, ref pspdata, l_channel, l_ID) :
				SDACQMP_HWConfig_GetSensorParamsEx2(
						l_Reserved, ref pspdata, l_channel, l_ID);
		}

		/// <summary>
		/// Takes the three MUX settings by value alongside the device number.
		/// </summary>
		public int HWConfig_ChangeMUXParams(int l_MUXType, int l_port, int l_assembly, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_HWConfig_ChangeMUXParams_64(
						l_MUXType, l_port, l_assembly, l_ID) :
				SDACQMP_HWConfig_ChangeMUXParams(
						l_MUXType, l_port, l_assembly, l_ID);
		}

		/// <summary>
		/// The three MUX settings come back through the refs.
		/// </summary>
		public int HWConfig_GetMUXParams(ref int pl_MUXType,
				ref int pl_port, ref int pl_assembly, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_HWConfig_GetMUXParams_64(
						ref pl_MUXType, ref pl_port, ref pl_assembly, l_ID) :
				SDACQMP_HWConfig_GetMUXParams(
						ref pl_MUXType, ref pl_port, ref pl_assembly, l_ID);
		}

		/// <summary>
		/// Unlike the other light-source wrappers this one keeps no LS_ prefix in its public name,
		/// though it forwards to the LS_Initialize export; the result value comes back through
		/// pl_result.
		/// </summary>
		public int Initialize(int l_IF_ID, int l_LS_ID, int l_dummy, ref int pl_result) {
			return Environment.Is64BitProcess ?
				SDACQMP_LS_Initialize_64(l_IF_ID, l_LS_ID, l_dummy, ref pl_result) :
				SDACQMP_LS_Initialize(l_IF_ID, l_LS_ID, l_dummy, ref pl_result);
		}

		/// <summary>
		/// The timeout is forwarded as given; LS_DEF_TIMEOUT_SHUTTER names a default for it.
		/// </summary>
		public int LS_OpenShutter(int l_IF_ID, int l_LS_ID, int l_timeout) {
			return Environment.Is64BitProcess ?
				SDACQMP_LS_OpenShutter_64(l_IF_ID, l_LS_ID, l_timeout) :
				SDACQMP_LS_OpenShutter(l_IF_ID, l_LS_ID, l_timeout);
		}

		public int LS_CloseShutter(int l_IF_ID, int l_LS_ID, int l_timeout) {
			return Environment.Is64BitProcess ?
				SDACQMP_LS_CloseShutter_64(l_IF_ID, l_LS_ID, l_timeout) :
				SDACQMP_LS_CloseShutter(l_IF_ID, l_LS_ID, l_timeout);
		}

		/// <summary>
		/// l_LS selects what to power; the LS_HAL_ONLY, LS_D2_ONLY, LS_HAL_AND_D2 and LS_FLASH
		/// values above are the named codes.
		/// </summary>
		public int LS_PowerON(int l_IF_ID, int l_LS_ID, int l_LS, int l_timeout) {
			return Environment.Is64BitProcess ?
				SDACQMP_LS_PowerON_64(l_IF_ID, l_LS_ID, l_LS, l_timeout) :
				SDACQMP_LS_PowerON(l_IF_ID, l_LS_ID, l_LS, l_timeout);
		}

		public int LS_PowerOFF(int l_IF_ID, int l_LS_ID, int l_LS, int l_timeout) {
			return Environment.Is64BitProcess ?
				SDACQMP_LS_PowerOFF_64(l_IF_ID, l_LS_ID, l_LS, l_timeout) :
				SDACQMP_LS_PowerOFF(l_IF_ID, l_LS_ID, l_LS, l_timeout);
		}

		public int LS_GetShutterPosition(int l_IF_ID, int l_LS_ID, ref int pl_position) {
			return Environment.Is64BitProcess ?
				SDACQMP_LS_GetShutterPosition_64(l_IF_ID, l_LS_ID, ref pl_position) :
				SDACQMP_LS_GetShutterPosition(l_IF_ID, l_LS_ID, ref pl_position);
		}

		public int LS_GetStatus(int l_IF_ID, int l_LS_ID, ref int pl_status) {
			return Environment.Is64BitProcess ?
				SDACQMP_LS_GetStatus_64(l_IF_ID, l_LS_ID, ref pl_status) :
				SDACQMP_LS_GetStatus(l_IF_ID, l_LS_ID, ref pl_status);
		}

		public int LS_GetActualTemperature(int l_IF_ID, int l_LS_ID, ref int pl_temperature) {
			return Environment.Is64BitProcess ?
				SDACQMP_LS_GetActualTemperature_64(l_IF_ID, l_LS_ID, ref pl_temperature) :
				SDACQMP_LS_GetActualTemperature(l_IF_ID, l_LS_ID, ref pl_temperature);
		}

		/// <summary>
		/// Forwards the two temperature thresholds unchanged.
		/// </summary>
		public int LS_SetTemperatureAlarm(int l_IF_ID, int l_LS_ID,
				int l_Tos, int l_Thyst) {
			return Environment.Is64BitProcess ?
				SDACQMP_LS_SetTemperatureAlarm_64(
					l_IF_ID, l_LS_ID, l_Tos, l_Thyst) :
				SDACQMP_LS_SetTemperatureAlarm(
					l_IF_ID, l_LS_ID, l_Tos, l_Thyst);
		}

		public int LS_GetRemoteStatus(int l_IF_ID, int l_LS_ID, ref int pl_rem_status) {
			return Environment.Is64BitProcess ?
				SDACQMP_LS_GetRemoteStatus_64(
					l_IF_ID, l_LS_ID, ref pl_rem_status) :
				SDACQMP_LS_GetRemoteStatus(
					l_IF_ID, l_LS_ID, ref pl_rem_status);
		}

		public int LS_SavePowerStatus(int l_IF_ID, int l_LS_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_LS_SavePowerStatus_64(l_IF_ID, l_LS_ID) :
				SDACQMP_LS_SavePowerStatus(l_IF_ID, l_LS_ID);
		}

		/// <summary>
		/// The rate comes back through pl_flashrate.
		/// </summary>
		public int LS_ReadFlashRate(int l_IF_ID, int l_LS_ID, ref int pl_flashrate) {
			return Environment.Is64BitProcess ?
				SDACQMP_LS_ReadFlashRate_64(l_IF_ID, l_LS_ID, ref pl_flashrate) :
				SDACQMP_LS_ReadFlashRate(l_IF_ID, l_LS_ID, ref pl_flashrate);
		}

		public int LS_SetFlashCounter(int l_IF_ID, int l_LS_ID, int l_counter) {
			return Environment.Is64BitProcess ?
				SDACQMP_LS_SetFlashCounter_64(l_IF_ID, l_LS_ID, l_counter) :
				SDACQMP_LS_SetFlashCounter(l_IF_ID, l_LS_ID, l_counter);
		}

		/// <summary>
		/// The caller's buffer is passed straight to the pinned import, so the byte count must not
		/// exceed its length.
		/// </summary>
		public int I2C_Write_1(int l_device_address,
				[In, Out, MarshalAs(UnmanagedType.U1)]byte[] puc_wbuf,
				int l_bytes, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_I2C_Write_1_64(l_device_address,
					puc_wbuf, l_bytes, l_ID) :
				SDACQMP_I2C_Write_1(l_device_address,
					puc_wbuf, l_bytes, l_ID);
		}

		/// <summary>
		/// Reads land in the caller's buffer in place, since the byte array is pinned rather than
		/// copied.
		/// </summary>
		public int I2C_Read_1(int l_device_address,
				[In, Out, MarshalAs(UnmanagedType.U1)]byte[] puc_rbuf,
				int l_bytes, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_I2C_Read_1_64(l_device_address,
					puc_rbuf, l_bytes, l_ID) :
				SDACQMP_I2C_Read_1(l_device_address,
					puc_rbuf, l_bytes, l_ID);
		}

		/// <summary>
		/// l_index is forwarded alongside the byte count, in the same order as the export expects.
		/// </summary>
		public int I2C_Write_N(int l_device_address,
				[In, Out, MarshalAs(UnmanagedType.U1)]byte[] puc_wbuf,
				int l_index, int l_bytes, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_I2C_Write_N_64(l_device_address,
					puc_wbuf, l_index, l_bytes, l_ID) :
				SDACQMP_I2C_Write_N(l_device_address,
					puc_wbuf, l_index, l_bytes, l_ID);
		}

		public int I2C_Read_N(int l_device_address,
				[In, Out, MarshalAs(UnmanagedType.U1)]byte[] puc_rbuf,
				int l_index, int l_bytes, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_I2C_Read_N_64(l_device_address,
					puc_rbuf, l_index, l_bytes, l_ID) :
				SDACQMP_I2C_Read_N(l_device_address,
					puc_rbuf, l_index, l_bytes, l_ID);
		}

		/// <summary>
		/// Same shape as I2C_Write_N, forwarded to the programming export.
		/// </summary>
		public int I2C_Programming(int l_device_address,
				[In, Out, MarshalAs(UnmanagedType.U1)]byte[] puc_wbuf,
				int l_index, int l_bytes, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_I2C_Programming_64(l_device_address,
					puc_wbuf, l_index, l_bytes, l_ID) :
				SDACQMP_I2C_Programming(l_device_address,
					puc_wbuf, l_index, l_bytes, l_ID);
		}

		/// <summary>
		/// The record is copied into native memory and back, so the caller's struct reflects
		/// whatever the native side wrote.
		/// </summary>
		public int I2C_GetAllTemperatures(int l_reserved,
				ref TEMPERATURE_RESULTS p_temperature_results, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_I2C_GetAllTemperatures_64(l_reserved,
					ref p_temperature_results, l_ID) :
				SDACQMP_I2C_GetAllTemperatures(l_reserved,
					ref p_temperature_results, l_ID);
		}

		/// <summary>
		/// The public parameter l_address is passed in the import's l_index position.
		/// </summary>
		public int I2C_GetTemperature(int l_reserved,
				Int32 l_address, ref float pf_temperature, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_I2C_GetTemperature_64(
					l_reserved, l_address, ref pf_temperature, l_ID) :
				SDACQMP_I2C_GetTemperature(
					l_reserved, l_address, ref pf_temperature, l_ID);
		}

		public int Linearization(int l_Enable, int l_ID) {
			return Environment.Is64BitProcess ?
				SDACQMP_Linearization_64(l_Enable, l_ID) :
				SDACQMP_Linearization(l_Enable, l_ID);
		}

		/// <summary>
		/// Per-channel variant, addressed by channel reference rather than device number.
		/// </summary>
		public int LinearizationChannel(ref int channel_ID, int l_Enable) {
			return Environment.Is64BitProcess ?
				SDACQMP_LinearizationChannel_64(ref channel_ID, l_Enable) :
				SDACQMP_LinearizationChannel(ref channel_ID, l_Enable);
		}

		/// <summary>
		/// The file name is converted to a temporary ANSI string for the call; passing null sends a
		/// null pointer.
		/// </summary>
		public int LinearizationChannelEx(ref int channel_ID, int l_Enable, string pszFileName) {
			return Environment.Is64BitProcess ?
				SDACQMP_LinearizationChannelEx_64(ref channel_ID, l_Enable, pszFileName) :
				SDACQMP_LinearizationChannelEx(ref channel_ID, l_Enable, pszFileName);
		}
        
		/// <summary>
		/// Both lock and unlock forward the reserved value unchanged.
		/// </summary>
		public int ParaLock(int l_Reserved, int l_ID) {
			return Environment.Is64BitProcess ?
					SDACQMP_ParaLock_64(l_Reserved, l_ID) :
					SDACQMP_ParaLock(l_Reserved, l_ID);
		}

		public int ParaUnlock(int l_Reserved, int l_ID) {
			return Environment.Is64BitProcess ?
					SDACQMP_ParaUnlock_64(l_Reserved, l_ID) :
					SDACQMP_ParaUnlock(l_Reserved, l_ID);
		}

		/// <summary>
		/// Forwards to the DZA binning export despite the shorter public name.
		/// </summary>
		public int ParaSetBinningMode(int l_BinningMode, int l_ID) {
			return Environment.Is64BitProcess ?
					SDACQMP_ParaSetDZABinningMode_64(l_BinningMode, l_ID) :
					SDACQMP_ParaSetDZABinningMode(l_BinningMode, l_ID);
		}

		/// <summary>
		/// Forwards the enable value unchanged to the DZA cooling export.
		/// </summary>
		public int ParaSetDZACoolingEnable(int l_enable, int l_ID) {
			return Environment.Is64BitProcess ?
					SDACQMP_ParaSetDZACoolingEnable_64(l_enable, l_ID) :
					SDACQMP_ParaSetDZACoolingEnable(l_enable, l_ID);
		}
	}
}
