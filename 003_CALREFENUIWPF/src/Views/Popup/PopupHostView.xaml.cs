/*
 * Mirrors a bound collection of popup view models as views on a canvas. Each added view model gets
 * an overlay and a view created by ViewLocator, both faded in unless in remote desktop mode. Each
 * removal fades them out and then moves focus elsewhere. PlacePopup positions popups whenever the
 * host resizes, a popup resizes or a view model's Anchor changes. A PreviewMouseDown handler on
 * the window is hooked on the first add and closes popups when clicks land outside them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using CALREFEN.Toolkit;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Extensions;
using CALREFEN.UI.WPF.ViewModels.Popup;
using CALREFEN.UI.WPF.Controls;
using CALREFEN.UI.WPF.Selectors;

namespace CALREFEN.UI.WPF.Views.Popup;

public partial class PopupHostView
{
    /// <summary>
    /// Hooked for PreviewMouseDown on the first Add while null, and unhooked and cleared in Remove
    /// once no hit-testable popup remains.
    /// </summary>
    private Window _window;
    public static readonly DependencyProperty OverlayBrushProperty = DependencyProperty.Register(nameof(OverlayBrush),
        typeof(Brush), typeof(PopupHostView), new FrameworkPropertyMetadata(propertyChangedCallback: null));

    public Brush OverlayBrush
    {
        get => (Brush)GetValue(OverlayBrushProperty);
        set => SetValue(OverlayBrushProperty, value);
    }

    /// <summary>
    /// Bound to the DataContext's "Popups" path in the constructor; its change callback moves the
    /// collection subscription from the old collection to the new one.
    /// </summary>
    private static readonly DependencyProperty PopupsProperty = DependencyProperty.Register("Popups",
        typeof(ReadOnlyObservableCollection<PopupViewModel>), typeof(PopupHostView), new PropertyMetadata(default,
            OnPopupsPropertyChanged));

    private readonly HashSet<PopupView> _placingPopups = new();

    public PopupHostView()
    {
        InitializeComponent();

        SetBinding(PopupsProperty, "Popups");
        SizeChanged += OnSizeChanged;
    }

    /// <summary>
    /// Removes the old collection's popups and adds the new collection's existing items before
    /// subscribing, so later notifications describe only changes on top of what is shown.
    /// </summary>
    private static void OnPopupsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var popupHostView = (PopupHostView)d;

        if (e.OldValue is ReadOnlyObservableCollection<PopupViewModel> oldItems)
        {
            ((INotifyCollectionChanged)oldItems).CollectionChanged -= popupHostView.OnPopupsCollectionChanged;

            foreach (var popup in oldItems)
            {
                popupHostView.Remove(popup);
            }
        }

        if (e.NewValue is ReadOnlyObservableCollection<PopupViewModel> newItems)
        {
            foreach (var popup in newItems)
            {
                popupHostView.Add(popup);
            }

            ((INotifyCollectionChanged)newItems).CollectionChanged += popupHostView.OnPopupsCollectionChanged;
        }
    }

    private void OnPopupsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Only the first item of an Add or Remove is handled; Reset, Replace and Move throw, so
        // the source must change one item per notification.
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                {
                    var popup = (PopupViewModel)e.NewItems?[0];

                    Add(popup);
                    break;
                }
            case NotifyCollectionChangedAction.Remove:
                {
                    var popup = (PopupViewModel)e.OldItems?[0];

                    Remove(popup);
                    break;
                }
            default:
                throw new NotImplementedException();
        }
    }

    private void Add(PopupViewModel vm)
    {
        // The overlay ignores hit tests so clicks reach the window handler. It is sized to the
        // host's actual size and shifted by the negative padding, so it also covers the padding
        // around the canvas.
        var overlay = new Grid { IsHitTestVisible = false, Background = OverlayBrush };
        Canvas.SetLeft(overlay, -Padding.Left);
        Canvas.SetTop(overlay, -Padding.Top);
        overlay.SetBinding(WidthProperty, new Binding
        {
            Source = this,
            Path = new PropertyPath(ActualWidthProperty),
            BindsDirectlyToSource = true
        });
        overlay.SetBinding(HeightProperty, new Binding
        {
            Source = this,
            Path = new PropertyPath(ActualHeightProperty),
            BindsDirectlyToSource = true
        });

        // FillBehavior.Stop returns opacity to its base value of 1 when the fade-in ends.
        if (!UserInterface.RemoteDesktopMode)
        {
            var fadeInOverlay = new DoubleAnimation
            {
                Duration = (Duration)FindResource("PopupOverlayFadeInDuration"),
                EasingFunction = (IEasingFunction)FindResource("PopupOverlayFadeInEase"),
                FillBehavior = FillBehavior.Stop,
                From = 0d,
                To = 1d
            };

            overlay.BeginAnimation(OpacityProperty, fadeInOverlay);
        }

        Canvas.Children.Add(overlay);

        // The overlay is added to the canvas before the popup, so the popup draws above its own
        // overlay.
        var popup = (PopupView)ViewLocator.CreateView(vm);
        popup.UpdateAnchor();
        popup.Overlay = overlay;
        // The mouse position relative to the canvas at open time, passed to ComputePopupPosition.
        popup.OpenPos = Mouse.GetPosition(Canvas);
        popup.SizeChanged += OnPopupSizeChanged;

        vm.PropertyChanged += OnPopupViewModelPropertyChanged;

        if (!UserInterface.RemoteDesktopMode)
        {
            var fadeIn = new DoubleAnimation
            {
                Duration = (Duration)FindResource("PopupFadeInDuration"),
                EasingFunction = (IEasingFunction)FindResource("PopupFadeInEase"),
                FillBehavior = FillBehavior.Stop,
                From = 0d,
                To = 1d
            };

            popup.BeginAnimation(OpacityProperty, fadeIn);
        }

        Canvas.Children.Add(popup);

        // The window is looked up and hooked only once, while no window is stored.
        if (_window != null) return;
        _window = this.EnumerateAncestors().OfType<Window>().First();
        _window.PreviewMouseDown += OnWindowPreviewMouseDown;
    }

    private void Remove(PopupViewModel vm)
    {
        // Only hit-testable views are matched, so a popup already fading out, made
        // non-hit-testable on the next line, is never found twice. That flag also hides it from
        // the focus search and from click handling.
        var popup = (PopupView)ViewLocator.FindView(vm, Canvas, x => x.IsHitTestVisible);
        popup.IsHitTestVisible = false;
        vm.PropertyChanged -= OnPopupViewModelPropertyChanged;
        popup.SizeChanged -= OnPopupSizeChanged;

        if (!UserInterface.RemoteDesktopMode)
        {
            var fadeOut = new DoubleAnimation
            {
                Duration = (Duration)FindResource("PopupFadeOutDuration"),
                EasingFunction = (IEasingFunction)FindResource("PopupFadeOutEase"),
                To = 0d
            };
            // No FillBehavior is set, so opacity holds at 0 until the popup is detached and
            // removed.
            fadeOut.Completed += (s, e) =>
            {
                popup.Anchor = null;
                ((Canvas)popup.Parent).Children.Remove(popup);
            };

            popup.BeginAnimation(OpacityProperty, fadeOut);
        }
        else
        {
            popup.Anchor = null;
            ((Canvas)popup.Parent).Children.Remove(popup);
        }

        var overlay = popup.Overlay;

        if (!UserInterface.RemoteDesktopMode)
        {
            var fadeOutOverlay = new DoubleAnimation
            {
                Duration = (Duration)FindResource("PopupOverlayFadeOutDuration"),
                EasingFunction = (IEasingFunction)FindResource("PopupOverlayFadeOutEase"),
                To = 0d
            };
            fadeOutOverlay.Completed += (s, e) => ((Canvas)overlay.Parent).Children.Remove(overlay);

            overlay.BeginAnimation(OpacityProperty, fadeOutOverlay);
        }
        else
        {
            ((Canvas)overlay.Parent).Children.Remove(overlay);
        }

        // If another live popup remains, its focused element gets focus back and the window hook
        // stays in place.
        var lastPopup = Canvas.Children.OfType<PopupView>().LastOrDefault(x => x.IsHitTestVisible);
        if (lastPopup != null)
        {
            FocusManager.GetFocusedElement(lastPopup)?.Focus();
            return;
        }
        else
        {
            // Otherwise focus goes to the focused element in the focus scope of the anchor's view,
            // skipping views inside the closing popup, or in the window's scope if no such view
            // exists.
            FocusManager.GetFocusedElement(FocusManager.GetFocusScope(
                ViewLocator.FindView(vm.Anchor, predicate: x => !x.EnumerateAncestors().Contains(popup)) ??
                _window))?.Focus();
        }

        _window.PreviewMouseDown -= OnWindowPreviewMouseDown;
        _window = null;
    }

    private void OnPopupSizeChanged(object sender, SizeChangedEventArgs e) => PlacePopup((PopupView)sender);

    /// <summary>
    /// Puts the popup on the canvas where its horizontal and vertical positions and its anchor
    /// say; a popup that names no position is centred.
    /// </summary>
    internal void PlacePopup(PopupView popup)
    {
        // A missing anchor margin becomes zero, and a missing horizontal or vertical position
        // becomes Center.
        var position = Util.ComputePopupPosition(popup.RenderSize, Canvas, new Thickness(), popup.Anchor,
            PopupView.GetAnchorMargin(popup) ?? new Thickness(), popup.OpenPos,
            PopupView.GetHorizontalPosition(popup) ?? PopupPosition.Center,
            PopupView.GetVerticalPosition(popup) ?? PopupPosition.Center);
        System.Windows.Controls.Canvas.SetLeft(popup, position.X);
        System.Windows.Controls.Canvas.SetTop(popup, position.Y);
    }

    private void OnPopupViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only Anchor changes re-place a popup; other property changes are ignored.
        if (e.PropertyName != nameof(PopupViewModel.Anchor)) return;

        var popup = (PopupView)ViewLocator.FindView(sender as ViewModelBase, Canvas);
        popup.UpdateAnchor();
        PlacePopup(popup);
    }

    private void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Every popup on the canvas is re-placed, including ones still fading out.
        foreach (var popup in Canvas.Children.OfType<PopupView>())
        {
            PlacePopup(popup);
        }
    }

    private void OnWindowPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        // Only left and right clicks are handled. Clicks on elements marked NoAutoCloseOnHit, or
        // inside a MessageDialogHostView, never close popups.
        if (e.ChangedButton is not (MouseButton.Left or MouseButton.Right)) return;
        if (GetValue(PopupsProperty) is not IReadOnlyCollection<PopupViewModel> popups) return;
        if (e.OriginalSource is not DependencyObject source) return;

        if (source.EnumerateAncestorsAndSelf().OfType<UIElement>().Any(PopupView.GetNoAutoCloseOnHit))
            return;
        if (source.EnumerateAncestorsAndSelf().OfType<MessageDialogHostView>().Any())
            return;

        // popupHit is the innermost popup containing the click. subPopups holds the non-null
        // anchors of popups that come after it in the collection.
        var popupHit = source.EnumerateAncestorsAndSelf().OfType<PopupView>().FirstOrDefault()?.DataContext as
            PopupViewModel;
        var subPopups = popups.SkipWhile(x => x != popupHit).Skip(1).Select(x => x.Anchor).Where(x => x != null)
            .ToList();

        // Walking up from the clicked element, reaching popupHit's content closes the popup listed
        // right after it, if any. For popups A, B and C, a click inside B calls Close on C.
        // Reaching an anchor of a later popup leaves everything open.
        foreach (var ancestor in source.EnumerateAncestorsAndSelf().OfType<FrameworkElement>())
        {
            if (ancestor.DataContext == popupHit)
            {
                var popup = popups.SkipWhile(x => x != popupHit).Skip(1).FirstOrDefault();
                if (popup == null) return;

                popup.Close();
                return;
            }

            if (subPopups.Contains<object>(ancestor.DataContext))
                return;
        }

        // A click that meets neither case calls Close on the first popup in the collection.
        popups.First().Close();
    }
}
