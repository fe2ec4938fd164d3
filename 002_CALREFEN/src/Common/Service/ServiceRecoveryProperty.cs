using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;

namespace CALREFEN.Common.Service
{
    /// <summary>
    /// Helper methods for changing service recovery properties.
    /// </summary>
    public static class ServiceRecoveryProperty
    {
        /// <summary>
        /// Change the recovery property of the windows service program.
        /// </summary>
        /// <param name="scName">The service name.</param>
        /// <param name="scActions">The actions and delay.</param>
        /// <param name="resetPeriod">
        /// The amount of time, in seconds, that the service control manager waits after a service failure before resetting the service failure count to zero.
        /// </param>
        /// <param name="command">The command to be run when the recovery fails. To specify a command, use quote characters as you would if entering the command line into the cmd.exe console.</param>
        /// <param name="fFailureActionsOnNonCrashFailures">Specifies whether actions are taken when a service stops without reporting a status of SERVICE_STOPPED.</param>
        /// <param name="rebootMsg">The message to be broadcast to server users before rebooting in response to the SC_ACTION_REBOOT service controller action.</param>
        public static void ChangeRecoveryProperty
        (
            string scName,
            List<SC_ACTION> scActions,
            int resetPeriod,
            string command,
            bool fFailureActionsOnNonCrashFailures,
            string rebootMsg
        )
        {
            // The handles start as null outside the try, so finally can tell which ones were
            // actually opened.
            SafeServiceHandle sHandle = null;
            SafeServiceHandle sDHandle = null;
            IntPtr pInt = IntPtr.Zero;
            try
            {
                sHandle = Win32.OpenSCManager(null/*local machine*/, null/*Activate database*/, (int)Win32.SCManagerRights.Connect);
                if (sHandle.IsInvalid)
                {
                    throw new Win32Exception();
                }

                sDHandle = Win32.OpenService(sHandle, scName, (int)Win32.ServiceAccessRights.AllAccess);
                if (sDHandle.IsInvalid)
                {
                    throw new Win32Exception();
                }

                // Each action is flattened into two ints, Type then Delay, matching the native
                // SC_ACTION layout. For example, 3 actions give 6 ints while cActions stays 3.
                int n = scActions.Count;
                int[] iActions = new int[n * 2];
                bool isRebootTrue = false;
                int iter = 0;
                foreach (var action in scActions)
                {
                    iActions[iter] = action.Type;
                    // The pre-increment puts the delay right after its type. Together with the
                    // next line, iter advances by two per action.
                    iActions[++iter] = action.Delay;
                    iter++;

                    if ((int)Win32.SC_ACTION_TYPE.SC_ACTION_REBOOT == action.Type)
                    {
                        isRebootTrue = true;
                    }
                }

                // We need to acquire shutdown permission, otherwise the call would fail.
                if (isRebootTrue)
                {
                    // The privilege is enabled only when at least one action is a reboot. It stays
                    // enabled for the rest of the process, because it is never reverted.
                    GrantShutdownPrivilege();
                }

                // copy the actions to unmanaged memory
                pInt = Marshal.AllocHGlobal(iActions.Length * Marshal.SizeOf(typeof(int)));
                // The unmanaged block must stay allocated until ChangeServiceFailureActions
                // returns. It is freed in finally.
                Marshal.Copy(iActions, 0, pInt, iActions.Length);

                SERVICE_FAILURE_ACTIONS sFAction = new SERVICE_FAILURE_ACTIONS();
                sFAction.cActions = n;  // The number of elements in the lpsaActions
                sFAction.dwResetPeriod = resetPeriod;
                sFAction.lpCommand = command;
                sFAction.lpRebootMsg = rebootMsg;
                sFAction.lpsaActions = pInt;

                // Change Service Recovery Setting
                if (!Win32.ChangeServiceFailureActions(sDHandle, (int)Win32.ServiceConfigInfoLevels.FailureActions, ref sFAction))
                {
                    throw new Win32Exception();
                }

                // This is a separate configuration call. If it fails, the failure actions set
                // above remain changed.
                SERVICE_FAILURE_ACTIONS_FLAG sFlag = new SERVICE_FAILURE_ACTIONS_FLAG();
                // Specifies whether actions are taken when a service stops without 
                // reporting a status of SERVICE_STOPPED. 
                sFlag.fFailureActionsOnNonCrashFailures = fFailureActionsOnNonCrashFailures;

                // Change the value of the SERVICE_FAILURE_ACTIONS_FLAG structure
                if (!Win32.FailureActionsOnNonCrashFailures(sDHandle, (int)Win32.ServiceConfigInfoLevels.FailureActionsFlag, ref sFlag))
                {
                    throw new Win32Exception();
                }
            }
            finally
            {
                // Disposing closes the handle through CloseServiceHandle. Handles that failed to
                // open are skipped.
                if (sHandle != null && !sHandle.IsInvalid)
                {
                    ((IDisposable)sHandle).Dispose();
                }

                if (sDHandle != null && !sDHandle.IsInvalid)
                {
                    ((IDisposable)sDHandle).Dispose();
                }

                if (pInt != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pInt);
                }
            }
        }

