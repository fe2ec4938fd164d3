using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using CALREFEN.UI.WPF.Extensions;

namespace CALREFEN.UI.WPF.Controls
{
    /// <summary>
    /// Defines a custom <see cref="Button"/> that shows the detailed results of model checks.
    /// </summary>
    /// <remarks>
    /// <see cref="ModelCheckResultDetailsButton">Model check result details buttons</see> must are used only in conjunction with
    /// <see cref="ModelCheckResultViewModel">Model check result view models</see> as their data context. Any usage flouting this
    /// requirement results in undefined behavior.
    /// </remarks>
    public class ModelCheckResultDetailsButton : ToggleButton
    {
        private Popup? _popup;

        /// <summary>
        /// Initializes a new instance of <see cref="ModelCheckResultDetailsButton"/>.
        /// </summary>
        public ModelCheckResultDetailsButton()
        {
            // Without this key the control would take the ToggleButton default style instead of
            // its own template.
            DefaultStyleKey = typeof(ModelCheckResultDetailsButton);
            // These four hooks all funnel into Update, which bails out until the button is both
            // loaded and visible, so each one is a chance to catch the state once those hold.
            DataContextChanged += OnDataContextChanged;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            IsVisibleChanged += OnIsVisibleChanged;
        }

        /// <summary>
        /// Identifies the <see cref="PopupDock"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PopupDockProperty = DependencyProperty.Register(
            nameof(PopupDock), typeof(Dock), typeof(ModelCheckResultDetailsButton), new PropertyMetadata(Dock.Right));

        /// <summary>
        /// Specifies the direction from which the popup view associated with this button will be opened.
        /// </summary>
        public Dock PopupDock
        {
            get => (Dock)GetValue(PopupDockProperty);
            set => SetValue(PopupDockProperty, value);
        }

