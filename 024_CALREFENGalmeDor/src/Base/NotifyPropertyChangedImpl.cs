using System.ComponentModel;

namespace CALREFEN.GalmeDor.Base
{
    /// <summary>
    /// Defines an abstract base of classes which support property changed notification.
    /// </summary>
    public abstract class NotifyPropertyChangedImpl : INotifyPropertyChanged
    {
        #region [  INotifyPropertyChanged  ]

        /// <summary>
        /// Defines the event which occurs when a property is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region [  Internal methods  ]

        /// <summary>
        /// Notifies about property changing.
        /// </summary>
        /// <param name="name">The name of the changed property.</param>
        internal void NotifyPropertyChanged(string name)
        {
            // Raised on the calling thread; handlers registered from WPF bindings expect the UI
            // thread.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        
        #endregion
    }
}
