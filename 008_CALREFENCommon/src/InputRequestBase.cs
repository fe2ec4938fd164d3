using System;
using System.Runtime.Serialization;

namespace CALREFEN.Common
{
    /// <summary>
    /// Common state of every input request. Each instance gets its own Guid, so two requests with
    /// equal content remain distinct and a response can name exactly one of them.
    /// </summary>
    [DataContract]
    public abstract class InputRequestBase : IInputRequest
    {
        protected InputRequestBase(string group, InputRequestScope scope)
        {
            // Requests start disabled until a caller sets IsEnabled.
            IsEnabled = false;
            this.Group = group;
            this.UniqueID = Guid.NewGuid();
            this.Scope = scope;
        }

        #region Properties

        /// <summary>
        /// Gets the unique ID.
        /// </summary>
        [DataMember]
        public Guid UniqueID { get; private set; }

        /// <summary>
        /// Gets the scope.
        /// </summary>
        [DataMember]
        public InputRequestScope Scope { get; private set; }

        /// <summary>
        /// Gets the group.
        /// </summary>
        [DataMember]
        public string Group { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is enabled.
        /// </summary>
        [DataMember]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to use application window
        /// as dialog parent.
        /// </summary>
        [DataMember]
        public bool UseAppWindowAsParent { get; set; }

        #endregion  //Properties
    }
}
