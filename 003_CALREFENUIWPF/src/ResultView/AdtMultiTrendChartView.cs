/*
 * Declares a chart view with twenty numbered result slots, 00 to 19, and gives each slot a color
 * and a line thickness held as WPF dependency properties. Every one of the forty properties is
 * registered against this type with the same OnSceneStylingPropertyChanged callback, so a change
 * to any slot goes through one shared handler. The constructor first runs the base constructor
 * with the "MultiTrendChart" string. It then binds every property to a ThemeLookupExtension keyed
 * by that property's own name. The static registrations complete during type initialization,
 * before any instance constructor can reference them.
 */
using CALREFEN.UI.WPF.Theming;
using System.Windows;
using System.Windows.Media;

namespace CALREFEN.UI.WPF.ResultView
{
    /// <summary>
    /// Holds no fields or methods of its own besides the slot properties. All change handling comes
    /// from AdtTrendChartViewBase through the shared callback, and the slots differ only in their
    /// two-digit suffix.
    /// </summary>
    public class AdtMultiTrendChartView : AdtTrendChartViewBase
    {
        /// <summary>
        /// The base constructor completes before any binding below is set. Anything the base
        /// initializes is therefore already in place when a bound value first arrives and the
        /// change callback runs.
        /// </summary>
        public AdtMultiTrendChartView() : base("MultiTrendChart")
        {
            // Each theme key repeats the registered property name, so Result00ColorProperty reads
            // key "Result00Color". All forty calls follow this one-to-one pattern, and a slot
            // added later needs a key, a registration and a wrapper that carry the same name.
            SetBinding(Result00ColorProperty, new ThemeLookupExtension("Result00Color"));
            // A slot's color and thickness are separate properties with separate bindings. A new
            // value for one raises the shared callback, and e.Property identifies which of the two
            // changed, while the other keeps its current value.
            SetBinding(Result00LineThicknessProperty, new ThemeLookupExtension("Result00LineThickness"));
            SetBinding(Result01ColorProperty, new ThemeLookupExtension("Result01Color"));
            SetBinding(Result01LineThicknessProperty, new ThemeLookupExtension("Result01LineThickness"));
            SetBinding(Result02ColorProperty, new ThemeLookupExtension("Result02Color"));
            SetBinding(Result02LineThicknessProperty, new ThemeLookupExtension("Result02LineThickness"));
            SetBinding(Result03ColorProperty, new ThemeLookupExtension("Result03Color"));
            SetBinding(Result03LineThicknessProperty, new ThemeLookupExtension("Result03LineThickness"));
            // The bindings are set in slot order. Any binding that yields a value different from
            // the current one can raise the shared callback while the constructor is still
            // running.
            SetBinding(Result04ColorProperty, new ThemeLookupExtension("Result04Color"));
            SetBinding(Result04LineThicknessProperty, new ThemeLookupExtension("Result04LineThickness"));
            SetBinding(Result05ColorProperty, new ThemeLookupExtension("Result05Color"));
            SetBinding(Result05LineThicknessProperty, new ThemeLookupExtension("Result05LineThickness"));
            SetBinding(Result06ColorProperty, new ThemeLookupExtension("Result06Color"));
            SetBinding(Result06LineThicknessProperty, new ThemeLookupExtension("Result06LineThickness"));
            SetBinding(Result07ColorProperty, new ThemeLookupExtension("Result07Color"));
            SetBinding(Result07LineThicknessProperty, new ThemeLookupExtension("Result07LineThickness"));
            SetBinding(Result08ColorProperty, new ThemeLookupExtension("Result08Color"));
            SetBinding(Result08LineThicknessProperty, new ThemeLookupExtension("Result08LineThickness"));
            SetBinding(Result09ColorProperty, new ThemeLookupExtension("Result09Color"));
            SetBinding(Result09LineThicknessProperty, new ThemeLookupExtension("Result09LineThickness"));
            // Suffixes are zero-based and always two digits wide, so slot n uses names like
            // Result{n:00}Color. For example, the eleventh slot is Result10 and the twentieth is
            // Result19.
            SetBinding(Result10ColorProperty, new ThemeLookupExtension("Result10Color"));
            SetBinding(Result10LineThicknessProperty, new ThemeLookupExtension("Result10LineThickness"));
            SetBinding(Result11ColorProperty, new ThemeLookupExtension("Result11Color"));
            SetBinding(Result11LineThicknessProperty, new ThemeLookupExtension("Result11LineThickness"));
            SetBinding(Result12ColorProperty, new ThemeLookupExtension("Result12Color"));
            SetBinding(Result12LineThicknessProperty, new ThemeLookupExtension("Result12LineThickness"));
            SetBinding(Result13ColorProperty, new ThemeLookupExtension("Result13Color"));
            SetBinding(Result13LineThicknessProperty, new ThemeLookupExtension("Result13LineThickness"));
            SetBinding(Result14ColorProperty, new ThemeLookupExtension("Result14Color"));
            SetBinding(Result14LineThicknessProperty, new ThemeLookupExtension("Result14LineThickness"));
            SetBinding(Result15ColorProperty, new ThemeLookupExtension("Result15Color"));
            SetBinding(Result15LineThicknessProperty, new ThemeLookupExtension("Result15LineThickness"));
            SetBinding(Result16ColorProperty, new ThemeLookupExtension("Result16Color"));
            SetBinding(Result16LineThicknessProperty, new ThemeLookupExtension("Result16LineThickness"));
            SetBinding(Result17ColorProperty, new ThemeLookupExtension("Result17Color"));
            SetBinding(Result17LineThicknessProperty, new ThemeLookupExtension("Result17LineThickness"));
            SetBinding(Result18ColorProperty, new ThemeLookupExtension("Result18Color"));
            SetBinding(Result18LineThicknessProperty, new ThemeLookupExtension("Result18LineThickness"));
            // Slot 19 is the last slot declared here. The view has exactly twenty color/thickness
            // pairs, and a theme key for a higher number would have no property to bind to.
            SetBinding(Result19ColorProperty, new ThemeLookupExtension("Result19Color"));
            SetBinding(Result19LineThicknessProperty, new ThemeLookupExtension("Result19LineThickness"));
        }

