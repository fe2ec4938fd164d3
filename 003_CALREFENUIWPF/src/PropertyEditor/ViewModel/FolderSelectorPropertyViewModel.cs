/*
 * String property editor for a folder path. It has a browse command that picks a folder and a
 * clear command that is enabled only while a path is set.
 */
using System.Windows.Forms;
using System.IO;
using System.Windows.Input;
using CALREFEN.Common;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel;

/// <summary>
/// ViewModel for folder properties
/// </summary>
public class FolderSelectorPropertyViewModel : StringPropertyViewModel
{
    #region Commands

    #region SelectFolderCommand

    public ICommand SelectFolderCommand { get; private set; }

    private void SelectFolder(object parameter)
    {
        var folderBrowserDialog = new FolderBrowserDialog
        {
            Description = this.Name,
            SelectedPath = StringValue
        };
        // Cancelling the dialog, or choosing a path that does not exist, leaves the value
        // unchanged.
        if (folderBrowserDialog.ShowDialog() != DialogResult.OK || !Directory.Exists(folderBrowserDialog.SelectedPath))
        {
            return;
        }
        this.StringValue = folderBrowserDialog.SelectedPath;
    }
    #endregion

    #region ClearCommand

    public ICommand ClearCommand { get; private set; }

    private void Clear()
    {
        // Clearing sets null rather than empty; CanClear treats both as no path.
        this.StringValue = null;
    }

    private bool CanClear()
    {
        return !string.IsNullOrEmpty(StringValue);
    }
    #endregion endregion

    #region Public Methods

    /// <summary> initializing class members </summary>
    public FolderSelectorPropertyViewModel(IProperty model) : base(model)
    {
        SelectFolderCommand = new RelayCommand(SelectFolder);
        ClearCommand = new RelayCommand(Clear, CanClear);
    }
    #endregion endregion

    protected override void OnValueChanged()
    {
        base.OnValueChanged();
        
        // Re-evaluates CanClear after every value change, including changes made by browsing or
        // clearing.
        this.UpdateCommands(ClearCommand);
    }

    #endregion endregion
}
