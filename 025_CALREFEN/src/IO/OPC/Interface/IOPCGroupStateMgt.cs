/*
 * Declares the COM interface for reading and changing an OPC group's settings, renaming the group
 * and cloning it. GetState reports every setting at once. SetState takes each setting as a
 * one-element array so that single settings can be left out.
 */
using System;
using System.Runtime.InteropServices;

namespace CALREFEN.IO.OPC.Interface
{
    [ComImport]
    [ComVisible(true)]
    [Guid("39C13A50-011E-11D0-9675-0020AFD8ADB3")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    // ReSharper disable once InconsistentNaming
    internal interface IOPCGroupStateMgt
    {

        void GetState(
            [Out] out int pUpdateRate,
            [Out] [MarshalAs(UnmanagedType.Bool)] out bool pActive,
            [Out] [MarshalAs(UnmanagedType.LPWStr)] out string ppName,
            [Out] out int pTimeBias,
            [Out] out float pPercentDeadband,
            [Out] out int pLCID,
            [Out] out int phClientGroup,
            [Out] out int phServerGroup
            );

        /// <summary>
        /// Passing null for any array sends a null pointer, which leaves that setting unchanged.
        /// For example, new[] { 500 } for the rate with all other arrays null changes only the
        /// update rate, and the rate the server actually applies comes back in pRevisedUpdateRate.
        /// </summary>
        void SetState(

            [In] [MarshalAs(UnmanagedType.LPArray, SizeConst = 1)] int[] pRequestedUpdateRate,
            [Out] out int pRevisedUpdateRate,
            [In] [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Bool, SizeConst = 1)] bool[] pActive,
            [In] [MarshalAs(UnmanagedType.LPArray, SizeConst = 1)] int[] pTimeBias,
            [In] [MarshalAs(UnmanagedType.LPArray, SizeConst = 1)] float[] pPercentDeadband,
            [In] [MarshalAs(UnmanagedType.LPArray, SizeConst = 1)] int[] pLCID,
            [In] [MarshalAs(UnmanagedType.LPArray, SizeConst = 1)] int[] phClientGroup
            );

        void SetName(
            [In] [MarshalAs(UnmanagedType.LPWStr)] string szName);


        void CloneGroup(
            [In] [MarshalAs(UnmanagedType.LPWStr)] string szName,
            [In] ref Guid riid,
            [Out] [MarshalAs(UnmanagedType.IUnknown)] out object ppUnk);

    }
}
