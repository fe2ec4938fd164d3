/*
 * Lets the user pick one file from a list and exposes the choice through the inherited
 * file-selector state. The list is filled either from the files found in a directory (SetPath) or
 * from arbitrary path strings (SetItems). Both loaders replace FileSelectionList.Items wholesale
 * and raise a change notification. The constructor subscribes to the list's selection event, so
 * each selection change updates SelectedFile, IsSelectionFinished and FilePathFull together. The
 * OK button reads IsSelectionFinished for its enabled state, so it becomes available only once an
 * item is selected.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.ViewModel.Generic.Common;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Resources.Icons;

namespace Tool.TestCenter.ViewModel.Generic
{
    /// <summary>
    /// ViewModel for a List of Files waiting for selection
    /// </summary>
    public class FileListSelectorViewModel : FileSelectorViewModel, IGenericContent
    {
        /// <summary />
        public FileSelectListViewModel FileSelectionList { get; set; }

        /// <summary />
        public FileSelectListItemViewModel SelectedFile { get; set; }

        /// <summary />
        public FileListSelectorViewModel()
        {
            FileSelectionList = new FileSelectListViewModel(this, new FileSelectItemCollection());
            FileSelectionList.SelectedItemChanged += OnSelectedItemChanged;
        }

        /// <summary />
        protected override void InitializeWizardNavigation()
        {
            // Overrides the inherited navigation with a single confirm button; ButtonOkPressed
            // comes from the base class.
            ButtonOk = new GenericButtonViewModel()
            {
                Command = new RelayCommand(ButtonOkPressed),
                Icon = KnownGlyphIcon.Check,
                IsEnabledFunc = () => IsSelectionFinished,
                ForegroundColor = Brushes.White
            };

            WizardNavigation = new WizardNavigationViewModel();
            WizardNavigation.AddCustomButton(ButtonOk);
        }

        private void OnSelectedItemChanged(object sender, System.EventArgs e)
        {
            FileSelectListItemViewModel file = FileSelectionList.SelectedItem;
            // Clearing the selection resets all three values, so the OK button disables and no
            // stale path is left behind.
            if(file == null)
            {
                SelectedFile = null;
                IsSelectionFinished = false;
                FilePathFull = null;
                return;
            }
            SelectedFile = file;
            IsSelectionFinished = true;
            // The full path is handed on, not the display name; for items added through SetItems
            // both are the same string.
            FilePathFull = SelectedFile.FileNameFull;
        }

        /// <summary />
        public void SetPath(string path)
        {
            // Files are loaded before DefaultPath is set; if the directory does not exist,
            // EnumerateFiles throws and DefaultPath keeps its previous value.
            TryFindFiles(path);
            DefaultPath = path; // Setzt commonDialog.InitialDirectory
        }

        /// <summary />
        public void SetItems(IEnumerable<string> entries)
        {
            List<FileSelectListItemViewModel> viewModelItems = new List<FileSelectListItemViewModel>();
            foreach (string item in entries)
            {
                // Each entry is used as both the full path and the display name, so entries appear
                // exactly as given.
                FileSelectListItemViewModel viewModel = new FileSelectListItemViewModel(new FileSelectItem()
                {
                    FileNameFull = item,
                    DisplayName = item
                });
                viewModelItems.Add(viewModel);
            }
            FileSelectionList.Items = new UIObservableCollection<FileSelectListItemViewModel>(viewModelItems);
            OnPropertyChanged(nameof(FileSelectionList));
        }

        /// <summary />
        private void TryFindFiles(string path)
        {
            List<FileSelectListItemViewModel> viewModelItems = new List<FileSelectListItemViewModel>();
            DirectoryInfo d = new DirectoryInfo(@path);

            // Only files directly inside the directory are listed, without subdirectories; each is
            // shown by its file name and stored with its full path.
            foreach (FileInfo file in d.EnumerateFiles())
            {
                FileSelectListItemViewModel viewModel = new FileSelectListItemViewModel(new FileSelectItem()
                {
                    FileNameFull = file.FullName,
                    DisplayName = file.Name
                });
                viewModelItems.Add(viewModel);
            }
            FileSelectionList.Items = new UIObservableCollection<FileSelectListItemViewModel>(viewModelItems);
            OnPropertyChanged(nameof(FileSelectionList));
        }

    }
}
