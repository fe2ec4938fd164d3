/*
 * Declares the COM interface for discovering and reading the properties of one OPC item by its ID.
 * QueryAvailableProperties returns parallel arrays of IDs, descriptions and types, and those IDs
 * can then be passed to GetItemProperties or LookupItemIDs.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CALREFEN.IO.OPC.Interface
{

    [ComImport]
    [ComVisible(true)]
    [Guid("39C13A72-011E-11D0-9675-0020AFD8ADB3")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IOPCItemProperties
    {
        void QueryAvailableProperties(
            [In] [MarshalAs(UnmanagedType.LPWStr)] string szItemID,
            [Out] out int dwCount,
            [Out] out IntPtr ppPropertyIDs,
            [Out] out IntPtr ppDescriptions,
            [Out] out IntPtr ppvtDataTypes
            );

        /// <summary>
        /// PreserveSig returns the HRESULT instead of throwing, so partial failure is read from the
        /// per-property codes in ppErrors. dwCount also gives the length of pdwPropertyIDs.
        /// </summary>
        [PreserveSig]
        int GetItemProperties(
            [In] [MarshalAs(UnmanagedType.LPWStr)] string szItemID,
            [In] int dwCount,
            [In] [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] int[] pdwPropertyIDs,
            [Out] out IntPtr ppvData,
            [Out] out IntPtr ppErrors);

        [PreserveSig]
        int LookupItemIDs(
            [In] [MarshalAs(UnmanagedType.LPWStr)] string szItemID,
            [In] int dwCount,
            [In] [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] int[] pdwPropertyIDs,
            [Out] out IntPtr ppszNewItemIDs,
            [Out] out IntPtr ppErrors);
    }
}
