/*
 * Builds preconfigured WCF bindings and one endpoint behavior. It offers two NetTcpBinding
 * variants with SecurityMode.None, one streamed and one buffered, plus a streamed WebHttpBinding
 * and a WebHttpBehavior set to bare JSON. Each call returns a new instance, so a caller can adjust
 * it without affecting other endpoints.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;

namespace CALREFEN.Toolkit.Network
{
    /// <summary>
    /// Helper class for creating common bindings
    /// </summary>
    public static class BindingHelper
    {
        /// <summary>
        /// Create a streamable NetTcpBinding
        /// </summary>
        public static Binding CreateStreamNetTpcBinding()
        {
            // Streamed transfer lets a message be as large as long.MaxValue while MaxBufferSize
            // (1048576 bytes) caps what is buffered. All reader quotas and all four timeouts are
            // raised to their maximum, so the binding never times out a stalled peer.
            return new NetTcpBinding(SecurityMode.None)
            {
                TransferMode = TransferMode.Streamed,
                PortSharingEnabled = false,
                MaxReceivedMessageSize = long.MaxValue,
                MaxBufferSize = 1048576,
                ReaderQuotas =
                {
                    MaxArrayLength = int.MaxValue,
                    MaxBytesPerRead = int.MaxValue,
                    MaxDepth = int.MaxValue,
                    MaxNameTableCharCount = int.MaxValue,
                    MaxStringContentLength = int.MaxValue
                },
                CloseTimeout = TimeSpan.MaxValue,
                OpenTimeout = TimeSpan.MaxValue,
                SendTimeout = TimeSpan.MaxValue,
                ReceiveTimeout = TimeSpan.MaxValue
            };
        }

        /// <summary>
        /// Create a NetTcpBinding
        /// </summary>
        public static Binding CreateNetTpcBinding()
        {
            // Buffered mode requires MaxBufferSize to equal MaxReceivedMessageSize, so both are
            // 100 * 1024 * 1024 = 104,857,600 bytes and a larger message is rejected. Quotas and
            // timeouts match the streamed variant.
            return new NetTcpBinding(SecurityMode.None)
            {
                PortSharingEnabled = false,
                MaxReceivedMessageSize = 100 * 1024 * 1024,
                MaxBufferSize = 100 * 1024 * 1024,
                ReaderQuotas =
                {
                    MaxArrayLength = int.MaxValue,
                    MaxBytesPerRead = int.MaxValue,
                    MaxDepth = int.MaxValue,
                    MaxNameTableCharCount = int.MaxValue,
                    MaxStringContentLength = int.MaxValue
                },
                CloseTimeout = TimeSpan.MaxValue,
                OpenTimeout = TimeSpan.MaxValue,
                SendTimeout = TimeSpan.MaxValue,
                ReceiveTimeout = TimeSpan.MaxValue
            };
        }

        /// <summary>
        /// Create a streamable WebHttpBinding
        /// </summary>
        public static Binding CreateStreamHttpBinding()
        {
            // Only the size limit (int.MaxValue bytes) and streamed transfer are changed;
            // everything else keeps the WebHttpBinding defaults.
            return new WebHttpBinding()
            {
                MaxReceivedMessageSize = int.MaxValue,
                TransferMode = TransferMode.Streamed
            };
        }

        /// <summary>
        /// Create a JSON behavior http based service.
        /// </summary>
        public static IEndpointBehavior CreateJsonHttpBehavior()
        {
            // Bare body style sends parameters and return values unwrapped, and both default
            // formats are JSON. The help page is disabled, and the result is meant to be attached
            // to a web HTTP endpoint.
            return new WebHttpBehavior
            {
                DefaultBodyStyle = WebMessageBodyStyle.Bare,
                DefaultOutgoingRequestFormat = WebMessageFormat.Json,
                DefaultOutgoingResponseFormat = WebMessageFormat.Json,
                HelpEnabled = false,
                FaultExceptionEnabled = true
            };
        }
    }
}
