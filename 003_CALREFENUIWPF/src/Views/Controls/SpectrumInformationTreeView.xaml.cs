/*
 * Code-behind for the spectrum information tree control; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.Controls
{
    /// <summary>
    ///     Interaction logic for SpectrumInformationTreeView.xaml
    /// </summary>
    public partial class SpectrumInformationTreeView : UserControl
    {
        public SpectrumInformationTreeView()
        {
            InitializeComponent();
        }
    }
}
