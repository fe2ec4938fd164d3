using System.Runtime.Serialization;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Common
{
    /// <summary>
    /// Asks for a file name to save to. A SaveFileDialogResponse carries the chosen name
    /// separately.
    /// </summary>
    [DataContract]
    [ReflectionKnownType]
    public class SaveFileDialogRequest : InputRequestBase
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="SaveFileDialogRequest"/> class.
        /// </summary>
        /// <param name="group">The group that is used to relate the input requests and responses.</param>
        /// <param name="scope">The scope.</param>
        /// <param name="title">The dialog title.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="fileName">Name of the file.</param>
        public SaveFileDialogRequest(string group, InputRequestScope scope, string title, string filter, string fileName)
            : base(group, scope)
        {
            // Title can be changed after construction; Filter and FileName are fixed, so a
            // different choice is never written back here.
            this.Title = title;
            this.Filter = filter;
            this.FileName = fileName;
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
        /// Gets the name of the file.
        /// </summary>
        [DataMember]
        public string FileName { get; private set; }
        #endregion //Properties
    }
}
