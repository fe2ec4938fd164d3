/*
 * Details type registered for the Custom chart title mode.
 */
namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
	public class ChartTitleModeCustomDetailsViewModel : MultiModePropertyModeDetailsViewModelBase<Toolkit.Product.ChartTitleMode, ChartTitlePropertyViewModel>
	{      
   }
}
