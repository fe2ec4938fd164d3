/*
 * Contract for a command tracked by both a current and a destination ActionCommandState. It
 * carries caller and parent ids that Reset receives. Do returns an ActionCommandState, and
 * IsContradictory compares the command against another one.
 */
using System;

namespace CALREFEN.Driver
{
    public interface IActionCommand
    {
        ActionCommandState DestinationActionCommandState { get; set; }
        ActionCommandState CurrentActionCommandState { get; set; }
        Guid CallerId { get; }
        Guid CallerIdParent { get; }
        void Reset(Guid callerIdMu, Guid callerIdParent);
        bool Init();
        bool IsInitialized { get; }
        ActionCommandState Do();
        void Abort();
        void CheckParameter();
        /// <summary> test if the two commands are contradicting each other</summary>
        bool IsContradictory(IActionCommand cmd2Compare);
    }
}
