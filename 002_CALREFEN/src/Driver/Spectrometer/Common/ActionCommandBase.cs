/*
 * Base for commands that are stepped through ActionCommandState values. It holds the current and
 * destination states and the caller IDs, and leaves Init, Do and IsContradictory to subclasses.
 * Reset returns both states to Undefined and records the caller IDs before a new run. Abort,
 * CheckParameter and DropHwTriggerResult do nothing unless a subclass overrides them.
 */
using CALREFEN.Common.Constants;
using CALREFEN.Common.Logging;
using System;

namespace CALREFEN.Driver.Spectrometer.Common
{
    public abstract class ActionCommandBase : IActionCommand
    {
        #region public

        public ActionCommandState DestinationActionCommandState { get; set; }

        public ActionCommandState CurrentActionCommandState { get; set; }

        public Guid CallerId { get; private set; }

        public Guid CallerIdParent { get; private set; }

        public abstract bool Init();
        public abstract bool IsInitialized { get; }
        public abstract ActionCommandState Do();
        public abstract bool IsContradictory(IActionCommand cmd2Compare);

        /// <summary>
        /// ActionGroup.Reset calls this on each member with the group's caller ID and the member's
        /// own UniqueID as the parent ID.
        /// </summary>
        public virtual void Reset(Guid callerIdMu, Guid callerIdParent)
        {
            this.CurrentActionCommandState = ActionCommandState.Undefined;
            this.DestinationActionCommandState = ActionCommandState.Undefined;
            this.CallerId = callerIdMu;
            this.CallerIdParent = callerIdParent;
        }

        public virtual void Abort()
        {}

        public virtual void CheckParameter()
        {
        }

        public virtual void DropHwTriggerResult()
        {
            //do nothing unless a Spectrum source will override this.
        }

        #endregion
    }
}
