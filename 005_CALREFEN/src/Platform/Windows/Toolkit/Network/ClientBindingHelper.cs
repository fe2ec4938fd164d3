/*
 * Builds the client-side NetTcpBinding instances on System.ServiceModel, with no security mode,
 * large reader quotas and long timeouts. ServiceBindingHelper builds the matching server-side
 * bindings on CoreWCF, so change the size, transfer-mode and quota settings in both together.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace CALREFEN.Platform.Windows.Toolkit.Network
{
    public static class ClientBindingHelper
    {
        public static Binding CreateStreamNetTpcBinding()
        {
            // Streamed transfer lets a message of up to long.MaxValue bytes arrive, while the
            // buffered part is capped at 1024 * 1024 = 1,048,576 bytes.
            var ret = new NetTcpBinding(SecurityMode.None)
            {
                TransferMode = TransferMode.Streamed,
                MaxReceivedMessageSize = long.MaxValue,
                MaxBufferSize = 1024 * 1024,
                ReaderQuotas =
                {
                    MaxArrayLength = int.MaxValue,
                    MaxBytesPerRead = int.MaxValue,
                    MaxDepth = int.MaxValue,
                    MaxNameTableCharCount = int.MaxValue,
                    MaxStringContentLength = int.MaxValue
                }
            };
            ret.CloseTimeout = TimeSpan.MaxValue;
            ret.OpenTimeout = TimeSpan.MaxValue;
            ret.SendTimeout = TimeSpan.MaxValue;
            ret.ReceiveTimeout = TimeSpan.MaxValue;

            return ret;
        }

        public static Binding CreateNetTpcBinding()
        {
            // Buffered transfer holds the whole message in memory, so both limits are 100 * 1024 *
            // 1024 = 104,857,600 bytes, and WCF requires the two to be equal in this mode.
            var ret = new NetTcpBinding(SecurityMode.None)
            {
                MaxReceivedMessageSize = 100 * 1024 * 1024,
                MaxBufferSize = 100 * 1024 * 1024,
                ReaderQuotas =
                {
                    MaxArrayLength = int.MaxValue,
                    MaxBytesPerRead = int.MaxValue,
                    MaxDepth = int.MaxValue,
                    MaxNameTableCharCount = int.MaxValue,
                    MaxStringContentLength = int.MaxValue
                }
            };
            // The close timeout is one second here, while every other timeout in both binding
            // helpers is TimeSpan.MaxValue.
            ret.CloseTimeout = TimeSpan.FromSeconds(1);
            ret.OpenTimeout = TimeSpan.MaxValue;
            ret.SendTimeout = TimeSpan.MaxValue;
            ret.ReceiveTimeout = TimeSpan.MaxValue;

            return ret;
        }
    }
}
