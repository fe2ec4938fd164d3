/*
 * Edits a property holding one NamedByteData read from a file, shows its name as the file name,
 * and saves it back to a file on export. Load and save errors go to the error log instead of
 * propagating.
 */
using System;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.UI.WPF.ViewModels;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
    public class NamedByteDataFromFilePropertyViewModel : SelectFilePropertyViewModelBase
    {
        #region Properties

        public override string FileName
        {
            get => ((NamedByteData)Model.Value)?.Name;
            set
            {
                if (value == FileName)
                    return;

                OnFileSelected(value);
            }
        }

        #endregion

        #region Methods

        protected override void OnFileSelected(string file)
        {
            try
            {
                // A null or empty path clears the property; a failed load leaves Value unchanged.
                Value = !string.IsNullOrEmpty(file) ? NamedByteData.Load(file, false) : null;
            }
            catch (Exception e)
            {
                ErrorLogViewModel.Instance.AddError("Loading file failed.", e);
            }

            UpdateCommands();
        }

        protected override void OnExport(string file)
        {
            try
            {
                ((NamedByteData)Value).Save(file);
            }
            catch (Exception e)
            {
                ErrorLogViewModel.Instance.AddError("Exporting file failed.", e);
            }
        }

        /// <summary>
        /// These give the base class typed read and write access to the stored NamedByteData.
        /// </summary>
        protected override void SetNamedFile(NamedByteData namedFile)
        {
            Value = namedFile;
        }

        protected override NamedByteData GetNamedFile()
        {
            return (NamedByteData)Value;
        }

        #endregion

        #region Constructors

        public NamedByteDataFromFilePropertyViewModel(IProperty property)
            : base(property)
        {
            // Selects single-file saving for export, where the collection editor uses directory
            // saving.
            _exportAction = ExportAction.SaveFile;
        }

        #endregion
    }
}
