/*
 * Captures and reapplies a window's placement: the fullscreen flag, the WindowState, the restore
 * bounds and an Aero snap to the left or right half. SetFrom reads these values from a live
 * window, inferring a snap from the monitor's work area. RestoreOn writes them back, keeping at
 * least half of the window on the virtual screen. The class is serializable, cloneable and
 * compared by value over all six properties.
 */
namespace CALREFEN.UI.ResultView
{
    using Math = System.Math;

    using CALREFEN.Common;
    using System;
    using System.Windows;
    using Control = System.Windows.Controls.Control;

    [Serializable]
    public class WindowStateData : ICloneable<WindowStateData>, System.ICloneable, IEquatable<WindowStateData>
    {
        public bool IsFullscreen { get; set; }

        public WindowState State { get; set; }

        public Rect RestoreBounds { get; set; }

        public bool IsAeroLeftSnapped { get; set; }

        public bool IsAeroRightSnapped { get; set; }

        public int AeroSnappedLeft { get; set; }

        public void RestoreOn(Window window)
        {
            // The cases are checked in priority order: snapped, then fullscreen, then maximized,
            // then normal; each earlier branch returns.
            if (IsAeroLeftSnapped || IsAeroRightSnapped)
            {
                RestorePlacementOn(window);
                // Snapping is reproduced by simulating Win+Left or Win+Right after placement. The
                // left edge is then queued at Input priority to go back to the saved snapped
                // position, coerced onto the screen.
                CALREFEN.UI.Win32Interop.InputSimulator.InputSimulator.SimulateModifiedKeyStroke(CALREFEN.UI.WPF.Win32Interop.InputSimulator.VirtualKeyCode.LWIN, IsAeroLeftSnapped ? CALREFEN.UI.WPF.Win32Interop.InputSimulator.VirtualKeyCode.LEFT : CALREFEN.UI.WPF.Win32Interop.InputSimulator.VirtualKeyCode.RIGHT);
                window.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
                                                                                                             {
                                                                                                                 if (window.Left != AeroSnappedLeft) window.Left = CoercedLeft(window, AeroSnappedLeft);
                                                                                                             }));
                return;
            }

            if (IsFullscreen)
            {
                // Fullscreen is switched off while the window is hidden, so the placement is
                // applied to the non-fullscreen window; then the flag is switched back on.
                window.Hide();
                CALREFEN.UI.WPF.Behaviors.CustomWindowBehavior.SetIsFullscreen(window, false);
                RestorePlacementOn(window);
                CALREFEN.UI.WPF.Behaviors.CustomWindowBehavior.SetIsFullscreen(window, IsFullscreen);
                window.Show();
                return;
            }

            if (State == WindowState.Maximized)
            {
                window.Hide();
                // Placement is set before maximizing, so the saved bounds become the size the
                // window returns to when it is later restored.
                RestorePlacementOn(window);
                CALREFEN.UI.WPF.Behaviors.CustomWindowBehavior.SetIsFullscreen(window, IsFullscreen);
                window.WindowState = WindowState.Maximized;
                window.Show();
                return;
            }

