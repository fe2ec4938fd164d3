/*
 * Queries, builds, loads and saves stores of composable configurations that refer to each other by
 * GUID. Loading reads a file or stream, converts the XML to version 1, deserializes it with one
 * shared serializer and converts the store to version 1. The XML and store versions found at load
 * time are recorded, and saving converts back to them after unwrapping Unknown-kind
 * configurations. A store can also be built from a live composable tree. The root search, the
 * child walk and GUID renewal all rely on the reference lists of GUIDs held in configuration
 * properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using CALREFEN.Common.IO;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Composables.Data
{
    public static class ComposableConfigurationStoreExtensions
    {
        #region User Interface

        public static bool Contains(
            this ComposableConfigurationStore store,
            Guid uniqueID)
        {
            return store.ComposableConfigurations.Any(x => x.UniqueID == uniqueID);
        }

        public static ComposableConfiguration GetConfiguration(
            this ComposableConfigurationStore store,
            Guid guid)
        {
            // Returns null when no configuration has this GUID.
            return store.ComposableConfigurations.FirstOrDefault(x => x.UniqueID.Equals(guid));
        }

        public static IEnumerable<ComposableConfiguration> GetUnknownComposableConfigurations(
            this ComposableConfigurationStore store)
        {
            // ToList makes a snapshot, so the caller may change the store while going through the
            // result.
            return store.ComposableConfigurations.Where(x => x.ComposableKind == ComposableKind.Unknown).ToList();
        }

        /// <summary>
        /// Returns the one configuration that no other configuration references. Example: A
        /// references B and C, and B references C; only A stays unmarked and is returned.
        /// </summary>
        public static ComposableConfiguration GetRootConfiguration(
            this ComposableConfigurationStore store)
        {
            // Every configuration starts as unreferenced; two configurations with the same
            // UniqueID make Add throw ArgumentException.
            var referenceDictionary = new Dictionary<Guid, bool>();
            foreach (var configuration in store.ComposableConfigurations)
            {
                referenceDictionary.Add(configuration.UniqueID, false);
            }

            foreach (var configuration in store.ComposableConfigurations)
            {
                foreach (var propertyItem in configuration.Properties)
                {
                    var composableConfigurationReference = propertyItem.Value as ComposableConfigurationReferences;
                    if (composableConfigurationReference == null)
                        continue;

                    foreach (var compositeReference in composableConfigurationReference.References)
                    {
                        // GUIDs that point outside the store are ignored, so a dangling reference
                        // does not add a key.
                        if (referenceDictionary.ContainsKey(compositeReference))
                            referenceDictionary[compositeReference] = true;
                    }
                }
            }

            var candidateGuids = new List<Guid>();
            foreach (var item in referenceDictionary)
            {
                if (item.Value) continue;

                candidateGuids.Add(item.Key);
            }

            // A single unreferenced configuration is taken as the root without checking its kind.
            if (candidateGuids.Count == 1)
            {
                return store.GetConfiguration(candidateGuids[0]);
            }

            // No candidate is left when every configuration is referenced, for example in an empty
            // store or when the references form a cycle.
            if (candidateGuids.Count == 0)
                throw new ComposableException(
                    "Can not determine the root composable from the composite. No candidates available.");

            // With several unreferenced configurations, only Equipment and ApplicationController
            // kinds stay candidates, and exactly one of them must remain.
            var candidates = new List<ComposableConfiguration>();

            foreach (var guid in candidateGuids)
            {
                var config = store.GetConfiguration(guid);
                if (config == null) continue;

                if (!config.ComposableKind.Equals(ComposableKind.Equipment) &&
                    !config.ComposableKind.Equals(ComposableKind.ApplicationController)) continue;

                candidates.Add(config);
            }

            if (candidates.Count == 1)
                return candidates[0];

            // This is thrown both when the filter leaves more than one candidate and when it
            // leaves none.
            var errorMsg = new ComposableException(
                "Can not determine the root composable from the composite. Too many candidates, see Data for details.");

            // Data lists every unreferenced configuration, not only the ones that passed the kind
            // filter.
            errorMsg.Data.Add("Candidates",
                new List<ComposableConfiguration>(candidateGuids.Select(x => store.ComposableConfigurations.First(y => y.UniqueID == x))));
            throw errorMsg;
        }

        /// <summary>
        /// Configurations are matched by UniqueID. Source configurations missing from the target
        /// are skipped, and target configurations missing from the source keep their properties.
        /// </summary>
        public static void CopyPropertiesFromStore(this ComposableConfigurationStore target,
            ComposableConfigurationStore source)
        {
            if(source is null)
                throw new ArgumentNullException(nameof(source));

            foreach (var configuration in source.ComposableConfigurations)
            {
                if (!target.Contains(configuration.UniqueID))
                    continue;

                target.ComposableConfigurations.First(x => x.UniqueID == configuration.UniqueID)
                      .CopyPropertiesFrom(configuration);
            }
        }

        /// <summary>
        /// Runs in two passes. First, each Unknown-kind configuration that holds a configuration in
        /// a property named ComposableConfiguration is replaced by that inner configuration. Then
        /// links of Unknown kind that point at a replaced configuration are moved into the link
        /// list whose kind name matches that configuration's LoadedComposableKind. Unknown
        /// configurations without such a property stay in the store as they are.
        /// </summary>
        public static void RemoveUnknownComposablesFromStore(this ComposableConfigurationStore target)
        {
            // The loop works on a copy because list entries are replaced while it runs.
            var list = target.ComposableConfigurations.ToArray();

            var mapUnknown = new Dictionary<Guid, string>();

            foreach (var config in list)
            {
                if (config.ComposableKind != ComposableKind.Unknown)
                    continue;

                // The position is taken from the list itself, so the inner configuration takes the
                // outer one's place in the same order.
                var index = target.ComposableConfigurations.FindIndex(0, x => x.UniqueID == config.UniqueID);

                var propItem = config.Properties.FirstOrDefault(x => x.Name == "ComposableConfiguration");
                if (propItem?.Value is ComposableConfiguration unknownConfig)
                {
                    var unknownOwner = config.Properties.Select(x => x.Value)
                                         .OfType<ComposableConfigurationReferences>()
                                         .FirstOrDefault(x => x.ComposableKind == ComposableKind.Unknown);

                    var unknownChild = unknownConfig.Properties.Select(x => x.Value)
                                           .OfType<ComposableConfigurationReferences>()
                                           .FirstOrDefault(x => x.ComposableKind == ComposableKind.Unknown);

                    if (unknownChild != null)
                    {
                        // The inner Unknown link list keeps only the outer one's GUIDs that are
                        // already in mapUnknown, that is, configurations replaced earlier in this
                        // loop. References to wrappers further down the list are dropped. Without
                        // an outer list, the inner one becomes empty.
                        unknownChild.References = unknownOwner?.References.Where(x => mapUnknown.ContainsKey(x)).ToList() ?? new List<Guid>();
                    }

                    target.ComposableConfigurations[index] = unknownConfig;

                    // Records each inner configuration's GUID with its LoadedComposableKind name;
                    // the same GUID twice makes Add throw.
                    mapUnknown.Add(unknownConfig.UniqueID, unknownConfig.LoadedComposableKind);
                }
            }

            // When nothing was replaced, all Unknown-kind link lists are kept.
            if(mapUnknown.Count == 0)
                return;

            // Copies of both the configurations and the properties are iterated, because
            // properties are removed inside the loop.
            foreach (var config in target.ComposableConfigurations.ToArray())
            {
                foreach (var prop in config.Properties.ToList())
                {
                    if (prop.Value is ComposableConfigurationReferences reference
                     && reference.ComposableKind == ComposableKind.Unknown)
                    {
                        var refConfig = reference as ComposableConfigurationReferences;

                        if ((refConfig?.References.Count ?? 0) > 0)
                        {
                            foreach (var guid in refConfig.References.ToList())
                            {
                                if (mapUnknown.ContainsKey(guid))
                                {
                                    // The target list is found by comparing each link list's kind,
                                    // as its enum name, with the recorded string. For example, a
                                    // recorded "Equipment" matches a list whose kind prints as
                                    // Equipment.
                                    var unknownRef = config.Properties
                                                           .Select(x => x.Value)
                                                           .OfType<ComposableConfigurationReferences>()
                                                           .FirstOrDefault(x => x.ComposableKind.ToString() == mapUnknown[guid]);
                                    
                                    // A GUID is added only once. If no list of the matching kind
                                    // exists, the GUID is lost.
                                    if (unknownRef != null && !unknownRef.References.Contains(guid))
                                    {
                                        unknownRef.References.Add(guid);
                                    }
                                }
                                
                                // Every GUID leaves the Unknown list, whether or not it was moved.
                                refConfig.References.Remove(guid);
                            }
                        }

                        // Once any configuration was replaced, every Unknown-kind link property in
                        // the store is removed. This includes those of configurations the first
                        // pass did not touch.
                        config.Properties.Remove(prop);
                    }
                }
            }
        }

        /// <summary>
        /// Returns, depth first, every configuration reachable through reference links from the
        /// given one. An unknown GUID gives an empty list. The starting configuration appears in
        /// the list only if a cycle leads back to it.
        /// </summary>
        public static List<ComposableConfiguration> GetLinkedChildConfigurations(this ComposableConfigurationStore store, Guid uniqueID)
        {
            var list = new List<ComposableConfiguration>();

            var parent = store.GetConfiguration(uniqueID);
            if (parent == null) return list;

            AddLinkedChildConfigurations(store, list, parent.UniqueID);

            return list;
        }
        
        /// <summary>
        /// Recursion follows only links whose target is not yet listed, so a cycle of references
        /// ends.
        /// </summary>
        private static void AddLinkedChildConfigurations(ComposableConfigurationStore store,
                                                         List<ComposableConfiguration> list,
                                                         Guid uniqueID)
        {
            var parent = store.GetConfiguration(uniqueID);
            if (parent == null) return;

            foreach (var property in parent.Properties)
            {
                if (property.Value is ComposableConfigurationReferences composableConfigurationReference)
                {
                    foreach (var guid in composableConfigurationReference.References)
                    {
                        // GUIDs with no configuration in the store are skipped.
                        var link = store.GetConfiguration(guid);

                        if (link != null)
                        {
                            // A configuration reached by two paths is listed once, at its first
                            // visit; the check is a linear scan of the list.
                            if (list.All(x => x.UniqueID != link.UniqueID))
                            {
                                list.Add(link);

                                AddLinkedChildConfigurations(store, list, guid);
                            }
                        }
                    }
                }
            }
        }

        public static List<ComposableConfiguration> GetConfigurations(
            this ComposableConfigurationStore store,
            ComposableKind composableKind)
        {
            return store.ComposableConfigurations.Where(x => x.ComposableKind.Equals(composableKind)).ToList();
        }

        #endregion
        #region Loading / Saving

        /// <summary>
        /// The path is logged before it is checked for null. If the file is not found as given, it
        /// is looked up again relative to the application's base directory. The exception reports
        /// that combined path.
        /// </summary>
        public static ComposableConfigurationStore LoadComposableConfigurationStore(
            this string pathToXmlFile, bool createNewGuids)
        {
            Logger.Information($"Loading OSCX file {pathToXmlFile}...", false);
            if (pathToXmlFile == null)
                throw new ArgumentNullException(nameof(pathToXmlFile));

            if (!CalrefenFile.Exists(pathToXmlFile))
            {
                // Path may be relative
                pathToXmlFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, pathToXmlFile);
            }

            if (!CalrefenFile.Exists(pathToXmlFile))
                throw new FileNotFoundException(string.Format("File '{0}' does not exist.", pathToXmlFile));

            var result = Load(pathToXmlFile);

            // A null result from an empty file is returned unchanged. Otherwise, with
            // createNewGuids, every configuration and every reference to it gets a fresh GUID.
            if (result != null & createNewGuids)
            {
                result = result.CreateNewGuids();
            }

            return result;
        }

        public static ComposableConfigurationStore LoadComposableConfigurationStore(this Stream stream, bool createNewGuids)
        {
            var result = Load(stream);

            if (result != null & createNewGuids)
            {
                result = result.CreateNewGuids();
            }

            return result;
        }

        /// <summary>
        /// The whole file is copied into a MemoryStream, which is seekable and has a Length, as
        /// Load(Stream) needs.
        /// </summary>
        public static ComposableConfigurationStore
            Load(string fileName)
        {
            using (var memoryStream = new MemoryStream())
            {
                using (var fileStream = CalrefenFile.OpenRead(fileName))
                {
                    fileStream.CopyTo(memoryStream);

                    return Load(memoryStream);
                }
            }
        }

        public static ComposableConfigurationStore Load(Stream stream)
        {
            // The stream must support Length. An empty stream yields null instead of a serializer
            // error.
            if (stream.Length == 0)
                return null;

            if(stream.CanSeek)
                stream.Seek(0, SeekOrigin.Begin);

            var serializer = GetSerializer();

            // The version is read from the raw XML before it is converted, so the original version
            // can be restored on save.
            var requestedStoreXmlVersion = ComposableConfigurationStoreConverter.GetStoreXmlVersion(stream);

            // Disposing the stream here means the caller's stream is closed when Load returns.
            using (stream)
            using (var convertedStream = ComposableConfigurationStoreConverter.ConvertXml(1, stream))
            {
                // CheckCharacters off lets characters that are not valid in XML be read without an
                // exception. Whitespace-only nodes are skipped.
                var settings = new XmlReaderSettings()
                {
                    CheckCharacters = false,
                    IgnoreWhitespace = true
                };

                var result =
                    serializer.Deserialize(XmlReader.Create(convertedStream, settings)) as
                        ComposableConfigurationStore;

                if (result == null)
                    return null;

                var requestedStoreVersion =
                    ComposableConfigurationStoreConverter.GetStoreVersion(result);

                // GetXmlStream reads these two values to write the store back in the versions it
                // was loaded from.
                result.RequestedXmlVersion = requestedStoreXmlVersion;
                result.RequestedStoreVersion = requestedStoreVersion;

                // Every loaded store is handed out converted to store version 1.
                return
                    ComposableConfigurationStoreConverter.ConvertStore(
                    1, result);
            }
        }

        public static void Save(this ComposableConfigurationStore composableConfigurationStore, string fileName)
        {
            using (var calrefenFile = CalrefenFile.Create(fileName))
            {
                composableConfigurationStore.Save(calrefenFile);
            }
        }

        /// <summary>
        /// The stream is flushed but left open, positioned after the written XML.
        /// </summary>
        public static void Save(
            this ComposableConfigurationStore composableConfigurationStore, Stream stream)
        {
            using (var xmlStream = composableConfigurationStore.GetXmlStream())
            {
                xmlStream.CopyTo(stream);
                stream.Flush();
            }
        }

        public static void Save(this IComposable rootComposable, string fileName)
        {
            if (rootComposable == null)
                throw new ArgumentNullException(nameof(rootComposable));

            rootComposable.CreateStore().Save(fileName);
        }

        public static ComposableConfigurationStore CreateStore(this IComposable rootComposable)
        {
            if (rootComposable == null)
                throw new ArgumentNullException(nameof(rootComposable));
            return GetComposableConfigurationStore(rootComposable);
        }

        /// <summary>
        /// The store is filled from the tree rooted at the given composable.
        /// </summary>
        public static ComposableConfigurationStore GetComposableConfigurationStore(IComposable composable)
        {
            var store = new ComposableConfigurationStore(new List<ComposableConfiguration>(), 1, 1);
            AddToStore(composable, store);
            return store;
        }

        /// <summary>
        /// Children are added before their parent, so in the list a parent comes after its
        /// children. A composable reached twice, such as a shared child, is stored once, although
        /// its subtree is walked again.
        /// </summary>
        private static void AddToStore(IComposable composable, ComposableConfigurationStore store)
        {
            foreach (var childComponent in composable.GetChildComponents())
            {
                AddToStore(childComponent, store);
            }

            if (store.Contains(composable.UniqueID)) return;

            // The placeholder values passed to the constructor are overwritten at once by the
            // initializer.
            var configuration = new ComposableConfiguration(Guid.Empty,
                                                            ComposableKind.Unknown,
                                                            "Unknown",
                                                            string.Empty, new List<ComposableConfigurationProperty>())
            {
                ComposableKind = composable.ComposableKind,
                ComposableType = composable.ComposableType,
                UniqueID       = composable.UniqueID,
                Name           = composable.Name
            };

            foreach (var composableProperty in composable.ComposableProperties)
            {
                // Only persisted properties are written; each is stored under its name with its
                // current value.
                if (!composableProperty.IsPersisted) continue;

                var value = composableProperty.GetValue();
                if (value != null)
                {
                    var type = Nullable.GetUnderlyingType(value.GetType());
                    if (type != null)
                        value = Convert.ChangeType(value, type);
                }

                configuration.Properties.Add(
                    new ComposableConfigurationProperty(
                        composableProperty.Name, value));
            }

            // Each link becomes one property named after the link kind, holding the GUIDs of its
            // linked items. Linked objects that are not IComposable are left out.
            foreach (var composableLink in composable.ComposableLinks)
            {
                var composableConfigurationReference =
                    new ComposableConfigurationReferences(ComposableKind.Unknown, new List<Guid>())
                        {
                            ComposableKind = composableLink.Kind
                        };

                foreach (var linkedComposable in composableLink.GetLinkedComposables())
                {
                    if (linkedComposable is IComposable comp)
                    {
                        composableConfigurationReference.References.Add(comp.UniqueID);
                    }
                }

                configuration.Properties.Add(
                    new ComposableConfigurationProperty(
                        $"Reference specification to {composableConfigurationReference.ComposableKind}",
                        composableConfigurationReference));
            }

            // Added only after all children, which keeps the children-first order.
            store.ComposableConfigurations.Add(configuration);
        }

        /// <summary>
        /// Returns a new MemoryStream at position 0 that the caller must dispose. The stream holds
        /// the store converted to its recorded store version, with Unknown wrappers removed,
        /// serialized as indented UTF-8 XML and then converted to the recorded XML version.
        /// </summary>
        public static MemoryStream GetXmlStream(
            this ComposableConfigurationStore composableConfigurationStore)
        {
            var convert =
                ComposableConfigurationStoreConverter.ConvertStore(
                    composableConfigurationStore.RequestedStoreVersion,
                    composableConfigurationStore);

            // Unwrapping works on the converted store, just before it is serialized.
            RemoveUnknownComposablesFromStore(convert);

            var xmlSerializer = GetSerializer();

            using (var sourceStream = new MemoryStream())
            {
                using (var xmlWriter = XmlWriter.Create(sourceStream,
                                                        new XmlWriterSettings()
                                                            {
                                                                Indent         = true,
                                                                NewLineHandling= NewLineHandling.Entitize,
                                                                Encoding       = System.Text.Encoding.UTF8
                                                            }))
                {
                    xmlSerializer.Serialize(xmlWriter, convert);

                    if (sourceStream.CanSeek)
                        sourceStream.Seek(0, SeekOrigin.Begin);

                    using (var convertedStream = ComposableConfigurationStoreConverter.ConvertXml(composableConfigurationStore.RequestedXmlVersion, sourceStream))
                    {
                        var resultStream = new MemoryStream();
                        convertedStream.CopyTo(resultStream);
                        resultStream.Seek(0, SeekOrigin.Begin);

                        return resultStream;
                    }
                }
            }
        }

        #endregion

        #region Utils

        /// <summary>
        /// Renews GUIDs by round-tripping through XML text: each configuration's GUID string is
        /// replaced everywhere it occurs, so references follow it. Example: if A's GUID also
        /// appears in B's reference list, both occurrences get the same new GUID.
        /// </summary>
        public static ComposableConfigurationStore CreateNewGuids(
            this ComposableConfigurationStore store)
        {
            if (store == null)
                throw new ArgumentNullException(nameof(store));

            var xmlString = store.GetXmlString();

            foreach (var configuration in store.ComposableConfigurations)
            {
                xmlString = xmlString.Replace(
                    configuration.UniqueID.ToString(),
                    Guid.NewGuid().ToString());
            }

            // The edited text is loaded with Load, so the new store is again at version 1.
            return xmlString.CreateFromXmlString();
        }

        public static string GetXmlString(
            this ComposableConfigurationStore store)
        {
            using (var stream = store.GetXmlStream())
            {
                if(stream.CanSeek)
                    stream.Seek(0, SeekOrigin.Begin);

                // StreamReader detects the UTF-8 encoding from the byte order mark when one is
                // present.
                return new StreamReader(stream).ReadToEnd();
            }
        }

        public static ComposableConfigurationStore CreateFromXmlString(
            this string xmlString)
        {
            using (var stream = new MemoryStream())
            {
                // The writer is not disposed, so the memory stream stays open for Load, which
                // rewinds it before reading.
                var sw = new StreamWriter(stream);
                sw.Write(xmlString);
                sw.Flush();

                return Load(stream);
            }
        }

        /// <summary>
        /// Built once, on first use, with all known types of the global reflection scope. If
        /// construction throws InvalidOperationException, it is retried without types named
        /// StatusChannel.
        /// </summary>
        private static readonly Lazy<XmlSerializer> Serializer = new Lazy<XmlSerializer>((() =>
            {
                var types = ReflectionCache.GetKnownTypes(ReflectionScope.Global).ToArray();

                try
                {
                    return new XmlSerializer(typeof(ComposableConfigurationStore), types);
                }
                catch (InvalidOperationException)
                {
                    //For backward compatibility remove new composable types
                    var list = types.ToList();
                    list.RemoveAll(x => x.Name == "StatusChannel");

                    return new XmlSerializer(typeof(ComposableConfigurationStore), list.ToArray());
                }
            }));

        private static XmlSerializer GetSerializer()
        {
            return Serializer.Value;
        }

        #endregion
    }
}
