/*
 * Static, process-wide user interface settings, all plain auto-properties except
 * BetaBannerVisibility.
 */
using System.Globalization;
using System.Windows;
using CALREFEN.Babel;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit
{
    public static class UserInterface
    {
        public static bool IsInProcess { get; set; }

        public static bool IsGarmerio { get; set; }

        public static bool ShowComputedNaNValues {get; set; }

        public static ResultViewType[] SupportedLiveViewTypes { get; set; }

        public static ResultViewType[] SupportedHistoricalViewTypes { get; set; }


        public static RendererKind Renderer { get; set; }
        
        public static CultureInfo[] SupportedCultures { get; set; }

        /// <summary>
        /// Reads Collapsed until a value is assigned. Assigning also switches Babel's decoration of
        /// strings with missing keys on exactly when the value is Visible, and off otherwise.
        /// </summary>
        public static Visibility BetaBannerVisibility 
        { 
            get
            {
                if (_forceBetaBannerVisibility != null)
                    return _forceBetaBannerVisibility.Value;

                return Visibility.Collapsed;
            }
            set
            {
                _forceBetaBannerVisibility = value;
                Babel.Babel.DecorateReturnedStringIfKeyIsMissing = value == Visibility.Visible;
            }
        }

        /// <summary>
        /// Null means unset; once a value is assigned, there is no way back to null.
        /// </summary>
        private static Visibility? _forceBetaBannerVisibility = null;

        public static bool RemoteDesktopMode { get; set; }

        public static bool ShellMode { get; set; }

    }
}
