using System.ComponentModel;
using System.Runtime.Serialization;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Common
{
    /// <summary>
    /// Progress request that changes while shown: UpdateProgress alters Progress and
    /// ProgressMessage in place and raises PropertyChanged, so a dialog bound to this instance can
    /// follow the values.
    /// </summary>
    [DataContract]
    [ReflectionKnownType]
    public class ProgressDialogRequest : InputRequestBase, INotifyPropertyChanged
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressDialogRequest"/> class.
        /// </summary>
        /// <param name="group">Identifier for a group.</param>
        /// <param name="title">An optional dialog title.</param>
        /// <param name="message">The message.</param>
        /// <param name="scope">The scope.</param>
        /// <param name="cancellable">if set to <c>true</c> the progress dialog may be cancelled.</param>
        public ProgressDialogRequest(string group, string title, string message, InputRequestScope scope, bool cancellable)
            : base(group, scope)
        {
            this.Title = title;
            this.Message = message;
            this.Cancellable = cancellable;
        }      
        #endregion //Construction

        #region Properties

        /// <summary>
        /// Gets the title.
        /// </summary>
        [DataMember]
        public string Title { get; private set; }

        /// <summary>
        /// Gets the message.
        /// </summary>
        [DataMember]
        public string Message { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is cancellable.
        /// </summary>
        [DataMember]
        public bool Cancellable { get; private set; }

        /// <summary>
        /// Gets the progress.
        /// This property may be changed with each call to 
        /// <see cref="UpdateProgress(double, string)"/>.
        /// </summary>
        [DataMember]
        public double Progress { get; private set; }

        /// <summary>
        /// Gets the progress message.
        /// This property may be changed with each call to 
        /// <see cref="UpdateProgress(double, string)"/>
        /// </summary>
        [DataMember]
        public string ProgressMessage { get; private set; }
        #endregion //Properties

        #region Events

        /// <summary>
        /// Occurs when a value changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion //Events

        #region Methods

        /// <summary>
        /// Updates the progress.
        /// </summary>
        /// <param name="newProgress">The progress.</param>
        /// <param name="newProgressMessage">The progress message.</param>
        public void UpdateProgress(double newProgress, string newProgressMessage = null)
        {
            // Both values are checked first so that at most one event is raised per call, and none
            // when nothing changed.
            bool propertyHasChanged = false;
            // Exact double comparison; any difference counts as a change. The range of newProgress
            // is not checked.
            if (this.Progress != newProgress)
            {
                this.Progress = newProgress;
                propertyHasChanged = true;
            }

            // null means keep the current message, so this method never resets the message to
            // null; an empty string does replace it.
            if (newProgressMessage != null && this.ProgressMessage != newProgressMessage)
            {
                this.ProgressMessage = newProgressMessage;
                propertyHasChanged = true;
            }

            // An empty property name signals that all properties may have changed, covering both
            // values with one event. Handlers run synchronously on the calling thread.
            if(propertyHasChanged)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }
        #endregion //Methods
    }
}
