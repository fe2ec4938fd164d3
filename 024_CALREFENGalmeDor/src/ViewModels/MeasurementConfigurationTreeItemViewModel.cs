/*
 * Builds a view-model tree that mirrors a measurement configuration, with each item wrapping an
 * ObservableComposable. An item's Children come from a transformer over the component's child
 * components, and it wraps only spectrum sources, measurement channels and measurement units. Each
 * new child item gets the same tree and this item as its parent. An item is enabled only when both
 * the component's own IsEnabled and its device's IsEnabled are true, and both reach it through
 * property bindings. A change in that combined value drives IsOnline, IsDisplayed and Color, and
 * the tree is notified. Top-level items pick a default color that no other top-level item is
 * showing.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.GalmeDor.Base;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF;

namespace CALREFEN.GalmeDor.ViewModels
{
    public class MeasurementConfigurationTreeItemQuickPropertiesViewModel : ViewModelBase
    {
    }

    public class MeasurementConfigurationTreeItemViewModel : ViewModelBase
    {
        #region members

        /// <summary>
        /// Produces Children from composable.ChildComponents, creating a child item only for
        /// components that pass the type filter given in the constructor.
        /// </summary>
        private readonly ObservableComposableTransformer<MeasurementConfigurationTreeItemViewModel> _childrenTransformer;

        /// <summary>
        /// Push the component's IsEnabled into IsSelfEnabled and the device's IsEnabled into
        /// IsDeviceEnabled.
        /// </summary>
        private readonly PropertyBinding _isSelfEnabledBinding;
        private readonly PropertyBinding _isDeviceEnabledBinding;

        /// <summary>
        /// The profiled device above the component if there is one, otherwise the nearest device,
        /// as an ObservableComposable; when null, no device binding is made and IsDeviceEnabled
        /// keeps its initial true.
        /// </summary>
        private readonly ObservableComposable _device;

        /// <summary>
        /// All flags start true, so an item whose bindings never push false stays enabled, online
        /// and displayed.
        /// </summary>
        private bool _isOnline = true;
        private bool _isDisplayed = true;
        private bool _isEnabled = true;
        private bool _isSelfEnabled = true;
        private bool _isDeviceEnabled = true;
        /// <summary>
        /// Stays default(Color) for child items, because InitColor returns before assigning when
        /// Parent is set.
        /// </summary>
        private Color _color;

        #endregion

        #region properties

        public MeasurementConfigurationTreeViewModel Tree { get; private set; }

        /// <summary>
        /// This property specifies the parent item. If the item is a spectrum source,
        /// measurement channel or any other measurement component, the parent property
        /// is set to null as the source or channel appear on top level.
        /// </summary>
        public MeasurementConfigurationTreeItemViewModel Parent { get; private set; }

        public ObservableCollection<MeasurementConfigurationTreeItemViewModel> Children
        {
            get
            {
                return _childrenTransformer.Collection;
            }
        }

        public ObservableComposable Composable { get; private set; }

        public bool IsOnline
        {
            get
            {
                return _isOnline;
            }
            set
            {
                if (value == _isOnline)
                {
                    return;
                }
                _isOnline = value;
                OnPropertyChanged("IsOnline");
                // Lets the tree raise its own ItemIsOnlineChanged, which tree-level listeners
                // subscribe to instead of to every item.
                Tree.OnIsOnlineChanged(this);
            }
        }

        public bool IsDisplayed
        {
            get
            {
                return _isDisplayed;
            }
            set
            {
                if (value == _isDisplayed)
                {
                    return;
                }
                _isDisplayed = value;
                OnPropertyChanged("IsDisplayed");
                Tree.OnIsDisplayedChanged(this);
            }
        }

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            // Only UpdateIsEnabled sets this; the equality guard stops repeated recomputations
            // from cascading.
            private set
            {
                if (value == _isEnabled)
                {
                    return;
                }
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
                // Disabling takes the item offline and hides it, and re-enabling turns both back
                // on, overwriting whatever the user had set meanwhile.
                IsOnline = _isEnabled;
                IsDisplayed = _isEnabled;
                // The Color getter depends on IsEnabled, so bindings to Color must refresh too.
                OnPropertyChanged("Color");
            }
        }

        private void UpdateIsEnabled()
        {
            IsEnabled = IsSelfEnabled && IsDeviceEnabled;
        }

        public bool IsSelfEnabled
        {
            get
            {
                return _isSelfEnabled;
            }
            // There is no equality check and no change notification for IsSelfEnabled itself; the
            // combined value is recomputed on every push and IsEnabled filters out no-ops.
            private set
            {
                _isSelfEnabled = value;
                UpdateIsEnabled();
            }
        }

        public bool IsDeviceEnabled
        {
            get
            {
                return _isDeviceEnabled;
            }
            private set
            {
                _isDeviceEnabled = value;
                UpdateIsEnabled();
            }
        }

        public Color Color
        {
            get
            {
                // The stored color is kept while disabled, so the item gets its own color back
                // when re-enabled.
                if (!IsEnabled)
                {
                    return Colors.DarkGray;
                }
                return _color;
            }
            set
            {
                // A color set while the item is disabled is stored, but the UI keeps seeing
                // DarkGray until the item is enabled.
                if (value == _color)
                {
                    return;
                }
                _color = value;
                OnPropertyChanged("Color");
            }
        }

        public bool IsOnlineDisplayedColorEnabled
        {
            get
            {
                // True only for top-level items.
                return Parent == null;
            }
        }

        public MeasurementConfigurationTreeItemQuickPropertiesViewModel QuickProperties { get; private set; }

        #endregion

        #region constructor

        public MeasurementConfigurationTreeItemViewModel(ObservableComposable composable, MeasurementConfigurationTreeViewModel tree, MeasurementConfigurationTreeItemViewModel parent)
        {
            Composable = composable;
            Tree = tree;
            Parent = parent;
            // Children are created during construction, before this item's own color and bindings
            // are set up.
            _childrenTransformer = new ObservableComposableTransformer<MeasurementConfigurationTreeItemViewModel>(composable.ChildComponents,
                c => new MeasurementConfigurationTreeItemViewModel(c, tree, this),
                c => c.Composable is ISpectrumSource || c.Composable is IMeasurementChannel || c.Composable is IMeasurementUnit);
            
            // When the tree builds its first items, Tree.Items is still null because the tree's
            // transformer field is not yet assigned, so this returns early and the tree calls
            // InitColor again afterwards; items added later get a color here.
            InitColor();
            
            QuickProperties = new MeasurementConfigurationTreeItemQuickPropertiesViewModel();

            _isSelfEnabledBinding = new PropertyBinding(composable, "IsEnabled", this, "IsSelfEnabled");
            // Walks up from the component to the nearest device, then further up for a
            // ProfiledDevice, which is preferred when found.
            var parentDevice = composable.Composable.SearchParents<IDevice>();
            var parentProfiledDevice = parentDevice?.SearchParents<ProfiledDevice>();
            _device = ObservableComposable.GetOrCreate(parentProfiledDevice ?? parentDevice);
            if (_device != null)
            {
                _isDeviceEnabledBinding = new PropertyBinding(_device, "IsEnabled", this, "IsDeviceEnabled");
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Gives a top-level item the first default color not currently shown by any item in
        /// Tree.Items.
        /// </summary>
        internal void InitColor()
        {
            // Child items, and top-level items created before the tree's Items exists, keep their
            // current color.
            if (Parent != null || Tree.Items == null)
            {
                return;
            }

            // The item is a top level item so try to set
            // a color from the list that is not already used.

            var unusedDefaultColors = DefaultColors.Except(Tree.Items.Select(i => i.Color));
            // Used colors are read through the Color getter, so a disabled item counts as DarkGray
            // and its stored color can be handed out again. Example: with the first two entries in
            // use, the third entry is chosen. When all 13 are taken, the choice falls back to the
            // first entry, which then repeats.
            _color = unusedDefaultColors.Any() ? unusedDefaultColors
                .First() : DefaultColors[0];
        }

        /// <summary>
        /// The order of this array sets the order in which top-level items receive colors.
        /// </summary>
        private static readonly Color[] DefaultColors = new[]
        {
            Colors.Black,
            (Color)ColorConverter.ConvertFromString("#d7212d"),
            (Color)ColorConverter.ConvertFromString("#005cab"),
            (Color)ColorConverter.ConvertFromString("#911948"),
            (Color)ColorConverter.ConvertFromString("#8cc63f"),
            (Color)ColorConverter.ConvertFromString("#fcc110"),
            (Color)ColorConverter.ConvertFromString("#d08b2c"),
            (Color)ColorConverter.ConvertFromString("#a9161f"),
            (Color)ColorConverter.ConvertFromString("#445985"),
            (Color)ColorConverter.ConvertFromString("#783c4c"),
            (Color)ColorConverter.ConvertFromString("#637d44"),
            (Color)ColorConverter.ConvertFromString("#ac8c46"),
            (Color)ColorConverter.ConvertFromString("#c06516")
        };

        #endregion
    }
}
