/*
 * Code-behind for the wizard navigation view; the constructor only loads the layout defined in
 * XAML.
 */
using System.Windows.Controls;

namespace Tool.TestCenter.View.Component
{
    /// <summary>
    /// Interaktionslogik für WizardNavigationView.xaml
    /// </summary>
    public partial class WizardNavigationView : UserControl
    {
        public WizardNavigationView()
        {
            InitializeComponent();
        }
    }
}
