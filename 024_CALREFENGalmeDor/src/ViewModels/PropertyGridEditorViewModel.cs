/*
 * Base for the property-grid editor view models: holds the descriptor of the edited property,
 * fixed at construction, and a change-notifying IsReadOnly flag.
 */
using CALREFEN.GalmeDor.Base;
using CALREFEN.UI.Base;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;

namespace CALREFEN.GalmeDor.ViewModels
{
    public class PropertyGridEditorViewModel : ViewModelBase
    {
        private bool _isReadOnly;
        public ObservableComposablePropertyDescriptor Descriptor
        {
            get; private set;
        }

        /// <summary>
        /// Separate from Descriptor.IsReadOnly, which is what the command checks in the derived
        /// editors shown here test instead.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return _isReadOnly;
            }
            set
            {
                if (value == _isReadOnly)
                {
                    return;
                }


                _isReadOnly = value;

                OnPropertyChanged();
            }
        }

        public PropertyGridEditorViewModel(ObservableComposablePropertyDescriptor descriptor)
        {
            Descriptor = descriptor;
        }
    }
}
