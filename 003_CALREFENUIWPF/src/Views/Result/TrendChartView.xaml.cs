/*
 * Code-behind that only loads the trend chart's XAML.
 */
using System.Windows.Controls;
using CALREFEN.UI.WPF.ViewModels.Result;

namespace CALREFEN.UI.WPF.Views.Result
{
   public partial class TrendChartView : UserControl
   {
      public TrendChartView()
      {
         InitializeComponent();
      }
   }
}
