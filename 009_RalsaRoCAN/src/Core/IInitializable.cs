namespace RalsaRo.CAN.Core
{
    /// <summary>
    /// Interface for an initializable element.
    /// </summary>
    public interface IInitializable : IIsInitialized
    {
        /// <summary>
        /// Gets/sets if the element is enabled.
        /// </summary>
        bool IsEnabled { get; set; }

        /// <summary>
        /// Initialises the element.
        /// </summary>
        /// <returns>The success of the initialisation.</returns>
        bool Init();

        /// <summary>
        /// Deinitialises the element.
        /// </summary>
        /// <returns>The success of the deinitialisation.</returns>
        bool Deinit();
    }
}
