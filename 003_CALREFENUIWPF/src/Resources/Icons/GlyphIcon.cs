/*
 * Turns a KnownGlyphIcon value into a painted square. ArrangeOverride builds a rectangle geometry
 * inset by Padding and, in the same pass, sets Fill from GetBrush, so both the shape and its brush
 * are refreshed only by an arrange pass. Dictionary icons are recolored by swapping each drawing's
 * brush for one of six cached brushes, matched by alpha. AtForeColorChanged rebuilds those cached
 * brushes from ForeColor, and an inherited solid Foreground is copied into ForeColor, so a
 * container's text color reaches the icon.
 */
using CALREFEN.UI.WPF.Theming;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CALREFEN.UI.WPF.Resources.Icons
{
    using Math = System.Math;

    /// <summary>
    /// Draws a glyph icon as a rectangle whose Fill is a brush recolored to ForeColor. Icons below
    /// the first SegSym_ glyph come from the black icon set, icons from SampleManagement on come from custom
    /// drawings, and the rest are font glyphs.
    /// </summary>
    public class GlyphIcon : Shape
    {
        public static readonly DependencyProperty KnownGlyphIconResourceKeyProperty = DependencyProperty.Register("KnownGlyphIconResourceKey", typeof(string), typeof(GlyphIcon), new PropertyMetadata(null, OnKnownGlyphIconResourceKeyChanged));
        public static readonly DependencyProperty KnownGlyphIconProperty = DependencyProperty.Register("KnownGlyphIcon", typeof(KnownGlyphIcon), typeof(GlyphIcon), new FrameworkPropertyMetadata(KnownGlyphIcon.None)
        {
            AffectsRender = true
        });

        /// <summary>
        /// Insets the filled rectangle inside the arranged box. AffectsArrange reruns
        /// ArrangeOverride, which rebuilds both the geometry and Fill.
        /// </summary>
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(GlyphIcon), new FrameworkPropertyMetadata(default(Thickness))
        {
            AffectsArrange = true,
            AffectsRender = true
        });

        /// <summary>
        /// Null means no color, and GetBrush then returns null, so nothing is painted. The change
        /// callback rebuilds the six cached brushes.
        /// </summary>
        public static readonly DependencyProperty ForeColorProperty = DependencyProperty.Register("ForeColor", typeof(Color?), typeof(GlyphIcon), new FrameworkPropertyMetadata(null, (o, e) => ((GlyphIcon)o).AtForeColorChanged(e))
        {
            AffectsRender = true,
            AffectsMeasure = true
        });

        /// <summary>
        /// Shares TextElement.Foreground with inheritance, so the icon picks up the text brush of
        /// its container. OnForegroundPropertyChanged forwards solid brushes into ForeColor.
        /// </summary>
        public static readonly DependencyProperty ForegroundProperty = TextElement.ForegroundProperty.AddOwner(typeof(GlyphIcon), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, OnForegroundPropertyChanged));

        /// <summary>
        /// Rectangle from the last arrange pass; it stays empty until the first arrange.
        /// </summary>
        private System.Windows.Media.Geometry _geometry;

        /// <summary>
        /// Six cached brushes, one for each alpha level found in the icon drawings: 255, 179, 128,
        /// 77, 64 and 52. They start as gray 102,102,102 at those alphas. AtForeColorChanged
        /// replaces them with new brushes rather than changing the existing ones.
        /// </summary>
        private System.Windows.Media.Brush _brushFF = new SolidColorBrush(Color.FromArgb(255, 102, 102, 102));
        private System.Windows.Media.Brush _brushB3 = new SolidColorBrush(Color.FromArgb(179, 102, 102, 102));
        private System.Windows.Media.Brush _brush80 = new SolidColorBrush(Color.FromArgb(128, 102, 102, 102));
        private System.Windows.Media.Brush _brush4D = new SolidColorBrush(Color.FromArgb(77, 102, 102, 102));
        private System.Windows.Media.Brush _brush40 = new SolidColorBrush(Color.FromArgb(64, 102, 102, 102));
        private System.Windows.Media.Brush _brush34 = new SolidColorBrush(Color.FromArgb(52, 102, 102, 102));

        /// <summary>
        /// Returned when an icon cannot be resolved, so a missing icon shows as red instead of
        /// blank.
        /// </summary>
        private static readonly System.Windows.Media.Brush ErrorBrush = System.Windows.Media.Brushes.Red;

        /// <summary>
        /// Loaded once per type and shared by all instances. GetBrush clones brushes taken from
        /// these dictionaries before recoloring them, except ColoredIcon entries.
        /// </summary>
        private static readonly ResourceDictionary DorteLinIconsResourceDictionary = new ResourceDictionary {Source = new System.Uri("pack://application:,,,/CALREFEN.UI.WPF;component/Resources/Icons/GlyphIconsBlack.xaml") };
        private static readonly ResourceDictionary CustomIconsResourceDictionary = new ResourceDictionary { Source = new Uri("pack://application:,,,/CALREFEN.UI.WPF;component/Resources/Icons/CustomIcons.xaml") };

        public string KnownGlyphIconResourceKey
        {
            get { return (string)GetValue(KnownGlyphIconResourceKeyProperty); }
            set { SetValue(KnownGlyphIconResourceKeyProperty, value); }
        }

        /// <summary>
        /// A null or empty key clears KnownGlyphIcon's local value and drops any theme binding, so
        /// the icon falls back to None and paints nothing. Any other key installs a theme lookup
        /// binding, which updates the icon when the theme supplies another value.
        /// </summary>
        private static void OnKnownGlyphIconResourceKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GlyphIcon glyphIcon = (GlyphIcon)d;
            string iconsResourceKey = e.NewValue as string;
            if (string.IsNullOrEmpty(iconsResourceKey))
            {
                glyphIcon.ClearValue(KnownGlyphIconProperty);
                return;
            }
            glyphIcon.SetBinding(KnownGlyphIconProperty, new ThemeLookupExtension(iconsResourceKey));
        }

        /// <summary>
        /// An identifier for the displayed glyph icon.
        /// </summary>
        public KnownGlyphIcon KnownGlyphIcon
        {
            get { return (KnownGlyphIcon)GetValue(KnownGlyphIconProperty); }
            set { SetValue(KnownGlyphIconProperty, value); }
        }

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }

        public Color? ForeColor
        {
            get { return (Color?)GetValue(ForeColorProperty); }
            set { SetValue(ForeColorProperty, value); }
        }

        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        /// <summary>
        /// Only a SolidColorBrush carries a single color; gradient brushes and null leave ForeColor
        /// as it was. The assignment sets a local ForeColor value, overwriting one that was set
        /// directly.
        /// </summary>
        private static void OnForegroundPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var glyph = d as GlyphIcon;
            var solidBrush = e.NewValue as SolidColorBrush;
            if (solidBrush != null && glyph != null)
                glyph.ForeColor = solidBrush.Color;
        }

        /// <summary>
        /// Stretch.None draws the rectangle at its arranged coordinates, so the Padding offset is
        /// kept instead of being scaled away.
        /// </summary>
        public GlyphIcon()
        {
            this._geometry = new RectangleGeometry();
            this.Stretch = Stretch.None;
        }

        public GlyphIcon(KnownGlyphIcon knownGlyphIcon) : this()
        {
            this.KnownGlyphIcon = knownGlyphIcon;
        }

        /// <summary>
        /// Forces a square. With finite bounds, a zero side takes the other side's value, then both
        /// sides shrink to the smaller one: 0x24 gives 24x24 and 30x20 gives 20x20. An infinite
        /// side becomes 0, so infinite width with height 16 returns 0x16.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            if(!double.IsInfinity(constraint.Height) && !double.IsInfinity(constraint.Width))
            {
                if (constraint.Height == 0)
                    constraint.Height = constraint.Width;
                if (constraint.Width == 0)
                    constraint.Width = constraint.Height;
                constraint.Height = constraint.Width = Math.Min(constraint.Height, constraint.Width);
            }

            if (double.IsInfinity(constraint.Height))
                constraint.Height = 0;
            if (double.IsInfinity(constraint.Width))
                constraint.Width = 0;

            return constraint;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Example: a 24x24 box with Padding 2 on every side gives the rectangle (2, 2, 20,
            // 20). Padding larger than the box clamps the width or height to 0.
            Rect rect = new Rect(Padding.Left, Padding.Top, Math.Max(finalSize.Width - Padding.Left - Padding.Right, 0.0), Math.Max(finalSize.Height - Padding.Top - Padding.Bottom, 0.0));
            _geometry = new RectangleGeometry(rect);
            Fill = GetBrush();
            return base.ArrangeOverride(finalSize);
        }

        private System.Windows.Media.Brush GetBrush()
        {

            // No icon, no color or a fully transparent color yields a null Fill.
            if (this.KnownGlyphIcon == KnownGlyphIcon.None || !ForeColor.HasValue || ForeColor.Value.A == 0)
                return null;

            // These ranges rely on the declaration order of KnownGlyphIcon: members declared
            // before SegSym_SkipBack come from the black dictionary.
            if (KnownGlyphIcon < KnownGlyphIcon.SegSym_SkipBack)
            {
                string resourceKey = GetDorteLinIconResourceKey();
                var brush = DorteLinIconsResourceDictionary[resourceKey];
                // The ResourceDictionary indexer returns null for an unknown key, and that case is
                // shown as ErrorBrush.
                if (brush == null)
                    return ErrorBrush;
                brush = ((System.Windows.Media.DrawingBrush)brush).Clone();
                // Assumes the resource is a DrawingBrush over a DrawingGroup of GeometryDrawings;
                // any other shape throws on the cast. Child brushes are replaced on a copy of the
                // shared dictionary resource, so other icons using it are unaffected.
                foreach (System.Windows.Media.Drawing drawing in ((DrawingGroup)((System.Windows.Media.DrawingBrush)brush).Drawing).Children)
                {
                    var solidBrush = (System.Windows.Media.SolidColorBrush) ((System.Windows.Media.GeometryDrawing) drawing).Brush;
                    // A drawing without a brush counts as opaque. An alpha outside the six cases
                    // keeps the clone's own brush.
                    var alpha = solidBrush == null ? (byte) 255 : solidBrush.Color.A;
                    switch (alpha)
                    {
                        case 255:
                            ((System.Windows.Media.GeometryDrawing) drawing).Brush = _brushFF;
                            break;
                        case 179:
                            ((System.Windows.Media.GeometryDrawing) drawing).Brush = _brushB3;
                            break;
                        case 128:
                            ((System.Windows.Media.GeometryDrawing) drawing).Brush = _brush80;
                            break;
                        case 77:
                            ((System.Windows.Media.GeometryDrawing) drawing).Brush = _brush4D;
                            break;
                        case 64:
                            ((System.Windows.Media.GeometryDrawing) drawing).Brush = _brush40;
                            break;
                        case 52:
                            ((System.Windows.Media.GeometryDrawing) drawing).Brush = _brush34;
                            break;
                    }
                }

                return brush as System.Windows.Media.DrawingBrush;
            }
            // Custom icons are looked up as name_Icon, which is recolored like the black set, and
            // then as name_ColoredIcon, which is used as is. If neither key exists, the result is
            // ErrorBrush.
            if (KnownGlyphIcon >= KnownGlyphIcon.SampleManagement)
            {
                if (CustomIconsResourceDictionary.Contains($"{KnownGlyphIcon}_Icon"))
                {
                    var brush = ((System.Windows.Media.DrawingBrush)CustomIconsResourceDictionary[$"{KnownGlyphIcon}_Icon"]).Clone();
                    foreach (System.Windows.Media.Drawing drawing in ((DrawingGroup)(brush.Drawing)).Children)
                    {
                        var solidBrush = (System.Windows.Media.SolidColorBrush)((System.Windows.Media.GeometryDrawing)drawing).Brush;
                        var alpha = solidBrush == null ? (byte)255 : solidBrush.Color.A;
                        switch (alpha)
                        {
                            case 255:
                                ((System.Windows.Media.GeometryDrawing)drawing).Brush = _brushFF;
                                break;
                            case 179:
                                ((System.Windows.Media.GeometryDrawing)drawing).Brush = _brushB3;
                                break;
                            case 128:
                                ((System.Windows.Media.GeometryDrawing)drawing).Brush = _brush80;
                                break;
                            case 77:
                                ((System.Windows.Media.GeometryDrawing)drawing).Brush = _brush4D;
                                break;
                            case 64:
                                ((System.Windows.Media.GeometryDrawing)drawing).Brush = _brush40;
                                break;
                            case 52:
                                ((System.Windows.Media.GeometryDrawing)drawing).Brush = _brush34;
                                break;
                        }
                    }

                    return brush;
                }

                // Returned without cloning or recoloring, so it keeps its designed colors and is
                // the shared dictionary instance.
                if (CustomIconsResourceDictionary.Contains($"{KnownGlyphIcon}_ColoredIcon"))
                {
                    return (DrawingBrush)CustomIconsResourceDictionary[$"{KnownGlyphIcon}_ColoredIcon"];
                }

                return ErrorBrush;
            }

            // The remaining values, between the two dictionary ranges, are drawn as glyphs of the
            // embedded symbol font.
            try
            {
                // A solid brush of ForeColor, alpha included. It is frozen, like the finished
                // DrawingBrush, so neither can change after being handed to rendering.
                Brush brush = ForeColor.HasValue ? new SolidColorBrush(ForeColor.Value) : ErrorBrush;
                brush.Freeze();

                GlyphTypeface glyphTypeface = new GlyphTypeface(new Uri("pack://application:,,,/CALREFEN.UI.WPF;component/Resources/Fonts/seguisym.ttf"));
                // The enum's integer value is used as the character code. A code missing from the
                // font's character map throws KeyNotFoundException, which the catch below turns
                // into ErrorBrush.
                var glyphIndex = new List<ushort> { glyphTypeface.CharacterToGlyphMap[(int)KnownGlyphIcon] };
                // Em size 20 at the origin. The displayed size comes from Stretch.Fill, which
                // scales the drawing to the arranged rectangle.
                var glyphRun = new GlyphRun(glyphTypeface, 0, false, 20, (short)System.Windows.Media.VisualTreeHelper.GetDpi(this).PixelsPerDip, glyphIndex, new Point(), new List<double> { 0.0 }, null, null, null, null, null, null);

                DrawingBrush tmp = new DrawingBrush(new GlyphRunDrawing(brush, glyphRun)) {Stretch = Stretch.Fill};
                tmp.Freeze();
                return tmp;
            }
            catch (KeyNotFoundException)
            {
                return ErrorBrush;
            }
        }

        /// <summary>
        /// Scales level p1 by alpha p0 and truncates the result to a byte. With alpha 255 the level
        /// comes back unchanged, so 179 gives 179.
        /// </summary>
        private byte C(double p0, double p1)
        {
            return (byte)((p0 / 255) * p1);
        }

        protected override System.Windows.Media.Geometry DefiningGeometry
        {
            get { return _geometry; }
        }

        /// <summary>
        /// A null or unset value leaves the current brushes in place. New frozen brushes are
        /// created, so an existing Fill keeps the old ones until GetBrush runs again.
        /// </summary>
        private void AtForeColorChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null || e.NewValue == DependencyProperty.UnsetValue)
                return;

            var color = (System.Windows.Media.Color) e.NewValue;
            // Each level keeps the color's RGB, with its alpha scaled by C, so a fully opaque
            // ForeColor reproduces the six template alphas exactly.
            _brushFF = new System.Windows.Media.SolidColorBrush(Color.FromArgb(C(color.A,255), color.R, color.G, color.B));
            _brushFF.Freeze();
            _brushB3 = new System.Windows.Media.SolidColorBrush(Color.FromArgb(C(color.A, 179), color.R, color.G, color.B));
            _brushB3.Freeze();
            _brush80 = new System.Windows.Media.SolidColorBrush(Color.FromArgb(C(color.A, 128), color.R, color.G, color.B));
            _brush80.Freeze();
            _brush4D = new System.Windows.Media.SolidColorBrush(Color.FromArgb(C(color.A, 77), color.R, color.G, color.B));
            _brush4D.Freeze();
            _brush40 = new System.Windows.Media.SolidColorBrush(Color.FromArgb(C(color.A, 64), color.R, color.G, color.B));
            _brush40.Freeze();
            _brush34 = new System.Windows.Media.SolidColorBrush(Color.FromArgb(C(color.A, 52), color.R, color.G, color.B));
            _brush34.Freeze();
        }

        /// <summary>
        /// Builds the black dictionary key: the field's ResourceKeyAttribute Key if it has one,
        /// otherwise the enum name without its first five characters, followed by __24_xaml.
        /// Example: a member Icon_Save without the attribute gives Save__24_xaml.
        /// </summary>
        private string GetDorteLinIconResourceKey()
        {
            var @enum = this.KnownGlyphIcon;
            string str = @enum.ToString();
            // GetMember needs a single named member. A value with no name of its own gives an
            // empty array, and indexing it with [0] throws.
            var resourceKeyAttributes = typeof(KnownGlyphIcon).GetMember(str)[0].GetCustomAttributes(typeof(ResourceKeyAttribute), false);
            str = resourceKeyAttributes.Length < 1 ? str.Substring(5) : ((ResourceKeyAttribute) resourceKeyAttributes[0]).Key;
            return str + "__24_xaml";
        }
    }
}