        private static void GrantShutdownPrivilege()
        {
            SafeTokenHandle token = null;
            try
            {
                // TOKEN_ADJUST_PRIVILEGES is needed by AdjustTokenPrivileges, and TOKEN_QUERY
                // allows reading the token.
                if (!Win32.OpenProcessToken(Process.GetCurrentProcess().Handle,
                    Win32.TOKEN_ADJUST_PRIVILEGES | Win32.TOKEN_QUERY, out token))
                {
                    throw new Win32Exception();
                }

                long luidVal = 0;
                if (!Win32.LookupPrivilegeValue(null, Win32.SE_SHUTDOWN_NAME, ref luidVal))
                {
                    throw new Win32Exception();
                }

                var tokenPrivilege = new TOKEN_PRIVILEGES();
                tokenPrivilege.PrivilegeCount = 1;
                tokenPrivilege.Privileges.Luid = luidVal;
                tokenPrivilege.Privileges.Attributes = Win32.SE_PRIVILEGE_ENABLED;

                var oldValue = 0;
                // A zero buffer length with a null pointer means the previous privilege state is
                // not captured.
                var successful = Win32.AdjustTokenPrivileges(token, false, ref tokenPrivilege, 0,
                    IntPtr.Zero, ref oldValue);
                if (!successful)
                {
                    throw new Win32Exception();
                }
            }
            finally
            {
                if (token != null && !token.IsInvalid)
                {
                    ((IDisposable)token).Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Represents a wrapper class for a service handle. 
    /// </summary>
    [SecurityPermission(SecurityAction.InheritanceDemand, UnmanagedCode = true)]
    [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
    internal class SafeServiceHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// The parameterless constructor is used by the interop marshaller when the handle is
        /// returned from OpenSCManager or OpenService. ownsHandle is true, so disposing releases
        /// it.
        /// </summary>
        internal SafeServiceHandle()
            : base(true)
        {
        }

        /// <summary>
        /// Returning false from ReleaseHandle reports a failed close to the runtime.
        /// </summary>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        protected override bool ReleaseHandle()
        {
            return Win32.CloseServiceHandle(handle);
        }
    }

    [SecurityPermission(SecurityAction.InheritanceDemand, UnmanagedCode = true)]
    [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
    internal class SafeTokenHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// The private constructor lets the marshaller create the handle for the out parameter of
        /// OpenProcessToken.
        /// </summary>
        private SafeTokenHandle()
            : base(true)
        {
        }

        internal SafeTokenHandle(IntPtr handle)
            : base(true)
        {
            SetHandle(handle);
        }

        protected override bool ReleaseHandle()
        {
            return Win32.CloseHandle(handle);
        }
    }
}
