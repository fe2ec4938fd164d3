using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views
{
    /// <summary>
    /// Interaction logic for ErrorLogViewErrorList.xaml
    /// </summary>
    public partial class ErrorLogViewErrorList
    {
        public ErrorLogViewErrorList()
        {
            // Code-behind only loads the XAML; all content comes from bindings.
            InitializeComponent();
        }
    }
}
