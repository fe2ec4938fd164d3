using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Serialization;

using CALREFEN.Common.Utility;

namespace CALREFEN.Toolkit.Storage
{
    /// <summary>
    /// Represents general application information, i.e. an application in a specific version (major, minor and patch version).
    /// </summary>
    [DataContract(Name = "ApplicationInfo")]
    public class ApplicationInfo
    {
        /// <summary>
        /// Creates an empty <see cref="ApplicationInfo"/>.
        /// </summary>
        public ApplicationInfo()
            : this(string.Empty, null, 0, 0, 0)
        {
        }

        /// <summary>
        /// Creates a new <see cref="ApplicationInfo"/> with the given values. For the applicaion <paramref name="displayName"/> the <paramref name="name"/> is used
        /// when no displayName is specified (i.e. null).
        /// </summary>
        /// <param name="name">The name of the application.</param>
        /// <param name="displayName">The display name of the application.</param>
        /// <param name="majorVersion">The major version of the application.</param>
        /// <param name="minorVersion">The minor version of the application.</param>
        /// <param name="patchVersion">The patch version of the application.</param>
        public ApplicationInfo(string name, string displayName, int majorVersion, int minorVersion, int patchVersion)
        {
            // Name is stored as given; null or blank names are only rejected later by Check.
            Name = name;
            // A null display name falls back to the name, so "MyApp" with null shows as "MyApp";
            // an empty string is kept as it is.
            DisplayName = displayName ?? name;
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;
            PatchVersion = patchVersion;

            // IsConfigurationAssigned starts false for every new instance and is not serialized,
            // so it is lost on each round trip through XML.
            IsConfigurationAssigned = false;
            IsVisible = true;
            IsInstalled = true;
            // New instances are visible, installed and versioned in names by default; Clone relies
            // on this constructor and then overwrites these flags.
            IncludeVersionInDirectoryOrFilename = true;
        }

        /// <summary>
        /// Creates a new <see cref="ApplicationInfo"/> with the information from the specified assembly and initial name and display name.
        /// </summary>
        /// <param name="name">Name of the containing application (e.g. "MyApp")</param>
        /// <param name="displayName">Display name of the containing application (e.g. "MyApp")</param>
        /// <param name="assembly">Assembly to read version information from.</param>
        /// <exception cref="ArgumentNullException">Thrown in case the argument <paramref name="assembly"/> is <c>null</c>.</exception>
        public ApplicationInfo(string name, string displayName, Assembly assembly)
        {
            Name = name;
            // Unlike the other constructor, a null display name stays null here; Check can fill it
            // from the name later.
            DisplayName = displayName;

            // Each getter reads the file version of the assembly location again; a null assembly
            // throws ArgumentNullException here, before any other field is set.
            MajorVersion = GetMajorVersionFromAssembly(assembly);
            MinorVersion = GetMinorVersionFromAssembly(assembly);
            PatchVersion = GetPatchVersionFromAssembly(assembly);
            BuildVersion = GetBuildVersionFromAssembly(assembly);
            _informationalVersion = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;

            // IsConfigurationAssigned is not set and keeps its default of false.
            IsVisible = true;
            IsInstalled = true;
            IncludeVersionInDirectoryOrFilename = true;
        }

        /// <summary>
        /// The name of the application.
        /// </summary>
        [DataMember(Name = "Name")]
        public string Name { get; set; }

        /// <summary>
        /// The display name of the application
        /// </summary>
        [DataMember(Name = "DisplayName")]
        public string DisplayName { get; set; }

        /// <summary>
        /// The major version of the application.
        /// </summary>
        [DataMember(Name = "MajorVersion")]
        public int MajorVersion { get; set; }

        /// <summary>
        /// The minor version of the application.
        /// </summary>
        [DataMember(Name = "MinorVersion")]
        public int MinorVersion { get; set; }

        /// <summary>
        /// The patch version of the application.
        /// </summary>
        [DataMember(Name = "PatchVersion")]
        public int PatchVersion { get; set; }

        /// <summary>
        /// The build version of the application.
        /// </summary>
        [DataMember(Name = "BuildVersion")]
        public int BuildVersion { get; set; }

