using System;
using System.Runtime.Serialization;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Authentication.Model
{
    /// <summary>
    /// Represents a user action.
    /// </summary>
    [DataContract]
    public class UserAction : IUnique
    {
        public UserAction(Guid uniqueID, string name)
        {
            UniqueID = uniqueID;
            Name = name;
        }

        public UserAction()
        {
        }

        /// <summary>
        /// Gets or sets the unique identifier.
        /// </summary>
        /// <value>
        /// The unique identifier.
        /// </value>
        [DataMember]
        public Guid UniqueID { get; set; }

        /// <summary>
        /// Equal only when the runtime types are identical and both the GUID and the name match. A
        /// subclass instance never equals a base instance.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((UserAction) obj);
        }

        protected bool Equals(UserAction other)
        {
            return UniqueID.Equals(other.UniqueID) && string.Equals(Name, other.Name);
        }

        /// <summary>
        /// Uses the same two fields as Equals. unchecked lets the multiplication by 397 wrap
        /// instead of throwing. Name is settable, so changing it while the action is a dictionary
        /// key or set member loses it.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                return (UniqueID.GetHashCode() * 397) ^ (Name != null ? Name.GetHashCode() : 0);
            }
        }

        /// <summary>
        /// Gets or sets the name of the user action
        /// </summary>
        [DataMember]
        public string Name { get; set; }
    }
}
