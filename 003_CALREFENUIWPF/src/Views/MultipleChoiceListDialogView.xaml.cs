/*
 * Dialog built on MessageDialogView; its content comes from XAML loaded in the constructor.
 */
#region usings

using System.Windows.Controls;

#endregion usings

namespace CALREFEN.UI.WPF.Views
{
    public partial class MultipleChoiceListDialogView : MessageDialogView
    {
        public MultipleChoiceListDialogView()
        {
            InitializeComponent();
        }
    }
}
