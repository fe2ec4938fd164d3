/*
 * Code-behind for a user control whose constructor only loads the control's XAML-defined content
 * through InitializeComponent and adds no logic.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.Controls
{
  /// <summary>
  /// Interaction logic for AutoCorrectionTextInputFieldView.xaml
  /// </summary>
  [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
  public partial class AutoCorrectionTextInputFieldView : UserControl
  {
    public AutoCorrectionTextInputFieldView()
    {
      InitializeComponent();
    }
  }
}
