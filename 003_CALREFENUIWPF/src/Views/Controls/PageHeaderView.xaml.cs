/*
 * Code-behind for a page header control that adds one dependency property, LogoVisibility, which
 * defaults to Visible.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace CALREFEN.UI.WPF.Views.Controls
{
    /// <summary>
    ///     Interaction logic for PageHeaderView.xaml
    /// </summary>
    public partial class PageHeaderView : UserControl
    {
        /// <summary>
        /// No callback is registered. Any effect of the value comes through bindings in the markup.
        /// </summary>
        public static readonly DependencyProperty LogoVisibilityProperty = DependencyProperty.Register(
            "LogoVisibility", typeof(Visibility), typeof(PageHeaderView), new PropertyMetadata(Visibility.Visible));

        public Visibility LogoVisibility
        {
            get => (Visibility)GetValue(LogoVisibilityProperty);
            set => SetValue(LogoVisibilityProperty, value);
        }

        public PageHeaderView()
        {
            InitializeComponent();
        }
    }
}
