/*
 * Code-behind only: the constructor loads the popup's XAML layout, nothing more.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.Pages.ReferenceHistory
{
    public partial class ReferenceMeasurementListFilterPopupView : UserControl
    {
        public ReferenceMeasurementListFilterPopupView()
        {
            InitializeComponent();
        }
    }
}
