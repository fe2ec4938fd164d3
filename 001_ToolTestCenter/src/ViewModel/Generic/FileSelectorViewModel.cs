/*
 * Backs a wizard step that lets the user pick a file or folder and then confirm it. The select
 * button opens the host's file or folder dialog, and the chosen path is written through
 * FilePathFull. Setting IsSelectionFinished refreshes the navigation, so the OK button, whose
 * enabled check reads that flag, can change state. Pressing OK only invokes the callback
 * registered through SetCallBack. Message is shown localized when a translation exists, and it is
 * replaced by the text of any exception raised while opening a dialog.
 */
using CALREFEN.Babel;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Resources.Icons;
using Tool.TestCenter.ViewModel.Component;
using System;
using System.IO;
using System.Windows.Media;

namespace Tool.TestCenter.ViewModel.Generic
{
    public class FileSelectorViewModel : ViewModelBase, IGenericContent
    {
        /// <summary>
        /// Set by SetCallBack and invoked on OK; while it is null, pressing OK does nothing.
        /// </summary>
        private Action callBack;
        private string _message;
        private string _filePathFull;
        private string _filter;
        private bool _isSelectionFinished;

        public FileSelectorViewModel()
        {
            // Runs from the constructor, so WizardNavigation exists before the IsSelectionFinished
            // setter can call UpdateButtons on it.
            InitializeWizardNavigation();
        }

        public WizardNavigationViewModel WizardNavigation { get; protected set; }

        public GenericButtonViewModel ButtonOk { get; protected set; }

        public GenericButtonViewModel ButtonSelectFile { get; private set; }

        protected virtual void InitializeWizardNavigation()
        {
            // IsEnabledFunc ties OK to IsSelectionFinished; it is evaluated whenever the button is
            // updated, not once at creation.
            ButtonOk = new GenericButtonViewModel()
            {
                Command = new RelayCommand(ButtonOkPressed),
                Icon = KnownGlyphIcon.ArrowRight,
                IsEnabledFunc = () => IsSelectionFinished,
                ForegroundColor = Brushes.White
            };

            ButtonSelectFile = new GenericButtonViewModel()
            {
                Command = new RelayCommand(FileSelectPressed),
                Icon = KnownGlyphIcon.OpenFile,
                ForegroundColor = Brushes.White
            };

            WizardNavigation = new WizardNavigationViewModel();

            // The select button is added to the navigation before OK.
            WizardNavigation.AddCustomButton(ButtonSelectFile);
            WizardNavigation.AddCustomButton(ButtonOk);
        }

        public bool FileIsDirectory { get; set; }

        private void FileSelectPressed()
        {
            try
            {
                // FileIsDirectory chooses the folder browser; otherwise Filter restricts the file
                // dialog. Both open at DefaultPath and hand the chosen path to OkAction.
                if (FileIsDirectory)
                    MainViewModel.Instance.DialogHost.ShowFolderBrowserDialog(Message, path => OkAction(path), null, DefaultPath);
                else
                    MainViewModel.Instance.DialogHost.ShowOpenFileDialog(Message, Filter, path => OkAction(path), null, DefaultPath);
            }
            catch (Exception e)
            {
                // The inner exception's text is preferred when there is one, and it overwrites
                // Message, so the prompt shows the error instead.
                Message = e.InnerException?.Message ?? e.Message;
            }

            return;


            void OkAction(string fileName)
            {
                // Set before FilePathFull so that the setter's on-disk existence check is skipped
                // for a path returned by the dialog.
                IsSelectionFinished = true;
                FilePathFull = fileName;
            }
        }

        protected void ButtonOkPressed()
        {
            callBack?.Invoke();
        }

        public void SetCallBack(Action callBack) => this.callBack = callBack;

        public string Message
        {
            // Treats _message as a key and localizes it with MessageParameters. The result is used
            // only if it is non-empty and does not contain the key, so a lookup that echoes key X
            // back as X falls back to the raw _message.
            get => new LocalizableText(_message, MessageParameters).Localize() is { } text && !string.IsNullOrEmpty(text) &&
                   !text.Contains(_message)
                ? text
                : _message;
            set
            {
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        public string FilePathFull
        {
            get => _filePathFull;
            set
            {
                // Equals on strings compares by value, so assigning the same path again raises no
                // notification and triggers no recheck.
                if (Equals(_filePathFull, value))
                    return;
                _filePathFull = value;
                OnPropertyChanged(nameof(FilePathFull));

                // A path is checked on disk only while no selection is finished. Nothing in this
                // class sets IsSelectionFinished back to false, so once it is true, later paths
                // are taken as they are.
                if (!IsSelectionFinished)
                    IsSelectionFinished = FileIsDirectory ? Directory.Exists(_filePathFull) : File.Exists(_filePathFull);
            }
        }

        public string Filter
        {
            get => _filter;
            set
            {
                if (Equals(_filter, value))
                    return;
                _filter = value;
                OnPropertyChanged(nameof(Filter));
            }
        }

        public bool IsSelectionFinished
        {
            get => _isSelectionFinished;
            set
            {
                if (_isSelectionFinished == value)
                    return;
                _isSelectionFinished = value;
                OnPropertyChanged(nameof(IsSelectionFinished));
                // Asks the navigation to refresh its buttons after the flag changes, since OK's
                // enabled state is computed from it.
                WizardNavigation.UpdateButtons();
            }
        }

        public string DefaultPath { get; set; }

        public string[] MessageParameters { get; set; }
    }
}
