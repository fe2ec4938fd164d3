using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

using CALREFEN.Common.Logging;

namespace CALREFEN.Toolkit.Storage
{
    /// <summary>
    /// The <see cref="ApplicationInfoStore"/> serializes a list of <see cref="ApplicationInfo"/>.
    /// </summary>
    [DataContract]
    public class ApplicationInfoStore
    {
        /// <summary>
        /// Gets the information of all application informations.
        /// </summary>
        /// <value>
        /// The information of all application informations.
        /// </value>
        [DataMember(Name = "ApplicationInfos")]
        public List<ApplicationInfo> ApplicationInfos { get; set; }

        /// <summary>
        /// Gets the active application informations, i.e. the ones that are visible and installed.
        /// </summary>
        [IgnoreDataMember]
        public List<ApplicationInfo> ActiveApplicationInfos => ApplicationInfos.Where(x => x.IsVisible && x.IsInstalled).ToList();

        /// <summary>
        /// This empty constructor is used for de-serialization.
        /// </summary>
        public ApplicationInfoStore()
        {
            // The list is never null after construction, so ActiveApplicationInfos and the lookups
            // can enumerate it without a null check.
            ApplicationInfos = new List<ApplicationInfo>();
        }

        /// <summary>
        /// Gets the xml string of this instance. 
        /// </summary>
        /// <returns></returns>
        public string GetXmlString()
        {
            // The serializer leaves the position at the end of the stream; it is rewound so the
            // reader sees the whole document.
            using (var stream = GetXmlStream())
            {
                if (stream.CanSeek)
                {
                    stream.Seek(0, SeekOrigin.Begin);
                }

                // The reader is not disposed separately; the using block disposes the underlying
                // stream.
                var textReader = new StreamReader(stream);
                return textReader.ReadToEnd();
            }
        }

        /// <summary>
        /// Gets the xml stream of this instance.
        /// </summary>
        public Stream GetXmlStream()
        {
            var ser = GetSerializer();
            var stream = new MemoryStream();
            ser.WriteObject(stream, this);
            // The returned stream stays positioned after the data; callers must seek to 0 before
            // reading, and the caller owns and disposes it.
            return stream;
        }

        /// <summary>
        /// De-serializes a <see cref="ApplicationInfoStore"/> from the specified <see cref="string"/>
        /// containing the serialized object.
        /// </summary>
        /// <param name="xmlString">The string representation of a serialized <see cref="ApplicationInfoStore"/>.</param>
        /// <returns>The desirialized <see cref="ApplicationInfoStore"/>.</returns>
        public static ApplicationInfoStore GetStoreFromXmlString(string xmlString)
        {
            // The text is encoded as UTF-8 without a byte order mark before it is parsed.
            using (var stream = new MemoryStream(new UTF8Encoding().GetBytes(xmlString)))
            {
                return GetStoreFromXmlStream(stream);
            }
        }

        /// <summary>
        /// De-serializes a <see cref="ApplicationInfoStore"/> from the specified <see cref="Stream"/>
        /// containing the serialized object.
        /// </summary>
        /// <param name="stream">The <see cref="Stream"/> representation of a serialized <see cref="ApplicationInfoStore"/>.</param>
        /// <returns>The desirialized <see cref="ApplicationInfoStore"/>.</returns>
        public static ApplicationInfoStore GetStoreFromXmlStream(Stream stream)
        {
            var ser = GetSerializer();
            // Reading starts at the beginning of a seekable stream whatever its current position;
            // a non-seekable stream is read from where it stands.
            if (stream.CanSeek)
            {
                stream.Seek(0, SeekOrigin.Begin);
            }
            // A root of another type gives null rather than an exception.
            return ser.ReadObject(stream) as ApplicationInfoStore;
        }

        /// <summary>
        /// Gets the serializer for this instance.
        /// </summary>
        private static XmlObjectSerializer GetSerializer()
        {
            // The root name and namespace form part of the stored format; changing either makes
            // existing files unreadable.
            return new DataContractSerializer(typeof(ApplicationInfoStore), "ApplicationInfoStore_1_0", "http://www.zenlelio.com/spectral/ApplicationInfoStore/1_0");
        }

        /// <summary>
        /// Gets all <see cref="ApplicationInfo"/> for a specific application (name) in <see cref="ApplicationInfoStore"/>.
        /// </summary>
        /// <param name="name">Name of the application to check for.</param>
        public List<ApplicationInfo> GetApplicationInfos(string name)
        {
            // Blank and whitespace-only names are reported as ArgumentNullException too.
            if (string.IsNullOrWhiteSpace(name)) { throw new ArgumentNullException("name"); }

            // Names are compared case-sensitively, and an entry with a null name throws.
            return ApplicationInfos.Where(info => info.Name.Equals(name)).ToList();
        }

        /// <summary>
        /// Gets the application information of the installed version of the same application in the <see cref="ApplicationInfoStore"/>.
        /// </summary>
        /// <param name="applicationInfo">Application info to check for.</param>
        public ApplicationInfo GetApplicationInfo(ApplicationInfo applicationInfo)
        {
            foreach (var info in ApplicationInfos)
            {
                // This returns the first entry that matches name, major, minor and patch; build
                // and the flags are ignored.
                if (!info.Name.Equals(applicationInfo.Name)) continue;

                if (!info.MajorVersion.Equals(applicationInfo.MajorVersion)) continue;

                if (!info.MinorVersion.Equals(applicationInfo.MinorVersion)) continue;

                if (!info.PatchVersion.Equals(applicationInfo.PatchVersion)) continue;

                return info;
            }
            return null;
        }

        /// <summary>
        /// Gets the application information of installed applications in the same version (major and minor) as the specified one.
        /// </summary>
        /// <param name="applicationInfo">Application info to check for.</param>
        public ApplicationInfo GetApplicationInfoWithoutPatchComparison(ApplicationInfo applicationInfo)
        {
            // Because patch is not compared, the first entry in list order wins when several
            // patches share major and minor.
            foreach (var info in ApplicationInfos)
            {
                if (!info.Name.Equals(applicationInfo.Name)) continue;

                if (!info.MajorVersion.Equals(applicationInfo.MajorVersion)) continue;

                if (!info.MinorVersion.Equals(applicationInfo.MinorVersion)) continue;

                return info;
            }
            return null;
        }
    }
}
