/*
 * Code-behind for a button control that adds a bindable Color dependency property, black by
 * default, next to its XAML-defined content.
 */
using System.Windows;
using System.Windows.Media;

using Telerik.Windows.Controls;


namespace CALREFEN.UI.WPF.Primitives
{
    /// <summary>
    /// Interaction logic for ColorButton.xaml
    /// </summary>
    public partial class ColorButton
    {
		/// <summary>
		/// Registered as a dependency property so bindings, styles and XAML can set it; the Color
		/// wrapper below only forwards to GetValue and SetValue.
		/// </summary>
		public static readonly DependencyProperty ColorProperty =
			DependencyProperty.Register(
				nameof(Color),
				typeof(Color),
				typeof(ColorButton),
				new PropertyMetadata(defaultValue: Colors.Black));

		public Color Color
		{
			get => (Color)GetValue(ColorProperty);
			set => SetValue(ColorProperty, value);
		}

		public ColorButton ()
        {
            InitializeComponent();
        }
    }
}
