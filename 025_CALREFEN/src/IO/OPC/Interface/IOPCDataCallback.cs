/*
 * Declares, for COM interop, the OPC Data Access callback that a server calls on the client to
 * deliver subscription updates and the results of asynchronous read, write and cancel requests.
 * Each call names a transaction and a group handle. The pointer arguments reference unmanaged
 * arrays of dwCount entries.
 */
using System;
using System.Runtime.InteropServices;

namespace CALREFEN.IO.OPC.Interface
{
    [ComImport]
    [ComVisible(true)]
    [Guid("39C13A70-011E-11D0-9675-0020AFD8ADB3")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    // ReSharper disable once InconsistentNaming
    internal interface IOPCDataCallback
    {
        /// <summary>
        /// Values, qualities, timestamps and errors are parallel arrays indexed alike, so entry i
        /// of each belongs to client handle i in phClientItems.
        /// </summary>
        void OnDataChange(
            [In] int dwTransid,
            [In] int hGroup,
            [In] int hrMasterquality,
            [In] int hrMastererror,
            [In] int dwCount,
            [In] IntPtr phClientItems,
            [In] IntPtr pvValues,
            [In] IntPtr pwQualities,
            [In] IntPtr pftTimeStamps,
            [In] IntPtr ppErrors
        );

        void OnReadComplete(
            [In] int dwTransid,
            [In] int hGroup,
            [In] int hrMasterquality,
            [In] int hrMastererror,
            [In] int dwCount,
            [In] IntPtr phClientItems,
            [In] IntPtr values,
            [In] IntPtr pwQualities,
            [In] IntPtr timeStamps,
            [In] IntPtr ppErrors
        );

        void OnWriteComplete(
            [In] int dwTransid,
            [In] int hGroup,
            [In] int hrMastererr,
            [In] int dwCount,
            [In] IntPtr pClienthandles,
            [In] IntPtr ppErrors);

        void OnCancelComplete(
            [In] int dwTransid,
            [In] int hGroup
        );
    }

}
