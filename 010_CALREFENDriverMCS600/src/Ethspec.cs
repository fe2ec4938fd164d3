/*
 * Declares the native bindings to ethspec.dll together with the constants and the fixed-size
 * structure layouts that pass through them, plus managed helpers for those structures. A handle
 * from eoOpenDevice is passed as fd to every other call, and most calls also fill a result_t whose
 * text GetDescription turns into a string. Before a measurement, ResetPara4Start fills dev_param_t
 * and userpara_t with defaults, and UserPara2NetworkOrder can byte-swap the user parameters.
 * eoGetRawData fills a spectrumbuffer_t, whose trailing userdefvalue_t UserDefValues2NetworkOrder
 * converts in place.
 */
using System;
using System.Text;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Net;

namespace CALREFEN.Driver.MCS600
{
	/// <summary>
	/// Constants and structures for the MAS200-Ethernet library
	/// </summary>
	public class Ethspec
	{
		/// <summary>
		/// Carries the arguments and results of a native open across the worker thread used by the
		/// timed eoOpenDevice overload; result_t is a struct, so Result holds a copy that the
		/// native call fills and the caller copies back.
		/// </summary>
		internal class OpenDeviceParameters 
		{
			public string Name;
			public conf_t Conf;
			public result_t Result;
			
			public IntPtr ReturnValue;
		}
		
		/// <summary>
		/// Handle value -1, kept as a static field because IntPtr cannot be declared const.
		/// </summary>
		public static IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
		/// <summary>
		/// Result codes of the ethspec calls; TRCERR_OK (0) is success.
		/// </summary>
		public enum TRC : uint
		{
			TRCERR_OK = 0,
		}

		public const Int32 DEV_MAX 			= 4; 
		public const Int32 ERR_MSG_MAX 		= 256; 

		public const Int32 USER_PARAM_SIZE 	= 40; 
		public const Int32 SCAN_SIZE 		= 4096; 
		/// <summary>
		/// Evaluates to 4096 + 40 = 4136 bytes, the same as the byte size of spectrumbuffer_t: 4096
		/// bytes of spectrum views followed by the 40-byte userdefvalue_t.
		/// </summary>
		public const Int32 DATABUF_SIZE 	= SCAN_SIZE + USER_PARAM_SIZE; 
		public const Int32 DATABUF_MIN 		= 4; 
		public const Int32 DATABUF_MAX 		= 500; 
		public const Int32 CONTAINER_MAX 	= SCAN_SIZE; 

		public const Int32 TIMEOUT_MIN 		= 0; 
		public const Int32 TIMEOUT_MAX 		= 20000; 
		public const Int32 DEFAULT_TIMEOUT = 5000;

		public const Int32 INTEGRATION_TIME_MIN 		= 300; 
		public const Int32 INTEGRATION_TIME_MAX 		= 200000; 
		public const Int32 DEFAULT_INTEGRATION_TIME	= 10000;

		public const UInt32 LAMP = 4;
		public const UInt32 LAMP_ON = 0;
		public const UInt32 LAMP_OFF = 1;

		public const UInt32 SINGLE 		= 1;
		/// <summary>
		/// Equal to uint.MaxValue, the largest value the count field of dev_param_t can hold.
		/// </summary>
		public const UInt32 CONTINUOUS 	= 0xFFFFFFFF;

		public const Int32 LEN_SERNO = 6;
		public const UInt32 TYPE_BACKPLANE 	= 0;
		public const UInt32 TYPE_WAVESNAP 	= 1;
		public const UInt32 TYPE_PDACU 		= 2;
		public const UInt32 TYPE_IOMODULE 	= 3;
		public const UInt32 TYPE_LAMP 		= 4;
		public const UInt32 TYPE_NIRCU 		= 5;

		public const UInt32 SLOT_ID_MIN	= 0;
		public const UInt32 SLOT_ID_MAX	= 7;

