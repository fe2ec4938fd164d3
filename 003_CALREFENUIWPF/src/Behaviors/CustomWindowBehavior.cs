/*
 * Turns a WPF Window into a borderless window with custom chrome, driven by attached properties.
 * Setting IsEnabled to true sets WindowStyle to None, hooks the window's native message procedure,
 * and wires named template parts (close, minimize, maximize, restore and fullscreen buttons, a
 * resize grip and a fallback border) to commands and visibility rules. The static HwndHook finds
 * its window through the locked WindowsByHwnd map and answers non-client messages. It removes the
 * standard frame, computes resize edges and caption areas for hit testing, and keeps DWM margins
 * and the fallback border current. The hook is added at once if a handle already exists, otherwise
 * on SourceInitialized, and parts are configured on Loaded. Unloaded detaches everything again.
 * Private attached properties hold each window's handle, its HwndSource, and a flag that mutes
 * state-change handling while fullscreen switching minimizes and maximizes windows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using CALREFEN.Toolkit;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Controls;
using CALREFEN.UI.WPF.Win32Interop;

namespace CALREFEN.UI.WPF.Behaviors;

public static partial class CustomWindowBehavior {
    public static bool GetIsEnabled(Window window) {
        return (bool) window.GetValue(IsEnabledProperty);
    }

    public static void SetIsEnabled(Window window, bool value) {
        window.SetValue(IsEnabledProperty, value);
    }

    /// <summary>
    /// Defaults to false. The change handler runs OnAttached only when the new value equals true,
    /// and OnDetaching for any other value.
    /// </summary>
    public static readonly DependencyProperty IsEnabledProperty =
        DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(CustomWindowBehavior),
            new PropertyMetadata(false, OnIsEnabledPropertyChanged));

    private static void OnIsEnabledPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
        var window = (Window) d;
        if (Equals(e.NewValue, true)) OnAttached(window);
        else OnDetaching(window);
    }

    public static bool GetIsFullscreen(Window window) {
        return (bool) window.GetValue(IsFullscreenProperty);
    }

    public static void SetIsFullscreen(Window window, bool value) {
        window.SetValue(IsFullscreenProperty, value);
    }


    /// <summary>
    /// No default value is given, so a bool property starts false. Every change goes through
    /// OnIsFullscreenPropertyChanged, which drives the native window state.
    /// </summary>
    public static readonly DependencyProperty IsFullscreenProperty =
        DependencyProperty.RegisterAttached("IsFullscreen", typeof(bool), typeof(CustomWindowBehavior),
            new PropertyMetadata(OnIsFullscreenPropertyChanged));

    /// <summary>
    /// Entering fullscreen records the state of every other window and sets the ignore flag on all
    /// CustomWindow instances, so the minimize and maximize below don't reach OnWindowStateChanged.
    /// Without the flag, the minimized state would set IsFullscreen back to false in the middle of
    /// the switch. Leaving fullscreen restores the window and re-applies the DWM margins with the
    /// one-pixel bottom margin.
    /// </summary>
    private static void OnIsFullscreenPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
        var window = (Window) d;
        var hwnd = GetHwnd(window);

        // The window is topmost only while fullscreen, and never when UserInterface.ShellMode is
        // set.
        window.Topmost = GetIsFullscreen(window) && !UserInterface.ShellMode;

        if (GetIsFullscreen(window)) {
            var windowStates = Application.Current.Windows.OfType<Window>().Where(x => x != window)
                .ToDictionary(x => x, x => x.WindowState);

            foreach (var w in Application.Current.Windows.OfType<CustomWindow>())
                SetIgnoreWindowStateChanged(w, true);

            // Minimizing first makes the following MAXIMIZE a real state change even when the
            // window was already maximized. The flag is cleared for this window just before
            // maximizing, so its own StateChanged refreshes its buttons.
            NativeFunctions.ShowWindow(hwnd, SW.SHOWMINNOACTIVE);
            SetIgnoreWindowStateChanged(window, false);
            NativeFunctions.ShowWindow(hwnd, SW.MAXIMIZE);

            foreach (var w in Application.Current.Windows.OfType<CustomWindow>())
                SetIgnoreWindowStateChanged(w, false);

            // Windows that were maximized before the switch are sent MAXIMIZE again. The snapshot
            // excludes the window being made fullscreen.
            foreach (var x in windowStates.Where(x => x.Value == WindowState.Maximized))
                NativeFunctions.ShowWindow(GetHwnd(x.Key), SW.MAXIMIZE);
        } else {
            NativeFunctions.ShowWindow(hwnd, SW.RESTORE);
            ExtendFrameIntoClientArea(window, hwnd);
        }
    }

    public static bool GetShowFullscreenButton(Window window) {
        return (bool) window.GetValue(ShowFullscreenButtonProperty);
    }

    public static void SetShowFullscreenButton(Window window, bool value) {
        window.SetValue(ShowFullscreenButtonProperty, value);
    }


    /// <summary>
    /// Defaults to true. Changing it reruns OnWindowStateChanged, so the fullscreen button's
    /// visibility is recomputed immediately.
    /// </summary>
    public static readonly DependencyProperty ShowFullscreenButtonProperty =
        DependencyProperty.RegisterAttached("ShowFullscreenButton", typeof(bool), typeof(CustomWindowBehavior),
            new PropertyMetadata(true, OnShowFullscreenButtonPropertyChanged));

    private static void OnShowFullscreenButtonPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
        OnWindowStateChanged(d, EventArgs.Empty);
    }

    public static double GetResizeBorderWidth(Window window) {
        return (double) window.GetValue(ResizeBorderWidthProperty);
    }

    public static void SetResizeBorderWidth(Window window, double value) {
        window.SetValue(ResizeBorderWidthProperty, value);
    }

    /// <summary>
    /// Width in logical units of the edge band that HitTestNca reports as resize borders. Defaults
    /// to 8 and is treated as 0 while the window is maximized.
    /// </summary>
    public static readonly DependencyProperty ResizeBorderWidthProperty =
        DependencyProperty.RegisterAttached("ResizeBorderWidth", typeof(double), typeof(CustomWindowBehavior),
            new PropertyMetadata(8D));

    public static string GetTitleBarName(Window window) {
        return (string) window.GetValue(TitleBarNameProperty);
    }

    public static void SetTitleBarName(Window window, string value) {
        window.SetValue(TitleBarNameProperty, value);
    }

    /// <summary>
    /// Used as a prefix rather than an exact name. Any element under the pointer whose Name starts
    /// with this value is reported as caption, so several title bar elements can share it. The
    /// other part names are matched exactly through FindName.
    /// </summary>
    public static readonly DependencyProperty TitleBarNameProperty =
        DependencyProperty.RegisterAttached("TitleBarName", typeof(string),
            typeof(CustomWindowBehavior), new PropertyMetadata("_titleBar"));

    public static string GetResizeGripName(Window window) {
        return (string) window.GetValue(ResizeGripNameProperty);
    }

    public static void SetResizeGripName(Window window, string value) {
        window.SetValue(ResizeGripNameProperty, value);
    }

    public static readonly DependencyProperty ResizeGripNameProperty =
        DependencyProperty.RegisterAttached("ResizeGripName", typeof(string),
            typeof(CustomWindowBehavior), new PropertyMetadata("_resizeGrip"));

    public static string GetCloseButtonName(Window window) {
        return (string) window.GetValue(CloseButtonNameProperty);
    }

    public static void SetCloseButtonName(Window window, string value) {
        window.SetValue(CloseButtonNameProperty, value);
    }

    public static readonly DependencyProperty CloseButtonNameProperty =
        DependencyProperty.RegisterAttached("CloseButtonName", typeof(string),
            typeof(CustomWindowBehavior), new PropertyMetadata("_closeButton"));

    public static string GetMinimizeButtonName(Window window) {
        return (string) window.GetValue(MinimizeButtonNameProperty);
    }

    public static void SetMinimizeButtonName(Window window, string value) {
        window.SetValue(MinimizeButtonNameProperty, value);
    }

    public static readonly DependencyProperty MinimizeButtonNameProperty =
        DependencyProperty.RegisterAttached("MinimizeButtonName", typeof(string),
            typeof(CustomWindowBehavior), new PropertyMetadata("_minimizeButton"));

    public static string GetMaximizeButtonName(Window window) {
        return (string) window.GetValue(MaximizeButtonNameProperty);
    }

    public static void SetMaximizeButtonName(Window window, string value) {
        window.SetValue(MaximizeButtonNameProperty, value);
    }

    public static readonly DependencyProperty MaximizeButtonNameProperty =
        DependencyProperty.RegisterAttached("MaximizeButtonName", typeof(string),
            typeof(CustomWindowBehavior), new PropertyMetadata("_maximizeButton"));

    public static bool GetShowMaximizeButton(Window window) {
        return (bool) window.GetValue(ShowMaximizeButtonProperty);
    }

    public static void SetShowMaximizeButton(Window window, bool value) {
        window.SetValue(ShowMaximizeButtonProperty, value);
    }
    
    /// <summary>
    /// Defaults to true. When false, the maximize button stays collapsed in every state, and a
    /// change immediately reruns OnWindowStateChanged.
    /// </summary>
    public static readonly DependencyProperty ShowMaximizeButtonProperty =
        DependencyProperty.RegisterAttached("ShowMaximizeButton", typeof(bool),
            typeof(CustomWindowBehavior), new PropertyMetadata(true, OnShowMaximizeButtonPropertyChanged));

    private static void OnShowMaximizeButtonPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
        OnWindowStateChanged(d, EventArgs.Empty);
    }

    public static string GetRestoreButtonName(Window window) {
        return (string) window.GetValue(RestoreButtonNameProperty);
    }

    public static void SetRestoreButtonName(Window window, string value) {
        window.SetValue(RestoreButtonNameProperty, value);
    }

    public static readonly DependencyProperty RestoreButtonNameProperty =
        DependencyProperty.RegisterAttached("RestoreButtonName", typeof(string),
            typeof(CustomWindowBehavior), new PropertyMetadata("_restoreButton"));

    public static string GetFullscreenButtonName(Window window) {
        return (string) window.GetValue(FullscreenButtonNameProperty);
    }

    public static void SetFullscreenButtonName(Window window, string value) {
        window.SetValue(FullscreenButtonNameProperty, value);
    }

    public static readonly DependencyProperty FullscreenButtonNameProperty =
        DependencyProperty.RegisterAttached("FullscreenButtonName", typeof(string),
            typeof(CustomWindowBehavior), new PropertyMetadata("_fullscreenButton"));

    public static string GetNoDwmBorderName(Window window) {
        return (string) window.GetValue(NoDwmBorderNameProperty);
    }

    public static void SetNoDwmBorderName(Window window, string value) {
        window.SetValue(NoDwmBorderNameProperty, value);
    }

    public static readonly DependencyProperty NoDwmBorderNameProperty =
        DependencyProperty.RegisterAttached("NoDwmBorderName", typeof(string),
            typeof(CustomWindowBehavior), new PropertyMetadata("_noDwmBorder"));

    /// <summary>
    /// Each step waits for its prerequisite. The hook needs a native handle, so it is deferred to
    /// SourceInitialized if none exists yet. Part lookup needs the template, so it is deferred to
    /// Loaded.
    /// </summary>
    private static void OnAttached(Window window) {
        if (new WindowInteropHelper(window).Handle != IntPtr.Zero) AddHwndHook(window);
        else window.SourceInitialized += OnWindowSourceInitialized;

        if (window.IsLoaded) ConfigureSpecialWindowParts(window);
        else window.Loaded += OnWindowLoaded;

        window.Unloaded += OnWindowUnloaded;

        // WindowStyle property must be None for a borderless window
        window.WindowStyle = WindowStyle.None;

        // CanResize keeps the window sizable, so the edge codes returned by HitTestNca can resize
        // it.
        window.ResizeMode = ResizeMode.CanResize;
    }

    /// <summary>
    /// Also runs on Unloaded, so an unloaded window stops being managed even while IsEnabled stays
    /// true. Removing a handler that was never added has no effect, so this is harmless when attach
    /// stopped halfway.
    /// </summary>
    private static void OnDetaching(Window window) {
        RemoveHwndHook(window);
        window.Loaded -= OnWindowLoaded;
        window.Unloaded -= OnWindowUnloaded;
        window.StateChanged -= OnWindowStateChanged;
        window.SourceInitialized -= OnWindowSourceInitialized;
    }

    /// <summary>
    /// Lets the static HwndHook find the Window for a native handle, since the hook receives only
    /// the handle. Every access locks the dictionary itself.
    /// </summary>
    private static readonly Dictionary<IntPtr, Window> WindowsByHwnd = new();

    private static void AddHwndHook(Window window) {
        // PresentationSource.FromVisual can return null. In that case no hook is added, but the
        // handle is still stored and mapped.
        var hwndSource = (HwndSource) PresentationSource.FromVisual(window);
        SetHwndSource(window, hwndSource);
        if (hwndSource != null) hwndSource.AddHook(HwndHook);

        var hwnd = new WindowInteropHelper(window).Handle;
        SetHwnd(window, hwnd);

        lock (WindowsByHwnd) {
            // The ContainsKey check keeps a second AddHwndHook for the same handle from throwing
            // on a duplicate key.
            if (!WindowsByHwnd.ContainsKey(hwnd)) WindowsByHwnd.Add(hwnd, window);
        }
    }

    /// <summary>
    /// Uses the HwndSource and handle stored at attach time rather than looking them up again, so
    /// the hook is removed from the same source it was added to.
    /// </summary>
    private static void RemoveHwndHook(Window window) {
        var hwndSource = GetHwndSource(window);
        if (hwndSource != null) hwndSource.RemoveHook(HwndHook);

        lock (WindowsByHwnd) {
            WindowsByHwnd.Remove(GetHwnd(window));
        }
    }

    private static void OnWindowSourceInitialized(object sender, EventArgs e) {
        AddHwndHook((Window) sender);
    }

    private static void OnWindowUnloaded(object sender, EventArgs e) {
        OnDetaching((Window) sender);
    }

    /// <summary>
    /// Messages for handles not in WindowsByHwnd return zero with handled left false, so default
    /// processing runs. For known windows, only the listed messages are intercepted.
    /// </summary>
    private static IntPtr HwndHook(IntPtr hwnd, int message, IntPtr wParam, IntPtr lParam, ref bool handled) {
        var messageResult = IntPtr.Zero;

        Window window;
        lock (WindowsByHwnd) {
            if (!WindowsByHwnd.TryGetValue(hwnd, out window)) return messageResult;
        }

        switch ((WM) message) {
            // Marking NCCALCSIZE handled with a zero result makes the client area cover the whole
            // window rectangle, which removes the standard frame and title bar.
            case WM.NCCALCSIZE:
                handled = true;
                break;
            // Default non-client painting is suppressed. Instead the fallback border is refreshed
            // and the DWM margins are applied again.
            case WM.NCPAINT:
                UpdateNoDwmBorderVisibility(window);
                ExtendFrameIntoClientArea(window, hwnd);
                handled = true;
                break;
            // Not marked handled, so default processing still follows the border update.
            case WM.DWMCOMPOSITIONCHANGED:
                UpdateNoDwmBorderVisibility(window);
                break;
            case WM.NCACTIVATE:
                // the native behaviour here is to draw an inconsistent (different appearance) title bar if the window is
                // active vs inactive.  Besides being ugly this is problematic with DWM glass, because DefWindowProc
                // doesn't know how to draw DrawWindowProc inputs and the glass is rendered black.
                // prevent this by disabling NCACTIVATE and invalidating the window area
                UpdateNoDwmBorderVisibility(window);
                // wParam is passed through, so the active or inactive state still changes. The -1
                // lParam tells DefWindowProc not to repaint the non-client area.
                messageResult = NativeFunctions.DefWindowProc(hwnd, message, wParam, new IntPtr(-1));
                handled = true;
                break;
            case WM.GETMINMAXINFO:
                // Sizing limits for maximize and drag are filled in by WmGetMinMaxInfo, which
                // receives the window so it can read its properties.
                WmGetMinMaxInfo(hwnd, lParam, window);
                handled = true;
                break;
            case WM.NCHITTEST:
                // lParam holds the pointer position in screen device pixels, and GetWindowRect
                // gives the window rectangle in the same units. HitTestNca converts both to
                // logical units.
                var mousePosition = new Point(Util.GetXlparam(lParam), Util.GetYlparam(lParam));

                var windowPosition = Util.GetWindowRect(hwnd);

                handled = true;
                messageResult = new IntPtr(HitTestNca(hwnd, mousePosition, windowPosition, window));
                break;
        }

        return messageResult;
    }

    /// <summary>
    /// Applied only when the OS major version is 6 or higher. A one-pixel bottom margin is extended
    /// while windowed and none in fullscreen, with zero on the other three sides.
    /// </summary>
    private static void ExtendFrameIntoClientArea(Window window, IntPtr hwnd) {
        if (Environment.OSVersion.Version.Major >= 6) {
            var margins = new MARGINS {
                cxBottomHeight = !GetIsFullscreen(window) ? 1 : 0,

                cxLeftWidth = 0,
                cxRightWidth = 0,
                cxTopHeight = 0
            };

            NativeFunctions.DwmExtendFrameIntoClientArea(hwnd, ref margins);
        }
    }

    /// <summary>
    /// Sorts the pointer into a 3×3 grid of edge bands and the interior. Example with border 8 and
    /// logical window left 100, top 50, right 900, bottom 650: point (104, 52) has Y in [50, 58)
    /// and X in [100, 108), so row 0, col 0 gives HT.TOPLEFT. Point (400, 300) falls in row 1, col
    /// 1, which gives CLIENT and goes on to the element test.
    /// </summary>
    private static int HitTestNca(IntPtr hWnd, Point deviceMousePosition, Rect deviceWindowPosition, Window window) {
        var logicalMousePosition = Util.DeviceToLogical(deviceMousePosition, hWnd);

        var logicalWindow = Util.DeviceToLogical(deviceWindowPosition, hWnd);

        var maximized = window.WindowState == WindowState.Maximized;

        var row = 1;
        var col = 1;
        var onResizeBorder = false;

        // While maximized the band is 0, so every range test below is empty and each point lands
        // in the client cell.
        var borderSize = maximized ? 0 : GetResizeBorderWidth(window);

        // Determine if the point is at the top or bottom of the window
        if (logicalMousePosition.Y >= logicalWindow.Top &&
            logicalMousePosition.Y < logicalWindow.Top + borderSize) {
            onResizeBorder = logicalMousePosition.Y < logicalWindow.Top + borderSize;
            row = 0;
        } else if (logicalMousePosition.Y < logicalWindow.Bottom &&
                   logicalMousePosition.Y >= logicalWindow.Bottom - borderSize)
            row = 2;

        if (logicalMousePosition.X >= logicalWindow.Left &&
            logicalMousePosition.X < logicalWindow.Left + borderSize)
            col = 0;
        else if (logicalMousePosition.X < logicalWindow.Right &&
                 logicalMousePosition.X >= logicalWindow.Right - borderSize)
            col = 2;

        // adjust if the mouse is in a corner
        if (row == 0 && col != 1 && !onResizeBorder)
            // treat the corners as the edge unless we're actually on the resizing corner
            row = 1;

        var hitTests = new[,] {
            {
                HT.TOPLEFT, HT.TOP, HT.TOPRIGHT
            },
            {HT.LEFT, HT.CLIENT, HT.RIGHT},
            {
                HT.BOTTOMLEFT, HT.BOTTOM, HT.BOTTOMRIGHT
            }
        };


        if (hitTests[row, col] == HT.TOP && !onResizeBorder) {
            hitTests[row, col] = HT.CLIENT;
        }

        var hitResult = hitTests[row, col];
        // determine what part of the window the mouse is over
        if (hitResult == HT.CLIENT) {
            // some things we don't want treated as the caption
            var pos = deviceMousePosition;
            // InputHitTest expects coordinates relative to the window. The screen device point is
            // therefore shifted by the window's device origin before it is converted to logical
            // units.
            pos.Offset(-deviceWindowPosition.X, -deviceWindowPosition.Y);
            pos = Util.DeviceToLogical(pos, hWnd);

            var result = window.InputHitTest(pos);

            // Only the element directly under the pointer is tested, not its ancestors. A child
            // inside the title bar whose own name lacks the prefix keeps client behaviour. A
            // ForceCursor window skips this mapping entirely.
            if (result is FrameworkElement && !window.ForceCursor) {
                var titleBarName = GetTitleBarName(window);
                if (titleBarName != null && ((FrameworkElement) result).Name?.StartsWith(titleBarName) == true)
                    hitResult = HT.CAPTION;
                else if (((FrameworkElement) result).Name == GetResizeGripName(window))
                    hitResult = HT.BOTTOMRIGHT;
            }
        }

        return (int) hitResult;
    }

    /// <summary>
    /// The named element must be a Border, or nothing happens. It is shown when DWM composition is
    /// off, and also on an OS major version below 6, where enabled stays false.
    /// </summary>
    private static void UpdateNoDwmBorderVisibility(Window window) {
        var border = FindName(window, GetNoDwmBorderName(window)) as Border;
        if (border == null) return;

        var enabled = false;
        if (Environment.OSVersion.Version.Major >= 6) NativeFunctions.DwmIsCompositionEnabled(out enabled);

        border.Visibility = !enabled ? Visibility.Visible : Visibility.Collapsed;
    }

    private static void OnWindowLoaded(object sender, RoutedEventArgs e) {
        ConfigureSpecialWindowParts((Window) sender);
    }

    /// <summary>
    /// Looks in the window's template first and falls back to the window's own name scope. A null
    /// name returns null without a lookup.
    /// </summary>
    private static object FindName(Window window, string name) {
        if (name == null) return null;

        if (window.Template == null) return window.FindName(name);

        return window.Template.FindName(name, window) ?? window.FindName(name);
    }

    /// <summary>
    /// A command is assigned only to buttons that have none, so markup can supply its own. Minimize
    /// and maximize become unavailable in the state they would set. Restore returns to Normal and
    /// clears fullscreen.
    /// </summary>
    private static void ConfigureSpecialWindowParts(Window window) {
        if (FindName(window, GetCloseButtonName(window)) is Button closeButton && closeButton.Command == null)
            closeButton.Command = new RelayCommand(p => window.Close());

        if (FindName(window, GetMinimizeButtonName(window)) is Button minimizeButton &&
            minimizeButton.Command == null)
            minimizeButton.Command = new RelayCommand(p => window.WindowState = WindowState.Minimized,
                p => window.WindowState != WindowState.Minimized);

        if (FindName(window, GetMaximizeButtonName(window)) is Button maximizeButton &&
            maximizeButton.Command == null)
            maximizeButton.Command = new RelayCommand(p => window.WindowState = WindowState.Maximized,
                p => window.WindowState != WindowState.Maximized);

        var restoreButton = FindName(window, GetRestoreButtonName(window)) as Button;
        if (restoreButton != null && restoreButton.Command == null)
            restoreButton.Command = new RelayCommand(p => {
                    window.WindowState = WindowState.Normal;
                    // If the state change has already cleared IsFullscreen through
                    // OnWindowStateChanged, setting false again raises no change callback.
                    SetIsFullscreen(window, false);
                },
                p => window.WindowState != WindowState.Normal);

        var fullscreenButton = FindName(window, GetFullscreenButtonName(window)) as Button;
        if (fullscreenButton != null && fullscreenButton.Command == null)
            fullscreenButton.Command = new RelayCommand(p => SetIsFullscreen(window, true),
                p => !GetIsFullscreen(window));

        // F11 toggles fullscreen through the buttons' commands, calling Execute directly without
        // checking CanExecute. It leaves fullscreen only when a restore button with a command
        // exists.
        if (fullscreenButton != null)
            window.InputBindings.Add(new KeyBinding(
                new RelayCommand(p => {
                        if (!GetIsFullscreen(window) && fullscreenButton.Command != null)
                            fullscreenButton.Command.Execute(null);
                        else if (GetIsFullscreen(window)) restoreButton?.Command?.Execute(null);
                    }),
                Key.F11, ModifierKeys.None));
        // The resize grip won't work for sizing due to the WM_NCCALCSIZE setup.  We'll handle things ourselves
        if (FindName(window, GetResizeGripName(window)) is UIElement resizeGrip)
            resizeGrip.Visibility =
                window.WindowState == WindowState.Maximized ? Visibility.Collapsed : Visibility.Visible;

        // Update the commands when the window state changes
        window.StateChanged += OnWindowStateChanged;
        // Called once right after subscribing, so buttons and the grip match the window's current
        // state. A null EventArgs is fine because the handler never reads it.
        OnWindowStateChanged(window, null);
    }

    /// <summary>
    /// Skipped while the ignore flag is set during a fullscreen switch. Any state other than
    /// Maximized clears IsFullscreen, which runs its change handler and restores the window.
    /// </summary>
    private static void OnWindowStateChanged(object sender, EventArgs e) {
        var window = (Window) sender;
        if (GetIgnoreWindowStateChanged(window)) // Temporarily ignore the event
            return;

        if (FindName(window, GetResizeGripName(window)) is UIElement resizeGrip)
            resizeGrip.Visibility =
                window.WindowState == WindowState.Maximized ? Visibility.Collapsed : Visibility.Visible;

        var minimizeButton = FindName(window, GetMinimizeButtonName(window)) as Button;
        var maximizeButton = FindName(window, GetMaximizeButtonName(window)) as Button;
        var restoreButton = FindName(window, GetRestoreButtonName(window)) as Button;
        var fullscreenButton = FindName(window, GetFullscreenButtonName(window)) as Button;

        if (window.WindowState != WindowState.Maximized) {
            SetIsFullscreen(window, false);
        }

        // The minimize button is collapsed while fullscreen.
        if (minimizeButton != null) {
            (minimizeButton.Command as RelayCommand)?.Update();
            // if we're in a no chrome mode, do not display the minimize button as there's no taskbar
            minimizeButton.Visibility = GetIsFullscreen(window) ? Visibility.Collapsed : Visibility.Visible;
        }

        if (maximizeButton != null) {
            (maximizeButton.Command as RelayCommand)?.Update();
            // Example: maximized with ShowMaximizeButton true gives Collapsed, and Normal with
            // ShowMaximizeButton false also gives Collapsed.
            maximizeButton.Visibility = window.WindowState == WindowState.Maximized ||
                                        !GetShowMaximizeButton(window)
                ? Visibility.Collapsed
                : Visibility.Visible;
        }

        if (restoreButton != null) {
            (restoreButton.Command as RelayCommand)?.Update();
            // Restore is visible only while maximized, which is the mirror of the maximize button.
            restoreButton.Visibility = window.WindowState == WindowState.Maximized
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        if (fullscreenButton != null) {
            (fullscreenButton.Command as RelayCommand)?.Update();
            // The fullscreen button is visible only when the window is not fullscreen and
            // ShowFullscreenButton is true.
            fullscreenButton.Visibility = !GetIsFullscreen(window) && GetShowFullscreenButton(window)
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
    }

    /// <summary>
    /// A private flag that defaults to false. OnIsFullscreenPropertyChanged sets it around its
    /// minimize and maximize calls.
    /// </summary>
    private static readonly DependencyProperty IgnoreWindowStateChangedProperty =
        DependencyProperty.RegisterAttached("IgnoreWindowStateChanged", typeof(bool),
            typeof(CustomWindowBehavior));

    private static bool GetIgnoreWindowStateChanged(Window window) {
        return (bool) window.GetValue(IgnoreWindowStateChangedProperty);
    }

    private static void SetIgnoreWindowStateChanged(Window window, bool value) {
        window.SetValue(IgnoreWindowStateChangedProperty, value);
    }

    /// <summary>
    /// The native handle stored by AddHwndHook. It stays IntPtr.Zero until the hook has been added,
    /// and is later used for map removal and ShowWindow calls.
    /// </summary>
    private static readonly DependencyProperty HwndProperty =
        DependencyProperty.RegisterAttached("Hwnd", typeof(IntPtr), typeof(CustomWindowBehavior));

    private static IntPtr GetHwnd(Window window) {
        return (IntPtr) window.GetValue(HwndProperty);
    }

    private static void SetHwnd(Window window, IntPtr value) {
        window.SetValue(HwndProperty, value);
    }

    /// <summary>
    /// The source the hook was added to, kept so RemoveHwndHook can remove the hook from that same
    /// source.
    /// </summary>
    private static readonly DependencyProperty HwndSourceProperty =
        DependencyProperty.RegisterAttached("HwndSource", typeof(HwndSource), typeof(CustomWindowBehavior));

    private static HwndSource GetHwndSource(Window window) {
        return (HwndSource) window.GetValue(HwndSourceProperty);
    }

    private static void SetHwndSource(Window window, HwndSource value) {
        window.SetValue(HwndSourceProperty, value);
    }
}
