/*
 * Code-behind for a popup that registers its own dependency properties plus attached properties
 * that elements inside or around it can carry, and manages the popup's focus and anchoring. Once
 * loaded, it focuses a chosen descendant and then enables transitions on its first
 * TransitionControl. Escape closes the popup through its PopupViewModel, and losing keyboard focus
 * while it is the host's topmost popup pulls focus back. UpdateAnchor resolves the anchor element
 * from the view model, and the Anchor setter then watches that element's layout and visibility,
 * asking the nearest PopupHostView ancestor to place this popup again when they change.
 */
using CALREFEN.UI.WPF.Controls;
using CALREFEN.UI.WPF.Extensions;
using CALREFEN.UI.WPF.Selectors;
using CALREFEN.UI.WPF.ViewModels.Popup;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CALREFEN.UI.WPF.Views.Popup
{


	public partial class PopupView : UserControl
	{
		#region DependencyProperties

		public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(
			"CornerRadius", typeof(CornerRadius), typeof(PopupView), new FrameworkPropertyMetadata(new CornerRadius()));

		public CornerRadius CornerRadius
		{
			get { return (CornerRadius)GetValue(CornerRadiusProperty); }
			set { SetValue(CornerRadiusProperty, value); }
		}

		public static readonly DependencyProperty NoseSizeProperty = DependencyProperty.Register(
			"NoseSize", typeof(double), typeof(PopupView), new PropertyMetadata(1.0));

		public double NoseSize
		{
			get { return (double)GetValue(NoseSizeProperty); }
			set { SetValue(NoseSizeProperty, value); }
		}

		public static readonly DependencyProperty NoseTransformProperty = DependencyProperty.Register(
			"NoseTransform", typeof(MatrixTransform), typeof(PopupView), new PropertyMetadata(null));

		public MatrixTransform NoseTransform
		{
			get { return (MatrixTransform)GetValue(NoseTransformProperty); }
			set { SetValue(NoseTransformProperty, value); }
		}

		/// <summary>
		/// Read in OnLoaded: the first enabled descendant with this set to true gets initial focus,
		/// ahead of the first focusable one.
		/// </summary>
		public static readonly DependencyProperty HasInitialFocusProperty = DependencyProperty.RegisterAttached(
			"HasInitialFocus", typeof(bool), typeof(PopupView), new PropertyMetadata(false));

		public static bool GetHasInitialFocus(UIElement uie)
		{
			return (bool)uie.GetValue(HasInitialFocusProperty);
		}

		public static void SetHasInitialFocus(UIElement uie, bool value)
		{
			uie.SetValue(HasInitialFocusProperty, value);
		}

		public static readonly DependencyProperty MinSizeProperty = DependencyProperty.RegisterAttached(
			"MinSize", typeof(MatrixTransform), typeof(PopupView), new PropertyMetadata(null));

		public static MatrixTransform GetMinSize(UIElement uie)
		{
			return (MatrixTransform)uie.GetValue(MinSizeProperty);
		}

		public static void SetMinSize(UIElement uie, MatrixTransform value)
		{
			uie.SetValue(MinSizeProperty, value);
		}

		public static readonly DependencyProperty SizeProperty = DependencyProperty.RegisterAttached(
			"Size", typeof(MatrixTransform), typeof(PopupView), new PropertyMetadata(null));

		public static MatrixTransform GetSize(UIElement uie)
		{
			return (MatrixTransform)uie.GetValue(SizeProperty);
		}

		public static void SetSize(UIElement uie, MatrixTransform value)
		{
			uie.SetValue(SizeProperty, value);
		}

		public static readonly DependencyProperty MaxSizeProperty = DependencyProperty.RegisterAttached(
			"MaxSize", typeof(MatrixTransform), typeof(PopupView), new PropertyMetadata(null));

		public static MatrixTransform GetMaxSize(UIElement uie)
		{
			return (MatrixTransform)uie.GetValue(MaxSizeProperty);
		}

		public static void SetMaxSize(UIElement uie, MatrixTransform value)
		{
			uie.SetValue(MaxSizeProperty, value);
		}

		/// <summary>
		/// UpdateAnchor uses the first descendant of the resolved anchor view, in depth-first
		/// order, that has this set to true; without one, the view itself is the anchor.
		/// </summary>
		public static readonly DependencyProperty IsAnchorProperty = DependencyProperty.RegisterAttached(
			"IsAnchor", typeof(bool), typeof(PopupView), new PropertyMetadata(false));

		public static bool GetIsAnchor(FrameworkElement fwe)
		{
			return (bool)fwe.GetValue(IsAnchorProperty);
		}

		public static void SetIsAnchor(FrameworkElement fwe, bool value)
		{
			fwe.SetValue(IsAnchorProperty, value);
		}

		public static readonly DependencyProperty IsContentProperty = DependencyProperty.RegisterAttached(
			"IsContent", typeof(bool), typeof(PopupView), new PropertyMetadata(false));

		public static bool GetIsContent(FrameworkElement fwe)
		{
			return (bool)fwe.GetValue(IsContentProperty);
		}

		public static void SetIsContent(FrameworkElement fwe, bool value)
		{
			fwe.SetValue(IsContentProperty, value);
		}

		/// <summary>
		/// Nullable, so an unset margin (null, the default) can be told apart from an explicit zero
		/// Thickness.
		/// </summary>
		public static readonly DependencyProperty AnchorMarginProperty = DependencyProperty.RegisterAttached(
			"AnchorMargin", typeof(Thickness?), typeof(PopupView), new PropertyMetadata(null));

		public static Thickness? GetAnchorMargin(FrameworkElement fwe)
		{
			return (Thickness?)fwe.GetValue(AnchorMarginProperty);
		}

		public static void SetAnchorMargin(FrameworkElement fwe, Thickness? value)
		{
			fwe.SetValue(AnchorMarginProperty, value);
		}

		/// <summary>
		/// Null by default, meaning no vertical mode is set on the element; the values are the
		/// PopupPosition modes that Util.ComputePopupPosition handles.
		/// </summary>
		public static readonly DependencyProperty VerticalPositionProperty = DependencyProperty.RegisterAttached(
			"VerticalPosition", typeof(PopupPosition?), typeof(PopupView), new FrameworkPropertyMetadata(null));

		public static PopupPosition? GetVerticalPosition(FrameworkElement fwe)
		{
			return (PopupPosition?)fwe.GetValue(VerticalPositionProperty);
		}

		public static void SetVerticalPosition(FrameworkElement fwe, PopupPosition? value)
		{
			fwe.SetValue(VerticalPositionProperty, value);
		}

		public static readonly DependencyProperty HorizontalPositionProperty = DependencyProperty.RegisterAttached(
			"HorizontalPosition", typeof(PopupPosition?), typeof(PopupView), new FrameworkPropertyMetadata(null));

		public static PopupPosition? GetHorizontalPosition(FrameworkElement fwe)
		{
			return (PopupPosition?)fwe.GetValue(HorizontalPositionProperty);
		}

		public static void SetHorizontalPosition(FrameworkElement fwe, PopupPosition? value)
		{
			fwe.SetValue(HorizontalPositionProperty, value);
		}

		public static readonly DependencyProperty NoAutoCloseOnHitProperty = DependencyProperty.RegisterAttached(
			"NoAutoCloseOnHit", typeof(bool), typeof(PopupView), new PropertyMetadata(false));

		public static bool GetNoAutoCloseOnHit(UIElement uie)
		{
			return (bool)uie.GetValue(NoAutoCloseOnHitProperty);
		}

		public static void SetNoAutoCloseOnHit(UIElement uie, bool value)
		{
			uie.SetValue(NoAutoCloseOnHitProperty, value);
		}

		public static readonly DependencyProperty IsAnchorClipProperty = DependencyProperty.RegisterAttached("IsAnchorClip",
			typeof(bool), typeof(PopupView), new PropertyMetadata(false));

		public static bool GetIsAnchorClip(FrameworkElement fwe)
		{
			return (bool)fwe.GetValue(IsAnchorClipProperty);
		}

		public static void SetIsAnchorClip(FrameworkElement fwe, bool value)
		{
			fwe.SetValue(IsAnchorClipProperty, value);
		}

		#endregion DependencyProperties

		/// <summary>
		/// Focus and transitions are set up in Loaded because the descendants searched there are
		/// only reachable once the control is in the visual tree.
		/// </summary>
		public PopupView()
		{
			this.InitializeComponent();
			this.Loaded += this.OnLoaded;
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Disabled elements are dropped here, so they never receive initial focus, even when
			// marked HasInitialFocus.
			List<UIElement> list =
				this.EnumerateDescendantsDepthFirst().OfType<UIElement>().Where(x => x.IsEnabled).ToList();
			// With no enabled descendant the handler stops here, leaving focus unchanged and
			// transitions off.
			if (list.Count <= 0)
				return;
			// Priority is the first enabled element marked HasInitialFocus, then the first enabled
			// focusable one, then the first direct child that is a UIElement; First() throws if
			// there is no such child.
			UIElement uie = list.FirstOrDefault(GetHasInitialFocus) ?? list.FirstOrDefault(x => x.Focusable) ??
			                this.EnumerateChildren().OfType<UIElement>().First();
			// Focusable is forced on because the element picked through HasInitialFocus or the
			// last fallback may not be focusable, and Focus() would then not take effect.
			uie.Focusable = true;
			uie.Focus();
			// Transitions are switched on only after initial focus is placed; First() throws
			// InvalidOperationException if the popup contains no TransitionControl.
			this.EnumerateDescendantsDepthFirst().OfType<TransitionControl>().First().EnableTransitions = true;
		}

		/// <summary>
		/// Escape reaching this control, including from focused descendants, closes the popup
		/// through its view model once base handling has run; without a PopupViewModel DataContext
		/// nothing closes.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.Key != Key.Escape)
				return;
			this.Vm?.Close();
		}

		/// <summary>
		/// Acts only when focus leaves the popup (NewValue false). It stops if the popup isn't
		/// hit-test visible, if it isn't the last entry in its host's Popups list, or if the newly
		/// focused element sits inside a MessageDialogHostView, so popups above it and message
		/// dialogs keep their focus. Otherwise it refocuses the element that FocusManager records
		/// for this popup.
		/// </summary>
		protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnIsKeyboardFocusWithinChanged(e);
			if (object.Equals(e.NewValue, true) || !this.IsHitTestVisible ||
			    this.Vm != this.Vm?.Host?.Popups.LastOrDefault() ||
			    (Keyboard.FocusedElement as DependencyObject)?
				    .EnumerateAncestorsAndSelf().OfType<MessageDialogHostView>().Any() == true)
				return;
			if (this.IsHitTestVisible)
				FocusManager.GetFocusedElement(this)?.Focus();
		}

		/// <summary>
		/// Null whenever DataContext is not a PopupViewModel, so callers guard with ?. before using
		/// it.
		/// </summary>
		private PopupViewModel? Vm => base.DataContext as PopupViewModel;

		public FrameworkElement? Anchor
		{
			get => this._anchor;
			// Setting the same element is a no-op. The handlers move from the old anchor to the
			// new one, so a replaced anchor no longer triggers placement. The new anchor's
			// position relative to the nearest PopupHostView ancestor and its RenderSize are
			// cached as the baseline that OnAnchorLayoutUpdated compares against. Setting null
			// only detaches.
			internal set
			{
				if (value == this._anchor)
					return;
				if (this._anchor != null)
				{
					this._anchor.LayoutUpdated -= this.OnAnchorLayoutUpdated;
					this._anchor.IsVisibleChanged -= this.OnAnchorIsVisibleChanged;
				}

				this._anchor = value;
				if (this._anchor != null)
				{
					PopupHostView? ancestor = this.EnumerateAncestors().OfType<PopupHostView>().FirstOrDefault();
					this._anchorPos = this._anchor.TranslatePoint(new Point(), ancestor);
					this._anchorSize = this._anchor.RenderSize;
					this._anchor.LayoutUpdated += this.OnAnchorLayoutUpdated;
					this._anchor.IsVisibleChanged += this.OnAnchorIsVisibleChanged;
				}
			}
		}

		/// <summary>
		/// DataContext must be a PopupViewModel, since the direct cast throws otherwise. The anchor
		/// view is looked up from vm.Anchor with the parent's view passed as the second argument,
		/// then narrowed to its first descendant marked IsAnchor. If no view is found, Anchor
		/// becomes null and the old anchor is detached.
		/// </summary>
		internal void UpdateAnchor()
		{
			PopupViewModel vm = (PopupViewModel)base.DataContext!;
			FrameworkElement anchorView = ViewLocator.FindView(vm.Anchor, ViewLocator.FindView(vm.Parent, null));
			FrameworkElement anchor = anchorView?.EnumerateDescendantsDepthFirst().OfType<FrameworkElement>()
				                .FirstOrDefault(GetIsAnchor) ?? anchorView;
			this.Anchor = anchor;
		}

		/// <summary>
		/// LayoutUpdated fires after any layout pass, not only ones that touch the anchor, so the
		/// current position and size are compared with the cached ones and PlacePopup runs only on
		/// a change. Example: with the anchor cached at (100,40) and size 80x20, an unrelated pass
		/// leaves both equal and returns, while a scroll to (100,10) updates the cache and places
		/// the popup again.
		/// </summary>
		private void OnAnchorLayoutUpdated(object? sender, EventArgs e)
		{
			if (this.Vm?.Host == null)
				return;
			PopupHostView? ancestor = this.EnumerateAncestors().OfType<PopupHostView>().FirstOrDefault();
			Point point = this._anchor!.TranslatePoint(new Point(), ancestor);
			Size size = this._anchor!.RenderSize;
			if (point == this._anchorPos && size == this._anchorSize)
				return;
			this._anchorPos = point;
			this._anchorSize = size;
			ancestor?.PlacePopup(this);
		}

		/// <summary>
		/// Visibility changes place the popup again unconditionally, without the position
		/// comparison and without refreshing the cached position and size.
		/// </summary>
		private void OnAnchorIsVisibleChanged(object? sender, DependencyPropertyChangedEventArgs e)
		{
			if (this.Vm?.Host == null)
				return;
			this.EnumerateAncestors().OfType<PopupHostView>().FirstOrDefault()?.PlacePopup(this);
		}

		internal Grid? Overlay { get; set; }

		internal Point OpenPos { get; set; }

		/// <summary>
		/// _anchorPos is in the coordinate space of the nearest PopupHostView ancestor; both caches
		/// are written only by the Anchor setter and OnAnchorLayoutUpdated.
		/// </summary>
		private FrameworkElement? _anchor;
		private Point _anchorPos;
		private Size _anchorSize;
	}
}
