/*
 * Declares a COM interop interface for asynchronous OPC reads, writes and refreshes. The GUID
 * selects the interface, and with IUnknown-based ComImport the method order must follow its vtable
 * slots.
 */
using System;
using System.Runtime.InteropServices;
using CALREFEN.IO.OPC.Data;

namespace CALREFEN.IO.OPC.Interface
{
    /* http://www.opcfoundation.org/Upload/SpecificationDemo/OPC2%20Client%20Sample%20Code/opc3wrapper105.zip/OPCDA.h.html */

    [ComImport]
    [Guid("39c13a71-011e-11d0-9675-0020afd8adb3")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IOPCAsyncIO2
    {
        /// <summary>
        /// PreserveSig returns the HRESULT as an int instead of throwing. SizeParamIndex ties
        /// phServer's length to dwCount, and ppErrors arrives as a raw pointer.
        /// </summary>
        [PreserveSig]
        int Read(
            [In] int dwCount,
            [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] int[] phServer,
            [In] int dwTransactionID,
            out int pdwCancelID,
            out IntPtr ppErrors);

        [PreserveSig]
        int Write(
            [In] int dwCount,
            [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] int[] phServer,
            [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] object[] pItemValues,
            [In] int dwTransactionID,
            out int pdwCancelID,
            out IntPtr ppErrors);

        /// <summary>
        /// Without PreserveSig, a failing HRESULT from this method surfaces as an exception.
        /// </summary>
        void Refresh2(
            [In, MarshalAs(UnmanagedType.U4)] OPCDataSource dwSource,
            [In] int dwTransactionID,
            out int pdwCancelID);

        void Cancel2(
            [In] int dwCancelID);

        /// <summary>
        /// UnmanagedType.Bool marshals as a 4-byte Win32 BOOL.
        /// </summary>
        void SetEnable(
            [In, MarshalAs(UnmanagedType.Bool)] bool bEnable);

        void GetEnable(
            [MarshalAs(UnmanagedType.Bool)] out bool pbEnable);
    }
}
