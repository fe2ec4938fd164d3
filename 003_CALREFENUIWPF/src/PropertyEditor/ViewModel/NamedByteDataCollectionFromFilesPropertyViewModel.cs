/*
 * Edits a property holding a NamedByteDataCollection loaded from a chosen file and similar files
 * in its directory, and exports it back to a directory. The property named ModelFile is handled
 * specially: it can't be cleared, and its load also includes existing directories.
 */
using System;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.UI.WPF.ViewModels;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
    public class NamedByteDataCollectionFromFilesPropertyViewModel : SelectFilePropertyViewModelBase
    {
        #region Properties

        public override string FileName
        {
            get => ((NamedByteDataCollection)Model.Value)?.Name;
            set
            {
                // Setting the current name again does nothing, so rebinding the same text won't
                // reload the files.
                if (value == FileName)
                    return;

                OnFileSelected(value);
            }
        }

        protected override bool CanClear()
        {
            return Model.Name != "ModelFile";
        }
        
        #endregion

        #region Methods

        protected override void OnFileSelected(string file)
        {
            try
            {
                bool includeExistingDirectories = Model.Name == "ModelFile";
                // A null or empty path clears Value. If loading throws, the error is logged and
                // Value keeps its old content.
                Value = !string.IsNullOrEmpty(file) ? NamedByteDataCollection.LoadSimilarFilesFromDirectory(file, includeExistingDirectories) : null;
            }
            catch (Exception e)
            {
                ErrorLogViewModel.Instance.AddError("Loading files failed.", e);
            }

            // Runs after both success and failure, so command states follow the current Value.
            UpdateCommands();
        }

        protected override void OnExport(string file)
        {
            try
            {
                ((NamedByteDataCollection)Value).SaveToDirectory(file);
            }
            catch (Exception e)
            {
                ErrorLogViewModel.Instance.AddError("Exporting files failed.", e);
            }
        }

        #endregion

        #region Constructors

        public NamedByteDataCollectionFromFilesPropertyViewModel(IProperty property)
            : base(property)
        {
            _exportAction = ExportAction.SaveToDirectory;
        }

        #endregion
    }
}
