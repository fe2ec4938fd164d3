/*
 * Declares a channel that sets and reads a system status and can activate and acknowledge an
 * additional signal.
 */
using CALREFEN.Common;
using CALREFEN.Composables;
using CALREFEN.Driver.Constants;

namespace CALREFEN.Driver
{
    public interface ISystemStatusChannel : IComposable, IInitializable
    {
        bool AdditionalSignalActivated { get; set; }
        void SetStatus(SystemStatusEnum systemStatus);
        SystemStatusEnum GetStatus();
        void AcknowledgeAdditionalSignal();
    }
}
