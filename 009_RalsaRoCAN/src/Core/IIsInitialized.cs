namespace RalsaRo.CAN.Core
{
    /// <summary>
    /// Interface to query if the element is initialised.
    /// </summary>
    public interface IIsInitialized
    {
        /// <summary>
        /// Gets if the element is initialised.
        /// </summary>
        bool IsInitialized { get; }
    }
}
