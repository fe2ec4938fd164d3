using System.Runtime.Serialization;
using CALREFEN.Common.Data;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Common
{
    /// <summary>
    /// Asks for several inputs in one dialog, one per description in InputResults.
    /// </summary>
    [DataContract]
    [ReflectionKnownType]
    public class InputDialogRequest : InputRequestBase
    {
        #region Construction
        /// <summary>
        /// Initializes a new instance of the <see cref="InputDialogRequest"/> class.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <param name="requests">The collection containing the input result
        /// descriptions.</param>
        /// <param name="scope">The scope of the menu input request.</param>
        public InputDialogRequest(string group, InputResultDescriptionCollection requests, InputRequestScope scope)
             : base(group, scope)
        {
            // The short constructor sets Title and Message to empty strings rather than null.
            this.Title = string.Empty;
            this.Message = string.Empty;
            this.InputResults = requests;
        }

        /// <summary>
        /// Same as above with explicit title and message, which are stored as passed.
        /// </summary>
        public InputDialogRequest(string group, string title, string message, InputResultDescriptionCollection requests, InputRequestScope scope)
            : base(group, scope)
        {
            this.Title = title;
            this.Message = message;
            // The collection is kept by reference; InputResults cannot be replaced later, but its
            // contents can change.
            this.InputResults = requests;
        }
        #endregion // Construction

        #region Properties
        /// <summary>
        /// Gets the input descriptions.
        /// </summary>
        [DataMember]
        public InputResultDescriptionCollection InputResults { get; private set; }

        /// <summary>
        /// Gets or sets the title
        /// </summary>
        [DataMember]
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        [DataMember]
        public string Message { get; set; }
        #endregion // Properties
    }
}
