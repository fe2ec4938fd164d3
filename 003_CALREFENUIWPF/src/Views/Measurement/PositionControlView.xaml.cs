/*
 * Code-behind for a user control with no logic beyond loading its XAML content.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

// ReSharper disable InconsistentNaming


namespace CALREFEN.UI.WPF.Views.Measurement
{
  [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
  public partial class PositionControlView : UserControl
  {
    public PositionControlView()
    {
      InitializeComponent();
    }
  }
}