        /// <summary>
        /// Identifies the <see cref="HasShadow"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HasShadowProperty = DependencyProperty.Register(
            nameof(HasShadow), typeof(bool), typeof(ModelCheckResultDetailsButton),
            new PropertyMetadata(true));

        /// <summary>
        /// Gets or sets a value indicating whether to apply a shadow effect on the popup view associated with this button.
        /// </summary>
        public bool HasShadow
        {
            get => (bool)GetValue(HasShadowProperty);
            set => SetValue(HasShadowProperty, value);
        }

        /// <summary>
        /// Identifies the <see cref="OpenTransitionStartOffset"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OpenTransitionStartOffsetProperty = DependencyProperty.Register(
            nameof(OpenTransitionStartOffset), typeof(Point), typeof(ModelCheckResultDetailsButton), new PropertyMetadata(new Point(20, 0)));

        /// <summary>
        /// Specifies the relative starting position of the arriving animation of the popup view associated with this button.
        /// </summary>
        public Point OpenTransitionStartOffset
        {
            get => (Point)GetValue(OpenTransitionStartOffsetProperty);
            set => SetValue(OpenTransitionStartOffsetProperty, value);
        }

        /// <summary>
        /// Identifies the <see cref="HasArrow"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HasArrowProperty = DependencyProperty.Register(
            nameof(HasArrow), typeof(bool), typeof(ModelCheckResultDetailsButton), new PropertyMetadata(true));

        /// <summary>
        /// Gets or sets a value indicating whether the popup view associated with this button should be decorated with an
        /// arrow pointing to it.
        /// </summary>
        public bool HasArrow
        {
            get => (bool)GetValue(HasArrowProperty);
            set => SetValue(HasArrowProperty, value);
        }

        /// <summary>
        /// Identifies the <see cref="ArrowDock"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ArrowDockProperty = DependencyProperty.Register(
            nameof(ArrowDock), typeof(Dock), typeof(ModelCheckResultDetailsButton),
            new PropertyMetadata(Dock.Left));

        /// <summary>
        /// Specifies the direction towards which the arrow (if any) will point.
        /// </summary>
        public Dock ArrowDock
        {
            get => (Dock)GetValue(ArrowDockProperty);
            set => SetValue(ArrowDockProperty, value);
        }

        /// <summary>
        /// Identifies the <see cref="ArrowHorizontalAlignment"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ArrowHorizontalAlignmentProperty = DependencyProperty.Register(
            nameof(ArrowHorizontalAlignment), typeof(HorizontalAlignment), typeof(ModelCheckResultDetailsButton), new PropertyMetadata(HorizontalAlignment.Center));

        /// <summary>
        /// Specifies the horizontal position of the arrow (if any) regardless of the value of <see cref="ArrowDock"/>.
        /// </summary>
        public HorizontalAlignment ArrowHorizontalAlignment
        {
            get => (HorizontalAlignment)GetValue(ArrowHorizontalAlignmentProperty);
            set => SetValue(ArrowHorizontalAlignmentProperty, value);
        }

        /// <summary>
        /// Identifies the <see cref="ArrowVerticalAlignment"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ArrowVerticalAlignmentProperty = DependencyProperty.Register(
            nameof(ArrowVerticalAlignment), typeof(VerticalAlignment), typeof(ModelCheckResultDetailsButton), new PropertyMetadata(VerticalAlignment.Center));

        /// <summary>
        /// Specifies the vertical position of the arrow (if any) regardless of the value of <see cref="ArrowDock"/>.
        /// </summary>
        public VerticalAlignment ArrowVerticalAlignment
        {
            get => (VerticalAlignment)GetValue(ArrowVerticalAlignmentProperty);
            set => SetValue(ArrowVerticalAlignmentProperty, value);
        }

        /// <summary>
        /// Identifies the <see cref="ArrowMargin"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ArrowMarginProperty = DependencyProperty.Register(
            nameof(ArrowMargin), typeof(Thickness), typeof(ModelCheckResultDetailsButton));

        /// <summary>
        /// Specifies the margin of the arrow (if any) regardless of the value of <see cref="ArrowDock"/>.
        /// </summary>
        public Thickness ArrowMargin
        {
            get => (Thickness)GetValue(ArrowMarginProperty);
            set => SetValue(ArrowMarginProperty, value);
        }

        /// <summary>
        /// Visibility changes matter because Update ignores hidden buttons; becoming visible again
        /// is when a deferred popup gets built.
        /// </summary>
        private void OnIsVisibleChanged(object? sender, DependencyPropertyChangedEventArgs e) => Update(DataContext as ModelCheckResultViewModel);

        private void OnLoaded(object sender, RoutedEventArgs e) => Update(DataContext as ModelCheckResultViewModel);

        private void OnUnloaded(object sender, RoutedEventArgs e) => Update(DataContext as ModelCheckResultViewModel);

        /// <summary>
        /// Uses the new value from the event args, since this handler carries the incoming data
        /// context directly.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) => Update(e.NewValue as ModelCheckResultViewModel);

        private void Update(ModelCheckResultViewModel? newResult)
        {
            // Nothing is created or rebound while unloaded or hidden, so a data context set early
            // is applied later by OnLoaded, OnIsVisibleChanged or OnApplyTemplate.
            if (!IsLoaded || !IsVisible)
            {
                return;
            }

            if (newResult is not null)
            {
                if (_popup is null)
                {
                    // Content starts collapsed so its first frame is not shown at an unplaced
                    // position; the placement callback later clears this.
                    ModelCheckResultDetailsButtonPopupContentView content = new ModelCheckResultDetailsButtonPopupContentView
                    {
                        Visibility = Visibility.Collapsed
                    };

                    // Custom placement with no built-in animation leaves positioning to
                    // CustomPopupPlacementCallback and fading to the content.
                    _popup = new Popup
                    {
                        PlacementTarget = this,
                        PopupAnimation = PopupAnimation.None,
                        Placement = PlacementMode.Custom,
                        AllowsTransparency = true,
                        Child = content,
                        CustomPopupPlacementCallback = CustomPopupPlacementCallback
                    };

                    // The binding path is resolved against the popup's DataContext, which is set
                    // to the view model below, not against this button.
                    _popup.SetBinding(Popup.IsOpenProperty, nameof(IsVisible));
                    _popup.Closed += OnPopupClosed;
                }

                _popup.DataContext = DataContext;
                // The cast assumes DataContext is the view model; newResult came from the same
                // value, so it is non-null here whenever it was passed from DataContext.
                Command = ((ModelCheckResultViewModel)DataContext).OpenCommand;
            }
            else if (_popup is not null)
            {
                // The old popup is closed, unhooked and detached before the reference is dropped;
                // a later view model builds a fresh popup.
                _popup.ClearValue(Popup.IsOpenProperty);
                _popup.Closed -= OnPopupClosed;
                _popup.DataContext = null;
                _popup = null;
                Command = null;
            }
        }

        /// <summary>
        /// Static because it only reads the sender; the popup's PlacementTarget is always this
        /// button.
        /// </summary>
        private static void OnPopupClosed(object? sender, EventArgs e)
        {
            Window window = ((Popup)sender!).PlacementTarget.FirstAncestor<Window>();

            // Refocuses the owning window only when closing left no element with keyboard focus,
            // so keys keep reaching the window.
            if (Keyboard.FocusedElement is null)
            {
                window.Focus();
            }
        }

        private CustomPopupPlacement[] CustomPopupPlacementCallback(Size popupSize, Size targetSize, Point offset)
        {
            void action()
            {
                // Runs after placement so the content becomes visible only once the popup has a
                // position.
                _popup?.Child.ClearValue(UIElement.VisibilityProperty);
            }

            // Deferred to the app thread instead of run inside the placement pass.
            _ = ThreadingOperations.BeginInvokeInAppThread(action);

            // Places the popup 8 units left of the button's right edge and vertically centred on
            // it, e.g. a 30x20 button and 100-high popup give (22, -40).
            return new[]
            {
                new CustomPopupPlacement(
                    new Point(
                        targetSize.Width - 8.0,
                        ((-popupSize.Height / 2.0) + (targetSize.Height / 2.0))),
                    PopupPrimaryAxis.None)
            };
        }

        /// <summary>
        /// Reacts to the template applying.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Templates can apply after loading, so the popup and command are refreshed here as
            // well.
            Update(DataContext as ModelCheckResultViewModel);
        }
    }
}
