/*
 * A Button whose appearance comes from the default style keyed on MessageDialogButton.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Controls
{

    public class MessageDialogButton : Button
    {

        public MessageDialogButton()
        {
            DefaultStyleKey = typeof(MessageDialogButton);
        }
    }
}