		/// <summary>
		/// The beam modes sit in the high byte and the channels in the low byte, so the two can be
		/// OR'ed without overlap: SINGLEBEAM_OPERATION | SAMPLE_CHANNEL is 0x0101, which is 257.
		/// </summary>
		public const short SINGLEBEAM_OPERATION		= 256; /* 0x0100 */
		public const short DOUBLEBEAM_OPERATION		= 512; /* 0x0200 */
		public const short SAMPLE_CHANNEL			= 1;
		public const short BYPASS_CHANNEL			= 2;

		
		/// <summary>
		/// USERPARA_APPENDIX_LENGTH counts 32-bit words, so 8 words make the 32 bytes of
		/// userpara_t.appendixLong; UserDefValueLength counts Int32 values, so 10 of them cover all
		/// 40 bytes of userdefvalue_t.
		/// </summary>
		public const Int32 USERPARA_APPENDIX_LENGTH = 8;
		public const Int32 UserDefValueLength = 10; 

		public const Int32 SPECTRUM_256 = 256; 
		public const Int32 SPECTRUM_SIZE = 1024; 
		
		public const Int32 SET_TIME = 1;
		public const Int32 EEPROM_CASSETTE_0 = 2;
		public const Int32 EEPROM_CASSETTE_1 = 3;
		public const Int32 EEPROM_CASSETTE_2 = 4;
		public const Int32 EEPROM_CASSETTE_3 = 5;
		public const Int32 SET_WORKINGTYPE_CASS_0 = (6);
		public const Int32 SET_WORKINGTYPE_CASS_1 = (7);
		public const Int32 SET_WORKINGTYPE_CASS_2 = (8);
		public const Int32 SET_WORKINGTYPE_CASS_3 = (9);
		public const Int32 CLEAR = 16;

		public const Int32 NONE = 0;
		public const Int32 SAMPLE = 1;
		public const Int32 BYPASS = 2;

        // definitions for different measuring systems
		public const int ID_MCS = 0;
		public const int ID_MMS = 1;
		public const int ID_MMSUV = 2;
		public const int ID_MMSNIR = 3;
		public const int ID_UVNIR = 4;
		public const int ID_MMSNIR_LD = 5;
		public const int ID_NIR_OEM_HAMAMATSU = 6;
		public const int ID_NIR_OEM_SENSORS = 7;

		// properties of the measurement platforms
		public const int FLAG_NONLINEAR_CORRECTION = 1;
		public const int FLAG_FIT_4TH_ORDER = 2;
		public const int FLAG_CORONA = 4;
		public const int FLAG_CORONA_LAMP_SWITCHABLE = 8;
		public const int FLAG_GRAYSCALE_CORRECTION = 16;
		public const int FLAG_CORONAPLUS = 32;
		public const int FLAG_REVISIONPIXEL = 64;
		public const int FLAG_MOD_BY_SPECIAL_PROG = 128;

		/// <summary>
		/// These names and values match the standard Win32 system error codes.
		/// </summary>
		public const UInt32 ERROR_WRITE_FAULT = 29;
		public const UInt32 ERROR_READ_FAULT = 30;
		public const UInt32 ERROR_SHARING_BUFFER_EXCEEDED = 36;
		public const UInt32 ERROR_BAD_REM_ADAP = 60;
		public const UInt32 ERROR_BUSY = 170;
		public const UInt32 ERROR_NO_MORE_ITEMS = 259;
		public const UInt32 ERROR_ALREADY_INITIALIZED = 1247;
		public const UInt32 ERROR_TIMEOUT = 1460;

		/* configuration for eoOpenDevice() */
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct conf_t {
		  	/** @brief buffer for measured data
		  	 * 
		  	 * The application running isn't spared to provide amounts of 
		  	 * memory for data storage. When examining poor quality of data
		  	 * due to heavily loading of the performing system, a common
		  	 * solution is to increase this value to dig deeper into a good 
		  	 * bunch of spectra in the background.
		  	 */
			public uint bufcount; /* nr of buffers of SPECTRUM_SIZE */
			  
		  	/** @brief for internal tests only 
		  	 * 
		  	 * currently not supported.
		  	 */
			private uint debug;
			/**
			 * @brief soft reset of the DLL without having to unplug the device
			 * 
			 * If the value is non-zero (i.e. 1) the function will try to and 
			 * perform a soft reset of the DLL without having to close the 
			 * application and to disconnect the device from the computer.
			 */ 
			public uint reopen;
			/// <summary>
			/// The debug and reserved fields are private and the struct has no constructor, so they
			/// stay zero in any conf_t created with new or default.
			/// </summary>
			private uint reserved;
		}

