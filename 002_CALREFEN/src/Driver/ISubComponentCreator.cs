namespace CALREFEN.Driver
{
    /// <summary>
    /// Interface for debugging purposes only
    /// </summary>
    public interface ISubComponentCreator
    {
        /// <summary>
        /// Only for debugging purposes
        /// </summary>
        void CreateChildComponents();
    }
}
