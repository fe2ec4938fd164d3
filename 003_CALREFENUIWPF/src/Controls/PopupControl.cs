using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

using CALREFEN.UI.WPF.Behaviors;
using CALREFEN.UI.WPF.Extensions;

namespace CALREFEN.UI.WPF.Controls
{
    /// <summary>
    /// Defines custom content with special rendering for popup views.
    /// </summary>
    public class PopupControl : ContentControl
    {
        /// <summary>
        /// Identifies the 'IsDefault' attached dependency property.
        /// </summary>
        public static readonly DependencyProperty IsDefaultProperty = DependencyProperty.RegisterAttached(
            "IsDefault", typeof(bool), typeof(PopupControl), new PropertyMetadata(false));

        /// <summary>
        /// Sets the 'IsDefault' attributed property on a specified <see cref="UIElement"/>.
        /// </summary>
        public static void SetIsDefault(UIElement element, bool value)
        {
            element.SetValue(IsDefaultProperty, value);
        }

        /// <summary>
        /// Gets the 'IsDefault' attributed property from a specified <see cref="UIElement"/>.
        /// </summary>
        public static bool GetIsDefault(UIElement element)
        {
            return (bool)element.GetValue(IsDefaultProperty);
        }

        /// <summary>
        /// Identifies the 'IsPopupRelated' attached dependency property.
        /// </summary>
        public static readonly DependencyProperty IsPopupRelatedProperty = DependencyProperty.RegisterAttached(
            "IsPopupRelated", typeof(bool), typeof(PopupControl));

        /// <summary>
        /// Sets the 'IsPopupRelated' attributed property on a specified <see cref="DependencyObject"/>.
        /// </summary>
        public static void SetIsPopupRelated(DependencyObject d, bool value)
        {
            d.SetValue(IsPopupRelatedProperty, value);
        }

        /// <summary>
        /// Gets the 'IsPopupRelated' attributed property from a specified <see cref="DependencyObject"/>.
        /// </summary>
        public static bool GetIsPopupRelated(DependencyObject d)
        {
            return (bool)d.GetValue(IsPopupRelatedProperty);
        }

        /// <summary>
        /// Identifies the <see cref="HasShadow"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HasShadowProperty = DependencyProperty.Register(
            nameof(HasShadow), typeof(bool), typeof(PopupControl),  new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets a value indicating whether to apply a shadow effect on this popup view.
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
            nameof(OpenTransitionStartOffset), typeof(Point), typeof(PopupControl), new PropertyMetadata(new Point()));

