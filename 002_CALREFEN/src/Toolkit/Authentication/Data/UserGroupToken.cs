using System;
using System.Xml.Serialization;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Authentication.Data
{
    /// <summary>
    ///     This version can still read user group data which is stored using the old object model.
    ///     Do not change the XML attribute names.
    /// </summary>
    [XmlRoot("GroupToken")]
    public class UserGroupToken : IUnique
    {
        /// <summary>
        ///     This is necessary for XML serialization as the list would be otherwise null by default.
        /// </summary>
        public UserGroupToken()
        {
            // An empty array instead of null lets a group without an Actions element be enumerated
            // without a null check. When the element is present, the serializer assigns a new
            // array.
            ActionIdentifiers = Array.Empty<Guid>();
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="UserGroupToken" /> class.
        /// </summary>
        /// <param name="uniqueID">The unique identifier.</param>
        /// <param name="groupName">Name of the user group.</param>
        /// <param name="actionIdentifiers">The action identifiers.</param>
        public UserGroupToken(Guid uniqueID, string groupName, Guid[] actionIdentifiers)
        {
            UniqueID = uniqueID;
            GroupName = groupName;
            // The array is kept as passed, not copied. A null argument leaves ActionIdentifiers
            // null, unlike the parameterless constructor.
            ActionIdentifiers = actionIdentifiers;
        }

        /// <summary>
        ///     Gets or sets the unique identifier.
        /// </summary>
        /// <value>
        ///     The unique identifier.
        /// </value>
        [XmlAttribute("ID")]
        public Guid UniqueID { get; set; }

        /// <summary>
        ///     Gets or sets the name of the user group.
        /// </summary>
        /// <value>
        ///     The name of the user group.
        /// </value>
        [XmlAttribute("Name")]
        public string GroupName { get; set; }

        /// <summary>
        ///     Gets or sets the application action identifiers.
        /// </summary>
        /// <value>
        ///     The application action identifiers.
        /// </value>
        [XmlArray("Actions")]
        [XmlArrayItem("Action")]
        public Guid[] ActionIdentifiers { get; set; }
    }
}
