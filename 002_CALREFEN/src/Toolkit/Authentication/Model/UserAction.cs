/*
 * Names one permission that accounts can be granted, identified by a GUID and a name. Two actions
 * are equal only when both match.
 */
using System;
using System.Runtime.Serialization;
using CALREFEN.Common;

namespace CALREFEN.Toolkit.Authentication.Model
{
    [DataContract]
    public class UserAction : IUnique
    {
        public UserAction(Guid uniqueID, string name)
        {
            this.UniqueID = uniqueID;
            this.Name = name;
        }

        public UserAction()
        {
        }

        [DataMember]
        public Guid UniqueID { get; set; }

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Requires the same runtime type, so a subclass instance never equals a base instance with
        /// the same ID and name.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return this.Equals((UserAction) obj);
        }

        protected bool Equals(UserAction other)
        {
            return this.UniqueID.Equals(other.UniqueID) && string.Equals(this.Name, other.Name);
        }

        /// <summary>
        /// Combines both fields to match Equals. A null name contributes 0, and unchecked lets the
        /// multiplication wrap instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                return (this.UniqueID.GetHashCode() * 397) ^ (this.Name != null ? this.Name.GetHashCode() : 0);
            }
        }
    }
}
