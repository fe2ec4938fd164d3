/*
 * Edits a string property holding a file path, chosen through an open-file dialog. FileName and
 * Descriptor.Value mirror each other: setting FileName writes the descriptor and refreshes
 * commands, and each Value change the descriptor reports syncs FileName back through a reactor.
 * The equality guard ends that round trip after one pass. The dialog filter is built from the
 * descriptor's extension pairs.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Input;
using CALREFEN.Common.IO;
using Telerik.Windows.Controls.PropertyGrid;
using CALREFEN.GalmeDor.Properties;
using CALREFEN.UI.WPF;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;
using CALREFEN.UI.Base;
using CALREFEN.GalmeDor.Base;

namespace CALREFEN.GalmeDor.ViewModels
{
    public class PropertyGridFileSelectorEditorViewModel : PropertyGridEditorViewModel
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

                // Written after the change notification; the reactor's echo of this write stops at
                // the equality check.
                Descriptor.Value = _fileName;

                UpdateCommands();
            }
        }

        public ICommand SelectCommand { get; private set; }

        private void Select(object parameter)
        {
            // Opens in the FolderSelectorDirectory setting, which this class reads but never
            // updates.
            var dialog = new OpenFileDialog
            {
                FileName = FileName,
                Filter = GetFilterString(),
                InitialDirectory = Settings.Default.FolderSelectorDirectory
            };

            if (dialog.ShowDialog() != DialogResult.OK || !CalrefenFile.Exists(dialog.FileName))
            {
                return;
            }

            // Writes the descriptor, not FileName; FileName follows through the Value-change
            // reactor.
            Descriptor.Value = dialog.FileName;
        }
        private bool CanSelect(object parameter)
        {
            return !Descriptor.IsReadOnly;
        }

        public PropertyGridFileSelectorEditorViewModel(ObservableComposablePropertyDescriptor descriptor) : base(descriptor)
        {
            SelectCommand = new RelayCommand(Select, CanSelect);

            SyncFileName();
            _valueChangedReactor = new PropertyChangedReactor<object>(descriptor, "Value", (r, ov, nv) => SyncFileName());
        }

        private void SyncFileName()
        {
            // A value that is not a string clears FileName, and the setter then writes null back
            // to the descriptor.
            FileName = Descriptor.Value as string;
        }

        /// <summary>
        /// Reads the same pair format as the data-file editor: {"Text", "txt"} gives "Text
        /// (*.txt)|*.txt|All Files|*.*". A null or odd-length array gives only "All Files|*.*".
        /// </summary>
        private string GetFilterString()
        {
            var ff = Descriptor.FileExtensions;

            var sb = new System.Text.StringBuilder();

            if (ff != null && ff.Length % 2 == 0)
            {
                for (var i = 0; i < ff.Length; i += 2)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append("|");
                    }

                    var exts = ff[i + 1].Split(';');
                    var exts2 = string.Join("; ", exts.Select(ae => "*." + ae));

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
