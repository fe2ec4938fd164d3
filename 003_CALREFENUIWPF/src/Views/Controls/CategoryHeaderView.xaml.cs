/*
 * Code-behind for a user control that adds no behaviour of its own; its constructor only builds
 * the XAML-defined content.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.Controls
{
  /// <summary>
  /// Interaction logic for CategoryHeaderView.xaml
  /// </summary>
  [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
  public partial class CategoryHeaderView : UserControl
  {
    public CategoryHeaderView()
    {
      InitializeComponent();
    }
  }
}
