/*
 * Edits a string property that holds a folder path, through a text-bound FolderName and a command
 * that opens a folder browser dialog. FolderName writes every change to the descriptor, and
 * SyncFolderName copies the descriptor value back at construction and on each Value change. The
 * last folder picked is stored in application settings and used as the dialog's starting folder.
 */
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Windows.Input;
using CALREFEN.GalmeDor.Base;
using CALREFEN.GalmeDor.Properties;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF;


namespace CALREFEN.GalmeDor.ViewModels;

public class PropertyGridFolderSelectorEditorViewModel : PropertyGridEditorViewModel
{
    private string _folderName;

    public string FolderName
    {
        get => _folderName;
        set
        {
            // This equality check ends the round trip in which writing the descriptor raises
            // Value, the reactor calls SyncFolderName, and the same string is assigned again.
            if (value == _folderName) return;

            _folderName = value;
            OnPropertyChanged("FolderName");

            Descriptor.Value = _folderName;
            UpdateCommands();
        }
    }

    public string FolderSelectorDirectory
    {
        get => Settings.Default.FolderSelectorDirectory;
        set
        {
            if (value == FolderSelectorDirectory) return;

            Settings.Default.FolderSelectorDirectory = value;
            // Saved at once, so the folder persists across sessions.
            Settings.Default.Save();

            OnPropertyChanged("FolderSelectorDirectory");
        }
    }

    public ICommand SelectCommand { get; private set; }

    private void Select(object parameter)
    {
        var dialog = new FolderBrowserDialog
        {
            Description = Descriptor.DisplayName,
            SelectedPath = FolderSelectorDirectory
        };

        if (dialog.ShowDialog() != DialogResult.OK) return;

        // A picked path that does not exist on disk is ignored.
        if (!Directory.Exists(dialog.SelectedPath)) return;

        FolderSelectorDirectory = dialog.SelectedPath;
        // Sets the descriptor directly; FolderName follows through the Value reactor.
        Descriptor.Value = dialog.SelectedPath;
    }

    /// <summary>
    /// The dialog is offered only while the descriptor is writable.
    /// </summary>
    private bool CanSelect(object parameter) => !Descriptor.IsReadOnly;

    private readonly PropertyChangedReactor<object> _valueChangedReactor;

    public PropertyGridFolderSelectorEditorViewModel(ObservableComposablePropertyDescriptor descriptor)
        : base(descriptor)
    {
        SelectCommand = new RelayCommand(Select, CanSelect);

        SyncFolderName();

        // Held in a field for the editor's lifetime; the callback ignores the old and new values
        // and rereads the descriptor.
        _valueChangedReactor =
            new PropertyChangedReactor<object>(descriptor, "Value",
                (p, ov, nv) => SyncFolderName());
    }

    private void SyncFolderName()
    {
        // A non-string value becomes null.
        FolderName = Descriptor.Value as string;
    }
}
