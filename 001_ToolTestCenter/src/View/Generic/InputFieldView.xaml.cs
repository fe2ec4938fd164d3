/*
 * Code-behind for the input field view, whose constructor only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tool.TestCenter.View.Generic
{
    /// <summary>
    /// Interaction logic for InputFieldView.xaml
    /// </summary>
    public partial class InputFieldView : UserControl
    {
        public InputFieldView()
        {
            InitializeComponent();
        }
    }
}
