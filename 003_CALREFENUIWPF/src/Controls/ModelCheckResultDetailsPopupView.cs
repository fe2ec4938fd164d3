using System.Windows;

namespace CALREFEN.UI.WPF.Controls
{
    /// <summary>
    /// Defines a custom <see cref="PopupControl"/> for the <see cref="ModelCheckResultViewModel.DetailsView">detailed results
    /// of model checks</see>.
    /// </summary>
    public class ModelCheckResultDetailsPopupView : PopupControl
    {
        /// <summary>
        /// Initializes a new instance of <see cref="ModelCheckResultDetailsPopupView"/>
        /// </summary>
        public ModelCheckResultDetailsPopupView()
        {
            // Points style lookup at this subclass instead of the PopupControl default style.
            DefaultStyleKey = typeof(ModelCheckResultDetailsPopupView);
        }
    }
}
