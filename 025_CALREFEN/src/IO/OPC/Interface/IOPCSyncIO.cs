/*
 * Declares the COM interface for synchronous reads and writes of OPC items, identified by server
 * handles. Both methods return their HRESULT directly and hand back per-item errors through
 * unmanaged arrays.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using CALREFEN.IO.OPC.Data;

namespace CALREFEN.IO.OPC.Interface
{
    [ComImport]
    [ComVisible(true)]
    [Guid("39C13A52-011E-11D0-9675-0020AFD8ADB3")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    // ReSharper disable once InconsistentNaming
    internal interface IOPCSyncIO
    {
        [PreserveSig]
        int Read(
            [In, MarshalAs(UnmanagedType.U4)] OPCDataSource dwSource,
            [In] int dwCount,
            [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] int[] phServer,
            [Out] out IntPtr ppItemValues,
            [Out] out IntPtr ppErrors);

        /// <summary>
        /// SizeParamIndex is 0 here because dwCount comes first in this signature, whereas Read
        /// counts from parameter 1.
        /// </summary>
        [PreserveSig]
        int Write(
            [In] int dwCount,
            [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] int[] phServer,
            [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] object[] pItemValues,
            [Out] out IntPtr ppErrors);
    }
}
