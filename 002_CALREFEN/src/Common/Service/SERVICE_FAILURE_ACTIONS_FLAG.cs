using System.Runtime.InteropServices;

namespace CALREFEN.Common.Service
{
    /// <summary>
    /// Enables or disables service actions on non-crash failures.
    /// </summary>
    /// <remarks>
    /// HKLM\System\CCS\Services\<service-name>\FailureActionFlag
    /// <see href="http://msdn.microsoft.com/en-us/library/windows/desktop/ms685126(v=vs.85).aspx"/>
    /// </remarks>
    [StructLayout(LayoutKind.Sequential)]
    struct SERVICE_FAILURE_ACTIONS_FLAG
    {
        /// <summary>
        /// Specifies whether the service failure actions are invoked when the service process
        /// terminates without reporting a status of SERVICE_STOPPED.
        /// </summary>
        /// <remarks>
        /// This parameter applies only when a service terminates or when the service is in the
        /// stopped state.
        /// It does not apply when a running service fails to report its status to the service
        /// control manager(SCM).
        /// In that case, the failure actions are invoked, and this parameter is ignored.
        ///
        /// If the service process continues to run, and the service reports its status as
        /// SERVICE_STOPPED, the service failure actions are not queued.
        /// Regardless of the value of this member, the actions are queued when a running
        /// service process terminates without reporting a status of SERVICE_STOPPED.
        ///
        /// If TRUE ,the service failure actions are queued only when a Win32 service
        /// terminates without reporting a status of SERVICE_STOPPED.
        /// </remarks>
        public bool fFailureActionsOnNonCrashFailures;
    }
}
