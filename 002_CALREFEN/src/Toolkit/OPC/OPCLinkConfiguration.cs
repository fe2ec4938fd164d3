/*
 * Serializable configuration section that holds the enabled flag, netnode and server name of an
 * OPC link, with value equality over these fields plus the base section.
 */
using CALREFEN.Common.Reflection;
using CALREFEN.Toolkit.Configuration;
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CALREFEN.Toolkit.OPC
{
    [DataContract]
    [ReflectionKnownType]
    public class OPCLinkConfiguration : ConfigurationSection
    {
        public OPCLinkConfiguration(Guid guid)
            : base(guid)
        { }

        [DataMember]
        public bool Enabled { get; set; }

        [DataMember]
        public string Netnode { get; set; }

        [DataMember]
        public string ServerName { get; set; }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact runtime type must match, so an instance of a subclass never equals a base
            // instance, even with equal fields.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((OPCLinkConfiguration)obj);
        }

        protected bool Equals(OPCLinkConfiguration other)
        {
            // string.Equals treats two nulls as equal, which matches the hash giving 0 for a null
            // string.
            return base.Equals(other) && Enabled.Equals(other.Enabled) && string.Equals(Netnode, other.Netnode) && string.Equals(ServerName, other.ServerName);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Each field is folded in by multiplying by 397 and XOR-ing. unchecked lets the
                // multiplication wrap on overflow instead of throwing.
                var hashCode = base.GetHashCode();
                hashCode = (hashCode * 397) ^ Enabled.GetHashCode();
                hashCode = (hashCode * 397) ^ (Netnode != null ? Netnode.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (ServerName != null ? ServerName.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
