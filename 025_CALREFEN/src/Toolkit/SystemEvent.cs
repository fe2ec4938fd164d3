/*
 * A serializable notification carrying a message, severity, category, optional exception and
 * optional acknowledgement. Fire builds one and publishes it on a fixed topic through the event
 * manager from the service locator, doing nothing when none is registered. Another thread can
 * block in WaitForAcknowledge until Acknowledge sets a manual-reset event and raises
 * PropertyChanged for IsAcknowledged. The wait handle is not serialized, so OnDeserialized gives
 * each deserialized copy its own unset handle, which is acknowledged apart from the original.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using CALREFEN.Common;
using CALREFEN.Common.Logging;

namespace CALREFEN.Toolkit
{
    [DataContract]
    public class SystemEvent : INotifyPropertyChanged, IUnique
    {
        private Exception _exception;
        private string _category;
        [DataMember]
        public Guid UniqueID { get; protected set; }

        [DataMember]
        public LogLevel Type { get; protected set; }
        [DataMember]
        public ApplicationControllerException Exception
        {
            // Any other exception type is wrapped on first read, and the wrapper replaces the
            // stored exception, so later reads return the same instance; null stays null.
            get
            {
                if (_exception == null)
                {
                    return null;
                }

                var exceptionLocalized = _exception as ApplicationControllerException;
                if (exceptionLocalized != null)
                {
                    return exceptionLocalized;
                }

                _exception = new ApplicationControllerException(_exception);

                return (ApplicationControllerException)_exception;
            }

            set { _exception = value; }
        }

        [DataMember]
        public string SuppressableId { get; set; }

        [DataMember]
        public bool NeedsAcknowledge { get; set; }

        [DataMember]
        public bool IsAcknowledged { get; protected set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public DateTime TimeStamp { get; set; }

        [DataMember]
        public string AcknowledgeInfo { get; set; }

        [DataMember]
        public bool CategoryNeedsLocalization { get; set; }
        [DataMember]
        public string Category
        {
            get { return _category; }
            set
            {
                _category = value;
            }
        }

        [DataMember]
        public bool CanRetry
        {
            // Computed from the acknowledge flags; the empty setter lets the property be a data
            // member while discarding any deserialized value.
            get { return NeedsAcknowledge && IsAcknowledged; }
            private set { }
        }

        [DataMember]
        public bool ShowMessageBox { get; set; }

       [DataMember]
        public String Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public SystemEvent(string message, LogLevel type)
            : this(message, type, null)
        {
        }

        public SystemEvent(string message, LogLevel type, string category)
            : this(message, type, category, null)
        {
        }

        /// <summary>
        /// Manual reset: once set, it stays set, so waits after Acknowledge return true at once.
        /// </summary>
        private ManualResetEvent _waitHandle = new ManualResetEvent(false);
        private string _title;

        public SystemEvent(string message, LogLevel type, string category, Exception exception)
        {
            _waitHandle = new ManualResetEvent(false);
            Message = message;
            Type = type;
            _exception = exception;
            // Local time; SystemEventQueue.ToArray orders events by this stamp.
            TimeStamp = DateTime.Now;
            Category = category;
            UniqueID = Guid.NewGuid();
        }

        public static void Fire(
            object sender,
            string message,
            LogLevel level,
            bool needsAcknowledge = false,
            Exception exception = null,
            string suppressableId = null,
            string title = null,
            bool displayDialog = false)
        {
            var evnt = new SystemEvent(message, level)
                       {
                           NeedsAcknowledge = needsAcknowledge,
                           SuppressableId = suppressableId,
                           Exception = (exception == null) ? null : new ApplicationControllerException(exception),
                           Title = title,
                           ShowMessageBox = displayDialog
                       };

            // When no event manager is found, the event is dropped without error.
            var eventManager = ServiceLocator.TryGet<IEventManager>();
            if (eventManager != null)
            {
                eventManager.Fire("topic://ApplicationController/SystemEvent", sender, new SystemEventArgs(evnt));
            }
        }

        /// <summary>
        /// A warning shown as a banner: the header becomes the event's title and the banner its
        /// message box.
        /// </summary>
        public static void Fire(object sender, string message, LogLevel level, bool DisplayBannerDialog, string Header)
        {
            // Forwards with no exception, no suppressable id and no acknowledgement required.
            Fire(sender, message, level, title: Header, displayDialog: DisplayBannerDialog);
        }

        /// <summary>
        /// Returns false when the timeout passes first; a timeout of -1 waits without limit, as for
        /// WaitHandle.WaitOne.
        /// </summary>
        public bool WaitForAcknowledge(int millisecondsTimeout)
        {
            return _waitHandle.WaitOne(millisecondsTimeout);
        }

        public void Acknowledge()
        {
            IsAcknowledged = true;
            _waitHandle.Set();
            OnPropertyChanged("IsAcknowledged");
        }

        public void Acknowledge(string acknowledgeInfo)
        {
            // The info is stored before the handle is set, so a woken waiter can read it.
            // PropertyChanged is raised for IsAcknowledged only, not for AcknowledgeInfo or
            // CanRetry.
            AcknowledgeInfo = acknowledgeInfo;
            IsAcknowledged = true;
            _waitHandle.Set();
            OnPropertyChanged("IsAcknowledged");
        }

        public override string ToString()
        {
            // A null Title starts an empty builder. Parts are joined with no separator: Title
            // "Disk" and Message "full" give "Diskfull" followed by the full type name.
            var sb = new StringBuilder(Title, 50);
            sb.Append(Message);
            sb.Append(base.ToString());
            return sb.ToString();
        }

        #region Deserialization

        [OnDeserialized]
        void OnDeserialized(StreamingContext context)
        {
            // Needed because field initializers and constructors do not run during data-contract
            // deserialization, which would otherwise leave the handle null.
            _waitHandle = new ManualResetEvent(false);
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
