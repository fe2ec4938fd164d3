using System;
using System.Runtime.InteropServices;

namespace CALREFEN.Platform.Windows.Io.Wifi.API;

/// <summary>
/// Enables or disables a hardware device.
/// </summary>
/// <remarks>
/// Note that this utility can only enable or disable Plug-and-Play capable devices (ie, not all devices). There is no
/// explicit method to detect this - you must try to enable/disable and verify that it succeeded.
/// </remarks>
public static class EnableDisableHwDeviceUtil
{
	// See: https://msdn.microsoft.com/en-us/library/windows/desktop/dd318037(v=vs.85).aspx
	#region COM Imports

	/// <summary>
	/// Property key.
	/// </summary>
	private struct Devpropkey
	{
		/// <summary>
		/// Format ID.
		/// </summary>
		public Guid fmtid;

		/// <summary>
		/// Property ID.
		/// </summary>
		public UInt32 pid;
	}

	/// <summary>
	/// Class install header.
	/// </summary>
	private struct SpClassinstallHeader
	{
		/// <summary>
		/// Count of bytes in structure.
		/// </summary>
		public UInt32 cbSize;

		/// <summary>
		/// Installation function.
		/// </summary>
		public UInt32 InstallFunction;
	}

	/// <summary>
	/// Device info data.
	/// </summary>
	private struct SpDevinfoData
	{
		/// <summary>
		/// Count of bytes in structure.
		/// </summary>
		public UInt32 cbSize;

		/// <summary>
		/// Class Guid.
		/// </summary>
		private Guid classGuid;

		/// <summary>
		/// Device instance.
		/// </summary>
		private UInt32 devInst;

		/// <summary>
		/// Reserved for internal use by system.
		/// </summary>
		private IntPtr reserved;
	}

	/// <summary>
	/// Property change parameters.
	/// </summary>
	private struct SpPropchangeParams
	{
		/// <summary>
		/// Class install header.
		/// </summary>
		public SpClassinstallHeader ClassInstallHeader;

		/// <summary>
		/// Change to make.
		/// </summary>
		public UInt32 StateChange;

		/// <summary>
		/// Scope of property change. Either <see cref="DicsFlagGlobal" /> or another flag.
		/// </summary>
		public UInt32 Scope;

		/// <summary>
		/// Hardware profile for a change.
		/// </summary>
		public UInt32 HwProfile;
	}

	/// <summary>
	/// Hardware ID property.
	/// </summary>
	private const UInt32 IdxHardwareId = 1u;

	/// <summary>
	/// Property change installation function.
	/// </summary>
	private const UInt32 DifPropertychange = 0x12u;

	/// <summary>
	/// Enable device change state.
	/// </summary>
	private const UInt32 DicsEnable = 1u;

	/// <summary>
	/// Disable device change state.
	/// </summary>
	private const UInt32 DicsDisable = 2u;

	/// <summary>
	/// Global device state change flag.
	/// </summary>
	private const UInt32 DicsFlagGlobal = 1u;

	/// <summary>
	/// Get class devices (install) flags. Return all devices.
	/// </summary>
	private const UInt32 DigcfAllclasses = 0x00000004;

	/// <summary>
	/// Get class devices (install) flags. Return only devices that are currently present in a system.
	/// </summary>
	private const UInt32 DigcfPresent = 0x00000002;

	// ReSharper disable InconsistentNaming
	/// <summary>
	/// Error invalid data.
	/// </summary>
	private const UInt32 ErrorInvalidData = 13u;

	/// <summary>
	/// Error no more items.
	/// </summary>
	private const UInt32 ErrorNoMoreItems = 259u;

	/// <summary>
	/// Error element not found.
	/// </summary>
	private const UInt32 ErrorElementNotFound = 1168u;
	// ReSharper restore InconsistentNaming

	/// <summary>
	/// Get class devices.
	/// </summary>
	/// <param name="classGuid">Device setup class GUID.</param>
	/// <param name="enumerator">Enumerator identifier.</param>
	/// <param name="parent">Parent window handle.</param>
	/// <param name="flags">Get class devices flags.</param>
	/// <returns>Handle to the device information set.</returns>
	[System.Runtime.InteropServices.DllImport("setupapi.dll", SetLastError = true)]
	private static extern IntPtr SetupDiGetClassDevsW([In] ref Guid classGuid, [MarshalAs(UnmanagedType.LPWStr)] string enumerator, IntPtr parent, UInt32 flags);

	/// <summary>
	/// Destroy device info list.
	/// </summary>
	/// <param name="handle">Handle to device information set.</param>
	/// <returns>True on success.</returns>
	[System.Runtime.InteropServices.DllImport("setupapi.dll", SetLastError = true)]
	private static extern bool SetupDiDestroyDeviceInfoList(IntPtr handle);

	/// <summary>
	/// Enumerate device info.
	/// </summary>
	/// <param name="deviceInfoSet">Handle to information set.</param>
	/// <param name="memberIndex">Element index.</param>
	/// <param name="deviceInfoData">Receives the device information.</param>
	/// <returns>True on success.</returns>
	[System.Runtime.InteropServices.DllImport("setupapi.dll", SetLastError = true)]
	private static extern bool SetupDiEnumDeviceInfo(IntPtr deviceInfoSet, uint memberIndex, out SpDevinfoData deviceInfoData);

