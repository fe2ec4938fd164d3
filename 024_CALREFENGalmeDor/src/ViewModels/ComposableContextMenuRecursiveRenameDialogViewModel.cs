/*
 * Holds the state for a recursive rename dialog: the target composable and a base name that is
 * checked on every change. Validation also runs in the constructor, so a new dialog starts with an
 * empty name, an error message and IsValidBaseName false.
 */
using CALREFEN.Babel;
using CALREFEN.GalmeDor.Base;
using CALREFEN.UI.Base;

namespace CALREFEN.GalmeDor.ViewModels
{
    public class ComposableContextMenuRecursiveRenameDialogViewModel : ViewModelBase
    {
        string _baseName;
        string _baseNameValidationMessage;
        bool _isValidBaseName;

        public ObservableComposable Composable { get; private set; }
        
        public string BaseName
        {
            get { return _baseName; }
            set
            {
                if (value == _baseName)
                {
                    return;
                }
                _baseName = value;
                OnPropertyChanged("BaseName");
                // Runs after the change notification, so bindings see the new name before its
                // validation result.
                ValidateBaseName();
            }
        }

        /// <summary>
        /// The message is computed first and the flag is derived from it, so the two cannot
        /// disagree; only a null or empty name is rejected and any other text is valid.
        /// </summary>
        void ValidateBaseName()
        {
            BaseNameValidationMessage = string.IsNullOrEmpty(BaseName) ? "Base name may not be empty." : null;
            IsValidBaseName = BaseNameValidationMessage == null;
        }
        
        public string BaseNameValidationMessage
        {
            get { return _baseNameValidationMessage; }
            set
            {
                if (value == _baseNameValidationMessage)
                {
                    return;
                }
                _baseNameValidationMessage = value;
                OnPropertyChanged("BaseNameValidationMessage");
            }
        }
        
        public bool IsValidBaseName
        {
            get { return _isValidBaseName; }
            set
            {
                if (value == _isValidBaseName)
                {
                    return;
                }
                _isValidBaseName = value;
                OnPropertyChanged("IsValidBaseName");
            }
        }

        public ComposableContextMenuRecursiveRenameDialogViewModel(ObservableComposable composable)
        {
            Composable = composable;
            ValidateBaseName();
        }
    }
}
