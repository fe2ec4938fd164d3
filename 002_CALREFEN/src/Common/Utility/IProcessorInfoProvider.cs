namespace CALREFEN.Common.Utility
{
    /// <summary>
    /// It is the provider of the processor information.
    /// </summary>
    public interface IProcessorInfoProvider
    {
        /// <summary>
        /// To create the new processor information.
        /// </summary>
        /// <returns>The processor information.</returns>
        ProcessorInfo CreateProcessorInfo();
    }
}
