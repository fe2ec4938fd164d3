/*
 * Code-behind for the shutdown window; the constructor loads its XAML.
 */
using System.Windows;

namespace CALREFEN.GalmeDor.Views
{
    public partial class ShutDownView : Window
    {
        public ShutDownView()
        {
            InitializeComponent();
        }
    }
}