        /// <summary>
        /// Indicates whether the application should be visible, i.e. available, for the user.
        /// </summary>
        [DataMember(Name = "IsVisible")]
        public bool IsVisible { get; set; }

        /// <summary>
        /// Indicates whether the applicatio is installed, i.e. actually present.
        /// </summary>
        [DataMember(Name = "IsInstalled")]
        public bool IsInstalled { get; set; }

        /// <summary>
        /// Indicates whether the version number should be included in the directory or filename created for this application or not.
        /// </summary>
        [DataMember(Name = "IncludeVersionInDirectoryOrFilename")]
        public bool IncludeVersionInDirectoryOrFilename { get; set; }

        /// <summary>
        /// Gets the major and minor version of <see cref="ApplicationInfo"/> object.
        /// </summary>
        [IgnoreDataMember]
        public string MajorMinorVersion => $"{MajorVersion}.{MinorVersion}";

        /// <summary>
        /// Gets the major, minor and patch version of <see cref="ApplicationInfo"/> object.
        /// </summary>
        [IgnoreDataMember]
        public string MajorMinorPatchVersion => $"{MajorVersion}.{MinorVersion}.{PatchVersion}";

        /// <summary>
        /// Gets the major, minor, patch and build version of <see cref="ApplicationInfo"/> object.
        /// </summary>
        [IgnoreDataMember]
        public string MajorMinorPatchBuildVersion => $"{MajorVersion}.{MinorVersion}.{PatchVersion}.{BuildVersion}";

        /// <summary>
        /// Gets the informational version of the assembly this <see cref="ApplicationInfo"/> was read from (e.g. "1.2.3.4+commit"),
        /// else the major, minor, patch and build version.
        /// </summary>
        [IgnoreDataMember]
        public string FullVersion => _informationalVersion ?? MajorMinorPatchBuildVersion;

        /// <summary>
        /// Indicates whether <see cref="FullVersion"/> is a prerelease version, i.e. carries a label after a '-' (e.g. "1.2.3-beta").
        /// </summary>
        [IgnoreDataMember]
        public bool IsPrerelease => FullVersion.Split('+')[0].Contains('-');

        private readonly string _informationalVersion;

        /// <summary>
        /// Get the application name with the combined major and minor version (i.e. the display name).
        /// </summary>
        [IgnoreDataMember]
        public string NameWithMajorMinorVersion => $"{Name} {MajorVersion}.{MinorVersion}";

        /// <summary>
        /// Get the application name with the combined major, minor and patch version (i.e. the display name).
        /// </summary>
        [IgnoreDataMember]
        public string NameWithMajorMinorPatchVersion => $"{Name} {MajorVersion}.{MinorVersion}.{PatchVersion}";

        /// <summary>
        /// Gets the information in a human readable way, i.e. display name and major, minor and patch version.
        /// </summary>
        [IgnoreDataMember]
        public string Information => DisplayName + " " + MajorMinorPatchVersion;

        /// <summary>
        /// Indicates if a configuration was assigned to the application, i.e. one was added and committed vi the
        /// <see cref="ApplicationInfo"/> backend, see <see cref="ApplicationInfoBackend"/>.
        /// </summary>
        [IgnoreDataMember]
        public bool IsConfigurationAssigned { get; set; }

        /// <summary>
        /// Gets the directory name for this <see cref="ApplicationInfo"/> based on name and version, for e.g.:
        /// MyApp 1.0
        /// </summary>
        public string GetDirectoryName()
        {
            // With versioning, name "MyApp" at 1.0 gives "MyApp 1.0"; without it the result is
            // just "MyApp". Invalid path characters are removed after formatting.
            return
                FileSystemUtility.RemoveInvalidFilePathCharacters(
                    IncludeVersionInDirectoryOrFilename
                        ? string.Format("{0} {1}", Name, MajorMinorVersion)
                        : Name);
        }

        /// <summary>
        /// Gets the configuration filename for this <see cref="ApplicationInfo"/> based on name and version as a
        /// configuration (i.e. CALREFEN system configuration [<see cref="ApplicationConfig.AppConfigExtension"/>] file), for e.g.:
        /// MyApp 1.0.oscx
        /// </summary>
        public string GetSystemConfigurationFilename()
        {
            // The format without versioning ignores the second argument, so "MyApp" gives
            // "MyApp.oscx" instead of "MyApp 1.0.oscx".
            return
                FileSystemUtility.RemoveInvalidFilePathCharacters(
                    string.Format(IncludeVersionInDirectoryOrFilename ? "{0} {1}.oscx" : "{0}.oscx", Name, MajorMinorVersion));
        }

