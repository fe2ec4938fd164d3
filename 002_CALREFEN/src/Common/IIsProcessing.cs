/*
 * Exposes whether something is currently running.
 */
namespace CALREFEN.Common
{
    public interface IIsProcessing
    {
        bool IsRunning { get; }
    }
}
