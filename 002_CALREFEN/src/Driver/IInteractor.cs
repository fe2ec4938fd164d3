/*
 * Raises InteractionRequired with event args typed by the interaction reason.
 */
using CALREFEN.Driver.Data;
using System;

namespace CALREFEN.Driver
{
    public interface IInteractor<TInteractionReason>
    {
        event EventHandler<InteractionEventArgs<TInteractionReason>> InteractionRequired;
    }
}