        /// <summary>
        /// Specifies the relative starting position of the arriving animation of this popup view.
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
            nameof(HasArrow), typeof(bool), typeof(PopupControl), new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets a value indicating whether this popup view should be decorated with an arrow pointing to it.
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
            nameof(ArrowDock), typeof(Dock), typeof(PopupControl),
            new PropertyMetadata(Dock.Top));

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
            nameof(ArrowHorizontalAlignment), typeof(HorizontalAlignment), typeof(PopupControl), new PropertyMetadata(HorizontalAlignment.Center));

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
            nameof(ArrowVerticalAlignment), typeof(VerticalAlignment), typeof(PopupControl), new PropertyMetadata(VerticalAlignment.Center));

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
            nameof(ArrowMargin), typeof(Thickness), typeof(PopupControl));

        /// <summary>
        /// Specifies the margin of the arrow (if any) regardless of the value of <see cref="ArrowDock"/>.
        /// </summary>
        public Thickness ArrowMargin
        {
            get => (Thickness)GetValue(ArrowMarginProperty);
            set => SetValue(ArrowMarginProperty, value);
        }

        /// <summary>    
        /// Event raised when this popup view is closed (i.e., by the end of the closing animation).
        /// </summary>
        public event EventHandler? Closed;

        /// <summary>
        /// Raises the <see cref="Closed"/> event.
        /// </summary>
        private void InvokeClosed()
        {
            Closed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Identifies the <see cref="OkKey"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OkKeyProperty = DependencyProperty.Register(
            nameof(OkKey), typeof(Key), typeof(PopupControl), new PropertyMetadata(Key.Enter));

        /// <summary>
        /// Specifies the key on the keyboard that should be used to interact with this popup view.
        /// </summary>
        public Key OkKey
        {
            get => (Key)GetValue(OkKeyProperty);
            set => SetValue(OkKeyProperty, value);
        }

        private DoubleAnimation? _opacityAnim;
        /// <summary>
        /// Shared by the fade and the slide so opacity and offset finish together.
        /// </summary>
        private static readonly Duration FadeDuration = new Duration(TimeSpan.FromMilliseconds(400));
        private static readonly IEasingFunction FadeEase = new QuarticEase();

        static PopupControl()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PopupControl),
                new FrameworkPropertyMetadata(typeof(PopupControl)));
        }

        /// <summary>
        /// Initializes a new instance of <see cref="PopupControl"/> with default settings.
        /// </summary>
        public PopupControl()
        {
            // A fresh transform per instance, which the slide animations below target.
            RenderTransform = new TranslateTransform();
            // Tab, Ctrl+Tab and arrow keys wrap around inside the popup, and focus and access keys
            // stay scoped to it.
            SetValue(KeyboardNavigation.TabNavigationProperty, KeyboardNavigationMode.Cycle);
            SetValue(KeyboardNavigation.ControlTabNavigationProperty, KeyboardNavigationMode.Cycle);
            SetValue(KeyboardNavigation.DirectionalNavigationProperty, KeyboardNavigationMode.Cycle);
            SetValue(FocusManager.IsFocusScopeProperty, true);
            SetValue(AccessKeyScoper.IsAccessKeyScopeProperty, true);
            // IsHitTestVisible acts as the open state: true opens with animation, false closes.
            IsHitTestVisibleChanged += OnIsHitTestVisibleChanged;
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            if (IsHitTestVisible)
            {
                // An already-open popup appears at once with zero duration instead of fading in.
                HandleVisibility(default);
            }
        }

        private void OnIsHitTestVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) => HandleVisibility(FadeDuration);

        private void HandleVisibility(Duration fadeDuration)
        {
            if (IsHitTestVisible)
            {
                UIElement? defaultElement = null;
                Button? defaultButton = null;

                // Made visible before searching so descendants are available and can take focus.
                Visibility = Visibility.Visible;
                // Breadth-first, the shallowest element marked IsDefault wins at once; otherwise
                // the first default Button found gets focus.
                foreach (UIElement element in this.EnumerateVisualDescendantsBreadthFirst())
                {
                    if (GetIsDefault(element))
                    {
                        defaultElement = element;
                        break;
                    }
                    
                    if (defaultButton is null && element is Button button && button.IsDefault)
                    {
                        defaultButton = button;
                    }
                }

                if (defaultElement is not null)
                {
                    _ = defaultElement.Focus();
                }
                else
                {
                    _ = defaultButton?.Focus();
                }

                // Animations carry only a target value, so they start from the current value and
                // reversing mid-fade has no jump.
                _opacityAnim = new DoubleAnimation(1.0, fadeDuration)
                {
                    EasingFunction = FadeEase
                };

                var offsetXAnim = new DoubleAnimation(0.0, fadeDuration)
                {
                    EasingFunction = FadeEase
                };

                var offsetYAnim = new DoubleAnimation(0.0, fadeDuration)
                {
                    EasingFunction = FadeEase
                };

                BeginAnimation(OpacityProperty, _opacityAnim);
                RenderTransform.BeginAnimation(TranslateTransform.XProperty, offsetXAnim);
                RenderTransform.BeginAnimation(TranslateTransform.YProperty, offsetYAnim);
            }
            else
            {
                // Pushes an unfinished edit in a focused TextBox to its source before closing,
                // since losing focus may not happen in time.
                if (Keyboard.FocusedElement is TextBox { } focusedTextBox && focusedTextBox.GetBindingExpression(TextBox.TextProperty) is { } bindingExpression)
                {
                    bindingExpression.UpdateSource();
                }

                _opacityAnim = new DoubleAnimation(0.0, fadeDuration)
                {
                    EasingFunction = FadeEase
                };

                // Closing slides back toward OpenTransitionStartOffset, and opening slides from
                // there to zero.
                var offsetXAnim = new DoubleAnimation(OpenTransitionStartOffset.X, fadeDuration)
                {
                    EasingFunction = FadeEase
                };

                var offsetYAnim = new DoubleAnimation(OpenTransitionStartOffset.Y, fadeDuration)
                {
                    EasingFunction = FadeEase
                };

                // Only the latest close animation may collapse and raise Closed; if the popup
                // reopens first, _opacityAnim is replaced and this stale callback is ignored.
                var closeAnim = _opacityAnim;
                _opacityAnim.Completed += (s2, e2) =>
                {
                    if (ReferenceEquals(_opacityAnim, closeAnim))
                    {
                        // Collapsed only once the fade ends, so the popup stays visible while it
                        // fades.
                        Visibility = Visibility.Collapsed;
                        InvokeClosed();
                    }
                };

                BeginAnimation(OpacityProperty, _opacityAnim);
                RenderTransform.BeginAnimation(TranslateTransform.XProperty, offsetXAnim);
                RenderTransform.BeginAnimation(TranslateTransform.YProperty, offsetYAnim);
            }
        }
    }
}
