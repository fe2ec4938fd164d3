/*
 * Code-behind for the external reference view, whose constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace Tool.TestCenter.View.FieldService
{
    /// <summary>
    /// Interaction logic for TcGen03ExternalReferenceView.xaml
    /// </summary>
    public partial class TcGen03ExternalReferenceView : UserControl
    {
        public TcGen03ExternalReferenceView()
        {
            InitializeComponent();
        }
    }
}
