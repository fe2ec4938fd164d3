using System;
using System.Runtime.Serialization;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Common
{
    [DataContract]
    [ReflectionKnownType]
    public class OpenFileDialogResponse : InputResponseBase
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="OpenFileDialogResponse"/> class.
        /// </summary>
        public OpenFileDialogResponse(Guid requestID, string fileName, bool isCancelled = false)
            : base(requestID, isCancelled)
        {
            // FileName stays settable after construction, while the request ID and cancel flag do
            // not; a cancelled response keeps whatever name was passed.
            this.FileName = fileName;
        }
        #endregion //Construction

        #region Properties

        /// <summary>
        /// Gets or sets the file name.
        /// </summary>
        [DataMember]
        public string FileName { get; set; }
        #endregion //Properties
    }
}
