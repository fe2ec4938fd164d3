/*
 * Serves as a CoreWCF error handler that logs dispatcher exceptions and turns them into typed
 * faults for the client. HandleError returns true on every path, so no error aborts the session or
 * instance context, and ProvideFault builds the reply.
 */
using System;
using CoreWCF;
using CoreWCF.Channels;
using CoreWCF.Dispatcher;
using CALREFEN.Common.Logging;
using CALREFEN.Exceptions;

namespace CALREFEN.Platform.Windows.Toolkit.Network.Error
{
    public class ServiceErrorHandler : IErrorHandler
    {
        public bool HandleError(Exception ex)
        {
            // Address-filter mismatches and missing To-header errors return without being logged.
            if (ex is FaultException fex && fex.Message.Contains("AddressFilter"))
            {
                return true;
            }
            else if (ex is InvalidOperationException ioex && ioex.Message.Contains("Message.Headers.To"))
            {
                return true;
            }

            Logger.Error(ex);
            return true;
        }

        public void ProvideFault(Exception ex, MessageVersion version, ref CoreWCF.Channels.Message msg)
        {
            FaultException<ApplicationControllerException> faultException =
                new FaultException<ApplicationControllerException>(
                    new ApplicationControllerException(ex), new FaultReason(ex.Message));
            MessageFault messageFault = faultException.CreateMessageFault();
            msg = CoreWCF.Channels.Message.CreateMessage(version, messageFault, faultException.Action);
        }
    }
}
