using System;
using System.Collections;

namespace CALREFEN.UI.Base
{
    /// <summary>
    /// Hooks through which view models reach the user interface thread. The user interface
    /// assembly sets them at start (WPFViewModelApplicationAdapter.Initialize).
    /// </summary>
    public static class ViewModelApplicationAdapter
    {
        public static Func<bool> IsShuttingdown { get; set; }

        public static Func<object, bool> CheckAccess { get; set; }

        public static Action<Action> BeginInvoke { get; set; }

        public static Action<IEnumerable, object> EnableCollectionSynchronization { get; set; }
    }
}
