/*
 * Code-behind for a chart view whose constructor only loads its XAML content.
 */
using System.Windows.Controls;


namespace CALREFEN.UI.WPF.Views.Pages.DeviceSettings
{
  /// <summary>
  /// Interaction logic for SCDualDateTimeValueChartView.xaml
  /// </summary>
  public partial class SCDualDateTimeValueChartView : UserControl
  {
    public SCDualDateTimeValueChartView()
    {
      InitializeComponent();
    }
  }
}