        /// <summary>
        /// Gets the configuration filename for this <see cref="ApplicationInfo"/> based on name and version as a
        /// configuration (i.e. CALREFEN system configuration [<see cref="ApplicationConfig.AppConfigExtension"/>] file), for e.g.:
        /// MyApp 1.0.backup.oscx
        /// </summary>
        public string GetLastWorkingSystemConfigurationFilename()
        {
            // Same naming as the system configuration file with ".backup" before the extension,
            // e.g. "MyApp 1.0.backup.oscx".
            return
                FileSystemUtility.RemoveInvalidFilePathCharacters(
                    string.Format(IncludeVersionInDirectoryOrFilename ? "{0} {1}.backup.oscx" : "{0}.backup.oscx", Name, MajorMinorVersion));
        }



        /// <summary>
        /// Extracts the major version of the specified assembly.
        /// </summary>
        /// <param name="assembly">Assembly to read version information from.</param>
        /// <exception cref="ArgumentNullException">Thrown in case the argument <paramref name="assembly"/> is <c>null</c>,</exception>
        /// <returns>Returns major version number of the specified assembly.</returns>
        public static int GetMajorVersionFromAssembly(Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }
            var info = FileVersionInfo.GetVersionInfo(assembly.Location);
            return info.FileMajorPart;
        }

