using Microsoft.Win32;
using CALREFEN.UI.Commands;
using System.Windows;
using System.Windows.Controls;
using Tool.TestCenter.Base;
using Tool.TestCenter.Common;
using Tool.TestCenter.Core;
using Tool.TestCenter.TestLogic.Production;
using Tool.TestCenter.View.Base;
using Tool.TestCenter.View.Controls;
using Tool.TestCenter.View.Converter;

namespace Tool.TestCenter.View.Production
{
    /// <summary>
    /// Interaction logic for CheckComponentsView.xaml
    /// </summary>
    public partial class CheckComponentsView : FocusElementUserControl
    {
        /// <summary>
        /// Besides the generated initialisation, this view relies on focus handling from
        /// FocusElementUserControl.
        /// </summary>
        public CheckComponentsView()
        {
            InitializeComponent();
        }
    }
}
