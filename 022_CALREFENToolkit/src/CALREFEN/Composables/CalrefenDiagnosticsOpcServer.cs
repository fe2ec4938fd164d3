/*
 * Queue service exposed as a linked composable: OnStarting runs the base logic and then returns
 * false, and queue items are accepted but ignored.
 */
using CALREFEN.Composables;
using CALREFEN.Toolkit.Services;

namespace CALREFEN.Composables
{
    #region Using Directives

    #endregion

    [ComposableType(ComposableKind.Linked, "CALREFEN Diagnostic OPC Server", "CALREFEN Diagnostic OPC Server")]
    public class CalrefenDiagnosticsOpcServer : QueueServiceBase
    {
        protected override bool OnStarting()
        {
            base.OnStarting();

            return false;
        }

        protected override void ProcessQueueItem(QueueItem queueItem)
        {
        }
    }
}
