/*
 * Keeps one shared user interface culture and tells listeners when it changes, holding them only
 * weakly. Setting Culture to a different value raises the internal CultureChanged event. While
 * listeners exist, the nested manager subscribes to that event on the shared Instance. It passes
 * each change to every listener through DeliverEvent, and listeners receive it in
 * ReceiveWeakEvent.
 */
using System;
using System.Globalization;
using System.Windows;

namespace CALREFEN.UI.WPF.Localization
{
    /// <summary>
    /// Holds the culture the user interface shows; listeners added through AddEventListener hear of
    /// each change through WeakCultureChangedEventManager, which keeps no listener alive.
    /// </summary>
    public class LocalizeDictionary
    {
        /// <summary>
        /// Starts from the calling thread's UI culture at the moment the instance is created.
        /// </summary>
        private CultureInfo _culture = CultureInfo.CurrentUICulture;

        public static LocalizeDictionary Instance { get; } = new LocalizeDictionary();

        internal event EventHandler CultureChanged;

        public CultureInfo Culture
        {
            get => _culture;
            set
            {
                // The static Equals also handles null, so assigning an equal culture, or null
                // twice, raises nothing.
                if (Equals(value, _culture))
                    return;

                _culture = value;
                CultureChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public static void AddEventListener(IWeakEventListener listener)
        {
            WeakCultureChangedEventManager.AddListener(listener);
        }

        public static void RemoveEventListener(IWeakEventListener listener)
        {
            WeakCultureChangedEventManager.RemoveListener(listener);
        }

        public sealed class WeakCultureChangedEventManager : WeakEventManager
        {
            /// <summary>
            /// The base class keeps the current manager per dispatcher; the first access creates
            /// and registers it.
            /// </summary>
            private static WeakCultureChangedEventManager CurrentManager
            {
                get
                {
                    var manager = (WeakCultureChangedEventManager)GetCurrentManager(typeof(WeakCultureChangedEventManager));
                    if (manager == null)
                    {
                        manager = new WeakCultureChangedEventManager();
                        SetCurrentManager(typeof(WeakCultureChangedEventManager), manager);
                    }

                    return manager;
                }
            }

            public static void AddListener(IWeakEventListener listener)
            {
                // Every listener is registered on the single Instance, so only changes to that
                // object are delivered.
                CurrentManager.ProtectedAddListener(Instance, listener);
            }

            public static void RemoveListener(IWeakEventListener listener)
            {
                CurrentManager.ProtectedRemoveListener(Instance, listener);
            }

            /// <summary>
            /// The base class calls this when a source gets its first listener, and calls
            /// StopListening when listening on that source ends.
            /// </summary>
            protected override void StartListening(object source)
            {
                ((LocalizeDictionary)source).CultureChanged += DeliverEvent;
            }

            protected override void StopListening(object source)
            {
                ((LocalizeDictionary)source).CultureChanged -= DeliverEvent;
            }
        }
    }
}
