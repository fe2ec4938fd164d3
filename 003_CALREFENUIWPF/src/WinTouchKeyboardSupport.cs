/*
 * Brings up the on-screen keyboard when a text or password box is touched, and on major version 10
 * or later slides the focused window so the focused input sits above the keyboard. Enable
 * registers class-wide touch handlers and starts a self-rescheduling poll on the application
 * dispatcher that reads the keyboard window's style and height. On a new focus, the poll stores
 * the window, its screen and original rect in static fields and animates
 * MoveForTouchKeyboardDelta, whose change callback moves the native window. When the keyboard
 * closes, the offset animates back to 0.
 */
using CALREFEN.Toolkit.Extensions;
using CALREFEN.UI.WPF.Extensions;
using CALREFEN.UI.WPF.TypeConversion;
using CALREFEN.UI.WPF.Win32Interop;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using System.Threading.Tasks;
using Forms = System.Windows.Forms;

namespace CALREFEN.UI.WPF
{
	using Math = System.Math;
	using Process = System.Diagnostics.Process;

	public static class WinTouchKeyboardSupport
	{
		/// <summary>
		/// Marks an ancestor whose whole screen area is centered above the keyboard in place of the
		/// focused box itself; false by default.
		/// </summary>
		public static readonly DependencyProperty IsTouchKeyboardScrollTargetProperty =
			DependencyProperty.RegisterAttached("IsTouchKeyboardScrollTarget", typeof(bool),
				typeof(WinTouchKeyboardSupport), new PropertyMetadata(false));

		/// <summary>
		/// Animated offset in pixels added to the window's stored original top; its change callback
		/// performs the native move, and 0 puts the window back.
		/// </summary>
		public static readonly DependencyProperty MoveForTouchKeyboardDeltaProperty =
			DependencyProperty.RegisterAttached("MoveForTouchKeyboardDelta", typeof(double), typeof(Window), new FrameworkPropertyMetadata(0.0, MoveForTouchKeyboardDeltaChanged));

		/// <summary>
		/// Window rect captured before the first move; the change callback always offsets from it,
		/// so repeated animations don't accumulate.
		/// </summary>
		public static readonly DependencyProperty MoveForTouchKeyboardOriginalWindowRectProperty =
			DependencyProperty.RegisterAttached("MoveForTouchKeyboardOriginalWindowRect", typeof(RECT), typeof(Window), new FrameworkPropertyMetadata(new RECT()));

		private static bool _isEnabled;
		/// <summary>
		/// Text or password box the poll last handled; a new move is computed only when focus
		/// changes away from it.
		/// </summary>
		private static FrameworkElement _focusedFwe;
		/// <summary>
		/// Window currently shifted for the keyboard, or null; also picks the 10 ms or 50 ms poll
		/// interval.
		/// </summary>
		private static Window _movedWindow;
		/// <summary>
		/// Rect of _movedWindow before any shift, used to undo the shift already applied when
		/// another element in the same window gets focus.
		/// </summary>
		private static RECT _movedWindowOriginalRect;
		/// <summary>
		/// Screen holding _movedWindow, fixed at the first move and cleared on restore.
		/// </summary>
		private static Forms.Screen _screen;

		public static bool GetIsTouchKeyboardScrollTarget(UIElement element)
		{
			return (bool)element.GetValue(IsTouchKeyboardScrollTargetProperty);
		}

		public static void SetIsTouchKeyboardScrollTarget(UIElement element, bool value)
		{
			element.SetValue(IsTouchKeyboardScrollTargetProperty, value);
		}

		public static void Enable()
		{
			// Repeat calls return here, so class handlers are registered and the poll is started
			// only once.
			if (_isEnabled)
			{
				return;
			}

			_isEnabled = true;

			// Version 10 and later get automatic invocation plus the window-moving poll; 6.2 only
			// opens the keyboard on touch and closes it on focus loss; other versions get nothing.
			if (Environment.OSVersion.Version.Major >= 10)
			{
				EnsureAutoInvokeIsEnabled();
				EventManager.RegisterClassHandler(typeof(TextBox), UIElement.TouchDownEvent, new RoutedEventHandler(OnTextBoxTouchDown));
				EventManager.RegisterClassHandler(typeof(PasswordBox), UIElement.TouchDownEvent, new RoutedEventHandler(OnTextBoxTouchDown));

				CheckForOnscreenKeyboardOpenOrClosed();
			}
			else if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 2)
			{
				EventManager.RegisterClassHandler(typeof(TextBox), UIElement.TouchDownEvent, new RoutedEventHandler(OnTextBoxTouchDown));
				EventManager.RegisterClassHandler(typeof(TextBox), UIElement.LostFocusEvent, new RoutedEventHandler(OnTextBoxLostFocus));
				EventManager.RegisterClassHandler(typeof(PasswordBox), UIElement.TouchDownEvent, new RoutedEventHandler(OnTextBoxTouchDown));
				EventManager.RegisterClassHandler(typeof(PasswordBox), UIElement.LostFocusEvent, new RoutedEventHandler(OnTextBoxLostFocus));
			}
		}

