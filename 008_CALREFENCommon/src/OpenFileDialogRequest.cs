using System.Runtime.Serialization;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Common
{
    /// <summary>
    /// Asks for a file to be chosen for opening.
    /// </summary>
    [DataContract]
    [ReflectionKnownType]
    public class OpenFileDialogRequest : InputRequestBase
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="OpenFileDialogRequest"/> class.
        /// </summary>
        /// <param name="group">The group that is used to relate the input requests and responses. </param>
        /// <param name="scope">The scope.</param>
        /// <param name="title">The title.</param>
        /// <param name="filter">Filter for the file types.</param>
        /// <param name="initialDirectory">The initial directory.</param>
        public OpenFileDialogRequest(string group, InputRequestScope scope, string title, string filter, string initialDirectory)
            : base(group, scope)
        {
            // Title can be changed after construction; Filter and InitialDirectory are fixed. The
            // filter text is passed on unchanged, without any check here.
            this.Title = title;
            this.Filter = filter;
            this.InitialDirectory = initialDirectory;
        }
        #endregion //Construction

        #region Properties

        /// <summary>
        /// Gets the title.
        /// </summary>
        [DataMember]
        public string Title { get; set; }

        /// <summary>
        /// Gets the filter.
        /// </summary>
        [DataMember]
        public string Filter { get; private set; }
        /// <summary>
        /// Gets the initial directory.
        /// </summary>
        [DataMember]
        public string InitialDirectory { get; private set; }
        #endregion //Properties
    }
}
