/*
 * Code-behind for the spectrum information tree popup; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.Controls
{
    /// <summary>
    ///     Interaction logic for SpectrumInformationTreePopupView.xaml
    /// </summary>
    public partial class SpectrumInformationTreePopupView : UserControl
    {
        public SpectrumInformationTreePopupView()
        {
            InitializeComponent();
        }
    }
}
