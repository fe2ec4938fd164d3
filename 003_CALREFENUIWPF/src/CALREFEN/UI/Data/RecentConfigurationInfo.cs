/*
 * Serializable record of recently used configurations: each entry holds either an application
 * description or a file name, and RecentConfigurations keeps the entries as a list. Equality
 * compares the ApplicationInfo by its data members and the file name by ordinal string comparison.
 * As a result, List methods such as Contains, IndexOf and Remove find an entry that was built anew
 * with the same content.
 */
namespace CALREFEN.UI.Data
{
    using CALREFEN.Toolkit.Storage;
    using System;
    using System.Collections.Generic;

    [Serializable]
    public class RecentConfigurationInfo : IEquatable<RecentConfigurationInfo>
    {
        public ApplicationInfo ApplicationInfo { get; set; }

        public string Filename { get; set; }

        /// <summary>
        /// Leaves both properties null.
        /// </summary>
        public RecentConfigurationInfo()
        {
        }

        public RecentConfigurationInfo(ApplicationInfo applicationInfo)
        {
            ApplicationInfo = applicationInfo;
        }

        public RecentConfigurationInfo(string filename)
        {
            Filename = filename;
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Only exact runtime type matches compare equal, so a derived entry never equals a
            // base one.
            if (obj.GetType() != GetType()) return false;
            return Equals((RecentConfigurationInfo)obj);
        }

        public bool Equals(RecentConfigurationInfo other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;

            return Equals(ApplicationInfo, other.ApplicationInfo) && string.Equals(Filename, other.Filename);
        }

        public override int GetHashCode()
        {
            // A null ApplicationInfo or Filename contributes 0 to the hash; a set ApplicationInfo contributes only its presence.
            return ((ApplicationInfo != null ? 1 : 0) * 397) ^ (Filename != null ? Filename.GetHashCode() : 0);
        }

        /// <summary>
        /// Resolves to object.Equals, which treats two nulls as equal and otherwise calls the
        /// overridden Equals.
        /// </summary>
        public static bool operator ==(RecentConfigurationInfo left, RecentConfigurationInfo right) => Equals(left, right);

        public static bool operator !=(RecentConfigurationInfo left, RecentConfigurationInfo right) => !Equals(left, right);

        /// <summary>
        /// Two ApplicationInfo values match when they are the same reference, both null included,
        /// or when both are non-null with equal data members.
        /// </summary>
        private bool Equals(ApplicationInfo l, ApplicationInfo r) => ReferenceEquals(l, r) || l != null && r != null && l.DataMemberEquals(r);
    }

    [Serializable]
    public class RecentConfigurations
    {
        public List<RecentConfigurationInfo> Files { get; set; }

        public RecentConfigurations()
        {
            Files = new List<RecentConfigurationInfo>();
        }
    }
}
