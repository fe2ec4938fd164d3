using System.Runtime.Serialization;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Common
{
    /// <summary>
    /// Asks for a folder to be chosen. A FolderBrowserResponse refers back to a request through the
    /// Guid passed to it as requestID.
    /// </summary>
    [DataContract]
    [ReflectionKnownType]
    public class FolderBrowserRequest : InputRequestBase
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="FolderBrowserRequest"/> class.
        /// </summary>
        /// <param name="group">The group that is used to relate the input requests and responses. </param>
        /// <param name="scope">Controls the visibility of the input request and the default reponse.</param>
        /// <param name="title">The dialog title.</param>
        /// <param name="selectedPath">The initial selected path which should be shown.</param>
        public FolderBrowserRequest(string group, InputRequestScope scope, string title, string selectedPath)
            : base(group, scope)
        {
            // Title can still be changed after construction; SelectedPath is fixed, so the chosen
            // folder is never written back here.
            this.Title = title;
            this.SelectedPath = selectedPath;
        }
        #endregion //Construction

        #region Properties

        /// <summary>
        /// Gets the title.
        /// </summary>
        [DataMember]
        public string Title { get; set; }

        /// <summary>
        /// Gets the selected path.
        /// </summary>
        [DataMember]
        public string SelectedPath { get; private set; }
        #endregion //Properties
    }
}
