namespace CALREFEN.Toolkit.Interface
{
#region Using Directives

    using System.Runtime.Serialization;

#endregion

    /// <summary>
    /// Base class all view group infos derive from.
    /// </summary>
    [DataContract]
    public abstract class GroupInfoBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GroupInfoBase" /> class.
        /// </summary>
        /// <param name="uniqueID">The group's unique ID.</param>
        protected GroupInfoBase(IGroupID uniqueID)
        {
            // The identity is serialized, so IGroupID implementations must be data-contract
            // serializable.
            this.UniqueID = uniqueID;
        }

        /// <summary>
        /// Gets an object used to identify the group behind this interface.
        /// </summary>
        [DataMember]
        public IGroupID UniqueID { get; private set; }
    }
}
