/*
 * Code-behind for a chart view with no logic beyond loading its XAML content.
 */
using System.Windows.Controls;


namespace CALREFEN.UI.WPF.Views.Pages.DeviceSettings
{
  /// <summary>
  /// Interaction logic for SCSimpleDateTimeValueChartView.xaml
  /// </summary>
  public partial class SCSimpleDateTimeValueChartView : UserControl
  {
    public SCSimpleDateTimeValueChartView()
    {
      InitializeComponent();
    }
  }
}