		private static void EnsureAutoInvokeIsEnabled()
		{
			// A missing key yields null and a missing value yields -1; either of these, or any
			// value but 1, triggers the write.
			if ((int?)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\TabletTip\1.7", "EnableDesktopModeAutoInvoke", -1) != 1)
			{
				Registry.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\TabletTip\1.7", "EnableDesktopModeAutoInvoke", 1);
				// Running keyboard processes are killed after the change; the next touch-down then
				// finds none and starts a new one.
				foreach (var tabTipProcess in Process.GetProcessesByName("TabTip"))
				{
					tabTipProcess.Kill();
				}
			}
		}

		// Starts the Windows on-screen keyboard
		public static void OpenOnscreenKeyboard()
		{
			var onscreenKeyboardProcessInfo = new ProcessStartInfo
			{
				FileName = @"C:\Program Files\Common Files\Microsoft Shared\ink\TabTip.exe",
			};
			Process.Start(onscreenKeyboardProcessInfo);
		}

		// sends a WM_SYSCOMMAND / SC_CLOSE message to TabTip
		public static void CloseOnscreenKeyboard()
		{
			int hWnd = GetTabTipWindowHandle();
			// Nothing is sent when the keyboard window isn't found.
			if (hWnd > 0)
			{
				const int WM_SYSCOMMAND = 0x0112;
				const int SC_CLOSE = 0xF060;
				NativeFunctions.SendMessage(new IntPtr(hWnd), WM_SYSCOMMAND, SC_CLOSE, 0);
			}
		}

		private static void OnTextBoxTouchDown(object sender, RoutedEventArgs e)
		{
			if (Environment.OSVersion.Version.Major >= 10)
			{
				EnsureAutoInvokeIsEnabled();
				// The keyboard is started only if no process is running; on older systems it is
				// started on every touch.
				if (!Process.GetProcessesByName("TabTip").Any())
				{
					OpenOnscreenKeyboard();
				}
			}
			else
			{
				OpenOnscreenKeyboard();
			}
		}

		private static void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
		{
			// Focus moving to another text or password box keeps the keyboard open.
			if (Keyboard.FocusedElement is TextBox || Keyboard.FocusedElement is PasswordBox)
			{
				return;
			}

			CloseOnscreenKeyboard();
		}

		private static void CheckForOnscreenKeyboardOpenOrClosed()
		{
			try
			{
				int tabTipWindowHandle = GetTabTipWindowHandle();
				if (tabTipWindowHandle > 0)
				{
					const uint ClosedTabTipWindowStyle = 0x9C000000;

					// An exact match with this style is read as closing; any other style counts as
					// open.
					if (NativeFunctions.GetWindowLong(new IntPtr(tabTipWindowHandle), -16) == ClosedTabTipWindowStyle)
					{
						// The On Screen Keyboard is closing. Restore the moved windows.
						RestoreMovedWindow();
					}
					else
					{
						// The On Screen Keyboard is open.

						var fwe = Keyboard.FocusedElement as TextBox ?? Keyboard.FocusedElement as PasswordBox as FrameworkElement;
						var window = fwe?.FirstAncestor<Window>();
						double tabTipHeight = GetTabTipHeight();

						// Only if the focused element or its parent windows was changed...
						if (fwe != _focusedFwe && fwe != null && window != null && tabTipHeight > 0)
						{
							// Restoring clears _movedWindow, so the new window is captured fresh
							// below.
							if (_movedWindow != window)
							{
								// If focused element is in a different window, restore the already moved windows.
								RestoreMovedWindow();
							}

							nint handle = new WindowInteropHelper(window).Handle;
							RECT currentWindowRect;
							NativeFunctions.GetWindowRect(handle, out currentWindowRect);

							_focusedFwe = fwe;
							// The nearest ancestor flagged as scroll target, or else the focused
							// element itself, is what gets centered.
							var elementInScrollView = fwe.EnumerateAncestors().OfType<FrameworkElement>().FirstOrDefault(GetIsTouchKeyboardScrollTarget) ?? fwe;
							// Screen-space rect built from the element's top-left and bottom-right
							// corners.
							var elementRect = new Rect(elementInScrollView.PointToScreen(new Point(0, 0)), elementInScrollView.PointToScreen(new Point(elementInScrollView.ActualWidth, elementInScrollView.ActualHeight)));

							if (_movedWindow == null)
							{
								_movedWindow = window;
								_screen = Forms.Screen.FromHandle(handle);
								_movedWindowOriginalRect = currentWindowRect;
								// Stored on the window as well, since the change callback reads
								// the original rect from this property rather than from the field.
								SetMoveForTouchKeyboardOriginalWindowRect(_movedWindow, currentWindowRect);
							}
							else
							{
								// The window is already moved, so calculate relative to its original position.
								elementRect.Y -= (currentWindowRect.top - _movedWindowOriginalRect.top);
								currentWindowRect = _movedWindowOriginalRect;
							}

							// Delta places the element's center midway in the screen height left
							// above the keyboard: screen 1080, keyboard 400 and center 700 give
							// 340 - 700 = -360.
							double delta = Math.Round((_screen.Bounds.Height - GetTabTipHeight()) * 0.5 - WindowsTypeConversions.CreateCalrefenRect(elementRect).Center().Y);
							double adjustedBottom = _screen.Bounds.Bottom - GetTabTipHeight();

							// Delta is held above two floors: the top edge stays on screen, and
							// the bottom edge stays at or below the keyboard top. The higher floor
							// wins: a window bottom of 1000 and a keyboard top of 680 force at
							// least -320.
							var animation = new DoubleAnimation(Math.Max(Math.Max(delta, _screen.Bounds.Top - currentWindowRect.top), adjustedBottom - currentWindowRect.bottom), new Duration(TimeSpan.FromMilliseconds(200)))
							{
								EasingFunction = new QuadraticEase()
							};

							// With no From value, the animation starts from the current offset, so
							// moving focus within an already moved window stays continuous.
							_movedWindow.BeginAnimation(MoveForTouchKeyboardDeltaProperty, animation);
						}
					}
				}
			}
			finally
			{
				// Reschedules itself after every pass, exceptions included; once no Application
				// exists, nothing is queued and the poll stops.
				Task.Delay(_movedWindow != null ? 10 : 50).ContinueWith(t => ThreadingOperations.BeginInvokeInAppThread(CheckForOnscreenKeyboardOpenOrClosed));
			}
		}

		private static void RestoreMovedWindow()
		{
			if (_movedWindow != null)
			{
				// Animating the offset back to 0 returns the window to its stored original rect.
				var animation = new DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(200)))
				{
					EasingFunction = new QuadraticEase()
				};
				_movedWindow.BeginAnimation(MoveForTouchKeyboardDeltaProperty, animation);

				// State is cleared at once, while the animation keeps running on the window
				// itself.
				_screen = null;
				_movedWindow = null;
				_focusedFwe = null;
			}
		}

		private static int GetTabTipWindowHandle()
		{
			// Looked up by window class name; callers treat a handle above 0 as found.
			return NativeFunctions.FindWindow("IPTIP_Main_Window", "");
		}

		private static double GetTabTipHeight()
		{
			int handle = GetTabTipWindowHandle();
			if (handle > 0 && NativeFunctions.GetWindowRect(new IntPtr(handle), out RECT rect))
			{
				// The keyboard height is its window rect height; 0 is returned when the window or
				// its rect can't be read.
				return rect.Height;
			}

			return 0;
		}

		// Get MoveForTouchKeyboardDelta dependency property
		public static double GetMoveForTouchKeyboardDelta(DependencyObject obj)
		{
			return (double)obj.GetValue(MoveForTouchKeyboardDeltaProperty);
		}

		// Set MoveForTouchKeyboardDelta dependency property
		public static void SetMoveForTouchKeyboardDelta(DependencyObject obj, double value)
		{
			obj.SetValue(MoveForTouchKeyboardDeltaProperty, value);
		}

		// Move Window when this property changes
		private static void MoveForTouchKeyboardDeltaChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			// Targets that aren't windows and values that aren't doubles are ignored.
			if (obj is not Window window)
			{
				return;
			}
			if (e.NewValue is not double)
			{
				return;
			}
			double delta = (double)e.NewValue;
			var originalRect = GetMoveForTouchKeyboardOriginalWindowRect(window);
			// Only the top shifts, truncated to whole pixels: original top 400 and delta -120.6
			// move the window to 280 with its size unchanged.
			originalRect.top += (int)delta;
			NativeFunctions.MoveWindow(new WindowInteropHelper(window).Handle, originalRect.left, originalRect.top, originalRect.Width, originalRect.Height, true);
		}

		// Get MoveForTouchKeyboardOriginalWindowRect dependency property
		public static RECT GetMoveForTouchKeyboardOriginalWindowRect(DependencyObject obj)
		{
			return (RECT)obj.GetValue(MoveForTouchKeyboardOriginalWindowRectProperty);
		}

		/// <summary>
		/// Set MoveForTouchKeyboardOriginalWindowRect dependency property
		/// </summary>
		public static void SetMoveForTouchKeyboardOriginalWindowRect(DependencyObject obj, RECT value)
		{
			obj.SetValue(MoveForTouchKeyboardOriginalWindowRectProperty, value);
		}
	}
}
