using System;
using System.Runtime.InteropServices;

namespace CALREFEN.Driver.Hilscher
{
	/// <summary>
	/// This class imports the basic communication services of the DLL 
	/// for the universal C-Interface to the library.
	/// </summary>
	public class HilscherRTCW
	{
		/// <summary>
		/// Host mode for DevSetHostState()
		/// </summary>
		public enum HostMode : ushort
		{
		/// <summary>
		/// Values passed as usMode to DevSetHostState.
		/// </summary>
		HOST_NOT_READY =           0,
		HOST_READY =               1,
		}
    
		#region Driver specific 
				
		/// <summary>
		/// DevOpenDriver.
		/// This function may be used to initialize the driver's database and
		/// prepares a specific device for serving Operating System calls.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("Cif32dll.dll")]
		public static extern short DevOpenDriver(
			UInt16 usDevNumber);

		/// <summary>
		/// DevCloseDriver.
		/// This function will release all resources and memory required to 
		/// serve the device for operating system calls.
		/// If the device has been initialized by DevInitBoard() exit the board 
		/// with DevExitBoard() before closing it.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("Cif32dll.dll")]
		public static extern short DevCloseDriver(
			UInt16 usDevNumber);

		/// <summary>
		/// DevReset.
		/// This function may be used to reset a device with or without
		/// waiting for READY of RUN state. This function should be used if a
		/// reset is required without initializing the device before. A called to
		/// DevInitBoard() will introduce a reset.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("Cif32dll.dll")]
		public static extern short DevReset(
			UInt16 usDevNumber,
			UInt16 usMode,
			UInt16 ulTimeout);

		#endregion

		#region Basic communication functions 

		/// <summary>
		/// DevInitBoard.
		/// This function    
		/// - resets the board
		/// - waits for READY state necessary for initialization 
		/// - downloads firmware file if required (only COMX-100)
		/// - set start parameter
		/// - waits for RUNNING state of the stack (only CIFs and NetPLC) 
		/// </summary>
		[System.Runtime.InteropServices.DllImport("Cif32dll.dll")]
		public static extern short DevInitBoard(
			UInt16 usDevNumber,
			System.IntPtr pDevAddress);

		/// <summary>
		/// DevExitBoard.
		/// Reset board and close all internal allocated resources to this device, 
		/// allow to re-initialize this device ba a call of DevInitBoard(). 
		/// </summary>
		[System.Runtime.InteropServices.DllImport("Cif32dll.dll")]
		public static extern short DevExitBoard(
			UInt16 usDevNumber);
	
		/// <summary>
		/// DevSetHostState.
		/// This function may be used to assert the Host ready state.
		/// </summary>
		/// <remarks>
		/// This functions supports two different states:
		/// HOST_NOT_READY
		/// HOST_READY
		/// The HOST_READY state is always valid when the board has been initialized 
		/// by the DevInitBoard() function.
		/// </remarks>
		[System.Runtime.InteropServices.DllImport("Cif32dll.dll")]
		public static extern short DevSetHostState(
			UInt16 usDevNumber,
			UInt16 usMode,
			UInt32 ulTimeout);

		/// <summary>
		/// DevExchangeIO.
		/// This function is used to exchange data between the host system and the
		/// module. This function initiates the transfer and returns without
		/// completing the transmission.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("Cif32dll.dll")]
		public static extern short DevExchangeIO(
			UInt16 usDevNumber,
			UInt16 usSendOffset,
			UInt16 usSendSize,
			System.IntPtr pvSendData,
			UInt16 usReceiveOffset,
			UInt16 usReceiveSize,
			System.IntPtr pvReceiveData,
			UInt32 ulTimeout);

		#endregion
	}
}
