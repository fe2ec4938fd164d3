/*
 * User control adding no logic; everything it shows comes from its XAML, which the constructor
 * builds.
 */
using System.Windows;
using System.Windows.Controls;
using CALREFEN.Common;

namespace CALREFEN.UI.WPF.Views.Tools
{
    /// <summary>
    /// Interaction logic for DBInfoView.xaml
    /// </summary>
    public partial class DBInfoView : UserControl
    {
        #region Constructor

        public DBInfoView()
        {
            InitializeComponent();
        }

        #endregion Constructor
    }
}
