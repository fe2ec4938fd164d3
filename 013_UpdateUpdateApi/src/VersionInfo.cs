/*
 * Four-part version value (major.minor.patch.build) that travels over the service as a data
 * contract. It can be built from numbers, from an assembly file's version resource, or parsed from
 * dotted text with missing parts set to 0. CompareTo orders numerically part by part from major
 * down, and Equals and GetHashCode use all four parts. The operators are built on those two, treat
 * null as unequal to any value, and never report null as less or greater.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Update.UpdateApi
{
    [System.Runtime.Serialization.DataContract(Name = "VersionInfo", Namespace = "http://www.zenlelio.com/spectroscopy/update/v1")]
    public class VersionInfo : IComparable<VersionInfo>, IEquatable<VersionInfo>
    {
        /// <summary>
        /// No range checks: negative parts are stored as given.
        /// </summary>
        public VersionInfo(int majorVersion, int minorVersion, int patchVersion, int buildVersion)
        {
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;
            PatchVersion = patchVersion;
            BuildVersion = buildVersion;
        }

        public VersionInfo(Assembly assembly)
        {
            if (assembly == null || assembly.Location == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }

            FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(assembly.Location);
            MajorVersion = fileVersion.FileMajorPart;
            MinorVersion = fileVersion.FileMinorPart;
            PatchVersion = fileVersion.FileBuildPart;
            BuildVersion = fileVersion.FilePrivatePart;
        }

        /// <summary>
        /// Private setters keep values fixed for callers while letting the data-contract serializer
        /// fill them.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "MajorVersion")]
        public int MajorVersion { get; private set; }

        [System.Runtime.Serialization.DataMember(Name = "MinorVersion")]
        public int MinorVersion { get; private set; }

        [System.Runtime.Serialization.DataMember(Name = "PatchVersion")]
        public int PatchVersion { get; private set; }

        [System.Runtime.Serialization.DataMember(Name = "BuildVersion")]
        public int BuildVersion { get; private set; }

        /// <summary>
        /// The derived strings are IgnoreDataMember, so only the four numbers go on the wire.
        /// </summary>
        [System.Runtime.Serialization.IgnoreDataMember]
        public string MajorMinorVersion => $"{MajorVersion}.{MinorVersion}";
        [System.Runtime.Serialization.IgnoreDataMember]
        public string MajorMinorPatchVersion => $"{MajorVersion}.{MinorVersion}.{PatchVersion}";

        [System.Runtime.Serialization.IgnoreDataMember]
        public string MajorMinorPatchBuildVersion => $"{MajorVersion}.{MinorVersion}.{PatchVersion}.{BuildVersion}";

        #region other public methods

        public string GetFullVersionInfo()
        {
            return $"{MajorMinorPatchVersion} (Build {BuildVersion})";
        }

        #endregion

        #region public static methods

        /// <summary>
        /// Null or empty input throws, and text that is not one to four dot-separated digit groups
        /// returns null. Missing trailing parts become 0, so 7.1 gives 7.1.0.0. A group too large
        /// for int still passes the pattern and makes int.Parse throw OverflowException.
        /// </summary>
        public static VersionInfo Parse(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                throw new ArgumentNullException(nameof(s));
            }

            if (Regex.IsMatch(s, @"^[0-9]+(\.{1}[0-9]+){0,3}$") == false)
            {
                return null;
            }

            // The pattern guarantees 1 to 4 parts, so every branch below parses digits only.
            string[] parts = s.Split(new[] { '.' });
            int major = 0;
            int minor = 0;
            int patch = 0;
            int build = 0;
            if (parts.Length > 0)
            {
                major = int.Parse(parts[0], CultureInfo.InvariantCulture);
            }
            if (parts.Length > 1)
            {
                minor = int.Parse(parts[1], CultureInfo.InvariantCulture);
            }
            if (parts.Length > 2)
            {
                patch = int.Parse(parts[2], CultureInfo.InvariantCulture);
            }
            if (parts.Length > 3)
            {
                build = int.Parse(parts[3], CultureInfo.InvariantCulture);
            }

            return new VersionInfo(major, minor, patch, build);
        }

        /// <summary>
        /// Returns false when Parse throws or returns null for a malformed input.
        /// </summary>
        public static bool TryParse(string s, out VersionInfo result)
        {
            result = null;
            try
            {
                // Catches the ArgumentNullException for empty input and the OverflowException for
                // oversized parts.
                result = Parse(s);
                return result != null;
            }
                // ReSharper disable once EmptyGeneralCatchClause
            catch
            {
            }

            return false;
        }

        #endregion

        #region IComparable

        public int CompareTo(VersionInfo other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }
            if (MajorVersion.CompareTo(other.MajorVersion) != 0)
            {
                return MajorVersion.CompareTo(other.MajorVersion);
            }
            if (MinorVersion.CompareTo(other.MinorVersion) != 0)
            {
                return MinorVersion.CompareTo(other.MinorVersion);
            }
            if (PatchVersion.CompareTo(other.PatchVersion) != 0)
            {
                return PatchVersion.CompareTo(other.PatchVersion);
            }
            return BuildVersion.CompareTo(other.BuildVersion);
        }

        #endregion

        #region IEquatable

        public bool Equals(VersionInfo other)
        {
            if (other == null)
            {
                return false;
            }

            return MajorVersion == other.MajorVersion && MinorVersion == other.MinorVersion && PatchVersion == other.PatchVersion && BuildVersion == other.BuildVersion;
        }

        #endregion

        #region override from object

        /// <summary>
        /// Requires the exact same runtime type, so a subclass instance never equals a base
        /// instance here.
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

            return obj.GetType() == GetType() && Equals((VersionInfo)obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply by 397 wrap on overflow instead of throwing in checked
            // builds; equal versions always hash alike since all four parts feed in.
            unchecked
            {
                int hashCode = MajorVersion;
                hashCode = (hashCode * 397) ^ MinorVersion;
                hashCode = (hashCode * 397) ^ PatchVersion;
                hashCode = (hashCode * 397) ^ BuildVersion;
                return hashCode;
            }
        }

        public override string ToString()
        {
            return MajorMinorPatchBuildVersion;
        }

        #endregion

        #region operators

        /// <summary>
        /// Equals(a, b) here is object.Equals, which returns true for two nulls and false for one
        /// null, and otherwise calls the override above.
        /// </summary>
        public static bool operator ==(VersionInfo a, VersionInfo b)
        {
            return Equals(a, b);
        }

        public static bool operator !=(VersionInfo a, VersionInfo b)
        {
            return !Equals(a, b);
        }

        /// <summary>
        /// Either side null gives false, so null is neither below nor above any version.
        /// </summary>
        public static bool operator <(VersionInfo left, VersionInfo right)
        {
            if (left == null || right == null)
            {
                return false;
            }

            return left.CompareTo(right) < 0;
        }

        public static bool operator >(VersionInfo left, VersionInfo right)
        {
            if (left == null || right == null)
            {
                return false;
            }

            return left.CompareTo(right) > 0;
        }

        /// <summary>
        /// Equal values, including two nulls, return true before the &gt; check.
        /// </summary>
        public static bool operator >=(VersionInfo left, VersionInfo right)
        {
            if (Equals(left, right))
            {
                return true;
            }

            return left > right;
        }

        public static bool operator <=(VersionInfo left, VersionInfo right)
        {
            if (Equals(left, right))
            {
                return true;
            }

            return left < right;
        }

        #endregion
    }
}
