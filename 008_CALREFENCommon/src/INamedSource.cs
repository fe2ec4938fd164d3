namespace CALREFEN.Common
{
    /// <summary>
    /// Interface for types with a source and source name.
    /// </summary>
    public interface INamedSource : ISource
    {
        /// <summary>
        /// Gets the name of the source type.
        /// </summary>
        /// <value>The name of the source type.</value>
        string SourceName { get; }
    }
}
