/*
 * Wraps the native ethspec_oem library for .NET. It mirrors the library's constants and C structs
 * with explicit memory layouts. Each native entry point is declared twice, once against the 32-bit
 * DLL and once against the 64-bit DLL, and one static wrapper per entry point picks between them
 * with Environment.Is64BitProcess. The IntPtr that eoOpenDevice returns is the fd argument the
 * other entry points take, and most of them also take a result_t by reference. The helpers at the
 * end turn the codes and fixed byte buffers of result_t and slot_information_t into text, and the
 * Print methods append a readable slot report to a string the caller owns.
 */
using System;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Text;

namespace CALREFEN.Driver.MCS600
{
    /// <summary>
    /// EthspecOem class (ethspec_oem.h interface).
    /// </summary>
    public class EthspecOem
    {

        // Constants from ethspec_oem.h
        public const int LEN_SERNO = 6;
        /// <summary>
        /// Byte lengths of the fixed text buffers in ident_info_t, lamp_info_t, mcon_info_t and
        /// spec_info_t. The helpers below always pass these lengths to GetDescription and
        /// GetSerial, so their loops stop at the end of a buffer even when it holds no zero byte.
        /// </summary>
        public const int LEN_UES = 18;
        public const int LEN_PN = 15;
        public const int LEN_FW_BUILT = 30;

        /// <summary>
        /// Module type codes as stored in mcon_info_t.module_type1 and module_type2. GetModuleType
        /// gives each one a label. PrintModuleInfo sorts them by range: 1 to 7 take the
        /// spectrometer branch, and 10 and above take the lamp branch. The codes are not
        /// contiguous, so 3, 5, 8 and 9 get GetModuleType's "-" label.
        /// </summary>
        public const uint MOD_TYPE_MCS = 1;
        public const uint MOD_TYPE_MMS = 2;
        public const uint MOD_TYPE_NIR_H = 4;
        public const uint MOD_TYPE_DUAL_MMS = 6;
        public const uint MOD_TYPE_MMS_LAMP = 7;
        public const uint MOD_TYPE_LAMP = 10;
        public const uint MOD_TYPE_HAL = 11;

        public const int JOB_TYPE_FLASH = 1; // lamp flash trigger mode (os_flash_trigger)
        public const int JOB_TYPE_MEAS = 2; //  spectrometer trigger mode (os_measurement_trigger)

        /// <summary>
        /// Two value families share 0, 1 and 2. The edge family is OFF, RISING, FALLING and ANY;
        /// the level family is LOW, HIGH and TOGGLE. So TRIGGER_OFF equals TRIGGER_LOW and
        /// TRIGGER_RISING_EDGE equals TRIGGER_HIGH, and a bare number does not say which family it
        /// came from. TRIGGER_ANY_EDGE is 4, not 3, so the edge codes 1, 2 and 4 are each a single
        /// bit.
        /// </summary>
        public const int TRIGGER_OFF = 0;
        public const int TRIGGER_RISING_EDGE = 1;
        public const int TRIGGER_FALLING_EDGE = 2;
        public const int TRIGGER_ANY_EDGE = 4;
        public const int TRIGGER_LOW = 0;
        public const int TRIGGER_HIGH = 1;
        public const int TRIGGER_TOGGLE = 2;

        public const int MODE_AVG_OFF = 0;
        public const int MODE_AVG_ON = 1;

        /// <summary>
        /// LAMP_ON, LAMP_OFF, SHUTTER_CLOSED and SHUTTER_OPEN are uint, like the out values of
        /// eoGetLampStatus and eoGetShutterStatus. The MISSING, OPENING and CLOSING codes are int.
        /// Comparing a uint status with LAMP_MISSING, which is -1, is done in long and is never
        /// true. The constant must first be cast to uint, which turns -1 into 0xFFFFFFFF.
        /// </summary>
        public const uint LAMP_ON = 1;
        public const uint LAMP_OFF = 0;
        public const int LAMP_MISSING = -1;
        public const uint SHUTTER_CLOSED = 0;
        public const uint SHUTTER_OPEN = 1;
        public const int SHUTTER_OPENING = 2;
        public const int SHUTTER_CLOSING = 4;
        public const int SHUTTER_MISSING = -1;

        /// <summary>
        /// MOD_A and MOD_B are 0 and 1, the same moduleIndex values the helpers below use to pick
        /// the first or second module's fields. The MEM_ codes are 1, 2, 4 and 8, each a single
        /// bit.
        /// </summary>
        public const uint MOD_A = 0;
        public const uint MOD_B = 1;
        public const uint MEM_CARRIER_EE = 1;
        public const uint MEM_MCON_DF = 2;
        public const uint MEM_MOD_DF = 4;
        public const uint MEM_MOD_FR = 8;

        public const int TRANSMIT_OLDEST_BUFFER = 0;
        public const int TRANSMIT_YOUNGEST_BUFFER = 1;

        /// <summary>
        /// ERR_MSG_MAX is the length of result_t.description. USER_PARAM_SIZE, 40, equals the byte
        /// size of userpara_t. USER_DATA_SIZE, 256, equals the byte size of eepromIDMcs600 under
        /// its Pack = 1 layout.
        /// </summary>
        public const int DEV_MAX = 4;
        public const int ERR_MSG_MAX = 256;
        public const int USER_PARAM_SIZE = 40;
        public const int USER_DATA_SIZE = 256;

        /// <summary>
        /// SCAN_SIZE is the byte offset where spectrumbuffer_t places userdefvalue: SPECTRUM_SIZE
        /// points of 4 bytes each take 1024 * 4 = 4096 bytes.
        /// </summary>
        public const int SCAN_SIZE = 4096;
        public const int DATABUF_SIZE = 4136; /* 4*1024 + 40 */

        public const int DATABUF_MIN = 4; /* minimum of 4 buffer */
        public const int DATABUF_MAX = 500; /*maximum of 500 buffers */

        /// <summary>
        /// ResetPara4Start stores SINGLE in dev_param_t.count. CONTINUOUS is uint.MaxValue, the
        /// largest value that uint field can hold.
        /// </summary>
        public const uint SINGLE = 1;
        public const uint CONTINUOUS = 0xFFFFFFFF;

        /// <summary>
        /// No wrapper in this class checks its arguments against these ranges, so staying inside
        /// them is up to the caller. These constants are int, while eoSetTimeout takes a uint, so
        /// passing one needs a cast. ResetPara4Start uses INTEGRATION_TIME_MIN, which is 200, not
        /// DEFAULT_INTEGRATION_TIME.
        /// </summary>
        public const int TIMEOUT_MIN = 0;
        public const int TIMEOUT_MAX = 20000;
        public const int DEFAULT_TIMEOUT = 5000;
        public const int INTEGRATION_TIME_MIN = 200;
        public const int INTEGRATION_TIME_MAX = 200000;
        public const int DEFAULT_INTEGRATION_TIME = 10000;

        /// <summary>
        /// LAMP is a separate constant from TYPE_LAMP, although both are 4, and from MOD_TYPE_LAMP,
        /// which is 10. Which of the three applies depends on the field being compared, not on the
        /// name.
        /// </summary>
        public const uint LAMP = 4; /* for getMaStatus(), amplifier mode lamp */
        public const uint PROCESSING_INT16 = 6; /* 16 bit ADC resolution */
        public const uint PROCESSING_INT32 = 7; /* 32 bit ADC resolution */
        public const uint PROCESSING_FLOAT = 8; /* only for special units */

        /* ethspec_t modes */
        public const uint SLOT_ID_MIN = 0;
        /// <summary>
        /// Slot ids run from 0 to 7, eight slots in all. The TYPE_ codes are the values of
        /// ident_info_t.type that GetSlotType and PrintDeviceInfo switch on.
        /// </summary>
        public const uint SLOT_ID_MAX = 7;
        public const uint TYPE_BACKPLANE = 0;
        public const uint TYPE_ECCU = 1;
        public const uint TYPE_PDACU = 2;
        public const uint TYPE_IOMODULE = 3;
        public const uint TYPE_LAMP = 4;
        public const uint TYPE_BPL63TE = 5;
        public const uint TYPE_BPL42TE = 6;
        public const uint TYPE_MCON = 7;
        public const uint TYPE_BPLCOMP = 8;
        public const uint TYPE_BPLCORONA = 9;
        public const uint TYPE_BPLCOMP1_1 = 10;
        public const uint MODE_SW = 0;
        public const uint MODE_HW = 1;
        public const uint MODE_HW_INVERT = 2;

