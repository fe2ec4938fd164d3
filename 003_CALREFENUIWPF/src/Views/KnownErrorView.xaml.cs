using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views
{
    /// <summary>
    /// Interaction logic for KnownErrorView.xaml
    /// </summary>
    public partial class KnownErrorView
    {
        public KnownErrorView()
        {
            // Code-behind only loads the XAML; content comes from bindings.
            InitializeComponent();
        }
    }
}
