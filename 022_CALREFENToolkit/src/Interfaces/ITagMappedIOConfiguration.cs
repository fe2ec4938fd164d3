using CALREFEN.Composables;

namespace CALREFEN.Toolkit.Interfaces
{
    /// <summary>
    /// Maps the functions of the application to the tags of one IO interface.
    /// </summary>
    public interface ITagMappedIOConfiguration : IComposable
    {
        ITagMappedIOInterface IOInterface { get; }

        /// <summary>
        /// The functions mapped to the tags of the interface.
        /// </summary>
        IComposableCollection<ITagMappedIOFunction> Functions { get; }

        /// <summary>
        /// The leading parts of the tag names of inputs and outputs.
        /// </summary>
        string[] GetBasePath(bool isInput, bool isOutput);
    }
}