        public const uint BUTTON_MODUS_OFF = 0;
        public const uint BUTTON_MODUS_LAMP = 1;
        public const uint BUTTON_MODUS_SHUTTER = 2;

        /// <summary>
        /// Both operation codes lie above the low byte, so either can be ORed with a channel code.
        /// ResetPara4Start stores 0x100 | 1 = 0x101 = 257 in userpara_t.nCommonType, which fits in
        /// that short.
        /// </summary>
        public const int SINGLEBEAM_OPERATION = 0x100;
        public const int DOUBLEBEAM_OPERATION = 0x200;

        public const int SAMPLE_CHANNEL = 1;
        public const int BYPASS_CHANNEL = 2;

        /// <summary>
        /// SPECTRUM_SIZE is the number of 4-byte points in spectrumbuffer_t.
        /// USERPARA_APPENDIX_LENGTH is the number of uint words in both userdefvalue_t.nAppendix
        /// and userpara_t.appendixLong.
        /// </summary>
        public const int SPECTRUM_SIZE = 1024;
        public const int USERPARA_APPENDIX_LENGTH = 8;

        /* spectrometer models */
        public const int ID_MCS = 0;
        public const int ID_MMS = 1;
        public const int ID_MMSUV = 2;
        public const int ID_MMSNIR = 3;
        public const int ID_UVNIR = 4;
        public const int ID_MMSNIR_LD = 5;
        public const int ID_NIR_OEM_HAMAMATSU = 6;
        public const int ID_NIR_OEM_SENSORS = 7;

        /* spectrometer special flags */
        public const int FLAG_NONLINEAR_CORRECTION = 0x0001;
        /// <summary>
        /// The eight FLAG_ values run from 0x01 to 0x80, one bit each, so all of them fit in a byte
        /// such as eepromIDMcs600.flags. Test one with (flags &amp; FLAG_x) != 0.
        /// </summary>
        public const int FLAG_FIT_4TH_ORDER = 0x0002;
        public const int FLAG_CORONA = 0x0004;
        public const int FLAG_CORONA_LAMP_SWITCHABLE = 0x0008;
        public const int FLAG_GRAYSCALE_CORRECTION = 0x0010;
        public const int FLAG_CORONAPLUS = 0x0020;
        public const int FLAG_REVISIONPIXEL = 0x0040; // additional pixel (on MMS-DU before col.1025) or MMS-D1
        public const int FLAG_MOD_BY_SPECIAL_PROG = 0x0080; // lamp or shutter must be modulated by a special programm

        /* spectrometer special flags end */

        // Codes the scanner compares with the native results. The ethspec_oem header is not at
        // hand, so the numbers are chosen: success is 0, an already initialized unit is
        // ERROR_ALREADY_INITIALIZED, the MCON board is TYPE_MCON, the DIO board TYPE_IOMODULE and
        // the dual module MOD_TYPE_DUAL_MMS; the others take unused numbers.
        public enum resultCode_t : uint
        {
            /// <summary>
            /// Casting a native uint code to this enum always succeeds, because a C# enum accepts
            /// any value of its underlying type. A code other than the three named members simply
            /// matches none of them.
            /// </summary>
            resultCode_success = 0,
            resultCode_van_programmMsg = 1,
            resultCode_eoInitializedPleaseQuit = ERROR_ALREADY_INITIALIZED,
        }

        public enum slot_device_type_t : uint
        {
            devType_ml4dio = TYPE_IOMODULE,
            devType_mconfw = TYPE_MCON,
            devType_mcon2_0p6 = 11,
        }

        public enum module_type_t : uint
        {
            mcsType_mcsmltmous = MOD_TYPE_DUAL_MMS,
            mcsType_mcsdrkmux = 12,
        }

        public enum coronaType_t : uint
        {
            coronaType_amor = 2,
        }

        /* Return code ERROR items */

        public const uint ERROR_WRITE_FAULT = 29;
        public const uint ERROR_READ_FAULT = 30;
        public const uint ERROR_SHARING_BUFFER_EXCEEDED = 36;
        public const uint ERROR_BAD_REM_ADAP = 60;
        public const uint ERROR_NO_MORE_ITEMS = 259;
        public const uint ERROR_ALREADY_INITIALIZED = 1247;
        public const uint ERROR_TIMEOUT = 1460;

        /* return codes end */

        private const string _dll64 = "ethspec_oem64.dll";
        /// <summary>
        /// Every *_32 extern names _dll and every *_64 extern names _dll64, with the same entry
        /// point. The runtime loads a DllImport library on the first call into it, so a process
        /// needs only the DLL that matches its own bitness.
        /// </summary>
        private const string _dll = "ethspec_oem.dll";

        // Struct definitions
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public unsafe struct result_t
        {
            /// <summary>
            /// Every extern here except eoGetTimeout takes this struct by ref. With Pack = 8 the
            /// two uints take 8 bytes and the 256-byte description buffer follows inline, for 264
            /// bytes in all. GetDescription(result_t) reads that buffer as text.
            /// </summary>
            public uint var;
            public uint code;
            public fixed byte description[ERR_MSG_MAX];
        }

        /// <summary>
        /// Passed by value to eoOpenDevice, so the native side gets a copy. debug and reserved are
        /// private and no member sets them, so they stay zero in any conf_t built with new or
        /// default. Only bufcount and reopen can be set from outside.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public unsafe struct conf_t
        {
            public uint bufcount;
            private uint debug;
            public uint reopen;
            private uint reserved;
        }

        /// <summary>
        /// Passed by ref to eoStartMeasurement. ResetPara4Start rebuilds it with integrationTime
        /// 200, count SINGLE and mode Ethspec.SET_TIME, and leaves every other field zero. offset
        /// is the only signed field. reserved is internal, so other assemblies cannot reach it.
        /// Nine uint-sized fields give 40 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public unsafe struct dev_param_t
        {
            public uint integrationTime;
            public uint count;
            public uint mode;
            public uint debug;
            public uint line_len;
            public uint accu_count;
            public int offset;
            public uint trigger_active;
            internal fixed uint reserved[2];
        }

        /// <summary>
        /// Pack = 1 removes all padding, so each field sits at a fixed byte offset: pixels at 2,
        /// coeffRef3 at 4, serial at 12, it_range at 28, coeffs at 36, user_info at 60, coeffRef4
        /// at 86, burn_program_id at 94, c at 95, correction at 135 and flags at 255. That gives
        /// 256 bytes, USER_DATA_SIZE. With default packing the doubles would move to 8-byte
        /// boundaries and the struct would grow past 256 bytes. eoSetUserData and eoGetUserData
        /// both take it by ref.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe struct eepromIDMcs600
        {
            public byte spec_type;
            public byte corona_type;
            public ushort pixels;
            public double coeffRef3;
            public uint serial;
            public uint module;
            public uint mf_date;
            public uint cb_date;

            public fixed uint it_range[2];
            public fixed double coeffs[3];

            public fixed byte user_info[26];

            public double coeffRef4;
            public byte burn_program_id;
            public fixed double c[5];

            public fixed byte correction[15 * 8];
            public byte flags;
        }

        /// <summary>
        /// The first member of slot_information_t. When device_present is zero, PrintIdentInfo and
        /// PrintDeviceInfo return without output. type holds a TYPE_ code. serno is six raw bytes
        /// that GetSerial prints as hex, not as text.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public unsafe struct ident_info_t
        {
            public uint device_present;
            public uint slot;
            public uint type;
            public uint revision;
            public uint assembly;
            public fixed byte serno[LEN_SERNO];
        }

        /// <summary>
        /// slot_information_t holds two of these. Every helper here reads only lamp_module_info,
        /// the first one, and GetLampDescriptor turns its ues_string into text.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public unsafe struct lamp_info_t
        {
            public uint lamp_present;
            public uint shutter_present;
            public fixed byte pn_string[LEN_PN];
            public fixed byte serno[LEN_SERNO];
            public fixed byte ues_string[LEN_UES];
            public uint lamp_default_status;
            public uint shutter_default_status;
            public uint switching_time_close;
            public uint switching_time_open;
            public uint current;
            private fixed uint reserved[2];
        }

        /// <summary>
        /// fw_version holds two raw bytes that GetFirmwareVersion prints as decimal numbers.
        /// module_type1 and module_type2 hold MOD_TYPE_ codes for the positions the helpers call
        /// index 0 and any other index. The text buffers are read with GetDescription, bounded by
        /// the matching LEN_ constant.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public unsafe struct mcon_info_t
        {
            public fixed byte fw_version[2];
            public fixed byte fw_build_string[LEN_FW_BUILT];
            public fixed byte pn_string[LEN_PN];
            public fixed byte ues_string[LEN_UES];
            public uint module_type1;
            public uint module_type2;
        }

