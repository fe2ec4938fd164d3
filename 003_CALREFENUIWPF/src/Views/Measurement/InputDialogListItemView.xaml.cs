/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

// ReSharper disable InconsistentNaming


namespace CALREFEN.UI.WPF.Views.Measurement
{
  [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
  public partial class InputDialogListItemView : UserControl
  {
    public InputDialogListItemView()
    {
      InitializeComponent();
    }
  }
}
