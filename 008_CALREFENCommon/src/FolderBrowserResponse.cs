using System;
using System.Runtime.Serialization;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Common
{
    [DataContract]
    [ReflectionKnownType]
    public class FolderBrowserResponse : InputResponseBase
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="FolderBrowserResponse"/> class.
        /// </summary>
        public FolderBrowserResponse(Guid requestID, string selectedPath, bool isCancelled = false)
            : base(requestID, isCancelled)
        {
            // SelectedPath stays settable after construction, while the request ID and cancel flag
            // do not; a cancelled response keeps whatever path was passed.
            this.SelectedPath = selectedPath;
        }
        #endregion //Construction

        #region Properties

        /// <summary>
        /// Gets or sets the selected path.
        /// </summary>
        [DataMember]
        public string SelectedPath { get; set; }
        #endregion //Properties
    }
}
