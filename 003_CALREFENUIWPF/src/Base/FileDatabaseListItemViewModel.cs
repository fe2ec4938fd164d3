/*
 * Shows a "File" spectra database whose source list lets the user open spectrum files and keeps
 * the most recently opened ones. The recent-file list is static, so every instance shares the same
 * items. Each new instance detaches those items from their previous list and seeds its own list
 * with them. Adding files goes through the dialog host, and each file that yields a spectrum is
 * appended, selected and given its own delete command.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.IO;
using CALREFEN.UI.WPF.ViewModels;

namespace CALREFEN.UI.WPF.Base
{
    public class FileDatabaseListItemViewModel : SpectraDatabaseListItemViewModelBase
    {
        #region Private fields

        /// <summary>
        /// With this limit, the list holds at most eleven entries; the twelfth new path evicts the
        /// oldest one.
        /// </summary>
        private const int MaxRecentFiles = 11;
        private static readonly List<FileSpectraSourceListItemViewModel> RecentFiles = new List<FileSpectraSourceListItemViewModel>();

        #endregion Private fields


        #region Constructors

        public FileDatabaseListItemViewModel(MessageDialogHostViewModel dialogHost)
        {
            this.DialogHost = dialogHost;
            this.SpectraSources.IsEditable = true;
            this.SpectraSources.AddItemAction = this.OnSpectraSourceAdd;
            // Each shared item is taken out of the list it was in, clearing that list's selection
            // first, before it joins this instance's list.
            foreach (FileSpectraSourceListItemViewModel item in RecentFiles)
            {
                if (item.List != null) item.List.SelectedItem = null;
                item.List?.Items.Remove(item);
            }
            this.SpectraSources.Items = new CALREFEN.UI.Base.UIObservableCollection<SpectraSourceListItemViewModelBase>(RecentFiles);
            this.Header = "File".ToLocalizableText();
            this.Icon = "SpectrumFileDatabaseIcon";

        }

        #endregion Constructors


        #region Properties

        public MessageDialogHostViewModel DialogHost
        {
            get;
        }

        #endregion Properties


        #region Private methods

        private void OnSpectraSourceAdd()
        {
            this.DialogHost.ShowOpenMultiFileDialog("OpenSpectrumTitle".Localize(), "OpenSpectrumFilter".Localize(), this.OnSpectrumFilesSelected);
        }

        private void OnSpectrumFilesSelected(string[] fullPaths)
        {
            foreach (var fullPath in fullPaths)
            {
                var name = Path.GetFileNameWithoutExtension(fullPath);

                var item = new FileSpectraSourceListItemViewModel(fullPath, name, System.DateTime.MinValue);
                // Reading Spectrum loads the file; a file that fails to load yields null and is
                // skipped without a list entry.
                if (item.Spectrum == null)
                    continue;
                item.SetTimeStamp(item.Spectrum.TimeStamp);
                item.DeleteCommand = new CALREFEN.UI.Base.RelayCommand(() =>
                {
                    RecentFiles.Remove(item);
                    lock (this.UpdateLock)
                    {
                        var list = item.List;
                        var index = list.Items.IndexOf(item);
                        list.Items.RemoveAt(index);
                        // Selection moves to the item that took the deleted one's place, or to the
                        // new last item: deleting B from [A,B,C] selects C, and deleting C selects
                        // B.
                        list.SelectedItem = list.Items.Skip(index).FirstOrDefault() ?? list.Items.LastOrDefault();
                    }
                });

                // The lookup runs before the new item is added, so it finds the older entry for
                // the same path rather than the new one.
                var existingItem = RecentFiles.FirstOrDefault(x => x.FullPath == fullPath);
                lock (this.UpdateLock)
                {
                    RecentFiles.Add(item);
                    this.SpectraSources.Items.Add(item);
                    this.SpectraSources.SelectedItem = item;
                    // A reopened path replaces its old entry and so moves to the end; otherwise
                    // index 0, the oldest entry, is dropped from both lists, which assumes both
                    // keep the same order.
                    if (existingItem != null)
                    {
                        RecentFiles.Remove(existingItem);
                        this.SpectraSources.Items.Remove(existingItem);
                    }
                    else if (RecentFiles.Count > MaxRecentFiles)
                    {
                        RecentFiles.RemoveAt(0);
                        this.SpectraSources.Items.RemoveAt(0);
                    }
                }
            }
        }

        #endregion
    }
}
