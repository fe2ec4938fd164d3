using CALREFEN.Composables;

namespace CALREFEN.Toolkit.Interfaces
{
    /// <summary>
    /// A function of the application that is offered through the tags of an IO configuration.
    /// </summary>
    public interface ITagMappedIOFunction : IComposable
    {
    }
}
