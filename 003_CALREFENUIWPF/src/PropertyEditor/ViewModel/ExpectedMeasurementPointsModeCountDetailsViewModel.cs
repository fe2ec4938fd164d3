/*
 * Supplies the short text for the Count mode, such as "5 points".
 */
using CALREFEN.Babel;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
	public class ExpectedMeasurementPointsModeCountDetailsViewModel : 
		MultiModePropertyModeDetailsViewModelBase<ExpectedMeasurementPointsMode, ExpectedMeasurementPointsPropertyViewModel>,
		IMultiModePropertyModeDetailsCustomShortTextProvider
	{

		/// <summary>
		/// Reads the count from the owning property view model.
		/// </summary>
		public object? ValueAsShortText => new LocalizableText("{0} points", Property.Count);
	}
}
