/*
 * User control with no code behaviour of its own; the constructor just builds the layout declared
 * in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using CALREFEN.Common;

namespace CALREFEN.UI.WPF.Views.Tools
{
    /// <summary>
    /// Interaction logic for AboutBoxView.xaml
    /// </summary>
    public partial class AboutBoxView : UserControl
    {
        #region Constructor

        public AboutBoxView()
        {
            InitializeComponent();
        }

        #endregion Constructor
    }
}
