/*
 * Declares the main COM interface of an OPC server. It creates, finds and removes groups, reads
 * server status and turns error codes into text. AddGroup and GetGroupByName return the group as
 * an IUnknown object for the interface named by riid. The server handle that AddGroup returns is
 * the one RemoveGroup later takes.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using CALREFEN.IO.OPC.Data;

namespace CALREFEN.IO.OPC.Interface
{
    [ComImport]
    [ComVisible(true)]
    [Guid("39C13A4D-011E-11D0-9675-0020AFD8ADB3")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    // ReSharper disable once InconsistentNaming
    internal interface IOPCServer
    {
        /// <summary>
        /// pTimeBias and pPercentDeadband are one-element arrays, so null can be passed to send a
        /// null pointer instead of a value. hClientGroup is the caller's own handle for the group.
        /// </summary>
        void AddGroup(
            [In, MarshalAs(UnmanagedType.LPWStr)] string szName,
            [In, MarshalAs(UnmanagedType.Bool)] bool bActive,
            [In] int dwRequestedUpdateRate,
            [In] int hClientGroup,
            [In, MarshalAs(UnmanagedType.LPArray, SizeConst = 1)] int[] pTimeBias,
            [In, MarshalAs(UnmanagedType.LPArray, SizeConst = 1)] float[] pPercentDeadband,
            [In] int dwLCID,
            [Out]
            out int phServerGroup,
            [Out] out int pRevisedUpdateRate,
            [In] ref Guid riid,
            [Out, MarshalAs(UnmanagedType.IUnknown)]
            out object ppUnk);

        void GetErrorString(
            [In] int dwError,
            [In] int dwLocale,
            [Out, MarshalAs(UnmanagedType.LPWStr)]
            out string ppString);

        void GetGroupByName(
            [In, MarshalAs(UnmanagedType.LPWStr)] string szName,
            [In] ref Guid riid,
            [Out, MarshalAs(UnmanagedType.IUnknown)]
            out object ppUnk);

        void GetStatus(
            [Out, MarshalAs(UnmanagedType.LPStruct)]
            out OPCServerStatus ppServerStatus);

        void RemoveGroup(
            [In] int hServerGroup,
            [In, MarshalAs(UnmanagedType.Bool)] bool bForce);

        /// <summary>
        /// Unlike the other members, this returns its HRESULT rather than throwing, so a caller can
        /// tell success codes apart.
        /// </summary>
        [PreserveSig]
        int CreateGroupEnumerator(
            [In] int dwScope,
            [In] ref Guid riid,
            [Out, MarshalAs(UnmanagedType.IUnknown)]
            out object ppUnk
        );
    }
}
