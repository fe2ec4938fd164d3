/*
 * Declares the COM callback that an OPC server calls on the client, with a reason text, when the
 * server is about to shut down.
 */
using System.Runtime.InteropServices;

namespace CALREFEN.IO.OPC.Interface
{
    [ComImport]
    [ComVisible(true)]
    [Guid("F31DFDE1-07B6-11d2-B2D8-0060083BA1FB")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    // ReSharper disable once InconsistentNaming
    internal interface IOPCShutdown
    // ReSharper restore InconsistentNaming
    {
        void ShutdownRequest(
           [In] [MarshalAs(UnmanagedType.LPWStr)] string szReason);
    }
}
