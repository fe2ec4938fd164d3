/*
 * User control whose whole content is defined in XAML and built by InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.Tools
{
    public partial class ContactInformationPopupView : UserControl
    {
        public ContactInformationPopupView()
        {
            InitializeComponent();
        }
    }
}
