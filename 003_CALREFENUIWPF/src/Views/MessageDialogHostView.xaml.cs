/*
 * Hosts a message dialog over BlockedContent, showing or hiding it as the private ActiveDialog
 * property, bound to the DataContext, goes from null to set or back. ShowDialog animates a
 * grayscale effect onto the blocked content. When the dialog's HighlightedContextPath matches an
 * element inside BlockedContent, a clipped effect keeps that element's rectangle apart and the
 * dialog moves to the side with more room. HideDialog animates the effect and the dialog's opacity
 * back and clears them on completion, using _showCount to skip that cleanup if a new show began
 * meanwhile. In remote desktop mode both skip the animations and effects.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using CALREFEN.Toolkit;
using CALREFEN.UI.WPF.Controls;
using CALREFEN.UI.WPF.Effects;
using CALREFEN.UI.WPF.Extensions;
using CALREFEN.UI.WPF.ViewModels;

namespace CALREFEN.UI.WPF.Views
{
    /// <summary>
    /// Interaction logic for MessageDialogHostView.xaml
    /// </summary>
    public partial class MessageDialogHostView
    {
        /// <summary>
        /// The element put behind the effect while a dialog is shown; when null, no effect is
        /// applied and the title bar stays collapsed.
        /// </summary>
        public static readonly DependencyProperty BlockedContentProperty = DependencyProperty.Register("BlockedContent",
            typeof(FrameworkElement), typeof(MessageDialogHostView), new UIPropertyMetadata(null));

        /// <summary>
        /// When true and BlockedContent has no CacheMode, show assigns a BitmapCache; hide sets
        /// CacheMode to null whatever set it.
        /// </summary>
        public static readonly DependencyProperty CacheBlockedContentProperty = DependencyProperty.Register("CacheBlockedContent",
            typeof(bool), typeof(MessageDialogHostView), new PropertyMetadata(true));

        /// <summary>
        /// Opaque gray (160,160,160) by default; show animates the effect's mix color to it and
        /// hide animates it to White.
        /// </summary>
        public static readonly DependencyProperty MixColorProperty = DependencyProperty.Register("MixColor",
            typeof(Color), typeof(MessageDialogHostView), new PropertyMetadata(Color.FromArgb(255, 160, 160, 160)));

        /// <summary>
        /// Optional element made visible on show and collapsed on hide; while it is set, the host's
        /// own Background is null instead of Transparent.
        /// </summary>
        public static readonly DependencyProperty ContentBlockerProperty = DependencyProperty.Register("ContentBlocker",
            typeof(FrameworkElement), typeof(MessageDialogHostView), new UIPropertyMetadata(null));


        /// <summary>
        /// Bound in the constructor to the DataContext's "ActiveDialog" path; its change callback
        /// drives show and hide.
        /// </summary>
        private static readonly DependencyProperty ActiveDialogProperty = DependencyProperty.Register("ActiveDialog",
            typeof(MessageDialogViewModel), typeof(MessageDialogHostView), new UIPropertyMetadata(null, ActiveDialogPropertyChanged));

        /// <summary>
        /// Raised by each completed show; HideDialog compares it against the value captured when
        /// the hide started.
        /// </summary>
        int _showCount;

        public FrameworkElement BlockedContent
        {
            get => (FrameworkElement)GetValue(BlockedContentProperty);
            set => SetValue(BlockedContentProperty, value);
        }

        public bool CacheBlockedContent
        {
            get => (bool)GetValue(CacheBlockedContentProperty);
            set => SetValue(CacheBlockedContentProperty, value);
        }

        public Color MixColor
        {
            get => (Color)GetValue(MixColorProperty);
            set => SetValue(MixColorProperty, value);
        }

        public FrameworkElement ContentBlocker
        {
            get => (FrameworkElement)GetValue(ContentBlockerProperty);
            set => SetValue(ContentBlockerProperty, value);
        }

        public MessageDialogHostView()
        {
            InitializeComponent();

            SetBinding(ActiveDialogProperty, "ActiveDialog");
        }

        static void ActiveDialogPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dialog = (MessageDialogHostView)d;

            // Only changes to or from null act, so swapping one non-null dialog for another leaves
            // the displayed state as it is.
            if (e.NewValue != null && e.OldValue == null) //Show Dialog
            {
                dialog.ShowDialog();
            }
            else if (e.NewValue == null && e.OldValue != null) //Hide Dialog
            {
                dialog.HideDialog();
            }
        }

        void ShowDialog()
        {
            var viewModel = DataContext as MessageDialogHostViewModel;
            var activeDialog = viewModel?.ActiveDialog;

            var quadraticEase = new QuadraticEase();
            var duration = TimeSpan.FromMilliseconds(250);
            // A missing dialog or ShowDelayMs of zero or less means no delay; ShowDelayMs 500
            // starts every show animation 500 ms later.
            var delay = activeDialog == null || activeDialog.ShowDelayMs <= 0 ? TimeSpan.Zero : TimeSpan.FromMilliseconds(activeDialog.ShowDelayMs);
            var mixColor = MixColor;

            if (BlockedContent != null)
            {
                if (BlockedContent.CacheMode == null && CacheBlockedContent)
                    BlockedContent.CacheMode = new BitmapCache();

                var window = this.FirstAncestorOrSelf<CustomWindow>();
                // The title bar shows only when there is no ContentBlocker, the host sits in a
                // CustomWindow and BlockedContent's actual size exactly equals the window's, which
                // is an exact double comparison.
                _titleBar.Visibility = ContentBlocker == null && window != null && window.ActualWidth == BlockedContent.ActualWidth && window.ActualHeight == BlockedContent.ActualHeight ? Visibility.Visible : Visibility.Collapsed;

                // Walks HighlightedContextPath from last entry to first and, for each one,
                // searches BlockedContent's visual descendants depth-first for a FrameworkElement
                // whose DataContext is that object by reference; the first hit wins, so later path
                // entries take priority. For path [A, B, C] with only A and B on screen, B's
                // element is used.
                var highlightedFrameworkElement = ((MessageDialogViewModel)GetValue(ActiveDialogProperty)).HighlightedContextPath?.Reverse().Select(y => BlockedContent.EnumerateVisualDescendantsDepthFirst().OfType<FrameworkElement>().FirstOrDefault(x => x.DataContext == y)).FirstOrDefault(x => x != null);
                if (highlightedFrameworkElement != null) //Mask single element
                {
                    // Its bounds cannot be measured until it is loaded, so the whole show,
                    // including opacity, visibility and _showCount, is postponed and rerun from
                    // the Loaded handler.
                    if (!highlightedFrameworkElement.IsLoaded)
                    {
                        highlightedFrameworkElement.Loaded += WaitForLoadedForShowDialog;
                        return;
                    }

                    // Bounds are taken in BlockedContent's coordinates and scaled by the DPI
                    // factors for the effect's clip values; a left edge at 100 with DpiScaleX 1.5
                    // gives LeftClip 150.
                    var dpi = VisualTreeHelper.GetDpi(BlockedContent);
                    var boundElementBounds = highlightedFrameworkElement.TransformToAncestor(BlockedContent).TransformBounds(new Rect(0, 0, highlightedFrameworkElement.ActualWidth, highlightedFrameworkElement.ActualHeight));
                    // An existing clipped effect is reused; a new one starts with
                    // DesaturationFactor 1, which show animates to 0 and hide animates back to 1.
                    if (!(BlockedContent.Effect is GrayscaleClippedEffect))
                        BlockedContent.Effect = new GrayscaleClippedEffect
                        {
                            DesaturationFactor = 1,
                        };
                    var clippedEffect = (GrayscaleClippedEffect)BlockedContent.Effect;
                    clippedEffect.LeftClip = boundElementBounds.Left * dpi.DpiScaleX;
                    clippedEffect.RightClip = boundElementBounds.Right * dpi.DpiScaleX;
                    clippedEffect.TopClip = boundElementBounds.Top * dpi.DpiScaleY;
                    clippedEffect.BottomClip = boundElementBounds.Bottom * dpi.DpiScaleY;

                    BlockedContent.Effect.BeginAnimation(GrayscaleClippedEffect.DesaturationFactorProperty, new DoubleAnimation(0.0, duration) { EasingFunction = quadraticEase, BeginTime = delay });
                    BlockedContent.Effect.BeginAnimation(GrayscaleClippedEffect.MixColorProperty, new ColorAnimation(mixColor, duration) { EasingFunction = quadraticEase, BeginTime = delay });

                    // Keeps the clip rectangle and the dialog side in step with later layout
                    // changes; HideDialog removes this handler.
                    BlockedContent.SizeChanged += OnBlockedContentSizeChanged;

                    // The dialog goes to the side with more free space: with width 1000 and the
                    // element spanning 100 to 300, the left gap 100 is less than the right gap
                    // 700, so it aligns Right.
                    _dialogDisplay.HorizontalAlignment = boundElementBounds.Left < (BlockedContent.ActualWidth - boundElementBounds.Right) ? HorizontalAlignment.Right : HorizontalAlignment.Left;
                }
                else
                {
                    // In remote desktop mode no effect is set; a half-transparent black (alpha
                    // 0x80) background on the dialog display darkens the content instead.
                    if (!UserInterface.RemoteDesktopMode)
                    {
                        if (!(BlockedContent.Effect is GrayscaleEffect))
                            BlockedContent.Effect = new GrayscaleEffect { DesaturationFactor = 1 };

                        BlockedContent.Effect.BeginAnimation(GrayscaleEffect.DesaturationFactorProperty, new DoubleAnimation(0.0, duration) { EasingFunction = quadraticEase, BeginTime = delay });
                        BlockedContent.Effect.BeginAnimation(GrayscaleEffect.MixColorProperty, new ColorAnimation(mixColor, duration) { EasingFunction = quadraticEase, BeginTime = delay });
                    }
                    else
                        _dialogDisplay.Background = new SolidColorBrush(Color.FromArgb(0x80, 0x00, 0x00, 0x00));

                    _dialogDisplay.HorizontalAlignment = HorizontalAlignment.Stretch;
                }
            }
            else
                _titleBar.Visibility = Visibility.Collapsed;

            // Must follow every alignment change so the align buttons match the final side.
            UpdateAlignmentButtonsVisibility();

            //Show Animations
            if (!UserInterface.RemoteDesktopMode)
            {
                // Fades in over 250 ms after the delay; in remote desktop mode opacity is set at
                // once and the delay has no effect.
                _dialogDisplay.BeginAnimation(OpacityProperty, new DoubleAnimation(1.0, duration) { EasingFunction = quadraticEase, BeginTime = delay });
            }
            else
            {
                _dialogDisplay.Opacity = 1;
            }
            _showCount++;

            if (ContentBlocker != null)
            {
                ContentBlocker.Visibility = Visibility.Visible;
                // With a ContentBlocker the host's Background is null; without one, Transparent
                // lets the host's empty area receive mouse input.
                Background = null;
            }
            else
            {
                Background = Brushes.Transparent;
            }
            Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Repeats the show's element lookup and clip calculation after a resize; it returns if the
        /// element is not loaded or the effect is no longer a GrayscaleClippedEffect, and it
        /// overrides a side picked with the align buttons.
        /// </summary>
        void OnBlockedContentSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var highlightedFrameworkElement = ((MessageDialogViewModel)GetValue(ActiveDialogProperty)).HighlightedContextPath?.Reverse().Select(y => BlockedContent.EnumerateVisualDescendantsDepthFirst().OfType<FrameworkElement>().FirstOrDefault(x => x.DataContext == y)).FirstOrDefault(x => x != null);
            if (highlightedFrameworkElement != null) //Mask single element
            {
                if (!highlightedFrameworkElement.IsLoaded)
                    return;

                var dpi = VisualTreeHelper.GetDpi(BlockedContent);
                var boundElementBounds = highlightedFrameworkElement.TransformToAncestor(BlockedContent).TransformBounds(new Rect(0, 0, highlightedFrameworkElement.ActualWidth, highlightedFrameworkElement.ActualHeight));

                if (!(BlockedContent.Effect is GrayscaleClippedEffect effect))
                    return;

                effect.LeftClip = boundElementBounds.Left * dpi.DpiScaleX;
                effect.RightClip = boundElementBounds.Right * dpi.DpiScaleX;
                effect.TopClip = boundElementBounds.Top * dpi.DpiScaleY;
                effect.BottomClip = boundElementBounds.Bottom * dpi.DpiScaleY;

                _dialogDisplay.HorizontalAlignment = boundElementBounds.Left < (BlockedContent.ActualWidth - boundElementBounds.Right) ? HorizontalAlignment.Right : HorizontalAlignment.Left;
                UpdateAlignmentButtonsVisibility();
            }
        }

        /// <summary>
        /// Unsubscribes first so a later Loaded event does not show again, and skips the show if
        /// the dialog was cleared while waiting.
        /// </summary>
        void WaitForLoadedForShowDialog(object sender, RoutedEventArgs e)
        {
            ((FrameworkElement)sender).Loaded -= WaitForLoadedForShowDialog;

            if (GetValue(ActiveDialogProperty) == null)
                return;

            ShowDialog();
        }

        void HideDialog()
        {
            var blockedContent = BlockedContent;

            // Remote desktop mode hides at once without animations; any effect, cache and size
            // handler left by the show are removed.
            if (UserInterface.RemoteDesktopMode)
            {
                if (blockedContent != null)
                {
                    blockedContent.Effect = null;
                    blockedContent.CacheMode = null;
                    blockedContent.SizeChanged -= OnBlockedContentSizeChanged;
                }

                Background = null;
                _dialogDisplay.Opacity = 0;
                Visibility = Visibility.Collapsed;

                if (ContentBlocker != null)
                {
                    ContentBlocker.Visibility = Visibility.Collapsed;
                }

                return;
            }

            // Hiding fades over 400 ms, longer than the 250 ms show.
            var quadraticEase = new QuadraticEase();
            var duration = TimeSpan.FromMilliseconds(400);

            //Animate effect back to normal.
            if (blockedContent?.Effect != null)
            {
                // Any effect other than GrayscaleClippedEffect is animated through
                // GrayscaleEffect's properties.
                if (blockedContent.Effect is GrayscaleClippedEffect)
                {
                    blockedContent.Effect.BeginAnimation(GrayscaleClippedEffect.DesaturationFactorProperty, new DoubleAnimation(1.0, duration) { EasingFunction = quadraticEase });
                    blockedContent.Effect.BeginAnimation(GrayscaleClippedEffect.MixColorProperty, new ColorAnimation(Colors.White, duration) { EasingFunction = quadraticEase });
                }
                else
                {
                    blockedContent.Effect.BeginAnimation(GrayscaleEffect.DesaturationFactorProperty, new DoubleAnimation(1.0, duration) { EasingFunction = quadraticEase });
                    blockedContent.Effect.BeginAnimation(GrayscaleEffect.MixColorProperty, new ColorAnimation(Colors.White, duration) { EasingFunction = quadraticEase });
                }
            }

            //Animate opacity back to 0. Collapse view on completed.
            var opacityAnimation = new DoubleAnimation(0.0, duration) { EasingFunction = quadraticEase };
            // Captured so the completion handler can tell whether a show ran during the fade: hide
            // at count 3, then show raising it to 4, makes the handler return and leave the new
            // show's effect and visibility in place.
            var hideStartShowCount = _showCount;
            opacityAnimation.Completed += (s, e) =>
            {
                if (hideStartShowCount != _showCount)
                {
                    return;
                }

                // Cleanup runs only after the fade, so the effect and cache stay until the
                // animation ends.
                if (blockedContent != null)
                {
                    blockedContent.Effect = null;
                    blockedContent.CacheMode = null;
                    blockedContent.SizeChanged -= OnBlockedContentSizeChanged;
                }

                Visibility = Visibility.Collapsed;
                if (ContentBlocker != null)
                {
                    ContentBlocker.Visibility = Visibility.Collapsed;
                }
            };
            _dialogDisplay.BeginAnimation(OpacityProperty, opacityAnimation);
        }

        /// <summary>
        /// A manual side choice lasts until the next show or BlockedContent resize recomputes it.
        /// </summary>
        void AlignLeftButton_OnClick(object sender, RoutedEventArgs e)
        {
            _dialogDisplay.HorizontalAlignment = HorizontalAlignment.Left;
            UpdateAlignmentButtonsVisibility();
        }

        void AlignRightButton_OnClick(object sender, RoutedEventArgs e)
        {
            _dialogDisplay.HorizontalAlignment = HorizontalAlignment.Right;
            UpdateAlignmentButtonsVisibility();
        }

        /// <summary>
        /// Shows only the button that moves the dialog to the other side; with Stretch alignment
        /// both buttons collapse.
        /// </summary>
        void UpdateAlignmentButtonsVisibility()
        {
            _alignLeftButton.Visibility = _dialogDisplay.HorizontalAlignment == HorizontalAlignment.Right ? Visibility.Visible : Visibility.Collapsed;
            _alignRightButton.Visibility = _dialogDisplay.HorizontalAlignment == HorizontalAlignment.Left ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
