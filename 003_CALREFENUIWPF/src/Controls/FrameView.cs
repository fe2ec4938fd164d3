/*
 * Shows the Content property of its DataContext, picks a template per view model through
 * ViewModelTemplateSelector, and never takes keyboard focus.
 */
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Selectors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace CALREFEN.UI.WPF.Controls
{
    public class FrameView : ContentControl
    {
        public FrameView()
        {
            SetBinding(ContentProperty, new Binding("Content"));
            ContentTemplateSelector = new ViewModelTemplateSelector();

            Focusable = false;
        }
    }
}
