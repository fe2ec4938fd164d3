using System.ComponentModel;
using CALREFEN.Toolkit.Composables;

namespace CALREFEN.Toolkit.Interfaces
{
    /// <summary>
    /// Carries tag values to and from the outside system; raises PropertyChanged with the tag name
    /// when a value arrives.
    /// </summary>
    public interface ITagMappedCommunicationService : INotifyPropertyChanged
    {
        TagMappedCommunicationTag RegisterTag<T>(string tagName, bool isWriteable);

        void UnregisterTag(string tagName);

        T Read<T>(string tagName, bool refresh);

        void Write(string tagName, object value);

        void Open();

        void Close();
    }
}
