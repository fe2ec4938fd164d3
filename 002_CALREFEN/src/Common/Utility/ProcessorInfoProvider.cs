/*
 * Forwards processor info creation to the platform-specific implementation exposed by the
 * inherited proxy base.
 */
namespace CALREFEN.Common.Utility
{
    public class ProcessorInfoProvider : PlatformSpecificImplementationProxyBase<IProcessorInfoProvider>, IProcessorInfoProvider
    {
        public ProcessorInfo CreateProcessorInfo()
        {
            return Implementation.CreateProcessorInfo();
        }
    }
}
