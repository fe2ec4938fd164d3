/*
 * Logic-free user control whose constructor only instantiates the element tree declared in its
 * XAML.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.Pages.ProductSetup.ProductPageGenericGeneralStep;

public partial class MeasurementSystemDetailsView : UserControl
{
    public MeasurementSystemDetailsView()
    {
        InitializeComponent();
    }
}