            // A normal window only gets its placement and fullscreen flag; no hide or show is
            // needed.
            RestorePlacementOn(window);
            CALREFEN.UI.WPF.Behaviors.CustomWindowBehavior.SetIsFullscreen(window, IsFullscreen);
            window.WindowState = WindowState.Normal;
        }

        private void RestorePlacementOn(Window window)
        {
            // A zero width or height, as in a default Rect, keeps the current size; otherwise the
            // size is capped to the virtual screen.
            if (RestoreBounds.Width > 0) window.Width = Math.Min(RestoreBounds.Width, SystemParameters.VirtualScreenWidth);
            if (RestoreBounds.Height > 0) window.Height = Math.Min(RestoreBounds.Height, SystemParameters.VirtualScreenHeight);

            window.Left = CoercedLeft(window, RestoreBounds.X);
            // Top uses the same half-window rule as CoercedLeft, applied to the vertical extent of
            // the virtual screen.
            window.Top = Math.Max(SystemParameters.VirtualScreenTop - window.Height / 2, Math.Min(SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight - window.Height / 2, RestoreBounds.Y));
        }

        private static double CoercedLeft(Window window, double left)
        {
            // Clamps the left edge so at least half the window stays inside the virtual screen.
            // For a screen from 0 to 1920 and a window 800 wide, the range is -400 to 1520, so a
            // saved left of 3000 becomes 1520.
            return Math.Max(SystemParameters.VirtualScreenLeft - window.Width / 2, Math.Min(SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth - window.Width / 2, left));
        }

        public void SetFrom(Window window)
        {
            IsFullscreen = CALREFEN.UI.WPF.Behaviors.CustomWindowBehavior.GetIsFullscreen(window);
            State = window.WindowState;
            RestoreBounds = window.RestoreBounds;
            // The snap fields are reset first, so a window that is no longer snapped does not keep
            // old values.
            IsAeroLeftSnapped = false;
            IsAeroRightSnapped = false;
            AeroSnappedLeft = 0;

            // A normal window whose actual bounds differ from RestoreBounds is treated as snapped,
            // because it is shown at a size other than its restore size.
            if (!IsFullscreen && State == WindowState.Normal && RestoreBounds != new Rect(window.Left, window.Top, window.Width, window.Height))
            {
                AeroSnappedLeft = (int)window.Left;

                var handle = new System.Windows.Interop.WindowInteropHelper(window).Handle;
                var monitorInfo = new CALREFEN.UI.WPF.Win32Interop.MONITORINFO();
                // Looks up the work area of the monitor nearest to the window.
                CALREFEN.UI.WPF.Win32Interop.NativeFunctions.GetMonitorInfo(CALREFEN.UI.WPF.Win32Interop.NativeFunctions.MonitorFromWindow(handle, CALREFEN.UI.WPF.Win32Interop.NativeFunctions.MONITOR_DEFAULTTONEAREST), monitorInfo);

                IsAeroRightSnapped = (int)(window.Left + window.Width) == monitorInfo.rcWork.right;   // if the window edge is the work area boundary, the window may be snapped on the right.
                IsAeroLeftSnapped = !IsAeroRightSnapped;                                               // if the window is not at the right edge, the window may be snapped on the left.
            }
        }

        public static void RestoreWindowOrCenterOnPrimaryScreen(Window window, WindowStateData windowStateData)
        {
            if (windowStateData != null)
            {
                windowStateData.RestoreOn(window);
            }
            else
            {
                // Without saved data the window is centred on the primary screen; a screen 1920
                // wide and a window 800 wide give a Left of 560.
                window.Left = (SystemParameters.FullPrimaryScreenWidth - window.Width) / 2;
                window.Top = (SystemParameters.FullPrimaryScreenHeight - window.Height) / 2;
            }
        }

        public WindowStateData()
        {
        }

        public WindowStateData(Window window)
        {
            SetFrom(window);
        }

        public WindowStateData Clone()
        {
            // All six properties are value types, so the clone shares no state with this instance.
            return new WindowStateData
                   {
                       IsFullscreen = IsFullscreen,
                       State = State,
                       RestoreBounds = RestoreBounds,
                       IsAeroLeftSnapped = IsAeroLeftSnapped,
                       IsAeroRightSnapped = IsAeroRightSnapped,
                       AeroSnappedLeft = AeroSnappedLeft
                   };
        }

        object System.ICloneable.Clone() => Clone();

        public bool Equals(WindowStateData other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;

            return IsFullscreen.Equals(other.IsFullscreen) &&
                   State == other.State &&
                   RestoreBounds.Equals(other.RestoreBounds) &&
                   IsAeroLeftSnapped.Equals(other.IsAeroLeftSnapped) &&
                   IsAeroRightSnapped.Equals(other.IsAeroRightSnapped) &&
                   AeroSnappedLeft == other.AeroSnappedLeft;
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.GetType() == GetType() && Equals((WindowStateData)obj);
        }

        public override int GetHashCode()
        {
            // The unchecked block lets the multiplications by 397 wrap on overflow instead of
            // throwing; the same six properties as in Equals are mixed in.
            unchecked
            {
                var hashCode = IsFullscreen.GetHashCode();
                hashCode = (hashCode * 397) ^ (int)State;
                hashCode = (hashCode * 397) ^ RestoreBounds.GetHashCode();
                hashCode = (hashCode * 397) ^ IsAeroLeftSnapped.GetHashCode();
                hashCode = (hashCode * 397) ^ IsAeroRightSnapped.GetHashCode();
                hashCode = (hashCode * 397) ^ AeroSnappedLeft;
                return hashCode;
            }
        }

        /// <summary>
        /// Resolves to object.Equals, which treats two nulls as equal and otherwise calls the
        /// overridden Equals.
        /// </summary>
        public static bool operator ==(WindowStateData left, WindowStateData right) => Equals(left, right);

        public static bool operator !=(WindowStateData left, WindowStateData right) => !Equals(left, right);

    }
}
