/*
 * A content control whose static constructor points its default style key at its own type, so WPF
 * applies the theme style keyed by this type.
 */
using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views
{
    public class MessageDialogCommonSymbolView : ContentControl
    {
        static MessageDialogCommonSymbolView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MessageDialogCommonSymbolView), new FrameworkPropertyMetadata(typeof(MessageDialogCommonSymbolView)));
        }
    }
}