        /// <summary>
        /// slot_information_t holds one of these per module position. The helpers divide gain by
        /// 100 and min_int_time by 1000. They read offset, which is declared uint, back as a signed
        /// int through GetOffset.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public unsafe struct spec_info_t
        {
            public uint spec_present;
            public fixed byte pn_string[LEN_PN];
            public fixed byte serno[LEN_SERNO];
            public fixed byte ues_string[LEN_UES];
            public uint line_length;
            public uint pixel_clock;
            public uint bpp;
            public uint gain;
            public uint offset;
            public uint min_int_time;
            public uint max_int_time;
            public uint output_datatype;
            private fixed uint reserved[2];
        }

        /// <summary>
        /// eoGetSlotInfo takes this struct by ref for one slot_id. All its members are inline value
        /// types and fixed buffers, so it is blittable, and passing it by value copies the whole
        /// struct, as GetSerialIBM does. The other helpers take it by ref, so no copy is made, and
        /// use fixed to pin it before taking a buffer's address.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public unsafe struct slot_information_t
        {
            public ident_info_t ident_info;
            public mcon_info_t mcon_info;
            public spec_info_t spec_module_info;
            public spec_info_t spec_module_info2;
            public lamp_info_t lamp_module_info;
            public lamp_info_t lamp_module_info2;
            private fixed uint reserved[2];
        }

        /// <summary>
        /// Twelve uints, 48 bytes with no padding. eoSetJobParameters passes it by value, so the
        /// native side gets a copy. eoGetJobParameters passes it by ref, so the caller's own struct
        /// is handed over.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct job_param_t
        {
            public uint type;
            public uint preparation;
            public uint burst_delay;
            public uint period;
            public uint pulse_width;
            public uint burst_count;
            public uint sequence_count;
            public uint trigger_mode;
            public uint trigger_count;
            public uint trigger_ignore;
            public uint average_flag;
            public uint transmit_order;
        }

        // Memory management for nativ environment spectrumbuffer_t:
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        public struct spectrumbuffer_t
        {
            /// <summary>
            /// fBuffer and nBuffer overlay the same 4096 bytes, so each of the 1024 points can be
            /// read as a float or as an int without conversion. Reading through the other view
            /// reinterprets the bits: int 1065353216 reads as float 1.0. userdefvalue starts at
            /// offset SCAN_SIZE and takes 40 bytes, so the struct is 4136 bytes long. eoGetRawData
            /// takes it by ref.
            /// </summary>
            [FieldOffset(0)]      public unsafe fixed float  fBuffer[SPECTRUM_SIZE];
            [FieldOffset(0)]      public unsafe fixed int    nBuffer[SPECTRUM_SIZE];
            [FieldOffset(SCAN_SIZE)] public userdefvalue_t userdefvalue;
        };

        /// <summary>
        /// 4 + 4 + 8 * 4 = 40 bytes with Pack = 1, the tail of each spectrumbuffer_t. nAppendix is
        /// internal, so other assemblies cannot reach it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe struct userdefvalue_t
        {
            public int nMeasureCount;           // counts the number of measurements
            public int nTimestamp;              // start time of measurement in s, could overflow
            internal fixed uint nAppendix[USERPARA_APPENDIX_LENGTH];
        };

        /// <summary>
        /// appendixLong takes 32 bytes and the four 2-byte fields take 8 more, 40 bytes in all,
        /// USER_PARAM_SIZE. eoStartMeasurement takes it by ref. Only nCommonType is public; the
        /// internal fields can be set only from this assembly. ResetPara4Start sets nRequestID and
        /// nAverage to 1 and leaves nApplicationMode and appendixLong zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe struct userpara_t
        {
            internal fixed uint appendixLong[USERPARA_APPENDIX_LENGTH];
            public short nCommonType;           /*Integration time in ms */
            internal ushort nApplicationMode;    /*Application mode (reserved) */
            internal ushort nRequestID;          /* Request number (reserved) */
            internal short nAverage;             /* Software averaging (reserved(always))
                                                   (function only activated in conjunction with 'count' parameter) */
        }

        /// <summary>
        /// Overlays an int and a uint at offset 0, so GetOffset can read the 32 bits of
        /// spec_info_t.offset as signed: 0xFFFFFFFF becomes -1. It is private, and GetOffset is its
        /// only user.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        private struct SignedUnsignedUnion
        {
            [FieldOffset(0)]
            public int signedValue;
            [FieldOffset(0)]
            public uint unsignedValue;
        };

