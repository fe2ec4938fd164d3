namespace CALREFEN.Toolkit
{
    /// <summary>
    /// One entry returned by IDataHistoryProvider. Users tell entries apart only by Name.
    /// </summary>
    public interface IDataHistory
    {
        /// <summary>
        /// Gets a human readable name the represents the history. 
        /// </summary>
        string Name { get; }
    }
}
