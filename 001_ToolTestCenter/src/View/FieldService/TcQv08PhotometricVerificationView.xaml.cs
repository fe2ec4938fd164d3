/*
 * Code-behind for the photometric verification view; the constructor only loads the XAML markup.
 */
using System.Windows.Controls;

namespace Tool.TestCenter.View.FieldService
{
    /// <summary>
    /// Interaction logic for TcQv08PhotometricVerificationView.xaml
    /// </summary>
    public partial class TcQv08PhotometricVerificationView : UserControl
    {
        public TcQv08PhotometricVerificationView()
        {
            InitializeComponent();
        }
    }
}
