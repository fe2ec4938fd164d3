/*
 * Serializable snapshot of a bundle's metadata, used as the concrete return type of the update
 * service's bundle queries. The constructor copies every field from any IBundleDescription. The
 * private setters keep the values read-only to callers but still let the data-contract serializer
 * fill them when it reads a reply.
 */
using System;
using System.Runtime.Serialization;

namespace Update.UpdateApi
{
    [DataContract(Name = "BundleDescription", Namespace = "http://www.zenlelio.com/spectroscopy/update/v1")]
    public class BundleDescription : IBundleDescription
    {
        /// <summary>
        /// Copies all eight interface properties; SystemVersion shares the source's VersionInfo
        /// instance rather than cloning it. Instances created by the serializer skip this
        /// constructor, so its null check does not apply to them.
        /// </summary>
        public BundleDescription(IBundleDescription description)
        {
            if (description == null)
            {
                throw new ArgumentNullException(nameof(description));
            }
            Name = description.Name;
            DisplayName = description.DisplayName;
            Version = description.Version;
            SystemVersion = description.SystemVersion;
            Reboot = description.Reboot;
            MinimumVersion = description.MinimumVersion;
            SAPNumber = description.SAPNumber;
            SystemRevision = description.SystemRevision;
        }

        #region IBundleDescription

        [DataMember(Name = "Name")]
        public string Name { get; private set; }

        [DataMember(Name = "DisplayName")]
        public string DisplayName { get; private set; }

        [DataMember(Name = "Version")]
        public int Version { get; private set; }

        [DataMember(Name = "SystemVersion")]
        public VersionInfo SystemVersion { get; private set; }

        [DataMember(Name = "Reboot")]
        public bool Reboot { get; private set; }

        [DataMember(Name = "MinimumVersion")]
        public int MinimumVersion { get; private set; }

        [DataMember(Name = "SAPNumber")]
        public string SAPNumber { get; private set; }

        [DataMember(Name = "SystemRevision")]
        public int SystemRevision { get; private set; }

        #endregion

        #region public override methods

        /// <summary>
        /// Human-readable summary for logs and display, led by DisplayName rather than Name.
        /// </summary>
        public override string ToString()
        {
            return
                $"{DisplayName} (Version: {Version} | System version: {SystemVersion} | SAP-Number: {SAPNumber} | Reboot: {Reboot} | Minimum version: {MinimumVersion} | SAP number: {SAPNumber} | System revision: {SystemRevision})";
        }

        #endregion
    }
}
