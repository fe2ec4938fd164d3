/*
 * Code-behind for a dialog view that derives from MessageDialogView instead of UserControl; the
 * constructor only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.PropertyEditor.View;

/// <summary>
/// Interaktionslogik für DatabaseImportResultAddOrEditDialogView.xaml
/// </summary>
public partial class DatabaseImportResultAddOrEditDialogView :
  Views.MessageDialogView
{
  public DatabaseImportResultAddOrEditDialogView ()
  {
    InitializeComponent ();
  }
}