		/* parameters for eoStartMeasurement() */
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct dev_param_t
		{
			/// microsec; 300..200,000; high-words should be set to 0 when using single-beam devices
			public uint integrationTime;
			/// 1..2^32, use SINGLE or CONTINUOUS as well; can be used for changing detector gain when using MAS200-NIR-OEM
			public uint count;
			/// <summary>
			/// ResetPara4Start sets this to SET_TIME.
			/// </summary>
			public uint mode;
			/// for internal tests only
			public uint debug;
			/// FUTURE USE; please, use ResetPara4Start function
			internal reserved_field6 reserved;

			/// <summary>
			/// Each struct of this kind reserves Size bytes but names only its first element; the
			/// remaining elements are reached through a pointer to FixedElementField, so 24 bytes
			/// here give the six uints that ResetPara4Start clears.
			/// </summary>
			[StructLayout(LayoutKind.Sequential, Size = 24)]
			[UnsafeValueType]
			public struct reserved_field6
			{
				public uint FixedElementField;
			}
		}
		
		
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct device_info_t {
			public uint device_present;
			public uint devno_pda;
			/// <summary>
			/// Eight opaque bytes that keep line_len and the fields after it at the offsets the
			/// native structure expects.
			/// </summary>
			internal unused_field4 unused;
			public uint line_len;
			public uint bpp;
			public uint hw_trigger_level;
			public uint sw_trigger_delay;
			public uint integration_time;
			public uint mode;
			public uint pixel_clock;
			public uint frequency;
			public uint oversampling_rate;
			public uint offset;


			[StructLayout(LayoutKind.Sequential, Size = 8)]
			[UnsafeValueType]
			public struct unused_field4
			{
				public uint FixedElementField;
			}
			
			[StructLayout(LayoutKind.Sequential, Size = 2)]
			[UnsafeValueType]
			public struct fw_version_field11
			{
				public byte FixedElementField;
			}
			/// <summary>
			/// Two bytes placed after offset, with Pack = 8 padding applied at the end of the
			/// struct.
			/// </summary>
			public fw_version_field11 fw_version;
		}

		/// <summary>
		/// With Pack = 1 no padding is inserted, so the offsets are consecutive: pixels at 2,
		/// coeffRef3 at 4, serial at 12, it_range at 28, coeffs at 36, user_info at 60, coeffRef4
		/// at 86, burn_program_id at 94, c at 95, correction at 135 and flags at 255, giving 256
		/// bytes in all.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct eepromIDMcs600
		{
			public byte spec_type;
			public byte corona_type;
			public ushort pixels;
			
			public double coeffRef3;
			
			public uint serial;
			public uint module;
			public uint mf_date;
			public uint cb_date;
			
			[StructLayout(LayoutKind.Sequential, Size = 8)]
			[UnsafeValueType]
			public struct it_range_field
			{
				public uint FixedElementField;
			}
			/// <summary>
			/// Eight bytes hold two uints.
			/// </summary>
			public it_range_field it_range;

			[StructLayout(LayoutKind.Sequential, Size = 24)]
			[UnsafeValueType]
			public struct coeffs_field
			{
				public double FixedElementField;
			}
			/// <summary>
			/// Twenty-four bytes hold three doubles.
			/// </summary>
			public coeffs_field coeffs;

			[StructLayout(LayoutKind.Sequential, Size = 26)]
			[UnsafeValueType]
			public struct user_info_field
			{
				public byte FixedElementField;
			}
			public user_info_field user_info;
			
			public double coeffRef4;
			public byte burn_program_id;
			
			[StructLayout(LayoutKind.Sequential, Size = 40)]
			[UnsafeValueType]
			public struct c_field
			{
				public double FixedElementField;
			}
			/// <summary>
			/// Forty bytes hold five doubles, starting at the unaligned offset 95.
			/// </summary>
			public c_field c;

			[StructLayout(LayoutKind.Sequential, Size = 120)]
			[UnsafeValueType]
			public struct correction_field
			{
				public byte FixedElementField;
			}
			public correction_field correction;
			
			public byte flags;
			
		}