	/// <summary>
	/// Set installation parameters for device.
	/// </summary>
	/// <param name="deviceInfoSet">Handle to information set.</param>
	/// <param name="deviceInfoData">Device information.</param>
	/// <param name="classInstallParams">Parameters.</param>
	/// <param name="classInstallParamsSize">Size of parameters.</param>
	/// <returns>True on success.</returns>
	[System.Runtime.InteropServices.DllImport("setupapi.dll", SetLastError = true)]
	private static extern bool SetupDiSetClassInstallParams(IntPtr deviceInfoSet, [In] ref SpDevinfoData deviceInfoData, [In] ref SpPropchangeParams classInstallParams, UInt32 classInstallParamsSize);

	/// <summary>
	/// Change the state of a device.
	/// </summary>
	/// <param name="deviceInfoSet">Handle to information set.</param>
	/// <param name="deviceInfoData">Device information.</param>
	/// <returns>True on success.</returns>
	[System.Runtime.InteropServices.DllImport("setupapi.dll", SetLastError = true)]
	private static extern bool SetupDiChangeState(IntPtr deviceInfoSet, [In] ref SpDevinfoData deviceInfoData);

	/// <summary>
	/// Get device property value.
	/// </summary>
	/// <param name="deviceInfoSet">Handle to information set.</param>
	/// <param name="deviceInfoData">Device information.</param>
	/// <param name="propertyKey">Property key.</param>
	/// <param name="propertyType">Property type.</param>
	/// <param name="propertyBuffer">Property value.</param>
	/// <param name="propertyBufferSize">Property value size.</param>
	/// <param name="requiredSize">Count of bytes required for a value.</param>
	/// <param name="flags">Flags.</param>
	/// <returns>True on success.</returns>
	[System.Runtime.InteropServices.DllImport("setupapi.dll", SetLastError = true)]
	private static extern bool SetupDiGetDevicePropertyW(
		// the handle to the device information set that contains the interface and its underlying device
		IntPtr deviceInfoSet,
		// the SP_DEVINFO_DATA structure that defines the device instance
		[In] ref SpDevinfoData deviceInfoData,
		// the DEVPROPKEY structure that specifies the device property key
		[In] ref Devpropkey propertyKey,
		// receives the property-data type
		out UInt32 propertyType,
		// a pointer to a buffer that receives the property value queried
		IntPtr propertyBuffer,
		// the size of the PropertyBuffer buffer, in bytes
		UInt32 propertyBufferSize,
		// receives the size of new property, in bytes; may be zero
		out UInt32 requiredSize,
		// uint specifying optional flags
		UInt32 flags
	);

	/// <summary>
	/// Get device registry property value.
	/// </summary>
	/// <param name="deviceInfoSet">Handle to information set.</param>
	/// <param name="deviceInfoData">Device information.</param>
	/// <param name="property">Property.</param>
	/// <param name="propertyRegDataType">Property registry data type.</param>
	/// <param name="propertyBuffer">Property value.</param>
	/// <param name="propertyBufferSize">Property value size.</param>
	/// <param name="requiredSize">Count of bytes required for a value.</param>
	/// <returns>True on success.</returns>
	[System.Runtime.InteropServices.DllImport("setupapi.dll", SetLastError = true)]
	private static extern bool SetupDiGetDeviceRegistryPropertyW(
		// the handle to the device information set that contains the interface and its underlying device
		IntPtr deviceInfoSet,
		// the SP_DEVINFO_DATA structure that defines the device instance
		[In] ref SpDevinfoData deviceInfoData,
		// the registry property to retrieve
		UInt32 property,
		// receives the registry data type of the property
		out UInt32 propertyRegDataType,
		// a pointer to a buffer that receives the property value queried
		IntPtr propertyBuffer,
		// the size of the PropertyBuffer buffer, in bytes
		UInt32 propertyBufferSize,
		// receives the size of new property, in bytes; may be zero
		[In, Out] ref UInt32 requiredSize
	);
	#endregion

	/// <summary>
	/// Check for errors.
	/// </summary>
	/// <param name="message">Message to include in exception.</param>
	/// <param name="lasterror">Last error. Optional.</param>
	private static void CheckError(string message, int lasterror = -1)
	{
		// A lasterror of -1 means no code was passed, so the thread's last Win32 error is read
		// instead. That value is only set because every import here declares SetLastError = true.
		// It must be read straight after the failing native call, since any later interop call can
		// overwrite it. Callers that already captured a code, or that need to report a fixed one
		// such as ErrorNoMoreItems, can pass it in directly so that nothing in between can change
		// it.
		var errorCode = lasterror == -1 ? Marshal.GetLastWin32Error() : lasterror;
		// Zero is the Win32 success code, so this returns without throwing. Calling it after a
		// native call that left no error is harmless.
		if (errorCode == 0)
			return;

		// The code is printed in decimal, so it can be matched against the constants above. For
		// example, a lasterror of ErrorElementNotFound gives "(Code 1168)", and ErrorInvalidData
		// gives "(Code 13)". Any other nonzero value, including a negative one passed in
		// explicitly, also ends up here as an exception.
		throw new EnableDisableHwDeviceException($"Error disabling hardware device (Code {errorCode}): {message}");
	}
}
