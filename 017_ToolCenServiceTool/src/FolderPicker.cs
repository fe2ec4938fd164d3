using System;
using WinForms = System.Windows.Forms;

namespace Tool.CenServiceTool;

/// <summary>
/// Folder selection dialog; SelectedPath holds the start folder and, after OK, the chosen one.
/// </summary>
public class FolderPicker
{
    public string SelectedPath { get; set; }

    public string Description { get; set; }

    /// <summary>
    /// Returns true on OK and false on cancel; a failure to show the dialog returns null unless
    /// throwOnError is set.
    /// </summary>
    public bool? ShowDialog(WinForms.IWin32Window owner, bool throwOnError)
    {
        try
        {
            using var dialog = new WinForms.FolderBrowserDialog
            {
                SelectedPath = SelectedPath ?? string.Empty,
                Description = Description ?? string.Empty,
                UseDescriptionForTitle = true,
            };
            if (dialog.ShowDialog(owner) != WinForms.DialogResult.OK)
                return false;
            SelectedPath = dialog.SelectedPath;
            return true;
        }
        catch (Exception) when (!throwOnError)
        {
            return null;
        }
    }
}
