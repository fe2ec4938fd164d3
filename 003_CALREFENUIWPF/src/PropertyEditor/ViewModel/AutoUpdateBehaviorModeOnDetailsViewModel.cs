/*
 * Mode details for the On mode of the auto-update property. Its short text is the owning
 * property's interval in milliseconds converted to a TimeSpan, so 1500 becomes 1.5 seconds.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.UI.WPF.PropertyEditor.ViewModel
{
    public class AutoUpdateBehaviorModeOnDetailsViewModel
        : MultiModePropertyModeDetailsViewModelBase<
                AutoUpdateBehaviorMode, 
                AutoUpdateBehaviorPropertyViewModel>,
         IMultiModePropertyModeDetailsCustomShortTextProvider
    {
        public object ValueAsShortText
        {
            get
            {
                return new LocalizableText(false, "{0}", TimeSpan.FromMilliseconds(Property.AutoUpdateBehavior.IntervalMs));
            }
        }
    }
}