		/// <summary>
		/// The description field is ERR_MSG_MAX (256) bytes of text ended by a zero byte, which
		/// GetDescription(result_t) reads.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct result_t
		{
			public uint var;
			public uint code;
			[StructLayout(LayoutKind.Sequential, Size = 256)]
			[UnsafeValueType]
			public struct description_field
			{
				public byte FixedElementField;
			}
			public description_field description;
		}
		
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct slot_info_t {
			public uint device_present;
			public uint slot;
			public uint type;
			public uint revision;
			public uint assembly;
			internal reserved_field5 reserved;

			[StructLayout(LayoutKind.Sequential, Size = 8)]
			[UnsafeValueType]
			public struct reserved_field5
			{
				public uint FixedElementField;
			}
			
			[StructLayout(LayoutKind.Sequential, Size = 6)]
			[UnsafeValueType]
			public struct serno_field9
			{
				public byte FixedElementField;
			}
			/// <summary>
			/// Six bytes, the same as LEN_SERNO, in a form that GetSerial can format.
			/// </summary>
			public serno_field9 serno;
			
			[StructLayout(LayoutKind.Sequential, Size = 2)]
			[UnsafeValueType]
			public struct fw_version_field10
			{
				public byte FixedElementField;
			}
			public fw_version_field10 fw_version;
		}

		/* data buffers for eoGetRawData() */
		[StructLayout(LayoutKind.Explicit, Pack = 1)]
		public unsafe struct spectrumbuffer_t
		{
		  /// <summary>
		  /// Explicit offsets overlay several views of one buffer: nSample and fSample both start
		  /// at 0, nBypass and fBypass both start at 1024, each is 1024 bytes, and nBuffer and
		  /// fBuffer cover bytes 0 to 4095, so writing through one view changes the others.
		  /// </summary>
		  [StructLayout(LayoutKind.Sequential, Size = 1024)]
		  [UnsafeValueType]
		  public struct nSample_field2___SPECTRUM_SIZE
		  {
		    public int FixedElementField;
		  }

		  [FieldOffset(0)]
		  public nSample_field2___SPECTRUM_SIZE nSample;

		  [StructLayout(LayoutKind.Sequential, Size = 1024)]
		  [UnsafeValueType]
		  public struct nBypass_field3___SPECTRUM_SIZE
		  {
		    public int FixedElementField;
		  }

		  [FieldOffset(1024)]
		  public nBypass_field3___SPECTRUM_SIZE nBypass;

		  [StructLayout(LayoutKind.Sequential, Size = 1024)]
		  [UnsafeValueType]
		  public struct fSample_field4___SPECTRUM_SIZE
		  {
		    public float FixedElementField;
		  }

		  [FieldOffset(0)]
		  public fSample_field4___SPECTRUM_SIZE fSample;

		  [StructLayout(LayoutKind.Sequential, Size = 1024)]
		  [UnsafeValueType]
		  public struct fBypass_field5___SPECTRUM_SIZE
		  {
		    public float FixedElementField;
		  }

		  [FieldOffset(1024)]
		  public fBypass_field5___SPECTRUM_SIZE fBypass;

		  /// <summary>
		  /// Starts right after the 4096-byte data area, so the whole struct is 4136 bytes, equal
		  /// to DATABUF_SIZE.
		  /// </summary>
		  [FieldOffset(4096)]
		  public userdefvalue_t userdefvalue;

