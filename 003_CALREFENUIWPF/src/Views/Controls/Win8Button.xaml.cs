/*
 * A Button subclass with two dependency properties, ImageSource and Text, both null by default. It
 * has no logic of its own; the properties exist so its XAML template can bind to an image and a
 * caption.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CALREFEN.UI.WPF.Views.Controls
{
    /// <summary>
    ///     Interaction logic for Win8Button.xaml
    /// </summary>
    public partial class Win8Button : Button
    {
        /// <summary>
        /// No change callback is registered, so the value only matters where the template binds to
        /// it.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register(
            "ImageSource", typeof(ImageSource), typeof(Win8Button), new PropertyMetadata(default(ImageSource)));

        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        /// <summary>
        /// Defaults to null rather than an empty string, so a template binding shows nothing until
        /// Text is set.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(Win8Button), new PropertyMetadata(default(string)));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Win8Button()
        {
            InitializeComponent();
        }
    }
}
