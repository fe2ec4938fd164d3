/*
 * Adds Start and Stop to the running state of IIsProcessing.
 */
namespace CALREFEN.Common
{
    public interface IProcessable : IIsProcessing
    {
        void Start();
        void Stop();
    }
}
