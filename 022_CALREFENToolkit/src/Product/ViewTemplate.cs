/*
 * Stores a saved view layout as a template file, one file per template in a directory repository.
 * ViewTemplate wraps a ViewSetting definition together with an Id, flags and a preview. Load reads
 * a template from a stream and requires the file name to equal the Id. Save writes the template to
 * "{Id}.ovtx", and Delete removes that file. One shared XmlSerializer, built lazily, serves both
 * Load and Save.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Repository;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Toolkit.Product
{

    [DataContract]
    public class ViewTemplate : Common.ICloneable<ViewTemplate>
    {
        /// <summary>
        /// Built on first use and then reused. The extra types come from the reflection cache so
        /// that polymorphic members, such as view item settings subtypes, can be serialized.
        /// </summary>
        public static Lazy<XmlSerializer> Serializer { get; } =
            new Lazy<XmlSerializer>(() => new XmlSerializer(typeof(ViewTemplate), ReflectionCache.GetKnownTypes(ReflectionScope.CalrefenToolkit).ToArray()));

        [DataMember]
        public Guid Id { get; set; }

        /// <summary>
        /// Never written to the file because of XmlIgnore; Load sets it from its isBuiltIn argument
        /// instead.
        /// </summary>
        [DataMember]
        [XmlIgnore]
        public bool IsBuiltIn { get; set; }

        [DataMember]
        public bool IsHistorical { get; set; }

        [DataMember]
        public ViewSetting Definition { get; set; }

        [DataMember]
        public NamedByteData Preview { get; set; }

        public static ViewTemplate Load(Stream stream, string viewTemplateFile, bool isBuiltIn)
        {
            // The using block disposes the caller's stream, so the stream cannot be used after
            // Load returns.
            using (stream)
            {
                var result = Serializer.Value.Deserialize<ViewTemplate>(stream);
                result.IsBuiltIn = isBuiltIn;

                // The file name without its extension must equal the Id in the default hyphenated
                // Guid format. For example, "3f2a…-…c1.ovtx" loads only if the stored Id is that
                // same Guid; any mismatch throws InvalidDataException.
                if (Path.GetFileNameWithoutExtension(viewTemplateFile) != result.Id.ToString())
                {
                    throw new InvalidDataException("View template's Id does not match it's file name.");
                }

                return result;
            }
        }

        public void Save(IDirectoryRepository repository)
        {
            // The Guid is formatted the same way Load expects, so a saved file passes Load's name
            // check.
            using (var stream = repository.Write($"{Id}.ovtx"))
            {
                // Writes indented UTF-8, and entitizes newlines inside values so they survive a
                // read back.
                using (var xmlWriter = XmlWriter.Create(stream, new XmlWriterSettings
                {
                    Indent = true,
                    NewLineHandling = NewLineHandling.Entitize,
                    Encoding = System.Text.Encoding.UTF8
                }))
                {
                    Serializer.Value.Serialize(xmlWriter, this);
                }
            }
        }

        public void Delete(IDirectoryRepository repository)
        {
            repository.DeleteFile($"{Id}.ovtx");
        }
      
        object ICloneable.Clone()
        {
            return Clone();
        }

        public ViewTemplate Clone()
        {
            // Definition is deep-cloned, while Preview is assigned as is rather than cloned.
            return new ViewTemplate
            {
                Id = this.Id,
                IsBuiltIn = this.IsBuiltIn,
                IsHistorical = this.IsHistorical,
                Definition = this.Definition?.Clone(),
                Preview = this.Preview
            };
        }
    }
}