        /// <summary>
        /// Color is a value type, so this getter never returns null. The unboxing cast in it holds
        /// because the property system stores only values of the registered type Color for this
        /// property.
        /// </summary>
        public Color Result00Color
        {
            get { return (Color)GetValue(Result00ColorProperty); }
            // SetValue goes through the dependency property system. It throws an ArgumentException
            // for a value of the wrong type, and it runs OnSceneStylingPropertyChanged only when
            // the effective value actually differs from the previous one.
            set { SetValue(Result00ColorProperty, value); }
        }

        /// <summary>
        /// Register ties the name "Result00Color" to this owner type. Registering the same name
        /// twice for one owner throws during type initialization, so a copied block must have its
        /// name changed as well as its field.
        /// </summary>
        public static readonly DependencyProperty Result00ColorProperty =
            DependencyProperty.Register("Result00Color", typeof(Color), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));

        /// <summary>
        /// The registration below has no validation or coerce callback. Zero, negative and NaN
        /// thickness values are stored as given and passed unchanged to the change callback.
        /// </summary>
        public double Result00LineThickness
        {
            get { return (double)GetValue(Result00LineThicknessProperty); }
            set { SetValue(Result00LineThicknessProperty, value); }
        }

        /// <summary>
        /// The default must be written as 1d. WPF checks that the default's runtime type matches
        /// typeof(double), and a plain int literal 1 would make Register throw when the type is
        /// first initialized.
        /// </summary>
        public static readonly DependencyProperty Result00LineThicknessProperty =
            DependencyProperty.Register("Result00LineThickness", typeof(double), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(1d, OnSceneStylingPropertyChanged));

        public Color Result01Color
        {
            get { return (Color)GetValue(Result01ColorProperty); }
            set { SetValue(Result01ColorProperty, value); }
        }

