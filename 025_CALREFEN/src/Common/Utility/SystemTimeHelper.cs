/*
 * Reads and sets the Windows system clock and time zone through kernel32 P/Invoke. The clock calls
 * marshal SystemTime as the native SYSTEMTIME. SetTimeZone looks up the zone's registry key and
 * decodes its binary TZI value into RegistryTimeZoneInformation. It then copies that value, with
 * the display names and key name, into DynamicTimeZoneInformation, enables the time-zone privilege
 * and applies the result. Each setter turns a failure into an ExternalException that carries the
 * Win32 error code.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using CALREFEN.Common;

namespace CALREFEN.Common.Utility
{
	public static class SystemTimeHelper
	{
		private const string LibraryName = "kernel32.dll";
		private const string GetSystemTimeEntryPoint = "GetSystemTime";
		private const string SetSystemTimeEntryPoint = "SetSystemTime";
		private const string SetDynamicTimeZoneInformationEntryPoint = "SetDynamicTimeZoneInformation";
		/// <summary>
		/// The marshaller saves the native error only when SetLastError is true, so
		/// Marshal.GetLastWin32Error after a failed call can report it.
		/// </summary>
		private const bool SetLastError = true;

		[DllImport(LibraryName, EntryPoint = GetSystemTimeEntryPoint, SetLastError = SetLastError)]
		private static extern void GetSystemTimeInternal(ref SystemTime lpSystemTime);

		[DllImport(LibraryName, EntryPoint = SetSystemTimeEntryPoint, SetLastError = SetLastError)]
		private static extern uint SetSystemTimeInternal(ref SystemTime lpSystemTime);

		/// <summary>
		/// The [In] ref structure is marshalled to native code only; nothing is copied back.
		/// </summary>
		[DllImport(LibraryName, EntryPoint = SetDynamicTimeZoneInformationEntryPoint, CharSet = CharSet.Auto, SetLastError = SetLastError)]
		private static extern bool SetDynamicTimeZoneInformationInternal([In] ref DynamicTimeZoneInformation lpTimeZoneInformation);

		/// <summary>
		/// The native call fills in UTC, but the DateTime returned has Kind Unspecified, and
		/// DayOfWeek is not used to build it.
		/// </summary>
		public static DateTime GetSystemTime()
		{
			var returnSystemTime = new SystemTime();
			GetSystemTimeInternal(ref returnSystemTime);
			return returnSystemTime.ToDateTime();
		}

		public static void SetSystemTime(DateTime time)
		{
			// The native setter expects UTC, so a Local 10:00 in a UTC+2 zone is sent as 08:00; a
			// zero return signals failure.
			var converterD = new SystemTime(time.ToUniversalTime());
			if (SetSystemTimeInternal(ref converterD) == 0)
			{
				var lasterror = Marshal.GetLastWin32Error();
				throw new ExternalException(
					string.Format("Error {0:X8} occured when calling '{1}'!", lasterror, SetSystemTimeEntryPoint), lasterror);
			}
		}

		public static void SetTimeZone(TimeZoneInfo timeZone)
		{
			RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Time Zones");

			// TimeZoneInfo.Id must equal a registry subkey name exactly, or First throws
			// InvalidOperationException.
			string fieldTimeZone = registryKey.GetSubKeyNames().First(s => s == timeZone.Id);

			string daylightName = (string)registryKey.OpenSubKey(fieldTimeZone).GetValue("Dlt");
			string standardName = (string)registryKey.OpenSubKey(fieldTimeZone).GetValue("Std");
			// The TZI value holds no names, which is why Dlt and Std are read separately.
			byte[] timeZoneInformation = (byte[])registryKey.OpenSubKey(fieldTimeZone).GetValue("TZI");

			var tzi = new RegistryTimeZoneInformation(timeZoneInformation);

			// SetDynamicTimeZoneInformation fails unless this privilege is enabled in the process
			// token first.
			TokenPrivilegesAccess.EnablePrivilege("SeTimeZonePrivilege");

			// Setting DynamicDaylightTimeDisabled to false keeps automatic daylight saving
			// adjustment turned on.
			var dtzi = new DynamicTimeZoneInformation
			{
				Bias = tzi.Bias,
				DaylightBias = tzi.DaylightBias,
				StandardBias = tzi.StandardBias,
				DaylightDate = tzi.DaylightDate,
				StandardDate = tzi.StandardDate,
				DaylightName = daylightName,
				StandardName = standardName,
				TimeZoneKeyName = fieldTimeZone,
				DynamicDaylightTimeDisabled = false
			};

			if (!SetDynamicTimeZoneInformationInternal(ref dtzi))
			{
				var lasterror = Marshal.GetLastWin32Error();
				throw new ExternalException(
					string.Format("Error {0:X8} occured when calling '{1}' for time zone '{2}'!", lasterror, SetDynamicTimeZoneInformationEntryPoint, timeZone.Id), lasterror);
			}
		}

		/// <summary>
		/// The eight 16-bit fields follow SYSTEMTIME order for 16 bytes in total; they are declared
		/// short but marshalled as unsigned.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct SystemTime
		{
			[MarshalAs(UnmanagedType.U2)]
			public short Year;
			[MarshalAs(UnmanagedType.U2)]
			public short Month;
			[MarshalAs(UnmanagedType.U2)]
			public short DayOfWeek;
			[MarshalAs(UnmanagedType.U2)]
			public short Day;
			[MarshalAs(UnmanagedType.U2)]
			public short Hour;
			[MarshalAs(UnmanagedType.U2)]
			public short Minute;
			[MarshalAs(UnmanagedType.U2)]
			public short Second;
			[MarshalAs(UnmanagedType.U2)]
			public short Milliseconds;

			/// <summary>
			/// DayOfWeek converts with Sunday as 0, which matches the SYSTEMTIME day numbering.
			/// </summary>
			public SystemTime(DateTime value)
			{
				Year = Convert.ToInt16(value.Year);
				Month = Convert.ToInt16(value.Month);
				DayOfWeek = Convert.ToInt16(value.DayOfWeek);
				Day = Convert.ToInt16(value.Day);
				Hour = Convert.ToInt16(value.Hour);
				Minute = Convert.ToInt16(value.Minute);
				Second = Convert.ToInt16(value.Second);
				Milliseconds = Convert.ToInt16(value.Millisecond);
			}

			/// <summary>
			/// Throws ArgumentOutOfRangeException when any field is out of range, such as Month 0.
			/// </summary>
			public DateTime ToDateTime()
			{
				return new DateTime(Year, Month, Day, Hour, Minute, Second, Milliseconds);
			}
		}

		/// <summary>
		/// Mirrors TIME_ZONE_INFORMATION; the names are fixed 32-character inline buffers, so
		/// longer strings are cut to fit.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct TimeZoneInformation
		{
			[MarshalAs(UnmanagedType.I4)]
			public int Bias;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string StandardName;
			public SystemTime StandardDate;
			[MarshalAs(UnmanagedType.I4)]
			public int StandardBias;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string DaylightName;
			public SystemTime DaylightDate;
			[MarshalAs(UnmanagedType.I4)]
			public int DaylightBias;

			public TimeZoneInformation(DynamicTimeZoneInformation dtzi)
			{
				this.Bias = dtzi.Bias;
				this.StandardName = dtzi.StandardName;
				this.StandardDate = dtzi.StandardDate;
				this.StandardBias = dtzi.StandardBias;
				this.DaylightName = dtzi.DaylightName;
				this.DaylightDate = dtzi.DaylightDate;
				this.DaylightBias = dtzi.DaylightBias;
			}
		}

		/// <summary>
		/// Matches the registry TZI layout, which places all three biases before both dates, unlike
		/// the API structures, so it is decoded field by field rather than marshalled.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct RegistryTimeZoneInformation
		{
			[MarshalAs(UnmanagedType.I4)]
			public int Bias;
			[MarshalAs(UnmanagedType.I4)]
			public int StandardBias;
			[MarshalAs(UnmanagedType.I4)]
			public int DaylightBias;
			public SystemTime StandardDate;
			public SystemTime DaylightDate;

			public RegistryTimeZoneInformation(TimeZoneInformation tzi)
			{
				Bias = tzi.Bias;
				StandardDate = tzi.StandardDate;
				StandardBias = tzi.StandardBias;
				DaylightDate = tzi.DaylightDate;
				DaylightBias = tzi.DaylightBias;
			}

			public RegistryTimeZoneInformation(byte[] bytes)
			{
				// 44 bytes are three 4-byte biases plus two 16-byte SYSTEMTIME dates; null or any
				// other length is rejected.
				if (bytes == null || bytes.Length != 44)
					throw new ArgumentException("Argument_InvalidREG_TZI_FORMAT");

				Bias = BitConverter.ToInt32(bytes, 0);
				StandardBias = BitConverter.ToInt32(bytes, 4);
				DaylightBias = BitConverter.ToInt32(bytes, 8);

				// StandardDate starts right after the biases at offset 12, and DaylightDate starts
				// 16 bytes later at 28.
				StandardDate.Year = BitConverter.ToInt16(bytes, 12);
				StandardDate.Month = BitConverter.ToInt16(bytes, 14);
				StandardDate.DayOfWeek = BitConverter.ToInt16(bytes, 16);
				StandardDate.Day = BitConverter.ToInt16(bytes, 18);
				StandardDate.Hour = BitConverter.ToInt16(bytes, 20);
				StandardDate.Minute = BitConverter.ToInt16(bytes, 22);
				StandardDate.Second = BitConverter.ToInt16(bytes, 24);
				StandardDate.Milliseconds = BitConverter.ToInt16(bytes, 26);

				DaylightDate.Year = BitConverter.ToInt16(bytes, 28);
				DaylightDate.Month = BitConverter.ToInt16(bytes, 30);
				DaylightDate.DayOfWeek = BitConverter.ToInt16(bytes, 32);
				DaylightDate.Day = BitConverter.ToInt16(bytes, 34);
				DaylightDate.Hour = BitConverter.ToInt16(bytes, 36);
				DaylightDate.Minute = BitConverter.ToInt16(bytes, 38);
				DaylightDate.Second = BitConverter.ToInt16(bytes, 40);
				DaylightDate.Milliseconds = BitConverter.ToInt16(bytes, 42);
			}
		}

		/// <summary>
		/// Mirrors DYNAMIC_TIME_ZONE_INFORMATION: the TIME_ZONE_INFORMATION fields followed by a
		/// 128-character key name and a flag marshalled as a 4-byte BOOL.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct DynamicTimeZoneInformation
		{
			[MarshalAs(UnmanagedType.I4)]
			public int Bias;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string StandardName;
			public SystemTime StandardDate;
			[MarshalAs(UnmanagedType.I4)]
			public int StandardBias;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string DaylightName;
			public SystemTime DaylightDate;
			[MarshalAs(UnmanagedType.I4)]
			public int DaylightBias;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
			public string TimeZoneKeyName;
			[MarshalAs(UnmanagedType.Bool)]
			public bool DynamicDaylightTimeDisabled;
		}
	}
}