		  [StructLayout(LayoutKind.Sequential, Size = 4096)]
		  [UnsafeValueType]
		  public struct fBuffer_field6___SPECTRUM_SIZE_x_2
		  {
		    public float FixedElementField;
		  }

		  [FieldOffset(0)]
		  private fBuffer_field6___SPECTRUM_SIZE_x_2 fBuffer;

		  [StructLayout(LayoutKind.Sequential, Size = 4096)]
		  [UnsafeValueType]
		  public struct nBuffer_field7___SPECTRUM_SIZE_x_2
		  {
		    public int FixedElementField;
		  }

		  [FieldOffset(0)]
		  private nBuffer_field7___SPECTRUM_SIZE_x_2 nBuffer;
		}
		
		/// <summary>
		/// Forty bytes in total, all covered by nSignedAll: the first 28 bytes are nAppendix,
		/// nSpectrumTypeTag4Automatic shares offset 0 with it, and the last three 32-bit values are
		/// nRequestID at 28, nTimestamp at 32 and nTimestampBypass at 36.
		/// </summary>
		[StructLayout(LayoutKind.Explicit, Pack = 1)]
		public struct userdefvalue_t
		{
			[FieldOffset(0)]
			internal nAppendix_field3__ nAppendix;

			[FieldOffset(0)]
			public nSignedAll_field8__ nSignedAll;
			
			// 32 bit spectrum type tag
			[FieldOffset(0)]		public uint nSpectrumTypeTag4Automatic;
			
			/// any unsigned 32 bit value != zero
			[FieldOffset(28)]		public uint nRequestID;
			// 32 bit - milliseconds since sensorboard reset (dark access as well)
			[FieldOffset(32)]		public Int32 nTimestamp;
			// 32 bit - milliseconds since sensorboard reset (bypass access only)
			[FieldOffset(36)]		public Int32 nTimestampBypass;
			
			/// <summary>
			/// Shares offset 28 with nRequestID, so it shows the same four bytes read as a signed
			/// value.
			/// </summary>
			[FieldOffset(28)]		public Int32 nRequestIDSigned;
			
			[StructLayout(LayoutKind.Sequential, Size = 28)]
			[UnsafeValueType]
			public struct nAppendix_field3__
			{
				public uint FixedElementField;
			}
			
			[StructLayout(LayoutKind.Sequential, Size = 40)]
			[UnsafeValueType]
			public struct nSignedAll_field8__
			{
				public Int32 FixedElementField;
			}
		}

		/// <summary>
		/// Forty bytes in total, equal to USER_PARAM_SIZE; appendixShort and appendixByte cover all
		/// 40, while appendixLong covers only the first 32 bytes, which hold the named 16-bit
		/// fields at 0 to 22.
		/// </summary>
		[StructLayout(LayoutKind.Explicit, Pack = 1)]
		public struct userpara_t
		{
			[FieldOffset(0)]
			internal reserved_field2__ appendixShort;

			[FieldOffset(0)]
			internal reserved_field13__ appendixByte;

			[FieldOffset(0)]
			internal reserved_field14__ appendixLong;
			
			[FieldOffset(0)]
			internal UInt16 nOptoAutomaticPlateRecognition;
			[FieldOffset(2)]
			internal UInt16 nOptoMonitorPixel;
			[FieldOffset(4)]
			internal UInt16 nOptoPixelAverage;
			[FieldOffset(6)]
			internal UInt16 nOptoMeasBoxWidth;
			[FieldOffset(8)]
			internal UInt16 nOptoSafety;
			[FieldOffset(10)]
			internal UInt16 nOptoDelay;
			[FieldOffset(12)]
			internal UInt16 nOptoMeasBoxHeight_highWordOfSingle;
			[FieldOffset(14)]
			internal UInt16 nOptoMeasBoxHeight_lowWordOfSingle;
			[FieldOffset(16)]
			internal UInt16 nOptoDarkEvery;
			[FieldOffset(18)]
			internal UInt16 nOptoFloatingReference;
			[FieldOffset(20)]
			internal UInt16 nOptoLevelDiff_highWordOfSingle;
			[FieldOffset(22)]
			internal UInt16 nOptoLevelDiff_lowWordOfSingle;

