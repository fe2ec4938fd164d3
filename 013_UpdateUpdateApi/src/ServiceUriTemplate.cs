/*
 * Holds the operation names shared by the service contract and the HTTP client; each value is
 * appended directly to the endpoint's base address, so it also serves as the request path.
 */
namespace Update.UpdateApi
{
    internal static class ServiceUriTemplate
    {
        internal const string UriSeparator = "/";

        internal const string GetSystemName = "GetSystemName";

        internal const string GetSystemRevision = "GetSystemRevision";

        internal const string GetSystemSAPNumber = "GetSystemSAPNumber";

        internal const string GetSystemVersion = "GetSystemVersion";

        /// <summary>
        /// The contract names this operation by its method name, while the client uses this
        /// constant as the request path.
        /// </summary>
        internal const string GetSystemDiagnosticLog = "GetSystemDiagnosticLog";

        internal const string GetIsWorking = "GetIsWorking";

        internal const string GetCurrentBundle = "GetCurrentBundle";

        internal const string GetTargetBundle = "GetTargetBundle";

        /// <summary>
        /// Install is the one operation sent as a raw binary POST; the others are GETs or JSON
        /// POSTs.
        /// </summary>
        internal const string Install = "Install";

        internal const string Uninstall = "Uninstall";

        internal const string Repair = "Repair";

        internal const string Reset = "Reset";

        internal const string GetCurrentStep = "GetCurrentStep";

        internal const string GetTotalSteps = "GetTotalSteps";

        internal const string GetStatusMessage = "GetStatusMessage";
        
        internal const string GetErrorMessage = "GetErrorMessage";

        internal const string GetErrorCode = "GetErrorCode";

        internal const string Restart = "Restart";

        internal const string Reboot = "Reboot";
    }
}
