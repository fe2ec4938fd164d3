/*
 * Wraps native service and access-token handles in SafeHandle types and uses the token wrapper to
 * adjust the shutdown privilege on the current process token. GrantShutdownPrivilege opens the
 * process token into a SafeTokenHandle, looks up the privilege's LUID, sends a one-entry
 * TOKEN_PRIVILEGES to AdjustTokenPrivileges and closes the token on every path. Both handle
 * classes own their handles and release them with CloseServiceHandle or CloseHandle.
 */
using System;
using System.ComponentModel;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;

namespace CALREFEN.Platform.Windows.Service
{
    public static class ServiceRecoveryProperty
    {
        private static void GrantShutdownPrivilege()
        {
            SafeTokenHandle currentProcessToken = null;
            try
            {
                // Each failing Win32 call throws a Win32Exception at once, and the finally block
                // still closes the token.
                if (!Win32.OpenProcessToken(System.Diagnostics.Process.GetCurrentProcess().Handle, 40, out currentProcessToken))
                    throw new Win32Exception();
                long lpLuid = 0L;
                if (!Win32.LookupPrivilegeValue(null, "SeShutdownPrivilege", ref lpLuid))
                    throw new Win32Exception();
                TOKEN_PRIVILEGES NewState = new TOKEN_PRIVILEGES();
                NewState.PrivilegeCount = 1;
                NewState.Privileges.Luid = lpLuid;
                NewState.Privileges.Attributes = 2;
                int BufferLength = 0;
                // A zero buffer length together with IntPtr.Zero asks for no copy of the previous
                // privilege state.
                if (!Win32.AdjustTokenPrivileges(currentProcessToken, false, ref NewState, 0, IntPtr.Zero, ref BufferLength))
                    throw new Win32Exception();
            }
            finally
            {
                if (currentProcessToken != null && !currentProcessToken.IsInvalid)
                    currentProcessToken.Dispose();
            }
        }
    }

    [SecurityPermission(SecurityAction.InheritanceDemand, UnmanagedCode = true)]
    [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
    internal class SafeServiceHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        internal SafeServiceHandle()
            : base(true)
        {
        }

        /// <summary>
        /// The base class treats 0 and -1 as invalid, so this runs only for other handles, and the
        /// returned value reports whether CloseServiceHandle succeeded.
        /// </summary>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        protected override bool ReleaseHandle()
        {
            return Win32.CloseServiceHandle(this.handle);
        }
    }

    [SecurityPermission(SecurityAction.InheritanceDemand, UnmanagedCode = true)]
    [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
    internal class SafeTokenHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Lets interop marshalling create the instance that is returned through an out parameter,
        /// as in the OpenProcessToken call above.
        /// </summary>
        private SafeTokenHandle()
            : base(true)
        {
        }

        internal SafeTokenHandle(IntPtr handle)
            : base(true)
        {
            this.SetHandle(handle);
        }

        protected override bool ReleaseHandle()
        {
            return Win32.CloseHandle(this.handle);
        }
    }
}
