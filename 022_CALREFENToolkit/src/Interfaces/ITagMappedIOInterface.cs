using System;
using CALREFEN.Composables;

namespace CALREFEN.Toolkit.Interfaces
{
    /// <summary>
    /// An IO interface that exchanges values by tag name with an outside system.
    /// </summary>
    public interface ITagMappedIOInterface : IComposable
    {
        void RegisterTag(string name, Type type, bool writable);

        void UnregisterTag(string name);

        object GetTag(string name);

        void WriteTag(string name, object value);

        /// <summary>
        /// Calls <paramref name="onChange"/> whenever the value of the tag changes.
        /// </summary>
        void Subscribe(string name, Action onChange);

        void Unsubscribe(string name, Action onChange);
    }
}
