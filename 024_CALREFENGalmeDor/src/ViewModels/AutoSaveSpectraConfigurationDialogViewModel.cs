/*
 * Edits the spectra auto-save settings: the folder lives in application settings and is saved on
 * every change, and the enabled flag can only become true once a folder has been chosen. Enabling
 * without an existing folder opens a folder dialog, and cancelling it leaves auto-save off.
 * Choosing a folder through the command also turns auto-save on.
 */
using System.IO;
using System.Windows.Forms;
using System.Windows.Input;
using CALREFEN.Babel;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ViewModels;

using CALREFEN.GalmeDor.Properties;

namespace CALREFEN.GalmeDor.ViewModels
{
    public class AutoSaveSpectraConfigurationDialogViewModel : PopupViewModelBase
    {
        bool _isAutoSaveEnabled;
        bool _canAutoSave;
        
        public MainViewModel Main { get; private set; }
        
        public bool IsAutoSaveEnabled
        {
            get { return _isAutoSaveEnabled; }
            set
            {
                if (value == _isAutoSaveEnabled)
                {
                    return;
                }
                // Turning on needs an existing directory; if there is none the user must pick one,
                // and a cancelled dialog returns without storing or notifying.
                if (value)
                {
                    if (string.IsNullOrEmpty(AutoSaveDirectory) || !Directory.Exists(AutoSaveDirectory))
                    {
                        if (!SelectAutoSaveDirectoryInternal())
                        {
                            return;
                        }
                    }
                }
                _isAutoSaveEnabled = value;
                OnPropertyChanged("IsAutoSaveEnabled");
            }
        }
        
        public bool CanAutoSave
        {
            get { return _canAutoSave; }
            set
            {
                // There is no equality check, so every assignment raises the change notification.
                _canAutoSave = value;
                OnPropertyChanged("CanAutoSave");
            }
        }
        
        public string AutoSaveDirectory
        {
            get { return Settings.Default.AutoSaveSpectraDirectory; }
            set
            {
                if (value == AutoSaveDirectory)
                {
                    return;
                }
                Settings.Default.AutoSaveSpectraDirectory = value;
                Settings.Default.Save();
                OnPropertyChanged("AutoSaveDirectory");
                // Clearing the folder disables auto-save and a non-empty folder enables it, which
                // opens the folder dialog again if that folder does not exist.
                IsAutoSaveEnabled = !string.IsNullOrEmpty(AutoSaveDirectory);
            }
        }
        
        public ICommand SelectAutoSaveDirectoryCommand { get; private set; }
        
        void SelectAutoSaveDirectory()
        {
            if (SelectAutoSaveDirectoryInternal())
            {
                IsAutoSaveEnabled = true;
            }
        }
        
        bool SelectAutoSaveDirectoryInternal()
        {
            var dlg = new FolderBrowserDialog
                      {
                          SelectedPath = AutoSaveDirectory, 
                          ShowNewFolderButton = true, 
                          Description = "Select base folder for saved spectra".Localize()
                      };
            if (dlg.ShowDialog() != DialogResult.OK)
            {
                return false;
            }
            // The folder setter assigns IsAutoSaveEnabled, so the flag may already be set when
            // this returns; picking the same folder changes nothing but still counts as success.
            AutoSaveDirectory = dlg.SelectedPath;
            return true;
        }
        
        public AutoSaveSpectraConfigurationDialogViewModel(MainViewModel main)
        {
            Main = main;
            SelectAutoSaveDirectoryCommand = new RelayCommand(SelectAutoSaveDirectory);
        }
    }
}
