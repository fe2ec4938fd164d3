/*
 * Mode details for the Manual mode of the axis-scale property. Its short text is the owning
 * property's range, so Min 0 and Max 10 show as 0...10.
 */
using CALREFEN.Babel;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
    public class AxisScaleModeScaleManualDetailsViewModel
        : MultiModePropertyModeDetailsViewModelBase<
                AxisScaleMode,
                AxisScalePropertyViewModel>,
            IMultiModePropertyModeDetailsCustomShortTextProvider
    {
        public object ValueAsShortText
        {
            get
            {
                return new LocalizableText(false, "{0}...{1}", Property.Min, Property.Max);
            }
        }
    }
}
