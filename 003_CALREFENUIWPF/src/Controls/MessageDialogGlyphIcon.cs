using System.Windows;
using System.Windows.Controls;

using CALREFEN.UI.WPF.Apps.Common.MessageDialogs;

namespace CALREFEN.UI.WPF.Controls
{
    /// <summary>
    /// Icon on a <see cref="MessageDialog"/> view.
    /// </summary>
    public class MessageDialogGlyphIcon : Control
    {
        /// <summary>
        /// Initializes a new instance of <see cref="MessageDialogGlyphIcon"/>.
        /// </summary>
        public MessageDialogGlyphIcon()
        {
            // Points the implicit style lookup at this exact type, so the theme must define a
            // style keyed by MessageDialogGlyphIcon for the icon to render.
            DefaultStyleKey = typeof(MessageDialogGlyphIcon);
        }
    }
}