        /// <summary>
        /// The metadata sets no FrameworkPropertyMetadataOptions flags such as AffectsRender or
        /// AffectsMeasure. WPF itself therefore neither invalidates layout nor forces a redraw when
        /// this value changes, and any visual update depends on the callback.
        /// </summary>
        public static readonly DependencyProperty Result01ColorProperty =
            DependencyProperty.Register("Result01Color", typeof(Color), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));

        public double Result01LineThickness
        {
            get { return (double)GetValue(Result01LineThicknessProperty); }
            set { SetValue(Result01LineThicknessProperty, value); }
        }

        /// <summary>
        /// OnSceneStylingPropertyChanged is referenced from a static field initializer, so it must
        /// be a static method. It receives the changed view instance as its DependencyObject
        /// argument.
        /// </summary>
        public static readonly DependencyProperty Result01LineThicknessProperty =
            DependencyProperty.Register("Result01LineThickness", typeof(double), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(1d, OnSceneStylingPropertyChanged));

        public Color Result02Color
        {
            get { return (Color)GetValue(Result02ColorProperty); }
            set { SetValue(Result02ColorProperty, value); }
        }

        /// <summary>
        /// The Inherits option is not set either. A value set on a parent element does not flow
        /// down to this property, so each view instance gets its values from its own binding or
        /// setter.
        /// </summary>
        public static readonly DependencyProperty Result02ColorProperty =
            DependencyProperty.Register("Result02Color", typeof(Color), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));

        public double Result02LineThickness
        {
            get { return (double)GetValue(Result02LineThicknessProperty); }
            set { SetValue(Result02LineThicknessProperty, value); }
        }

        /// <summary>
        /// The default value sits at the lowest precedence. It is what the getter returns until a
        /// binding or a local value supplies something else, so an unthemed slot reports thickness
        /// 1.
        /// </summary>
        public static readonly DependencyProperty Result02LineThicknessProperty =
            DependencyProperty.Register("Result02LineThickness", typeof(double), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(1d, OnSceneStylingPropertyChanged));

        public Color Result03Color
        {
            get { return (Color)GetValue(Result03ColorProperty); }
            set { SetValue(Result03ColorProperty, value); }
        }

        /// <summary>
        /// Every color slot shares the DeepPink default. If no theme value arrives, slots 00
        /// through 19 would all report the same color and could only be told apart by other means.
        /// </summary>
        public static readonly DependencyProperty Result03ColorProperty =
            DependencyProperty.Register("Result03Color", typeof(Color), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));

        public double Result03LineThickness
        {
            get { return (double)GetValue(Result03LineThicknessProperty); }
            set { SetValue(Result03LineThicknessProperty, value); }
        }

        /// <summary>
        /// The thickness of slot 03 is independent of the thickness of slot 02. Each of the twenty
        /// thickness properties holds its own value, even though all of them start at 1.
        /// </summary>
        public static readonly DependencyProperty Result03LineThicknessProperty =
            DependencyProperty.Register("Result03LineThickness", typeof(double), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(1d, OnSceneStylingPropertyChanged));

        public Color Result04Color
        {
            get { return (Color)GetValue(Result04ColorProperty); }
            set { SetValue(Result04ColorProperty, value); }
        }

        public static readonly DependencyProperty Result04ColorProperty =
            DependencyProperty.Register("Result04Color", typeof(Color), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));

        public double Result04LineThickness
        {
            get { return (double)GetValue(Result04LineThicknessProperty); }
            set { SetValue(Result04LineThicknessProperty, value); }
        }

        /// <summary>
        /// The CLR wrapper around this field only forwards to GetValue and SetValue. XAML and
        /// bindings access the dependency property directly, so extra logic placed in the wrapper
        /// would be skipped on those paths.
        /// </summary>
        public static readonly DependencyProperty Result04LineThicknessProperty =
            DependencyProperty.Register("Result04LineThickness", typeof(double), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(1d, OnSceneStylingPropertyChanged));

        public Color Result05Color
        {
            get { return (Color)GetValue(Result05ColorProperty); }
            set { SetValue(Result05ColorProperty, value); }
        }

        public static readonly DependencyProperty Result05ColorProperty =
            DependencyProperty.Register("Result05Color", typeof(Color), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));

        public double Result05LineThickness
        {
            get { return (double)GetValue(Result05LineThicknessProperty); }
            set { SetValue(Result05LineThicknessProperty, value); }
        }

        /// <summary>
        /// Since Color is a struct, a value read from the getter is a copy. Changing its channels
        /// on that copy does not alter the stored value until the copy is passed back through the
        /// setter.
        /// </summary>
        public static readonly DependencyProperty Result05LineThicknessProperty =
            DependencyProperty.Register("Result05LineThickness", typeof(double), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(1d, OnSceneStylingPropertyChanged));

        public Color Result06Color
        {
            get { return (Color)GetValue(Result06ColorProperty); }
            set { SetValue(Result06ColorProperty, value); }
        }

        public static readonly DependencyProperty Result06ColorProperty =
            DependencyProperty.Register("Result06Color", typeof(Color), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));

        public double Result06LineThickness
        {
            get { return (double)GetValue(Result06LineThicknessProperty); }
            set { SetValue(Result06LineThicknessProperty, value); }
        }

        /// <summary>
        /// The name string, the field name minus "Property", and the wrapper name must all match. A
        /// mismatch here would make XAML, which locates the field by that naming convention, fail
        /// to find this property for slot 06.
        /// </summary>
        public static readonly DependencyProperty Result06LineThicknessProperty =
            DependencyProperty.Register("Result06LineThickness", typeof(double), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(1d, OnSceneStylingPropertyChanged));

        public Color Result07Color
        {
            get { return (Color)GetValue(Result07ColorProperty); }
            set { SetValue(Result07ColorProperty, value); }
        }

        public static readonly DependencyProperty Result07ColorProperty =
            DependencyProperty.Register("Result07Color", typeof(Color), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));

        public double Result07LineThickness
        {
            get { return (double)GetValue(Result07LineThicknessProperty); }
            set { SetValue(Result07LineThicknessProperty, value); }
        }

        /// <summary>
        /// This registration is identical to the other thickness registrations except for its name.
        /// Changing the default or callback for only this slot would make slot 07 behave
        /// differently from its neighbours.
        /// </summary>
        public static readonly DependencyProperty Result07LineThicknessProperty =
            DependencyProperty.Register("Result07LineThickness", typeof(double), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(1d, OnSceneStylingPropertyChanged));

        public Color Result08Color
        {
            get { return (Color)GetValue(Result08ColorProperty); }
            set { SetValue(Result08ColorProperty, value); }
        }

        public static readonly DependencyProperty Result08ColorProperty =
            DependencyProperty.Register("Result08Color", typeof(Color), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));

        public double Result08LineThickness
        {
            get { return (double)GetValue(Result08LineThicknessProperty); }
            set { SetValue(Result08LineThicknessProperty, value); }
        }

        /// <summary>
        /// The callback arguments give both the old and the new value of this thickness. The shared
        /// handler can compare them, for instance going from 1 to 2.5, without reading the property
        /// again.
        /// </summary>
        public static readonly DependencyProperty Result08LineThicknessProperty =
            DependencyProperty.Register("Result08LineThickness", typeof(double), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(1d, OnSceneStylingPropertyChanged));

        public Color Result09Color
        {
            get { return (Color)GetValue(Result09ColorProperty); }
            set { SetValue(Result09ColorProperty, value); }
        }

        public static readonly DependencyProperty Result09ColorProperty =
            DependencyProperty.Register("Result09Color", typeof(Color), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));

        public double Result09LineThickness
        {
            get { return (double)GetValue(Result09LineThicknessProperty); }
            set { SetValue(Result09LineThicknessProperty, value); }
        }

        /// <summary>
        /// Static readonly fields are initialized in the order they appear. Each field initializer
        /// here depends only on Register, so reordering the slot blocks does not change behaviour.
        /// </summary>
        public static readonly DependencyProperty Result09LineThicknessProperty =
            DependencyProperty.Register("Result09LineThickness", typeof(double), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(1d, OnSceneStylingPropertyChanged));

        public Color Result10Color
        {
            get { return (Color)GetValue(Result10ColorProperty); }
            set { SetValue(Result10ColorProperty, value); }
        }

        public static readonly DependencyProperty Result10ColorProperty =
            DependencyProperty.Register("Result10Color", typeof(Color), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));

        public double Result10LineThickness
        {
            get { return (double)GetValue(Result10LineThicknessProperty); }
            set { SetValue(Result10LineThicknessProperty, value); }
        }

        /// <summary>
        /// The slot suffix 10 follows 09 without a gap. There are twenty color fields and twenty
        /// thickness fields, one of each for every suffix from 00 to 19.
        /// </summary>
        public static readonly DependencyProperty Result10LineThicknessProperty =
            DependencyProperty.Register("Result10LineThickness", typeof(double), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(1d, OnSceneStylingPropertyChanged));

        public Color Result11Color
        {
            get { return (Color)GetValue(Result11ColorProperty); }
            set { SetValue(Result11ColorProperty, value); }
        }

        public static readonly DependencyProperty Result11ColorProperty =
            DependencyProperty.Register("Result11Color", typeof(Color), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));

        public double Result11LineThickness
        {
            get { return (double)GetValue(Result11LineThicknessProperty); }
            set { SetValue(Result11LineThicknessProperty, value); }
        }

        /// <summary>
        /// The same change callback serves color and thickness for every slot. A handler that
        /// reacts to only one kind of property has to tell them apart through the property in its
        /// event arguments.
        /// </summary>
        public static readonly DependencyProperty Result11LineThicknessProperty =
            DependencyProperty.Register("Result11LineThickness", typeof(double), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(1d, OnSceneStylingPropertyChanged));

        public Color Result12Color
        {
            get { return (Color)GetValue(Result12ColorProperty); }
            set { SetValue(Result12ColorProperty, value); }
        }

        public static readonly DependencyProperty Result12ColorProperty =
            DependencyProperty.Register("Result12Color", typeof(Color), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));

        public double Result12LineThickness
        {
            get { return (double)GetValue(Result12LineThicknessProperty); }
            set { SetValue(Result12LineThicknessProperty, value); }
        }

        /// <summary>
        /// Setting this thickness to the value it already holds, such as assigning 1 when it is 1,
        /// raises no callback, because the property system compares old and new effective values
        /// first.
        /// </summary>
        public static readonly DependencyProperty Result12LineThicknessProperty =
            DependencyProperty.Register("Result12LineThickness", typeof(double), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(1d, OnSceneStylingPropertyChanged));

        public Color Result13Color
        {
            get { return (Color)GetValue(Result13ColorProperty); }
            set { SetValue(Result13ColorProperty, value); }
        }

        public static readonly DependencyProperty Result13ColorProperty =
            DependencyProperty.Register("Result13Color", typeof(Color), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));

        public double Result13LineThickness
        {
            get { return (double)GetValue(Result13LineThicknessProperty); }
            set { SetValue(Result13LineThicknessProperty, value); }
        }

        /// <summary>
        /// The slot 13 thickness binding is created in the constructor for every instance. Each
        /// view therefore resolves its own theme value instead of sharing state with other views of
        /// this type.
        /// </summary>
        public static readonly DependencyProperty Result13LineThicknessProperty =
            DependencyProperty.Register("Result13LineThickness", typeof(double), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(1d, OnSceneStylingPropertyChanged));

        public Color Result14Color
        {
            get { return (Color)GetValue(Result14ColorProperty); }
            set { SetValue(Result14ColorProperty, value); }
        }

        public static readonly DependencyProperty Result14ColorProperty =
            DependencyProperty.Register("Result14Color", typeof(Color), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));

        public double Result14LineThickness
        {
            get { return (double)GetValue(Result14LineThicknessProperty); }
            set { SetValue(Result14LineThicknessProperty, value); }
        }

        /// <summary>
        /// Like every thickness here, this property accepts any double, including very large
        /// values. Bounds, if any, have to be enforced by whatever code consumes the value.
        /// </summary>
        public static readonly DependencyProperty Result14LineThicknessProperty =
            DependencyProperty.Register("Result14LineThickness", typeof(double), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(1d, OnSceneStylingPropertyChanged));

        public Color Result15Color
        {
            get { return (Color)GetValue(Result15ColorProperty); }
            set { SetValue(Result15ColorProperty, value); }
        }

        public static readonly DependencyProperty Result15ColorProperty =
            DependencyProperty.Register("Result15Color", typeof(Color), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));

        public double Result15LineThickness
        {
            get { return (double)GetValue(Result15LineThicknessProperty); }
            set { SetValue(Result15LineThicknessProperty, value); }
        }

        /// <summary>
        /// The two-digit suffix keeps the names aligned in sorted order. Result15 sorts after
        /// Result14 and before Result16, matching the slot order used in the constructor.
        /// </summary>
        public static readonly DependencyProperty Result15LineThicknessProperty =
            DependencyProperty.Register("Result15LineThickness", typeof(double), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(1d, OnSceneStylingPropertyChanged));

        public Color Result16Color
        {
            get { return (Color)GetValue(Result16ColorProperty); }
            set { SetValue(Result16ColorProperty, value); }
        }

        public static readonly DependencyProperty Result16ColorProperty =
            DependencyProperty.Register("Result16Color", typeof(Color), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));

        public double Result16LineThickness
        {
            get { return (double)GetValue(Result16LineThicknessProperty); }
            set { SetValue(Result16LineThicknessProperty, value); }
        }

        /// <summary>
        /// The shared callback means that adding or removing a slot needs no change to the
        /// handler's wiring here. Only the field, the wrapper and the constructor binding have to
        /// be kept in step.
        /// </summary>
        public static readonly DependencyProperty Result16LineThicknessProperty =
            DependencyProperty.Register("Result16LineThickness", typeof(double), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(1d, OnSceneStylingPropertyChanged));

        public Color Result17Color
        {
            get { return (Color)GetValue(Result17ColorProperty); }
            set { SetValue(Result17ColorProperty, value); }
        }

        public static readonly DependencyProperty Result17ColorProperty =
            DependencyProperty.Register("Result17Color", typeof(Color), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));

        public double Result17LineThickness
        {
            get { return (double)GetValue(Result17LineThicknessProperty); }
            set { SetValue(Result17LineThicknessProperty, value); }
        }

        /// <summary>
        /// The default value 1d is boxed once when the metadata is created. Every instance that has
        /// no other value for this property reads that same default.
        /// </summary>
        public static readonly DependencyProperty Result17LineThicknessProperty =
            DependencyProperty.Register("Result17LineThickness", typeof(double), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(1d, OnSceneStylingPropertyChanged));

        public Color Result18Color
        {
            get { return (Color)GetValue(Result18ColorProperty); }
            set { SetValue(Result18ColorProperty, value); }
        }

        public static readonly DependencyProperty Result18ColorProperty =
            DependencyProperty.Register("Result18Color", typeof(Color), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));

        public double Result18LineThickness
        {
            get { return (double)GetValue(Result18LineThicknessProperty); }
            set { SetValue(Result18LineThicknessProperty, value); }
        }

        /// <summary>
        /// Slot 18 follows the same pattern as every other slot: a bound thickness that defaults to
        /// 1 and reports each change through OnSceneStylingPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty Result18LineThicknessProperty =
            DependencyProperty.Register("Result18LineThickness", typeof(double), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(1d, OnSceneStylingPropertyChanged));

        public Color Result19Color
        {
            get { return (Color)GetValue(Result19ColorProperty); }
            set { SetValue(Result19ColorProperty, value); }
        }

        /// <summary>
        /// This is the last color registration. Together with Result19LineThicknessProperty below,
        /// it completes the forty properties that the constructor binds, one binding each.
        /// </summary>
        public static readonly DependencyProperty Result19ColorProperty =
            DependencyProperty.Register("Result19Color", typeof(Color), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(Colors.DeepPink, OnSceneStylingPropertyChanged));

        /// <summary>
        /// Reading this property before the theme binding resolves returns the metadata default of
        /// 1, so the consuming code sees a usable thickness even on the first read.
        /// </summary>
        public double Result19LineThickness
        {
            get { return (double)GetValue(Result19LineThicknessProperty); }
            set { SetValue(Result19LineThicknessProperty, value); }
        }

        /// <summary>
        /// This is the final static registration. Once it has run during type initialization, every
        /// field the constructor binds is non-null, which is what makes the constructor's forty
        /// SetBinding calls valid.
        /// </summary>
        public static readonly DependencyProperty Result19LineThicknessProperty =
            DependencyProperty.Register("Result19LineThickness", typeof(double), typeof(AdtMultiTrendChartView), new FrameworkPropertyMetadata(1d, OnSceneStylingPropertyChanged));
    }
}
