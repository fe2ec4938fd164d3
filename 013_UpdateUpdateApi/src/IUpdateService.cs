/*
 * Service contract for managing an update on a remote system. Callers read its name, revision,
 * SAPNumber, version and bundles, install a bundle from a stream, and issue uninstall, repair,
 * reset, restart and reboot commands. They also read progress, status and error details. Operation
 * names come from ServiceUriTemplate, the same strings UpdateNetworkClient appends to its base
 * address, so a rename there changes both sides.
 */
using System.IO;
using System.ServiceModel;

namespace Update.UpdateApi
{
    [ServiceContract(Namespace = "http://www.zenlelio.com/spectroscopy/update/v1", Name = "Update")]
    public interface IUpdateService
    {
        [OperationContract(Name = ServiceUriTemplate.GetSystemName)]
        string GetSystemName();

        [OperationContract(Name = ServiceUriTemplate.GetSystemRevision)]
        int GetSystemRevision();

        [OperationContract(Name = ServiceUriTemplate.GetSystemSAPNumber)]
        string GetSystemSAPNumber();

        [OperationContract(Name = ServiceUriTemplate.GetSystemVersion)]
        VersionInfo GetSystemVersion();

        [OperationContract(Name = ServiceUriTemplate.GetIsWorking)]
        bool GetIsWorking();

        [OperationContract(Name = ServiceUriTemplate.GetCurrentBundle)]
        BundleDescription GetCurrentBundle();

        [OperationContract(Name = ServiceUriTemplate.GetTargetBundle)]
        BundleDescription GetTargetBundle();

        /// <summary>
        /// The bundle is the whole message body; the client sends it as raw octet-stream bytes.
        /// </summary>
        [OperationContract(Name = ServiceUriTemplate.Install)]
        void Install(Stream bundle);

        [OperationContract(Name = ServiceUriTemplate.Uninstall)]
        void Uninstall();

        [OperationContract(Name = ServiceUriTemplate.Repair)]
        void Repair();

        [OperationContract(Name = ServiceUriTemplate.Reset)]
        void Reset();

        [OperationContract(Name = ServiceUriTemplate.Restart)]
        void Restart();

        [OperationContract(Name = ServiceUriTemplate.Reboot)]
        void Reboot();

        [OperationContract(Name = ServiceUriTemplate.GetCurrentStep)]
        int GetCurrentStep();

        [OperationContract(Name = ServiceUriTemplate.GetTotalSteps)]
        int GetTotalSteps();

        /// <summary>
        /// Without an explicit Name the operation takes the method name, which equals the matching
        /// ServiceUriTemplate constant.
        /// </summary>
        [OperationContract]
        Stream GetSystemDiagnosticLog();

        /// <summary>
        /// The client sends langCode as the JSON body of a POST.
        /// </summary>
        [OperationContract(Name = ServiceUriTemplate.GetStatusMessage)]
        string GetStatusMessage(string langCode);

        [OperationContract(Name = ServiceUriTemplate.GetErrorMessage)]
        string GetErrorMessage(string langCode);

        [OperationContract(Name = ServiceUriTemplate.GetErrorCode)]
        int GetErrorCode();
    }
}
