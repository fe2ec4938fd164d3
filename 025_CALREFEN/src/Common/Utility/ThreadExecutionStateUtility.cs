using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using CALREFEN.Common;

namespace CALREFEN.Common.Utility
{
	[Flags]
	public enum ThreadExecutionState : uint
	{
		/// <summary>
		/// Enables away mode. This value must be specified with <see cref="ES_CONTINUOUS"/>. 
		/// Away mode should be used only by media-recording and media-distribution applications that must 
		/// perform critical background processing on desktop computers while the computer appears to be sleeping.
		/// </summary>
		ES_AWAYMODE_REQUIRED = 0x00000040u,
		/// <summary>
		/// Informs the system that the state being set should remain in 
		/// effect until the next call that uses ES_CONTINUOUS and one of the other state flags is cleared.
		/// </summary>
		ES_CONTINUOUS = 0x80000000u,
		/// <summary>
		/// Forces the display to be on by resetting the display idle timer.
		/// </summary>
		ES_DISPLAY_REQUIRED = 0x00000002u,
		/// <summary>
		/// Forces the system to be in the working state by resetting the system idle timer.
		/// </summary>
		ES_SYSTEM_REQUIRED = 0x00000001u,
		/// This value is not supported. If <see cref="ES_USER_PRESENT"/> is combined with other 
		/// esFlags values, the call will fail and none of the specified states will be set.
		/// Obsolete - do not use.
		[Obsolete]
		ES_USER_PRESENT = 0x00000004u,
	}

	/// <summary>
	/// The execution state is tied to the calling thread, so Reset must run on the thread that set
	/// it.
	/// </summary>
	public static class ThreadExecutionStateUtility
	{
		private const string Kernel32LibraryFileName = "kernel32.dll";
		private const string SetThreadExecutionStateEntryPoint = "SetThreadExecutionState";

		[DllImport(Kernel32LibraryFileName, EntryPoint = SetThreadExecutionStateEntryPoint, CharSet = CharSet.Auto, SetLastError = true)]
		private static extern ThreadExecutionState SetThreadExecutionStateInternal(ThreadExecutionState esFlags);

		/// <summary>
		/// Returns the previous state, or zero if the call failed.
		/// </summary>
		public static ThreadExecutionState Set(ThreadExecutionState state)
		{
			return SetThreadExecutionStateInternal(state);
		}

		public static void Reset()
		{
			// ES_CONTINUOUS alone clears any display or system requirement set earlier with
			// ES_CONTINUOUS.
			Set(ThreadExecutionState.ES_CONTINUOUS);
		}

		public static void SetDisplayOnState()
		{
			// Keeps the display on until Reset is called.
			Set(ThreadExecutionState.ES_CONTINUOUS | ThreadExecutionState.ES_DISPLAY_REQUIRED);
		}

		public static void SetComputerOnState()
		{
			// Keeps the system awake until Reset is called, but still lets the display turn off.
			Set(ThreadExecutionState.ES_CONTINUOUS | ThreadExecutionState.ES_SYSTEM_REQUIRED);
		}
	}
}
