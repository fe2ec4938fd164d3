/*
 * Shape that draws one named vector geometry, chosen by the Icon enum from a shared geometry
 * dictionary and stretched to fill its layout box. IconResourceKey sets Icon indirectly: a
 * non-empty key binds Icon to a theme lookup, so the drawn geometry follows the active theme.
 * Measurement makes the box square when only one of Width or Height is set.
 */
using CALREFEN.UI.WPF.Resources.Icons;
using CALREFEN.UI.WPF.Theming;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CALREFEN.UI.WPF.Resources.Icons
{
    public class GeometryIcon : Shape
    {
        public static readonly DependencyProperty IconResourceKeyProperty = DependencyProperty.Register("IconResourceKey", typeof(string), typeof(GeometryIcon), new PropertyMetadata(null, OnIconResourceKeyChanged));

        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(KnownGeometryIcon), typeof(GeometryIcon), new FrameworkPropertyMetadata(KnownGeometryIcon.None, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Loaded once per type and shared by all instances. Icon.ToString() is the lookup key, so
        /// each enum member name must match a key in this dictionary.
        /// </summary>
        private static readonly ResourceDictionary GeometriesResourceDictionary = new ResourceDictionary {Source = new System.Uri("pack://application:,,,/CALREFEN.UI.WPF;component/Resources/Icons/GeometryIconGeometries.xaml")};

        public string IconResourceKey
        {
            get { return (string)GetValue(IconResourceKeyProperty); }
            set { SetValue(IconResourceKeyProperty, value); }
        }

        /// <summary>
        /// A null or empty key clears Icon's local value, which also drops an earlier theme binding
        /// and returns Icon to None. Any other key replaces that value with a binding through
        /// ThemeLookupExtension.
        /// </summary>
        private static void OnIconResourceKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GeometryIcon glyphIcon = (GeometryIcon)d;
            string iconsResourceKey = e.NewValue as string;
            if (string.IsNullOrEmpty(iconsResourceKey))
            {
                glyphIcon.ClearValue(IconProperty);
                return;
            }
            glyphIcon.SetBinding(IconProperty, new ThemeLookupExtension(iconsResourceKey));
        }

        /// <summary>
        /// An identifier for the displayed geometry icon.
        /// </summary>
        public KnownGeometryIcon Icon
        {
            get { return (KnownGeometryIcon)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        protected override Geometry DefiningGeometry
        {
            get { return Icon == KnownGeometryIcon.None ? NoneGeometry : GeometriesResourceDictionary[Icon.ToString()] as Geometry; }
        }

        /// <summary>
        /// A 1x1 rectangle that, with Stretch.Fill, covers the whole box when Icon is None.
        /// </summary>
        private static Geometry NoneGeometry { get; set; }

        /// <summary>
        /// Example: Width 16 with Height unset gives 16x16, and Height 16 with Width unset also
        /// gives 16x16. With both unset, Shape's own measure decides.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            if (!double.IsNaN(this.Width) && !double.IsNaN(this.Height))
            {
                return new Size(this.Width, this.Height);
            }
            if (!double.IsNaN(this.Width))
            {
                return new Size(this.Width, this.Width);
            }
            if (!double.IsNaN(this.Height))
            {
                return new Size(this.Height, this.Height);
            }
            return base.MeasureOverride(constraint);
        }

        public GeometryIcon()
        {
            this.Stretch = Stretch.Fill;
        }

        static GeometryIcon()
        {
            // Freezing makes the shared geometries unmodifiable, so one instance cannot alter what
            // the others draw.
            foreach (var resource in GeometriesResourceDictionary.OfType<Freezable>().Where(x => x.CanFreeze))
                resource.Freeze();
            NoneGeometry = new RectangleGeometry(new Rect(0, 0, 1, 1));
            NoneGeometry.Freeze();
        }
    }
}