			/// <summary>
			/// The last four 16-bit fields sit at 32 to 38, outside appendixLong, so
			/// ResetPara4Start sets them one by one after clearing the first 32 bytes.
			/// </summary>
			[FieldOffset(32)]
			public Int16 nCommonType;
			[FieldOffset(34)]
			internal UInt16 nApplicationMode;
			[FieldOffset(36)]
			internal UInt16 nRequestID;
			[FieldOffset(38)]
			internal Int16 nAverage;
			
			[StructLayout(LayoutKind.Sequential, Size = 40)]
			[UnsafeValueType]
			public struct reserved_field2__
			{
				public Int16 FixedElementField;
			}
			
			[StructLayout(LayoutKind.Sequential, Size = 40)]
			[UnsafeValueType]
			public struct reserved_field13__
			{
				public byte FixedElementField;
			}
			
			[StructLayout(LayoutKind.Sequential, Size = 32)]
			[UnsafeValueType]
			public struct reserved_field14__
			{
				public uint FixedElementField;
			}
		}
		
		/// <summary>
		/// The native open without a timeout, called directly or from eoOpenDeviceAsync on a worker
		/// thread.
		/// </summary>
		[DllImport("ethspec.dll", EntryPoint = "OpenDevice", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		public static extern IntPtr eoOpenDevice([MarshalAs(UnmanagedType.LPStr)] string name, conf_t conf, ref result_t result);
		
		/// <summary>
		/// Runs the native open on a background thread, so a hung call cannot keep the process
		/// alive, and waits up to timeoutMs for it to finish.
		/// </summary>
		public static IntPtr eoOpenDevice([MarshalAs(UnmanagedType.LPStr)] string name, conf_t conf, ref result_t result, int timeoutMs)
		{
			Thread eoOpenDeviceThread = new Thread(eoOpenDeviceAsync);
			OpenDeviceParameters t = new OpenDeviceParameters {Name = name, Conf = conf, Result = result};
			eoOpenDeviceThread.IsBackground = true;
			eoOpenDeviceThread.Start(t);
			// When the wait expires, the thread is interrupted and a TimeoutException is thrown,
			// so result and the handle are not updated.
			if (!eoOpenDeviceThread.Join(timeoutMs))
			{
				eoOpenDeviceThread.Interrupt();
				throw new TimeoutException(string.Format("Unable to open device {0} ", name));
			}

			// Copies back the result_t that the native call wrote into the parameter object,
			// because the caller's struct was copied when the object was built.
			result = t.Result;
			return t.ReturnValue;
		}
		
		/// <summary>
		/// If the argument is not an OpenDeviceParameters, nothing runs and ReturnValue keeps its
		/// default IntPtr.Zero, which the timed overload then returns.
		/// </summary>
		static void eoOpenDeviceAsync(object o) {
			OpenDeviceParameters parameters = o as OpenDeviceParameters;
			if (parameters != null) {
				parameters.ReturnValue = eoOpenDevice(parameters.Name, parameters.Conf, ref parameters.Result);
			}
		}
		
		[DllImport("ethspec.dll", EntryPoint = "CloseDevice", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		public static extern int eoCloseDevice(IntPtr fd, ref result_t result);

		[DllImport("ethspec.dll", EntryPoint = "StartMeasurement", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		public static extern int eoStartMeasurement(IntPtr fd, uint spec_id, ref dev_param_t dev_parm, ref userpara_t user_parm, ref result_t result);

		[DllImport("ethspec.dll", EntryPoint = "GetRawData", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		public static extern int eoGetRawData(IntPtr fd, uint spec_id, ref spectrumbuffer_t buf, ref result_t result);

		[DllImport("ethspec.dll", EntryPoint = "StopMeasurement", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		public static extern int eoStopMeasurement(IntPtr fd, uint spec_id, ref result_t result);

		/// <summary>
		/// There are two overloads of the same native entry point: one passes an eepromIDMcs600
		/// block by reference, the other passes a single int by reference.
		/// </summary>
		[DllImport("ethspec.dll", EntryPoint = "PutContainer", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		public static extern int eoPutContainer(IntPtr fd, uint msg_id, ref eepromIDMcs600 buf, uint count, ref result_t result);

		[DllImport("ethspec.dll", EntryPoint = "PutContainer", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		public static extern int eoPutContainer(IntPtr fd, uint msg_id, ref int buf, uint count, ref result_t result);

		[DllImport("ethspec.dll", EntryPoint = "GetContainer", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		public static extern int eoGetContainer(IntPtr fd, uint eep_id, ref eepromIDMcs600 buf, uint count, ref result_t result);

		[DllImport("ethspec.dll", EntryPoint = "GetDeviceInfo", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		public static extern int eoGetDeviceInfo(IntPtr fd, uint spec_id, ref device_info_t info, ref result_t result);

		[DllImport("ethspec.dll", EntryPoint = "GetSlotInfo", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		public static extern int eoGetSlotInfo(IntPtr fd, uint slot_id, ref slot_info_t info, ref result_t result);

		[DllImport("ethspec.dll", EntryPoint = "SetTimeout", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		public static extern int eoSetTimeout(IntPtr fd, uint timeout, ref result_t result);

		/// <summary>
		/// This call takes no result_t, so no error text is available from it.
		/// </summary>
		[DllImport("ethspec.dll", EntryPoint = "GetTimeout", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		public static extern int eoGetTimeout(IntPtr fd);

		[DllImport("ethspec.dll", EntryPoint = "SetSwTrigger", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		public static extern int eoSetSwTrigger(IntPtr fd, uint dev_id, uint val, ref result_t result);

		[DllImport("ethspec.dll", EntryPoint = "ResetDevice", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		public static extern int eoResetDevice(IntPtr fd, uint dev_id, ref result_t result);

		[DllImport("ethspec.dll", EntryPoint = "ResetFirmware", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		public static extern int eoResetFirmware(IntPtr fd, ref result_t result);

		[DllImport("ethspec.dll", EntryPoint = "FlushBuffers", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		public static extern int eoFlushBuffers(IntPtr fd, uint spec_id, ref result_t result);
		
		/// <summary>
		/// Sets the defaults before eoStartMeasurement: integrationTime is 300 µs
		/// (INTEGRATION_TIME_MIN), count is SINGLE, mode is SET_TIME and debug is zero. It then
		/// clears the reserved words and the first 32 bytes of the user parameters before setting
		/// the remaining fields.
		/// </summary>
		public static void ResetPara4Start(ref dev_param_t para4eoStartMeasurement, ref userpara_t userPara4eoStartMeasurement)
		{
			unsafe
			{
				para4eoStartMeasurement.integrationTime = (uint)Ethspec.INTEGRATION_TIME_MIN;
				para4eoStartMeasurement.count = (uint)Ethspec.SINGLE;
				para4eoStartMeasurement.mode = (uint)Ethspec.SET_TIME;
			
				// debug, leave at 0
				para4eoStartMeasurement.debug = 0;
				// Clears six uints, exactly the 24 bytes reserved by reserved_field6.
				fixed (uint* p = &para4eoStartMeasurement.reserved.FixedElementField)
				{
					for(int i=0; i<6; i++)
					{
						p[i] = 0;
					}
				}
				
				// Clears USERPARA_APPENDIX_LENGTH (8) uints, which is bytes 0 to 31 and so every
				// opto field plus the unnamed bytes 24 to 31.
				fixed (uint* up = &userPara4eoStartMeasurement.appendixLong.FixedElementField)
				{
					if(up!=null)
						for(int i=0; i<USERPARA_APPENDIX_LENGTH; i++)
						{
							up[i] = 0;
						}
				}
			
				// Evaluates to 0x0100 | 0x0001 = 0x0101 (257), meaning single beam on the sample
				// channel.
				userPara4eoStartMeasurement.nCommonType = (short)(Ethspec.SINGLEBEAM_OPERATION | Ethspec.SAMPLE_CHANNEL);
				userPara4eoStartMeasurement.nApplicationMode = (ushort)Ethspec.NONE;
				userPara4eoStartMeasurement.nRequestID = 1;
				userPara4eoStartMeasurement.nAverage = 1;
			}
		}
		
		/// <summary>
		/// Writes each of the USER_PARAM_SIZE / 2 = 20 Int16 values of src into dest in big-endian
		/// order, so on a little-endian host 0x0102 becomes 0x0201. Because element i is read
		/// before it is written, passing the same variable as both arguments converts it in place.
		/// </summary>
		public static void UserPara2NetworkOrder(ref userpara_t src, ref userpara_t dest) {
			unsafe {
				fixed (Int16* up_src = &src.appendixShort.FixedElementField, up_dest = &dest.appendixShort.FixedElementField) {
					for(int i = 0; i<USER_PARAM_SIZE / 2; i++){
						*(up_dest+i) = IPAddress.HostToNetworkOrder(*(up_src+i));
					}
				}
			}
		}
		
		/// <summary>
		/// Converts all ten Int32 values in place with NetworkToHostOrder. On a little-endian host
		/// this reverses the bytes of each value, so 0x00000001 becomes 0x01000000; on a big-endian
		/// host the values are unchanged.
		/// </summary>
		public static void UserDefValues2NetworkOrder(ref userdefvalue_t inout)
		{
			unsafe {
				fixed (Int32* p = &inout.nSignedAll.FixedElementField) {
					for(int i=0; i<UserDefValueLength; i++)
					{
						p[i] = IPAddress.NetworkToHostOrder(p[i]);
					}
				}
			}
		}

		/// <summary>
		/// The result is a by-value parameter, so the address of its description can be taken
		/// without fixed and stays valid for the duration of the call.
		/// </summary>
		public static string GetDescription(result_t result)
		{
			unsafe {
				return GetDescription(&result.description.FixedElementField, Ethspec.ERR_MSG_MAX);
			}
		}

		/// <summary>
		/// Copies bytes until the first zero byte or until length bytes have been read. The rest of
		/// the zero-filled array is decoded as ASCII and trailing nulls are trimmed, so the bytes
		/// 'O','K',0 give "OK", and a zero first byte gives an empty string.
		/// </summary>
		public static unsafe string GetDescription(byte* arr, int length)
		{
			string s;
			byte[] asciiBytes = new byte[length + 1];
			
			for (int i = 0; i < length; i++, arr++)
			{
				if (*arr == 0)
					break;
				
				asciiBytes[i] = *arr;
			}

			s = new ASCIIEncoding().GetString(asciiBytes);
			return s.TrimEnd('\0');
		}

		/// <summary>
		/// Formats each byte as two uppercase hex digits followed by a space, so the bytes 0x1A,
		/// 0x02 give "1A 02 " with a trailing space; a length of zero returns an empty string.
		/// </summary>
		public static unsafe string GetSerial(byte* arr, int length)
		{
			string s = string.Empty;
			for (int i = 0; i < length; i++, arr++)
			{
				s += string.Format		("{0:X2} ", *arr & 0xFF);
			}
			return s;
		}

		/// <summary>
		/// Maps the six TYPE_ values to labels, with TYPE_WAVESNAP (1) shown as "ECCU"; any other
		/// value gives "Unknown".
		/// </summary>
		public static string GetSlotType(uint type)
		{
			switch (type)
			{
				case TYPE_BACKPLANE		: return "Backplane";
				case TYPE_WAVESNAP 		: return "ECCU";
				case TYPE_PDACU 		: return "PDACU";
				case TYPE_IOMODULE 		: return "IO-Module";
				case TYPE_LAMP 			: return "Lamp";
				case TYPE_NIRCU 		: return "NIRCU";
			}
			return "Unknown";
		}
	}
}
