/*
 * Edits a property whose value is a NamedByteData through three commands: import it from a file,
 * export it to a file, or replace it with an empty instance. FileName is never typed by the user.
 * It mirrors the Name of the descriptor's current value and is refreshed at construction and on
 * each Value change the descriptor reports, which also re-evaluates command availability. Both
 * dialogs start in one directory that is kept in application settings and updated after each
 * confirmed pick.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Input;
using CALREFEN.Common.Configurations;
using CALREFEN.Common.Data;
using CALREFEN.Common.IO;
using Telerik.Windows.Controls.PropertyGrid;
using CALREFEN.UI.WPF;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;
using CALREFEN.Common.UI;
using CALREFEN.UI.Base;
using CALREFEN.GalmeDor.Base;
using CALREFEN.GalmeDor.Properties;

namespace CALREFEN.GalmeDor.ViewModels
{
    public class PropertyGridDataFileEditorViewModel : PropertyGridEditorViewModel
    {
        private string _fileName;
        private readonly PropertyChangedReactor<object> _valueChangedReactor;

        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                if (value == _fileName)
                {
                    return;
                }


                _fileName = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Reads and writes the application setting directly, saving it on every real change, so
        /// the directory survives restarts and is shared by the import and export dialogs.
        /// </summary>
        public string NamedByteDataDirectory
        {
            get => Settings.Default.NamedByteDataDirectory;
            set
            {
                if (value == NamedByteDataDirectory)
                {
                    return;
                }

                Settings.Default.NamedByteDataDirectory = value;
                Settings.Default.Save();

                OnPropertyChanged();
            }
        }

        public ICommand ImportCommand { get; private set; }

        private void Import(object parameter)
        {
            var dialog = new OpenFileDialog
            {
                FileName = FileName,
                Filter = GetFilterString(),
                InitialDirectory = NamedByteDataDirectory
            };



            // A cancelled dialog or a path that CalrefenFile.Exists rejects leaves both the
            // remembered directory and the value untouched.
            if (dialog.ShowDialog() != DialogResult.OK || !CalrefenFile.Exists(dialog.FileName))
            {
                return;
            }

            NamedByteDataDirectory = System.IO.Path.GetDirectoryName(dialog.FileName);

            // The new value reaches FileName only through the Value-change reactor set up in the
            // constructor, not through a direct assignment here.
            Descriptor.Value = NamedByteData.Load(dialog.FileName, false);
        }
        private bool CanImport(object parameter)
        {
            return !Descriptor.IsReadOnly;
        }

        public ICommand ExportCommand { get; private set; }

        private void Export(object parameter)
        {
            var dialog = new SaveFileDialog
            {
                FileName = FileName,
                Filter = GetFilterString(),
                InitialDirectory = NamedByteDataDirectory
            };
            if (dialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            // The cast relies on CanExport, which enables this command only while the value is a
            // NamedByteData.
            var value = (NamedByteData)Descriptor.Value;

            NamedByteDataDirectory = System.IO.Path.GetDirectoryName(dialog.FileName);

            value.Save(dialog.FileName);
        }
        private bool CanExport(object parameter)
        {
            // Ignores Descriptor.IsReadOnly, because exporting only reads the value.
            return Descriptor.Value is NamedByteData byteData && !byteData.IsEmpty;
        }

        public ICommand RemoveCommand { get; private set; }

        private void Remove(object parameter)
        {
            // Replaces the value with a fresh NamedByteData rather than null, so the descriptor
            // keeps holding the expected type.
            Descriptor.Value = new NamedByteData();
        }
        private bool CanRemove(object parameter)
        {
            return !Descriptor.IsReadOnly && Descriptor.Value is NamedByteData byteData && !byteData.IsEmpty;
        }

        public PropertyGridDataFileEditorViewModel(ObservableComposablePropertyDescriptor descriptor) : base(descriptor)
        {
            ImportCommand = new RelayCommand(Import, CanImport);
            ExportCommand = new RelayCommand(Export, CanExport);
            RemoveCommand = new RelayCommand(Remove, CanRemove);

            SyncFileName();
            // Kept in a field for the view model's lifetime; every reported Value change re-runs
            // SyncFileName.
            _valueChangedReactor = new PropertyChangedReactor<object>(descriptor, "Value", (r, ov, nv) => SyncFileName());
        }

        private void SyncFileName()
        { 
            // The value must be null or a NamedByteData, since any other type fails this cast; a
            // null value clears FileName.
            FileName = Descriptor.Value != null ? ((NamedByteData)Descriptor.Value).Name : null;

            // Runs after every sync, so Import, Export and Remove availability follows the new
            // value.
            UpdateCommands(Array.Empty<ICommand>());
        }

        /// <summary>
        /// Reads FileExtensions as pairs of description and semicolon-separated extensions without
        /// dots. For example, {"Data", "bin;dat"} gives "Data (*.bin; *.dat)|*.bin; *.dat|All
        /// Files|*.*".
        /// </summary>
        private string GetFilterString()
        {
            var ff = Descriptor.FileExtensions;

            var sb = new System.Text.StringBuilder();

            // A null or odd-length array skips all pairs, leaving only "All Files|*.*".
            if (ff != null && ff.Length % 2 == 0)
            {
                for (var i = 0; i < ff.Length; i += 2)
                {

                    var exts = ff[i + 1].Split(';');
                    var exts2 = string.Join("; ", exts.Select(ae => "*." + ae));

                    if (sb.Length > 0)
                    {
                        sb.Append("|");
                    }
                    sb.AppendFormat("{0} ({1})", ff[i], exts2);
                    sb.Append("|");
                    sb.Append(exts2);
                }
            }

            if (sb.Length > 0)
            {
                sb.Append("|");
            }
            sb.Append("All Files|*.*");

            return sb.ToString();
        }
    }
}
