using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Controls
{
    /// <summary>
    /// Defines a custom <see cref="Control">control</see> for page headers.
    /// </summary>
    public class PageHeader : Control
    {
        /// <summary>
        /// Initializes a new instance of <see cref="PageHeader"/>.
        /// </summary>
        public PageHeader()
        {
            // Points style lookup at this type; the template is expected to read HideLogo.
            DefaultStyleKey = typeof(PageHeader);
        }

        /// <summary>
        /// Identifies the <see cref="HideLogo"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HideLogoProperty = DependencyProperty.Register("HideLogo", typeof(bool), typeof(PageHeader), new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets a value indicating if the <see cref="PageHeader">header's</see> logo should be hidden.
        /// </summary>
        public bool HideLogo
        {
            get => (bool)GetValue(HideLogoProperty);
            set => SetValue(HideLogoProperty, value);
        }
    }
}
