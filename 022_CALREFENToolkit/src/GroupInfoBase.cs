/*
 * Abstract data-contract base that keeps the group ID a derived class passes to its constructor.
 */
using System.Runtime.Serialization;
using CALREFEN.Common.Reflection;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit
{
    [DataContract]
    public abstract class GroupInfoBase
    {
        /// <inheritdoc />
        protected GroupInfoBase(IGroupID uniqueID)
        {
            // The ID is stored as given; a null value is not rejected.
            UniqueID = uniqueID;
        }

        /// <summary>
        /// ID of this target Restriction.
        /// </summary>
        [DataMember]
        public IGroupID UniqueID { get; private set; }
    }
}
