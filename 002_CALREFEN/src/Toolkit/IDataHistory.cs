namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Defines a data history.
    /// </summary>
    public interface IDataHistory
    {
        /// <summary>
        /// Gets the name of the data history.
        /// </summary>
        string Name { get; }
    }
}