        /// <summary>
        /// Extracts the minor version of the specified assembly.
        /// </summary>
        /// <param name="assembly">Assembly to read version information from.</param>
        /// <exception cref="ArgumentNullException">Thrown in case the argument <paramref name="assembly"/> is <c>null</c>,</exception>
        /// <returns>Returns minor version number of the specified assembly.</returns>
        public static int GetMinorVersionFromAssembly(Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }
            var info = FileVersionInfo.GetVersionInfo(assembly.Location);
            return info.FileMinorPart;
        }

        /// <summary>
        /// Extracts the patch version of the specified assembly.
        /// </summary>
        /// <param name="assembly">Assembly to read version information from.</param>
        /// <exception cref="ArgumentNullException">Thrown in case the argument <paramref name="assembly"/> is <c>null</c>,</exception>
        /// <returns>Returns patch version number of the specified assembly.</returns>
        public static int GetPatchVersionFromAssembly(Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }
            var info = FileVersionInfo.GetVersionInfo(assembly.Location);
            // FileBuildPart, the third version part, is treated as the patch version of the
            // application.
            return info.FileBuildPart;
        }

        /// <summary>
        /// Extracts the build version of the specified assembly.
        /// </summary>
        /// <param name="assembly">Assembly to read version information from.</param>
        /// <exception cref="ArgumentNullException">Thrown in case the argument <paramref name="assembly"/> is <c>null</c>,</exception>
        /// <returns>Returns build version number of the specified assembly.</returns>
        public static int GetBuildVersionFromAssembly(Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }
            var info = FileVersionInfo.GetVersionInfo(assembly.Location);
            // FilePrivatePart, the fourth version part, is treated as the build version.
            return info.FilePrivatePart;
        }

        /// <summary>
        /// Extracts the major and minor version of the specified assembly and combines it as a string (like "1.2").
        /// </summary>
        /// <param name="assembly">Assembly to read version information from.</param>
        /// <exception cref="ArgumentNullException">Thrown in case the argument <paramref name="assembly"/> is <c>null</c>,</exception>
        /// <returns>Returns the major and minor version number of the specified assembly as a string.</returns>
        public static string GetMajorMinorVersionFromAssembly(Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }
            return string.Format("{0}.{1}", GetMajorVersionFromAssembly(assembly), GetMinorVersionFromAssembly(assembly));
        }



        /// <summary>
        /// Checks if the data members of the specified <see cref="ApplicationInfo"/> is equal to the current one.
        ///  Note: Could be better solved with a reflection helper / generator
        /// </summary>
        /// <param name="r"></param>
        /// <returns></returns>
        public bool DataMemberEquals(ApplicationInfo r)
        {
            // BuildVersion and IsConfigurationAssigned are not compared here, unlike in Equals; a
            // null argument throws NullReferenceException.
            return
                Name == r.Name &&
                DisplayName == r.DisplayName &&
                MajorVersion == r.MajorVersion &&
                MinorVersion == r.MinorVersion &&
                PatchVersion == r.PatchVersion &&
                IsVisible == r.IsVisible &&
                IsInstalled == r.IsInstalled &&
                IncludeVersionInDirectoryOrFilename == r.IncludeVersionInDirectoryOrFilename;
        }

        /// <summary>
        /// Checks if the current <see cref="ApplicationInfo"/> has valid information, i.e.
        /// <see cref="Name"/> was set and version information is valid (='not negative'), if
        /// <see cref="DisplayName"/> is not set (or empty string) it takes the <see cref="Name"/>.
        /// If major, minor or patch version is negative it throws an <see cref="ArgumentException"/>.
        /// </summary>
        public void Check()
        {
            // Whitespace-only names count as missing and throw.
            if (string.IsNullOrWhiteSpace(Name))
            {
                throw new ArgumentException("Name can not be null or empty");
            }
            // This is the only place where a blank display name is replaced by the name, so Check
            // changes the instance as well as validating it.
            if (string.IsNullOrWhiteSpace(DisplayName))
            {
                DisplayName = Name;
            }
            // Only major, minor and patch are checked; a negative build version passes.
            if (MajorVersion < 0)
            {
                throw new ArgumentException("Major version can not be less than zero");
            }
            if (MinorVersion < 0)
            {
                throw new ArgumentException("Minor version can not be less than zero");
            }
            if (PatchVersion < 0)
            {
                throw new ArgumentException("Patch version can not be less than zero");
            }
        }

        /// <summary>
        /// Gets a string representation for this <see cref="ApplicationInfo"/>, i.e. in the form:
        /// display name major.minor.patch (name)
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return $"{DisplayName} {MajorMinorPatchVersion} ({Name})";
        }

        #region Equals, GetHashCode, Clone, >, <, ==, !=

        /// <summary>
        /// Checks if the specified <paramref name="other"/> instance is equal to this one.
        /// </summary>
        /// <param name="other"><see cref="ApplicationInfo"/> instance to check.</param>
        /// <returns>Returns <c>true</c> if the specified instance <paramref name="other"/> is equal to this one,
        /// otherwise <c>false</c>.</returns>
        protected bool Equals(ApplicationInfo other)
        {
            // Every field takes part, including BuildVersion and IsConfigurationAssigned, so two
            // objects can be equal by the == operator and still differ here.
            bool result =
                string.Equals(Name, other.Name) &&
                string.Equals(DisplayName, other.DisplayName) &&
                MajorVersion == other.MajorVersion &&
                MinorVersion == other.MinorVersion &&
                PatchVersion == other.PatchVersion &&
                BuildVersion == other.BuildVersion &&
                IsVisible == other.IsVisible &&
                IsInstalled == other.IsInstalled &&
                IncludeVersionInDirectoryOrFilename == other.IncludeVersionInDirectoryOrFilename &&
                IsConfigurationAssigned == other.IsConfigurationAssigned;
            return result;
        }

        /// <summary>
        /// Checks if this instance is equal to the specified instance <paramref name="obj"/>.
        /// </summary>
        /// <param name="obj">Another instance that should be check to be equal to this one.</param>
        /// <returns>Returns <c>true</c> if specified instance <paramref name="obj"/> is equal to this one,
        /// otherwise <c>false</c>.</returns>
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

            // The exact runtime type must match, so a subclass instance never equals a base
            // instance.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            // Equals, GetHashCode and the == operator disagree: == compares only major, minor and
            // patch, while Equals compares every field.
            return Equals((ApplicationInfo)obj);
        }

        /// <summary>
        /// Gets the hashcode for this instance of <see cref="ApplicationInfo"/>.
        /// </summary>
        /// <returns>Returns hashcode for this <see cref="ApplicationInfo"/> instance.</returns>
        public override int GetHashCode()
        {
            // Multiplications may overflow; unchecked lets them wrap around instead of throwing.
            unchecked
            {
                const int HashingMultiplier = 397;
                // The hash uses the same fields as Equals, so equal objects always hash alike; a
                // null name or display name contributes 0.
                int hash = Name != null ? Name.GetHashCode() : 0;

                hash = hash * HashingMultiplier ^ (DisplayName != null ? DisplayName.GetHashCode() : 0);
                hash = hash * HashingMultiplier ^ MajorVersion;
                hash = hash * HashingMultiplier ^ MinorVersion;
                hash = hash * HashingMultiplier ^ PatchVersion;
                hash = hash * HashingMultiplier ^ BuildVersion;
                hash = hash * HashingMultiplier ^ IsVisible.GetHashCode();
                hash = hash * HashingMultiplier ^ IsInstalled.GetHashCode();
                hash = hash * HashingMultiplier ^ IncludeVersionInDirectoryOrFilename.GetHashCode();
                hash = hash * HashingMultiplier ^ IsConfigurationAssigned.GetHashCode();
                return hash;
            }
        }

        /// <summary>
        /// Creates a new instance of <see cref="ApplicationInfo"/> with the value copied from this one
        /// (i.e. creates a copy of this one with the same value).
        /// </summary>
        public ApplicationInfo Clone()
        {
            // The constructor would replace a null display name with the name, so a clone of an
            // instance with a null display name is not equal to the original.
            return new ApplicationInfo(Name, DisplayName, MajorVersion, MinorVersion, PatchVersion)
            {
                BuildVersion = BuildVersion,
                IsConfigurationAssigned = IsConfigurationAssigned,
                IsVisible = IsVisible,
                IsInstalled = IsInstalled,
                IncludeVersionInDirectoryOrFilename = IncludeVersionInDirectoryOrFilename
            };
        }

        /// <summary>
        /// Checks if <see cref="ApplicationInfo"/> <paramref name="a"/> has a newer version than version information from <paramref name="b"/>.
        /// </summary>
        /// <param name="a">First <see cref="ApplicationInfo"/>.</param>
        /// <param name="b">Second <see cref="ApplicationInfo"/>.</param>
        /// <exception cref="ArgumentNullException">Throws an <see cref="ArgumentNullException"/> in case either <paramref name="a"/> or <paramref name="b"/> is null.</exception>
        /// <returns>Returns <c>true</c> if <paramref name="a"/> has a newer version, else <c>false</c>.</returns>
        public static bool operator > (ApplicationInfo a, ApplicationInfo b)
        {
            if (a == null)
            {
                throw new ArgumentNullException("a");
            }
            if (b == null)
            {
                throw new ArgumentNullException("b");
            }

            if (a.MajorVersion != b.MajorVersion)
            {
                return a.MajorVersion > b.MajorVersion;
            }
            if (a.MinorVersion != b.MinorVersion)
            {
                return a.MinorVersion > b.MinorVersion;
            }
            return a.PatchVersion > b.PatchVersion;
        }

        /// <summary>
        /// Checks if <see cref="ApplicationInfo"/> <paramref name="a"/> has an older version than version information from <paramref name="b"/>.
        /// </summary>
        /// <param name="a">First <see cref="ApplicationInfo"/>.</param>
        /// <param name="b">Second <see cref="ApplicationInfo"/>.</param>
        /// <exception cref="ArgumentNullException">Throws an <see cref="ArgumentNullException"/> in case either <paramref name="a"/> or <paramref name="b"/> is null.</exception>
        /// <returns>Returns <c>true</c> if <paramref name="a"/> has an older version, else <c>false</c>.</returns>
        public static bool operator < (ApplicationInfo a, ApplicationInfo b)
        {
            if (a == null)
            {
                throw new ArgumentNullException("a");
            }
            if (b == null)
            {
                throw new ArgumentNullException("b");
            }

            // This mirrors operator >, so two versions that differ only in build are neither older
            // nor newer.
            if (a.MajorVersion != b.MajorVersion)
            {
                return a.MajorVersion < b.MajorVersion;
            }
            if (a.MinorVersion != b.MinorVersion)
            {
                return a.MinorVersion < b.MinorVersion;
            }
            return a.PatchVersion < b.PatchVersion;
        }

        /// <summary>
        /// Checks if <see cref="ApplicationInfo"/> <paramref name="a"/> has the same version information from <paramref name="b"/>.
        /// </summary>
        /// <param name="a">First <see cref="ApplicationInfo"/>.</param>
        /// <param name="b">Second <see cref="ApplicationInfo"/>.</param>
        /// <returns>Returns <c>true</c> if <paramref name="a"/> has the same version as <paramref name="b"/>, else <c>false</c>.</returns>
        public static bool operator ==(ApplicationInfo a, ApplicationInfo b)
        {
            // object.Equals is used for the null checks because == here would call this operator
            // again and recurse.
            if (Equals(a, null) && Equals(b, null))
            {
                return true;
            }
            if (!Equals(a, null) && Equals(b, null))
            {
                return false;
            }
            if (Equals(a, null) && !Equals(b, null))
            {
                return false;
            }

            // Only major, minor and patch are compared, so entries with different names but the
            // same version count as equal under ==.
            if (a.MajorVersion != b.MajorVersion)
            {
                return false;
            }
            if (a.MinorVersion != b.MinorVersion)
            {
                return false;
            }
            return a.PatchVersion == b.PatchVersion;
        }

        /// <summary>
        /// Checks if <see cref="ApplicationInfo"/> <paramref name="a"/> has a different version information from <paramref name="b"/>.
        /// </summary>
        /// <param name="a">First <see cref="ApplicationInfo"/>.</param>
        /// <param name="b">Second <see cref="ApplicationInfo"/>.</param>
        /// <returns>Returns <c>true</c> if <paramref name="a"/> has a different version as <paramref name="b"/>, else <c>false</c>.</returns>
        public static bool operator !=(ApplicationInfo a, ApplicationInfo b)
        {
            // The null cases mirror operator == so that != is always its exact negation.
            if (Equals(a, null) && Equals(b, null))
            {
                return false;
            }
            if (!Equals(a, null) && Equals(b, null))
            {
                return true;
            }
            if (Equals(a, null) && !Equals(b, null))
            {
                return true;
            }

            if (a.MajorVersion != b.MajorVersion)
            {
                return true;
            }
            if (a.MinorVersion != b.MinorVersion)
            {
                return true;
            }
            return a.PatchVersion != b.PatchVersion;
        }

        #endregion

        /// <summary>
        /// Filters a list of <see cref="ApplicationInfo"/> with a specified <see cref="ApplicationInfo"/>, if it is already present
        /// then checks if it is out of date, i.e. if the list contains a newer version.
        /// </summary>
        /// <param name="applicationInfos">List to be evaluated.</param>
        public static ApplicationInfo GetLatestVersion(List<ApplicationInfo> applicationInfos)
        {
            // Without a current entry, every item is a candidate, so this returns the highest
            // version in the list, or null for an empty list.
            return GetLatestVersion(null, applicationInfos);
        }

        /// <summary>
        /// Returns the latest <see cref="ApplicationInfo"/> from specified list (<paramref name="applicationInfos"/>), i.e.
        /// the one with the highest version information, if there is a latest one it already equals the current one
        /// i.e. null is returned.
        /// In case the list is null, empty or the <paramref name="current"/> application info is newer than all other
        /// items in the list null is returned.
        /// </summary>
        /// <param name="current">Current application info that should be checked.</param>
        /// <param name="applicationInfos">List to be checked.</param>
        public static ApplicationInfo GetLatestVersion(ApplicationInfo current, List<ApplicationInfo> applicationInfos)
        {
            if (applicationInfos == null)
            {
                return null;
            }
            if (applicationInfos.Count == 0)
            {
                return null;
            }

            ApplicationInfo latest = null;
            foreach (ApplicationInfo info in applicationInfos)
            {
                // With a current entry, only strictly newer items count; if none is newer, latest
                // stays null.
                if (current != null && !(info > current))
                {
                    continue;
                }

                if (latest == null)
                {
                    latest = info;
                }
                else
                {
                    // With equal versions, the first item found wins, because later ones are not
                    // strictly greater.
                    if (info > latest)
                    {
                        latest = info;
                    }
                }
            }
            return latest;
        }
    }
}