        // Declaration in order of ethspec_oem.h
        [DllImport(_dll, EntryPoint = "eoOpenDevice", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr eoOpenDevice_32(
                [MarshalAs(UnmanagedType.LPStr)] string name,
                 conf_t conf,
                ref result_t result);

        /// <summary>
        /// The externs come in *_32 and *_64 pairs that differ only in the library they bind.
        /// EntryPoint keeps the native name, and Cdecl makes the caller pop the arguments. name is
        /// marshaled as an ANSI string, and conf is copied by value. Code outside this class should
        /// call the unsuffixed wrappers, which pick the right member of each pair.
        /// </summary>
        [DllImport(_dll64, EntryPoint = "eoOpenDevice", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr eoOpenDevice_64(
                [MarshalAs(UnmanagedType.LPStr)] string name,
                 conf_t conf,
                ref result_t result);

        [DllImport(_dll, EntryPoint = "eoCloseDevice", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoCloseDevice_32(IntPtr fd, ref result_t result);

        [DllImport(_dll64, EntryPoint = "eoCloseDevice", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoCloseDevice_64(IntPtr fd, ref result_t result);

        [DllImport(_dll, EntryPoint = "eoStartMeasurement", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoStartMeasurement_32(IntPtr fd, uint spec_id, ref dev_param_t dev_parm, ref userpara_t user_parm, ref result_t result);

        [DllImport(_dll64, EntryPoint = "eoStartMeasurement", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoStartMeasurement_64(IntPtr fd, uint spec_id, ref dev_param_t dev_parm, ref userpara_t user_parm, ref result_t result);

        /// <summary>
        /// The 4136-byte spectrumbuffer_t is blittable, so passing it by ref lets the marshaler
        /// hand over the caller's own memory instead of a temporary copy.
        /// </summary>
        [DllImport(_dll, EntryPoint = "eoGetRawData", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoGetRawData_32(IntPtr fd, uint spec_id, ref spectrumbuffer_t buf, ref result_t result);

        [DllImport(_dll64, EntryPoint = "eoGetRawData", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoGetRawData_64(IntPtr fd, uint spec_id, ref spectrumbuffer_t buf, ref result_t result);

        [DllImport(_dll, EntryPoint = "eoStopMeasurement", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoStopMeasurement_32(IntPtr fd, uint spec_id, ref result_t result);

        [DllImport(_dll64, EntryPoint = "eoStopMeasurement", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoStopMeasurement_64(IntPtr fd, uint spec_id, ref result_t result);

        /// <summary>
        /// A StringBuilder marshaled as LPStr is passed as a buffer sized from its capacity. The
        /// caller must create it with enough capacity for the text the call returns.
        /// </summary>
        [DllImport(_dll, EntryPoint = "eoGetInfo", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoGetInfo_32(IntPtr fd, [MarshalAs(UnmanagedType.LPStr)] StringBuilder version, ref result_t result);

        [DllImport(_dll64, EntryPoint = "eoGetInfo", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoGetInfo_64(IntPtr fd, [MarshalAs(UnmanagedType.LPStr)] StringBuilder version, ref result_t result);

        [DllImport(_dll, EntryPoint = "eoGetSlotInfo", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoGetSlotInfo_32(IntPtr fd, uint slot_id, ref slot_information_t info,
                                                 ref result_t result);

        [DllImport(_dll64, EntryPoint = "eoGetSlotInfo", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoGetSlotInfo_64(IntPtr fd, uint slot_id, ref slot_information_t info,
                                                 ref result_t result);

        [DllImport(_dll, EntryPoint = "eoSetTimeout", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoSetTimeout_32(IntPtr fd, uint timeout, ref result_t result);

        [DllImport(_dll64, EntryPoint = "eoSetTimeout", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoSetTimeout_64(IntPtr fd, uint timeout, ref result_t result);

        /// <summary>
        /// The only pair without a result_t parameter; the int return value is its only output.
        /// </summary>
        [DllImport(_dll, EntryPoint = "eoGetTimeout", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoGetTimeout_32(IntPtr fd);

        [DllImport(_dll64, EntryPoint = "eoGetTimeout", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoGetTimeout_64(IntPtr fd);

        [DllImport(_dll, EntryPoint = "eoSetTriggerMode", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoSetTriggerMode_32(IntPtr fd, uint dev_id, uint val, ref result_t result);

        [DllImport(_dll64, EntryPoint = "eoSetTriggerMode", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoSetTriggerMode_64(IntPtr fd, uint dev_id, uint val, ref result_t result);

        [DllImport(_dll, EntryPoint = "eoSetSwTrigger", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoSetSwTrigger_32(IntPtr fd, uint dev_id, uint val, ref result_t result);

        [DllImport(_dll64, EntryPoint = "eoSetSwTrigger", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoSetSwTrigger_64(IntPtr fd, uint dev_id, uint val, ref result_t result);

        [DllImport(_dll, EntryPoint = "eoSetSwTriggerMask", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoSetSwTriggerMask_32(IntPtr fd, uint dev_mask, uint val, ref result_t result);

        [DllImport(_dll64, EntryPoint = "eoSetSwTriggerMask", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoSetSwTriggerMask_64(IntPtr fd, uint dev_mask, uint val, ref result_t result);

        [DllImport(_dll, EntryPoint = "eoResetDevice", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoResetDevice_32(IntPtr fd, uint dev_id, ref result_t result);

        [DllImport(_dll64, EntryPoint = "eoResetDevice", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoResetDevice_64(IntPtr fd, uint dev_id, ref result_t result);

        [DllImport(_dll, EntryPoint = "eoResetFirmware", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoResetFirmware_32(IntPtr fd, ref result_t result);

        [DllImport(_dll64, EntryPoint = "eoResetFirmware", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoResetFirmware_64(IntPtr fd, ref result_t result);

        [DllImport(_dll, EntryPoint = "eoFlushBuffers", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoFlushBuffers_32(IntPtr fd, uint spec_id, ref result_t result);

        [DllImport(_dll64, EntryPoint = "eoFlushBuffers", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoFlushBuffers_64(IntPtr fd, uint spec_id, ref result_t result);

        [DllImport(_dll, EntryPoint = "eoSetProcessingMode", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoSetProcessingMode_32(IntPtr fd, uint processing_mode, ref result_t result);

        [DllImport(_dll64, EntryPoint = "eoSetProcessingMode", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoSetProcessingMode_64(IntPtr fd, uint processing_mode, ref result_t result);

        [DllImport(_dll, EntryPoint = "eoSetTecMode", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoSetTecMode_32(IntPtr fd, uint dev_id, uint flag, ref result_t result);

        [DllImport(_dll64, EntryPoint = "eoSetTecMode", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoSetTecMode_64(IntPtr fd, uint dev_id, uint flag, ref result_t result);

        [DllImport(_dll, EntryPoint = "eoSetExtioChannelMask", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoSetExtioChannelMask_32(IntPtr fd, uint channel_mask, ref result_t result);

        [DllImport(_dll64, EntryPoint = "eoSetExtioChannelMask", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoSetExtioChannelMask_64(IntPtr fd, uint channel_mask, ref result_t result);

        [DllImport(_dll, EntryPoint = "eoClearExtioChannelMask", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoClearExtioChannelMask_32(IntPtr fd, uint channel_mask, ref result_t result);

        [DllImport(_dll64, EntryPoint = "eoClearExtioChannelMask", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoClearExtioChannelMask_64(IntPtr fd, uint channel_mask, ref result_t result);

        /// <summary>
        /// The caller allocates status. The attribute declares 16 elements, so the array should
        /// have at least 16.
        /// </summary>
        [DllImport(_dll, EntryPoint = "eoGetExtioStatus", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoGetExtioStatus_32(IntPtr fd, [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)] uint[] status,
                                       ref result_t result);

        [DllImport(_dll64, EntryPoint = "eoGetExtioStatus", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoGetExtioStatus_64(IntPtr fd, [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)] uint[] status,
                                       ref result_t result);

        [DllImport(_dll, EntryPoint = "eoSetShutter", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoSetShutter_32(IntPtr fd, uint mcon_id, uint mod_id, uint val, ref result_t result);

        [DllImport(_dll64, EntryPoint = "eoSetShutter", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoSetShutter_64(IntPtr fd, uint mcon_id, uint mod_id, uint val, ref result_t result);

        [DllImport(_dll, EntryPoint = "eoSetShutterMask", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoSetShutterMask_32(IntPtr fd, uint mcon_moda_mask, uint mcon_modb_mask, uint val,
                                ref result_t result);

        [DllImport(_dll64, EntryPoint = "eoSetShutterMask", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoSetShutterMask_64(IntPtr fd, uint mcon_moda_mask, uint mcon_modb_mask, uint val,
                                ref result_t result);

        /// <summary>
        /// job_param_t goes by value here, unlike in eoGetJobParameters, so nothing the native side
        /// does to its copy reaches the caller.
        /// </summary>
        [DllImport(_dll, EntryPoint = "eoSetJobParameters", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoSetJobParameters_32(IntPtr fd, uint dev_id, job_param_t param, ref result_t result);

        [DllImport(_dll64, EntryPoint = "eoSetJobParameters", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoSetJobParameters_64(IntPtr fd, uint dev_id, job_param_t param, ref result_t result);

        [DllImport(_dll, EntryPoint = "eoGetJobParameters", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoGetJobParameters_32(IntPtr fd, uint dev_id, ref job_param_t param, ref result_t result);

        [DllImport(_dll64, EntryPoint = "eoGetJobParameters", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoGetJobParameters_64(IntPtr fd, uint dev_id, ref job_param_t param, ref result_t result);

        [DllImport(_dll, EntryPoint = "eoTriggerEnable", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoTriggerEnable_32(IntPtr fd, uint dev_id, uint val, ref result_t result);

        [DllImport(_dll64, EntryPoint = "eoTriggerEnable", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoTriggerEnable_64(IntPtr fd, uint dev_id, uint val, ref result_t result);

        [DllImport(_dll, EntryPoint = "eoTriggerEnableMask", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoTriggerEnableMask_32(IntPtr fd, uint dev_mask, uint val, ref result_t result);

        [DllImport(_dll64, EntryPoint = "eoTriggerEnableMask", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoTriggerEnableMask_64(IntPtr fd, uint dev_mask, uint val, ref result_t result);

        [DllImport(_dll, EntryPoint = "eoSetLamp", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoSetLamp_32(IntPtr fd, uint mcon_id, uint mod_id, uint val, ref result_t result);

        [DllImport(_dll64, EntryPoint = "eoSetLamp", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoSetLamp_64(IntPtr fd, uint mcon_id, uint mod_id, uint val, ref result_t result);

        [DllImport(_dll, EntryPoint = "eoSetLampMask", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoSetLampMask_32(IntPtr fd, uint mcon_moda_mask, uint mcon_modb_mask, uint val, ref result_t result);

        [DllImport(_dll64, EntryPoint = "eoSetLampMask", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoSetLampMask_64(IntPtr fd, uint mcon_moda_mask, uint mcon_modb_mask, uint val, ref result_t result);

        /// <summary>
        /// buf is the 256-byte eepromIDMcs600 passed by ref. size and offset travel as separate
        /// uints after it, and carrier_id, mod_id and mem_id precede it.
        /// </summary>
        [DllImport(_dll, EntryPoint = "eoSetUserData", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoSetUserData_32(
                                              IntPtr fd, uint carrier_id, uint mod_id, uint mem_id,
                                              ref eepromIDMcs600 buf,
                                              uint size,
                                              uint offset,
                                              ref result_t result);

        [DllImport(_dll64, EntryPoint = "eoSetUserData", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoSetUserData_64(
                                              IntPtr fd, uint carrier_id, uint mod_id, uint mem_id,
                                              ref eepromIDMcs600 buf,
                                              uint size,
                                              uint offset,
                                              ref result_t result);

        [DllImport(_dll, EntryPoint = "eoGetUserData", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoGetUserData_32(IntPtr fd, uint carrier_id, uint mod_id, uint mem_id,
                              ref eepromIDMcs600 buf,
                              uint size, uint offset, ref result_t result);

        [DllImport(_dll64, EntryPoint = "eoGetUserData", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoGetUserData_64(IntPtr fd, uint carrier_id, uint mod_id, uint mem_id,
                              ref eepromIDMcs600 buf,
                              uint size, uint offset, ref result_t result);

        /// <summary>
        /// An out uint is marshaled as the address of the caller's variable. C# treats the variable
        /// as assigned after the call, whatever the return value says.
        /// </summary>
        [DllImport(_dll, EntryPoint = "eoGetShutterStatus", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoGetShutterStatus_32(IntPtr fd, uint mcon_id, uint mod_id, out uint shutter_status,
                                     ref result_t result);

        [DllImport(_dll64, EntryPoint = "eoGetShutterStatus", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoGetShutterStatus_64(IntPtr fd, uint mcon_id, uint mod_id, out uint shutter_status,
                                     ref result_t result);

        [DllImport(_dll, EntryPoint = "eoGetLampStatus", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoGetLampStatus_32(IntPtr fd, uint mcon_id, uint mod_id, out uint lamp_status,
                                     ref result_t result);

        [DllImport(_dll64, EntryPoint = "eoGetLampStatus", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoGetLampStatus_64(IntPtr fd, uint mcon_id, uint mod_id, out uint lamp_status,
                                     ref result_t result);

        [DllImport(_dll, EntryPoint = "eoSetFwTime", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoSetFwTime_32(IntPtr fd, uint carrier_id, uint time, ref result_t result);

        [DllImport(_dll64, EntryPoint = "eoSetFwTime", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoSetFwTime_64(IntPtr fd, uint carrier_id, uint time, ref result_t result);

        [DllImport(_dll, EntryPoint = "eoGetFwTime", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoGetFwTime_32(IntPtr fd, uint carrier_id, out uint time, ref result_t result);

        [DllImport(_dll64, EntryPoint = "eoGetFwTime", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoGetFwTime_64(IntPtr fd, uint carrier_id, out uint time, ref result_t result);

        [DllImport(_dll, EntryPoint = "eoSetOffset", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoSetOffset_32(IntPtr fd, uint spec_id, uint mod_id, int offset, ref result_t result);

        [DllImport(_dll64, EntryPoint = "eoSetOffset", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoSetOffset_64(IntPtr fd, uint spec_id, uint mod_id, int offset, ref result_t result);

        [DllImport(_dll, EntryPoint = "eoSaveSettings", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoSaveSettings_32(IntPtr fd, uint dev_id, uint mod_id, uint mem_id, ref result_t result);

        [DllImport(_dll64, EntryPoint = "eoSaveSettings", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoSaveSettings_64(IntPtr fd, uint dev_id, uint mod_id, uint mem_id, ref result_t result);

        /// <summary>
        /// The temperature comes back as a signed int through out, unlike the uint status values of
        /// the lamp and shutter calls.
        /// </summary>
        [DllImport(_dll, EntryPoint = "eoGetTemperature", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoGetTemperature_32(IntPtr fd, uint mcon_id, uint mod_id, out int temp,
                                      ref result_t result);


        [DllImport(_dll64, EntryPoint = "eoGetTemperature", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int eoGetTemperature_64(IntPtr fd, uint mcon_id, uint mod_id, out int temp,
                                      ref result_t result);

        // Other defines
        public static IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        // Global wrapper functions that determine the platform environment
        public static IntPtr eoOpenDevice(string name, conf_t conf,
                ref result_t result)
        {
            // Environment.Is64BitProcess cannot change while a process runs, so every wrapper in
            // one process always calls the same DLL. The returned IntPtr and result are passed
            // through unchecked; no wrapper here inspects a return value or a result code.
            if (Environment.Is64BitProcess)
            {
                return eoOpenDevice_64(name, conf, ref result);
            }
            else
            {
                return eoOpenDevice_32(name, conf, ref result);
            }
        }

        /// <summary>
        /// This class keeps no handle state. fd is whatever the caller holds, passed through
        /// unchanged.
        /// </summary>
        public static int eoCloseDevice(IntPtr fd, ref result_t result)
        {
            if (Environment.Is64BitProcess)
            {
                return eoCloseDevice_64(fd, ref result);
            }
            else
            {
                return eoCloseDevice_32(fd, ref result);
            }
        }

        /// <summary>
        /// Both parameter structs go by ref, so any change the native side makes to them shows up
        /// in the caller's variables. ResetPara4Start fills both with a starting set before this
        /// call.
        /// </summary>
        public static int eoStartMeasurement(IntPtr fd, uint spec_id,
                    ref dev_param_t dev_parm, ref userpara_t user_parm,
                    ref result_t result)
        {
            if (Environment.Is64BitProcess)
            {
                return eoStartMeasurement_64(fd, spec_id, ref dev_parm, ref user_parm, ref result);
            }
            else
            {
                return eoStartMeasurement_32(fd, spec_id, ref dev_parm, ref user_parm, ref result);
            }
        }

        /// <summary>
        /// buf is by ref, so the caller's spectrumbuffer_t is used directly and not copied into the
        /// wrapper.
        /// </summary>
        public static int eoGetRawData(IntPtr fd, uint spec_id, ref spectrumbuffer_t buf,
                    ref result_t result)
        {
            if (Environment.Is64BitProcess)
            {
                return eoGetRawData_64(fd, spec_id, ref buf, ref result);
            }
            else
            {
                return eoGetRawData_32(fd, spec_id, ref buf, ref result);
            }
        }

        public static int eoStopMeasurement(IntPtr fd, uint spec_id, ref result_t result)
        {
            if (Environment.Is64BitProcess)
            {
                return eoStopMeasurement_64(fd, spec_id, ref result);
            }
            else
            {
                return eoStopMeasurement_32(fd, spec_id, ref result);
            }
        }

        /// <summary>
        /// version is passed on with whatever capacity the caller gave it; this wrapper does not
        /// enlarge it.
        /// </summary>
        public static int eoGetInfo(IntPtr fd, StringBuilder version, ref result_t result)
        {
            if (Environment.Is64BitProcess)
            {
                return eoGetInfo_64(fd, version, ref result);
            }
            else
            {
                return eoGetInfo_32(fd, version, ref result);
            }
        }

        /// <summary>
        /// slot_id is not checked against SLOT_ID_MIN and SLOT_ID_MAX, which allow 0 to 7.
        /// GetSlotType, PrintIdentInfo and PrintDeviceInfo read the info struct this call is given.
        /// </summary>
        public static int eoGetSlotInfo(IntPtr fd, uint slot_id, ref slot_information_t info,
                                                 ref result_t result)
        {
            if (Environment.Is64BitProcess)
            {
                return eoGetSlotInfo_64(fd, slot_id, ref info, ref result);
            }
            else
            {
                return eoGetSlotInfo_32(fd, slot_id, ref info, ref result);
            }
        }

        /// <summary>
        /// timeout is a uint. DEFAULT_TIMEOUT is not applied by this wrapper.
        /// </summary>
        public static int eoSetTimeout(IntPtr fd, uint timeout, ref result_t result)
        {
            if (Environment.Is64BitProcess)
            {
                return eoSetTimeout_64(fd, timeout, ref result);
            }
            else
            {
                return eoSetTimeout_32(fd, timeout, ref result);
            }
        }

        /// <summary>
        /// Its int return is passed through directly, with no result_t to read.
        /// </summary>
        public static int eoGetTimeout(IntPtr fd)
        {
            if (Environment.Is64BitProcess)
            {
                return eoGetTimeout_64(fd);
            }
            else
            {
                return eoGetTimeout_32(fd);
            }
        }

        /// <summary>
        /// val is a uint while the TRIGGER_ constants are int, so passing one needs a cast.
        /// </summary>
        public static int eoSetTriggerMode(IntPtr fd, uint dev_id, uint val, ref result_t result)
        {
            if (Environment.Is64BitProcess)
            {
                return eoSetTriggerMode_64(fd, dev_id, val, ref result);
            }
            else
            {
                return eoSetTriggerMode_32(fd, dev_id, val, ref result);
            }
        }

        public static int eoSetSwTrigger(IntPtr fd, uint dev_id, uint val, ref result_t result)
        {
            if (Environment.Is64BitProcess)
            {
                return eoSetSwTrigger_64(fd, dev_id, val, ref result);
            }
            else
            {
                return eoSetSwTrigger_32(fd, dev_id, val, ref result);
            }
        }

        public static int eoSetSwTriggerMask(IntPtr fd, uint dev_mask, uint val, ref result_t result)
        {
            if (Environment.Is64BitProcess)
            {
                return eoSetSwTriggerMask_64(fd, dev_mask, val, ref result);
            }
            else
            {
                return eoSetSwTriggerMask_32(fd, dev_mask, val, ref result);
            }
        }

        public static int eoResetDevice(IntPtr fd, uint dev_id, ref result_t result)
        {
            if (Environment.Is64BitProcess)
            {
                return eoResetDevice_64(fd, dev_id, ref result);
            }
            else
            {
                return eoResetDevice_32(fd, dev_id, ref result);
            }
        }

        public static int eoResetFirmware(IntPtr fd, ref result_t result)
        {
            if (Environment.Is64BitProcess)
            {
                return eoResetFirmware_64(fd, ref result);
            }
            else
            {
                return eoResetFirmware_32(fd, ref result);
            }
        }

        public static int eoFlushBuffers(IntPtr fd, uint spec_id, ref result_t result)
        {
            if (Environment.Is64BitProcess)
            {
                return eoFlushBuffers_64(fd, spec_id, ref result);
            }
            else
            {
                return eoFlushBuffers_32(fd, spec_id, ref result);
            }
        }

        public static int eoSetProcessingMode(IntPtr fd, uint processing_mode, ref result_t result)
        {
            if (Environment.Is64BitProcess)
            {
                return eoSetProcessingMode_64(fd, processing_mode, ref result);
            }
            else
            {
                return eoSetProcessingMode_32(fd, processing_mode, ref result);
            }
        }

        public static int eoSetTecMode(IntPtr fd, uint dev_id, uint flag, ref result_t result)
        {
            if (Environment.Is64BitProcess)
            {
                return eoSetTecMode_64(fd, dev_id, flag, ref result);
            }
            else
            {
                return eoSetTecMode_32(fd, dev_id, flag, ref result);
            }
        }

        public static int eoSetExtioChannelMask(IntPtr fd, uint channel_mask, ref result_t result)
        {
            if (Environment.Is64BitProcess)
            {
                return eoSetExtioChannelMask_64(fd, channel_mask, ref result);
            }
            else
            {
                return eoSetExtioChannelMask_32(fd, channel_mask, ref result);
            }
        }

        public static int eoClearExtioChannelMask(IntPtr fd, uint channel_mask, ref result_t result)
        {
            if (Environment.Is64BitProcess)
            {
                return eoClearExtioChannelMask_64(fd, channel_mask, ref result);
            }
            else
            {
                return eoClearExtioChannelMask_32(fd, channel_mask, ref result);
            }
        }

        /// <summary>
        /// MarshalAs on this ordinary managed method is not used by any marshaler. The marshaling
        /// of status comes from the attribute on the extern it calls.
        /// </summary>
        public static int eoGetExtioStatus(IntPtr fd, [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)] uint[] status,
                                       ref result_t result)
        {
            if (Environment.Is64BitProcess)
            {
                return eoGetExtioStatus_64(fd, status, ref result);
            }
            else
            {
                return eoGetExtioStatus_32(fd, status, ref result);
            }
        }

        public static int eoSetShutter(IntPtr fd, uint mcon_id, uint mod_id, uint val, ref result_t result)
        {
            if (Environment.Is64BitProcess)
            {
                return eoSetShutter_64(fd, mcon_id, mod_id, val, ref result);
            }
            else
            {
                return eoSetShutter_32(fd, mcon_id, mod_id, val, ref result);
            }
        }

        public static int eoSetShutterMask(IntPtr fd, uint mcon_moda_mask, uint mcon_modb_mask, uint val,
                                ref result_t result)
        {
            if (Environment.Is64BitProcess)
            {
                return eoSetShutterMask_64(fd, mcon_moda_mask, mcon_modb_mask, val, ref result);
            }
            else
            {
                return eoSetShutterMask_32(fd, mcon_moda_mask, mcon_modb_mask, val, ref result);
            }
        }

        /// <summary>
        /// param is copied twice, into this wrapper and again into the extern call, because both
        /// take it by value.
        /// </summary>
        public static int eoSetJobParameters(IntPtr fd, uint dev_id, job_param_t param, ref result_t result)
        {
            if (Environment.Is64BitProcess)
            {
                return eoSetJobParameters_64(fd, dev_id, param, ref result);
            }
            else
            {
                return eoSetJobParameters_32(fd, dev_id, param, ref result);
            }
        }

        public static int eoGetJobParameters(IntPtr fd, uint dev_id, ref job_param_t param, ref result_t result)
        {
            if (Environment.Is64BitProcess)
            {
                return eoGetJobParameters_64(fd, dev_id, ref param, ref result);
            }
            else
            {
                return eoGetJobParameters_32(fd, dev_id, ref param, ref result);
            }
        }

        public static int eoTriggerEnable(IntPtr fd, uint dev_id, uint val, ref result_t result)
        {
            if (Environment.Is64BitProcess)
            {
                return eoTriggerEnable_64(fd, dev_id, val, ref result);
            }
            else
            {
                return eoTriggerEnable_32(fd, dev_id, val, ref result);
            }
        }

        public static int eoTriggerEnableMask(IntPtr fd, uint dev_mask, uint val, ref result_t result)
        {
            if (Environment.Is64BitProcess)
            {
                return eoTriggerEnableMask_64(fd, dev_mask, val, ref result);
            }
            else
            {
                return eoTriggerEnableMask_32(fd, dev_mask, val, ref result);
            }
        }

        public static int eoSetLamp(IntPtr fd, uint mcon_id, uint mod_id, uint val, ref result_t result)
        {
            if (Environment.Is64BitProcess)
            {
                return eoSetLamp_64(fd, mcon_id, mod_id, val, ref result);
            }
            else
            {
                return eoSetLamp_32(fd, mcon_id, mod_id, val, ref result);
            }
        }

        public static int eoSetLampMask(IntPtr fd, uint mcon_moda_mask, uint mcon_modb_mask, uint val, ref result_t result)
        {
            if (Environment.Is64BitProcess)
            {
                return eoSetLampMask_64(fd, mcon_moda_mask, mcon_modb_mask, val, ref result);
            }
            else
            {
                return eoSetLampMask_32(fd, mcon_moda_mask, mcon_modb_mask, val, ref result);
            }
        }

        /// <summary>
        /// buf is forwarded by ref with size and offset as given. The struct behind buf is 256
        /// bytes, sizeof(eepromIDMcs600) under Pack = 1.
        /// </summary>
        public static int eoSetUserData(IntPtr fd, uint carrier_id, uint mod_id, uint mem_id,
                                              ref eepromIDMcs600 buf, uint size, uint offset,
                                              ref result_t result)
        {
            if (Environment.Is64BitProcess)
            {
                return eoSetUserData_64(fd, carrier_id, mod_id, mem_id, ref buf, size, offset, ref result);
            }
            else
            {
                return eoSetUserData_32(fd, carrier_id, mod_id, mem_id, ref buf, size, offset, ref result);
            }
        }

        public static int eoGetUserData(IntPtr fd, uint carrier_id, uint mod_id, uint mem_id,
                              ref eepromIDMcs600 buf, uint size, uint offset, ref result_t result)
        {
            if (Environment.Is64BitProcess)
            {
                return eoGetUserData_64(fd, carrier_id, mod_id, mem_id, ref buf, size, offset, ref result);
            }
            else
            {
                return eoGetUserData_32(fd, carrier_id, mod_id, mem_id, ref buf, size, offset, ref result);
            }
        }

        /// <summary>
        /// out shutter_status is passed straight through to the extern, so it holds whatever the
        /// native side wrote.
        /// </summary>
        public static int eoGetShutterStatus(IntPtr fd, uint mcon_id, uint mod_id, out uint shutter_status,
                                     ref result_t result)
        {
            if (Environment.Is64BitProcess)
            {
                return eoGetShutterStatus_64(fd, mcon_id, mod_id, out shutter_status, ref result);
            }
            else
            {
                return eoGetShutterStatus_32(fd, mcon_id, mod_id, out shutter_status, ref result);
            }
        }

        public static int eoGetLampStatus(IntPtr fd, uint mcon_id, uint mod_id, out uint lamp_status,
                                     ref result_t result)
        {
            if (Environment.Is64BitProcess)
            {
                return eoGetLampStatus_64(fd, mcon_id, mod_id, out lamp_status, ref result);
            }
            else
            {
                return eoGetLampStatus_32(fd, mcon_id, mod_id, out lamp_status, ref result);
            }
        }

        public static int eoSetFwTime(IntPtr fd, uint carrier_id, uint time, ref result_t result)
        {
            if (Environment.Is64BitProcess)
            {
                return eoSetFwTime_64(fd, carrier_id, time, ref result);
            }
            else
            {
                return eoSetFwTime_32(fd, carrier_id, time, ref result);
            }
        }

        public static int eoGetFwTime(IntPtr fd, uint carrier_id, out uint time, ref result_t result)
        {
            if (Environment.Is64BitProcess)
            {
                return eoGetFwTime_64(fd, carrier_id, out time, ref result);
            }
            else
            {
                return eoGetFwTime_32(fd, carrier_id, out time, ref result);
            }
        }

        /// <summary>
        /// offset is an int here, while spec_info_t.offset is declared uint. GetOffset turns the
        /// stored value back into the signed form this call takes.
        /// </summary>
        public static int eoSetOffset(IntPtr fd, uint spec_id, uint mod_id, int offset, ref result_t result)
        {
            if (Environment.Is64BitProcess)
            {
                return eoSetOffset_64(fd, spec_id, mod_id, offset, ref result);
            }
            else
            {
                return eoSetOffset_32(fd, spec_id, mod_id, offset, ref result);
            }
        }

        public static int eoSaveSettings(IntPtr fd, uint dev_id, uint mod_id, uint mem_id, ref result_t result)
        {
            if (Environment.Is64BitProcess)
            {
                return eoSaveSettings_64(fd, dev_id, mod_id, mem_id, ref result);
            }
            else
            {
                return eoSaveSettings_32(fd, dev_id, mod_id, mem_id, ref result);
            }
        }

        /// <summary>
        /// temp is an out int passed straight through, so C# counts it as assigned even when the
        /// call fails.
        /// </summary>
        public static int eoGetTemperature(IntPtr fd, uint mcon_id, uint mod_id, out int temp,
                                      ref result_t result)
        {
            if (Environment.Is64BitProcess)
            {
                return eoGetTemperature_64(fd, mcon_id, mod_id, out temp, ref result);
            }
            else
            {
                return eoGetTemperature_32(fd, mcon_id, mod_id, out temp, ref result);
            }
        }

        // Helper functions:
        /// <summary>
        /// Sets the start parameters of a measurement to one single timed scan at the minimum
        /// integration time, the same defaults as Ethspec.ResetPara4Start.
        /// </summary>
        public static void ResetPara4Start(ref dev_param_t para4eoStartMeasurement, ref userpara_t userPara4eoStartMeasurement)
        {
            // Both parameters are replaced by newly built structs, not edited in place, so every
            // field not named here, including reserved and appendixLong, is reset to zero. The
            // casts are needed because INTEGRATION_TIME_MIN and the OR of 0x100 and 1 are int,
            // while the fields are uint and short; 0x101 is 257, which fits in a short.
            para4eoStartMeasurement = new dev_param_t
            {
                integrationTime = (uint)INTEGRATION_TIME_MIN,
                count = SINGLE,
                mode = (uint)Ethspec.SET_TIME,
            };
            userPara4eoStartMeasurement = new userpara_t
            {
                nCommonType = (short)(SINGLEBEAM_OPERATION | SAMPLE_CHANNEL),
                nRequestID = 1,
                nAverage = 1,
            };
        }

        /// <summary>
        /// result comes by value, so its description buffer lives in this method's own copy and can
        /// be addressed without a fixed statement. At most ERR_MSG_MAX bytes are read, up to the
        /// first zero byte.
        /// </summary>
        public static unsafe string GetDescription(result_t result)
        {
            return GetDescription(result.description, ERR_MSG_MAX);
        }

        /// <summary>
        /// Taking slot by value copies the whole slot_information_t. The six ident_info serial
        /// bytes are then printed in GetSerial's form, for example "01 23 45 67 89 AB " with a
        /// trailing space.
        /// </summary>
        public static unsafe string GetSerialIBM(slot_information_t slot)
        {
            return GetSerial(slot.ident_info.serno, LEN_SERNO);
        }

        /// <summary>
        /// Copies bytes into a zeroed array until the first zero byte or until length bytes are
        /// copied, decodes the array as ASCII and trims trailing zero chars. Example: 'O','K',0,'x'
        /// with length 4 fills buf with 'O','K',0,0,0 and returns "OK"; the 'x' after the zero is
        /// never copied. Length 0 gives a one-byte zero array and an empty string.
        /// </summary>
        public static unsafe string GetDescription(byte* arr, int length)
        {
            byte[] buf = new byte[length + 1];
            for (int i = 0; i < length; i++)
            {
                if (arr[i] == 0) break;
                buf[i] = arr[i];
            }
            // ASCIIEncoding decodes each byte above 0x7F as '?', so non-ASCII text does not come
            // through unchanged.
            var s = new System.Text.ASCIIEncoding().GetString(buf);
            return s.TrimEnd('\0');
        }

        /// <summary>
        /// Builds one "XX " group per byte, uppercase hex zero-padded by X2. It reads exactly
        /// length bytes and does not stop at zero, so a zero byte prints as "00". The result ends
        /// with a space, and length 0 gives an empty string.
        /// </summary>
        public static unsafe string GetSerial(byte* arr, int length)
        {
            string s = string.Empty;
            for (int i = 0; i < length; i++)
            {
                s += string.Format("{0:X2} ", 0xff & arr[i]);
            }
            return s;
        }

        /// <summary>
        /// Maps ident_info.type to a fixed label. Any code outside the eleven TYPE_ constants, 0 to
        /// 10, gives "Unknown"; for example, type 7 gives "MCON".
        /// </summary>
        public static string GetSlotType(ref slot_information_t info)
        {
            string s;
            switch (info.ident_info.type)
            {
                case EthspecOem.TYPE_BACKPLANE: s = "Backplane"; break;
                case EthspecOem.TYPE_ECCU: s = "ECCU"; break;
                case EthspecOem.TYPE_PDACU: s = "PDACU"; break;
                case EthspecOem.TYPE_IOMODULE: s = "IO-Module"; break;
                case EthspecOem.TYPE_LAMP: s = "Lamp"; break;
                case EthspecOem.TYPE_BPL63TE: s = "BPL63TE (2 channel)"; break;
                case EthspecOem.TYPE_BPL42TE: s = "BPL42TE (1 channel)"; break;
                case EthspecOem.TYPE_MCON: s = "MCON"; break;
                case EthspecOem.TYPE_BPLCOMP: s = "BPL_Compact"; break;
                case EthspecOem.TYPE_BPLCORONA: s = "Corona DB BPL"; break;
                case EthspecOem.TYPE_BPLCOMP1_1: s = "BPL_Compact 1.1"; break;
                default: s = "Unknown"; break;
            }
            return s;
        }

        /// <summary>
        /// Pins both mcon_info buffers of the ref struct in one fixed statement. It prints the two
        /// version bytes as decimal numbers joined by a dot, then a comma, a space and the build
        /// text. Example: bytes 2 and 14 with build text "abc" give "2.14, abc".
        /// </summary>
        public static unsafe string GetFirmwareVersion(ref slot_information_t info)
        {
            string s;
            fixed (byte* fw = info.mcon_info.fw_version, build = info.mcon_info.fw_build_string)
            {
                s = string.Format("{0}.{1}, ", 0xff & fw[0], 0xff & fw[1]);
                s += GetDescription(build, LEN_FW_BUILT);
            }
            return s;
        }

        /// <summary>
        /// Reads only lamp_module_info, never lamp_module_info2. A text equal to "err" in any
        /// letter case, compared under the current culture, becomes an empty string, so callers
        /// cannot tell it apart from an empty buffer.
        /// </summary>
        public static unsafe string GetLampDescriptor(ref slot_information_t info)
        {
            string s;
            fixed (byte* ptr = info.lamp_module_info.ues_string)
            {
                s = GetDescription(ptr, LEN_UES);
            }
            if (string.Compare(s, "err", true) == 0)
            {
                s = string.Empty;
            }
            return s;
        }

        /// <summary>
        /// moduleIndex 0 selects module_type1; any other value, not only 1, selects module_type2.
        /// Codes without a case, such as 0, 3, 5, 8, 9 or 12, give "-". Example: module_type2 = 6
        /// with moduleIndex 1 gives "DSMMS".
        /// </summary>
        public static string GetModuleType(ref slot_information_t info, uint moduleIndex)
        {
            string s;
            switch (moduleIndex == 0 ? info.mcon_info.module_type1 : info.mcon_info.module_type2)
            {
                case EthspecOem.MOD_TYPE_MCS: s = "MCS"; break;
                case EthspecOem.MOD_TYPE_MMS: s = "MMS"; break;
                case EthspecOem.MOD_TYPE_NIR_H: s = "NIR-H"; break;
                case EthspecOem.MOD_TYPE_LAMP: s = "Lamp"; break;
                case EthspecOem.MOD_TYPE_DUAL_MMS: s = "DSMMS"; break;
                case EthspecOem.MOD_TYPE_HAL: s = "Halogen"; break;
                case EthspecOem.MOD_TYPE_MMS_LAMP: s = "MMS-LAMP"; break;
                default: s = "-"; break;
            }
            return s;
        }

        /// <summary>
        /// Returns the mcon_info ues_string as text bounded by LEN_UES. PrintDeviceInfo prints it
        /// on the "CPLD MCON" line.
        /// </summary>
        public static unsafe string GetLogicVersion(ref slot_information_t info)
        {
            string strVersion;
            fixed (byte* ptr = info.mcon_info.ues_string)
            {
                strVersion = GetDescription(ptr, LEN_UES);
            }
            return strVersion;
        }


        /// <summary>
        /// Pins both spec_info ues buffers in one fixed statement, because which one is read
        /// depends on moduleIndex: 0 reads spec_module_info and any other value reads
        /// spec_module_info2.
        /// </summary>
        public static unsafe string GetModuleDescriptor(ref slot_information_t info, uint moduleIndex)
        {
            string s;
            fixed (byte* ptr = info.spec_module_info.ues_string, ptr2 = info.spec_module_info2.ues_string)
            {
                s = GetDescription(moduleIndex == 0 ? ptr : ptr2, LEN_UES);
            }
            return s;
        }

        /// <summary>
        /// The conditional expression copies the chosen spec_info_t, and its integer gain is
        /// divided by 100.0. Gain 250 gives 2.5 and 100 gives 1. The floating divisor keeps the
        /// fraction that integer division would drop.
        /// </summary>
        public static double GetGain(ref slot_information_t info, uint moduleIndex)
        {
            return ((moduleIndex == 0 ? info.spec_module_info : info.spec_module_info2).gain / 100.0);
        }

        /// <summary>
        /// Selects the module the same way and divides min_int_time by 1000.0, so 200 becomes 0.2.
        /// It is private, and PrintModuleInfo is its only caller; it formats the value with the
        /// invariant culture.
        /// </summary>
        private static double GetMinInteg(ref slot_information_t info, uint moduleIndex)
        {
            return ((moduleIndex == 0 ? info.spec_module_info : info.spec_module_info2).min_int_time / 1000.0);
        }

        /// <summary>
        /// Returns line_length as unscaled decimal text, so 1024 gives "1024".
        /// </summary>
        public static string GetLineLength(ref slot_information_t info, uint moduleIndex)
        {
            var spec = moduleIndex == 0 ? info.spec_module_info : info.spec_module_info2;
            return spec.line_length.ToString();
        }

        /// <summary>
        /// Reinterprets the 32 bits of the chosen module's uint offset as an int through
        /// SignedUnsignedUnion, with no range check or exception. Example: 0xFFFFFFF6 gives -10,
        /// and 5 stays 5.
        /// </summary>
        public static int GetOffset(ref slot_information_t info, uint moduleIndex)
        {
            SignedUnsignedUnion suval;
            // This assignment is needed for the compiler's definite-assignment check. Writing only
            // unsignedValue does not count signedValue as assigned, so reading it would not
            // compile. The next line overwrites these bits anyway.
            suval.signedValue = 0;
            suval.unsignedValue = (moduleIndex == 0 ? info.spec_module_info : info.spec_module_info2).offset;
            return suval.signedValue;
        }

        /// <summary>
        /// Appends to sConfig, which comes back through ref, so calls over several slots build one
        /// report. An absent device, with device_present 0, adds nothing. Otherwise it writes a
        /// "Slot N: type" line, then indented Revision, Variant and Serial Number lines; the serial
        /// line keeps GetSerial's trailing space before the newline.
        /// </summary>
        public static void PrintIdentInfo(ref slot_information_t info, ref string sConfig)
        {
            if (info.ident_info.device_present == 0)
            {
                return;
            }

            sConfig += string.Format("Slot {0}: ", info.ident_info.slot);
            sConfig += GetSlotType(ref info);
            sConfig += "\n";

            sConfig += string.Format("        Revision: {0}\n", info.ident_info.revision);
            sConfig += string.Format("        Variant:  {0}\n", info.ident_info.assembly);

            sConfig += string.Format("        Serial Number: ");
            unsafe
            {
                // info is a ref parameter, so its fixed buffer may sit in movable memory and must
                // be pinned before its address goes to GetSerial.
                fixed (byte* ptr = info.ident_info.serno)
                {
                    sConfig += GetSerial(ptr, EthspecOem.LEN_SERNO);
                }
            }
            sConfig += "\n";
        }

        /// <summary>
        /// Reports only MCON, PDACU and lamp boards; any other type, like an absent device, leaves
        /// sConfig unchanged. It reads mcon_info for all three types. Module A is always printed,
        /// and module B only when module_type1 is MOD_TYPE_DUAL_MMS, whatever module_type2 holds.
        /// </summary>
        public static void PrintDeviceInfo(ref slot_information_t info, ref string sConfig)
        {
            if (info.ident_info.device_present == 0)
            {
                return;
            }

            if (EthspecOem.TYPE_MCON != info.ident_info.type &&
                EthspecOem.TYPE_PDACU != info.ident_info.type &&
                EthspecOem.TYPE_LAMP != info.ident_info.type)
            {
                return;
            }

            sConfig += string.Format("Slot {0}: ", info.ident_info.slot);
            sConfig += GetSlotType(ref info);
            sConfig += "\n";

            sConfig += string.Format("        FW version: {0}\n", GetFirmwareVersion(ref info));
            unsafe
            {
                fixed (byte* ptr = info.mcon_info.pn_string)
                {
                    sConfig += string.Format("        Prod-No MCON : {0}\n", GetDescription(ptr, EthspecOem.LEN_PN));
                }
            }
            sConfig += string.Format("        CPLD MCON    : {0}\n", GetLogicVersion(ref info));

            // Index 0 prints module A from module_type1 and the first spec_info_t. An index of 0
            // here also means the lamp branch, if taken, shows lamp_module_info.
            PrintModuleInfo(ref info, 0, ref sConfig);

            // A second module is installed
            if (EthspecOem.MOD_TYPE_DUAL_MMS == info.mcon_info.module_type1)
            {
                PrintModuleInfo(ref info, 1, ref sConfig);
            }
        }

        /// <summary>
        /// A moduleType of 10 or above takes the lamp branch and prints the first lamp's descriptor
        /// whichever index is asked. Types 1 to 7 print the descriptor, line length, min
        /// integration time, offset and gain of the chosen module. Types 8 and 9 print neither
        /// block. Example: module_type1 = 6 with index 0 prints five lines ending in "-A" and then
        /// "Type-A : DSMMS".
        /// </summary>
        public static void PrintModuleInfo(ref slot_information_t info, uint moduleIndex, ref string sConfig)
        {
            // Index 0 is module A, and every other index is module B, the same split the getters
            // it calls use.
            uint moduleType = (moduleIndex == 0 ? info.mcon_info.module_type1 : info.mcon_info.module_type2);
            string strModule = (moduleIndex == 0 ? "A" : "B");

            if (moduleType >= EthspecOem.MOD_TYPE_LAMP)
            {
                sConfig += string.Format("        CPLD MOD-{0}   : {1}\n", strModule, GetLampDescriptor(ref info));
            }
            else if (moduleType >= EthspecOem.MOD_TYPE_MCS && moduleType <= EthspecOem.MOD_TYPE_MMS_LAMP)
            {
                
                // The invariant culture keeps a dot as the decimal separator in the Min Integ and
                // Gain values, such as 0.2 and 2.5, on any machine. The other lines hold only
                // strings and integers.
                sConfig += string.Format(CultureInfo.InvariantCulture, "        CPLD MOD-{0}   : {1}\n", strModule, GetModuleDescriptor(ref info, moduleIndex));
                sConfig += string.Format(CultureInfo.InvariantCulture, "        Line length-{0}: {1}\n", strModule, GetLineLength(ref info, moduleIndex));
                sConfig += string.Format(CultureInfo.InvariantCulture, "        Min Integ-{0}  : {1}\n", strModule, GetMinInteg(ref info, moduleIndex));
                sConfig += string.Format(CultureInfo.InvariantCulture, "        Offset-{0}     : {1}\n", strModule, GetOffset(ref info, moduleIndex));
                sConfig += string.Format(CultureInfo.InvariantCulture, "        Gain-{0}       : {1}\n", strModule, GetGain(ref info, moduleIndex));
            }
            // Type 0 writes no Type line. It is also the only value that adds no output at all for
            // the module, since it matches neither branch above.
            if (moduleType != 0)
            {
                sConfig += string.Format("        Type-{0}       : {1}\n", strModule, GetModuleType(ref info, moduleIndex));
            }
        }
    };
};
