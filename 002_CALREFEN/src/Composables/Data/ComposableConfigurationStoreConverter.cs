/*
 * Converts stored composable configuration between store format versions 0 and 1, either as raw
 * XML or as a loaded ComposableConfigurationStore object. On the XML path, ConvertXml reads the
 * version from the XmlVersion element or, when that element is absent, guesses it from old-style
 * content. It then runs single-step up or down conversions, each rewriting bit-mask values,
 * renaming axis-controller channel types and updating XmlVersion, until the requested version is
 * reached. On the object path, ConvertStore steps a clone through the same two versions by adding
 * or removing spectral measurement channels, then splits spectrum sources that several measurement
 * units of one device share.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.IO;
using CALREFEN.Common.Logging;

namespace CALREFEN.Composables.Data
{
    using Math = System.Math;
    public static class ComposableConfigurationStoreConverter
    {
        /// <summary>
        /// Returns a new rewound MemoryStream holding the converted XML. If anything throws,
        /// including a version with no conversion step, it logs the error and returns the original
        /// inputStream unchanged, and the finally block rewinds that stream in both cases. Example:
        /// asking for version 1 from a file detected as version 0 runs one ConvertXmlUp step, but
        /// asking for version 2 reaches ConvertXmlUp(1), which throws, so the caller gets the
        /// original XML back.
        /// </summary>
        public static Stream ConvertXml(int desiredXmlVersion, Stream inputStream)
        {
            try
            {
                // GetStoreXmlVersion leaves the stream at position 0 after its own parse, so the
                // Load below reads the document again from its start.
                int currentStoreVersion = GetStoreXmlVersion(inputStream);
                XmlDocument xmlDocument = new XmlDocument();
                XmlNamespaceManager xmlNamespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
                xmlNamespaceManager.AddNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");

                xmlDocument.Load(inputStream);
                // Writes the detected version into the document first. A file that had no
                // XmlVersion element gets one here, so later steps can update it in place.
                SetStoreVersion(xmlDocument, xmlNamespaceManager, currentStoreVersion);

                if (currentStoreVersion < desiredXmlVersion)
                {
                    while (currentStoreVersion < desiredXmlVersion)
                    {
                        currentStoreVersion = ConvertXmlUp(xmlDocument, xmlNamespaceManager, currentStoreVersion);
                    }
                }
                else if (currentStoreVersion > desiredXmlVersion)
                {
                    while (currentStoreVersion > desiredXmlVersion)
                    {
                        currentStoreVersion = ConvertXmlDown(xmlDocument, xmlNamespaceManager, currentStoreVersion);
                    }
                }

                // Saves the document into a fresh stream and rewinds it so the caller can read it
                // from the start.
                MemoryStream memoryStream = new MemoryStream();
                xmlDocument.Save(memoryStream);
                memoryStream.Seek(0, SeekOrigin.Begin);
                return memoryStream;
            }
            catch (Exception e)
            {
                // Conversion errors are not rethrown, so callers cannot tell a failed conversion
                // from an input that needed none, except through this log entry.
                Logger.Error($"Error while converting the configuration file: {e.GetWellFormatedExceptionTree()}");
                return inputStream;
            }
            finally
            {
                // Runs on both the success and failure paths, so the caller's stream is always
                // left rewound.
                inputStream.Seek(0, SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// Parses the whole stream once and rewinds it both before and after the parse, so callers
        /// may pass a stream at any position and can reuse it afterwards. An explicit
        /// /ComposableConfigurationStore/XmlVersion value wins over detection, and int.Parse throws
        /// if that text is not an integer.
        /// </summary>
        public static int GetStoreXmlVersion(Stream stream)
        {
            XmlDocument xmlDocument = new XmlDocument();
            stream.Seek(0, SeekOrigin.Begin);
            xmlDocument.Load(stream);
            stream.Seek(0, SeekOrigin.Begin);

            XmlNamespaceManager xmlNamespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
            xmlNamespaceManager.AddNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");

            // The absolute path only matches when the root element is
            // ComposableConfigurationStore; any other root counts as having no version element.
            XmlNodeList nodeList = xmlDocument.DocumentElement.SelectNodes("/ComposableConfigurationStore/XmlVersion", xmlNamespaceManager);
            if (nodeList.Count == 0)
            {
                // Files without a version element are classified by content instead of being
                // rejected.
                return HeuristiclyDetectStoreVersionByCheckingForDeprecatedComposableProperties(xmlDocument, xmlNamespaceManager);
            }
            else
            {
                return int.Parse(nodeList[0].InnerText);
            }
        }

        /// <summary>
        /// Returns 0 as soon as any digital output, digital input or digital input trigger Values
        /// text contains "Bit", or any digital input or output channel type contains "Axis
        /// Controller"; these are the forms that ConvertXmlUp rewrites. Otherwise it returns 1, so
        /// a document with none of these channels is also treated as version 1.
        /// </summary>
        private static int HeuristiclyDetectStoreVersionByCheckingForDeprecatedComposableProperties(XmlDocument xmlDocument, XmlNamespaceManager xmlNamespaceManager)
        {
            // search for bit masks in digital outputs
            XmlNodeList digOutList = xmlDocument.DocumentElement.SelectNodes("//Value[@xsi:type='DigitalOutConfiguration']/Values", xmlNamespaceManager);
            for (int i = 0; i < digOutList.Count; i++)
            {
                if (digOutList[i].InnerText.Contains("Bit"))
                {
                    return 0;
                }
            }

            // search for bit masks in digital inputs
            XmlNodeList digInList = xmlDocument.DocumentElement.SelectNodes("//Value[@xsi:type='DigitalInConfiguration']/Values", xmlNamespaceManager);
            for (int i = 0; i < digInList.Count; i++)
            {
                if (digInList[i].InnerText.Contains("Bit"))
                {
                    return 0;
                }
            }

            // search for bit masks in digital input trigger
            XmlNodeList digInputList = xmlDocument.DocumentElement.SelectNodes("//Value[@xsi:type='DigitalInputTriggerConfiguration']/Values", xmlNamespaceManager);
            for (int i = 0; i < digInputList.Count; i++)
            {
                if (digInputList[i].InnerText.Contains("Bit"))
                {
                    return 0;
                }
            }

            // search for Pos com objects
            XmlNodeList degInputList = xmlDocument.DocumentElement.SelectNodes("//ComposableConfiguration[ComposableKind = 'DigitalInputChannel']/ComposableType", xmlNamespaceManager);
            // The channel type is matched with Contains rather than equality, so any type text
            // that includes the substring marks the document as version 0.
            for (int i = 0; i < degInputList.Count; i++)
            {
                if (degInputList[i].InnerText.Contains("Axis Controller"))
                {
                    return 0;
                }
            }
            XmlNodeList degOutputList = xmlDocument.DocumentElement.SelectNodes("//ComposableConfiguration[ComposableKind = 'DigitalOutputChannel']/ComposableType", xmlNamespaceManager);
            for (int i = 0; i < degOutputList.Count; i++)
            {
                if (degOutputList[i].InnerText.Contains("Axis Controller"))
                {
                    return 0;
                }
            }

            // No old-style marker was found, so the newer layout is assumed.
            return 1;
        }

        /// <summary>
        /// Checks existence first so a missing file gives a FileNotFoundException that names the
        /// path. The file stream is disposed once the version has been read.
        /// </summary>
        public static int GetStoreXmlVersion(string pathToXmlFile)
        {
            if (!CalrefenFile.Exists(pathToXmlFile))
            {
                throw new FileNotFoundException($"File '{pathToXmlFile}' does not exist.");
            }

            using (FileStream fileStream = CalrefenFile.OpenRead(pathToXmlFile))
            {
                return GetStoreXmlVersion(fileStream);
            }
        }

        /// <summary>
        /// Performs the single defined downward step, from 1 to 0: numeric bit values become
        /// Bit-style masks, the PosSystemDigIn/OutChannel types become "Axis Controller", and
        /// Equipment properties that mention textual input or output channels are dropped. It
        /// returns the new version number, which drives the loop in ConvertXml.
        /// </summary>
        private static int ConvertXmlDown(XmlDocument xmlDocument, XmlNamespaceManager xmlNamespaceManager, int currentStoreVersion)
        {
            if (currentStoreVersion == 1)
            {
                // convert individual bits to bit masks
                XmlNodeList digOutList = xmlDocument.DocumentElement.SelectNodes("//Value[@xsi:type='DigitalOutConfiguration']/Values", xmlNamespaceManager);
                for (int i = 0; i < digOutList.Count; i++)
                {
                    digOutList[i].InnerText = ConvertBitMaskDown(digOutList[i].InnerText);
                }
                XmlNodeList digInList = xmlDocument.DocumentElement.SelectNodes("//Value[@xsi:type='DigitalInConfiguration']/Values", xmlNamespaceManager);
                for (int i = 0; i < digInList.Count; i++)
                {
                    digInList[i].InnerText = ConvertBitMaskDown(digInList[i].InnerText);
                }
                XmlNodeList digInputList = xmlDocument.DocumentElement.SelectNodes("//Value[@xsi:type='DigitalInputTriggerConfiguration']/Values", xmlNamespaceManager);
                for (int i = 0; i < digInputList.Count; i++)
                {
                    digInputList[i].InnerText = ConvertBitMaskDown(digInputList[i].InnerText);
                }

                // rename axis controller type to old notation
                XmlNodeList degInList = xmlDocument.DocumentElement.SelectNodes("//ComposableConfiguration[ComposableKind = 'DigitalInputChannel']/ComposableType", xmlNamespaceManager);
                if (degInList != null)
                {
                    for (int i = 0; i < degInList.Count; i++)
                    {
                        if (degInList[i].InnerText == "PosSystemDigInChannel")
                        {
                            degInList[i].InnerText = "Axis Controller";
                        }
                    }
                }
                XmlNodeList degOutList = xmlDocument.DocumentElement.SelectNodes("//ComposableConfiguration[ComposableKind = 'DigitalOutputChannel']/ComposableType", xmlNamespaceManager);
                if (degOutList != null)
                {
                    for (int i = 0; i < degOutList.Count; i++)
                    {
                        if (degOutList[i].InnerText == "PosSystemDigOutChannel")
                        {
                            degOutList[i].InnerText = "Axis Controller";
                        }
                    }
                }

                // remove deprecated properties from equipment
                RemoveUnknownComposableLinksFromEquipment(xmlDocument, xmlNamespaceManager, new[] { "TextualInputChannel", "TextualOutputChannel" });

                // SetStoreVersion both records the new version in the XML and returns it, so the
                // caller's loop counter and the document stay in step.
                return SetStoreVersion(xmlDocument, xmlNamespaceManager, currentStoreVersion - 1);
            }

            // Any other starting version has no step defined. The exception is caught and logged
            // by ConvertXml.
            throw new InvalidOperationException($"No conversion to convert down from version {currentStoreVersion}!");
        }

        /// <summary>
        /// Only acts when exactly one Equipment Properties node exists; with none or several, the
        /// document is left unchanged. A property is removed when its inner XML contains any of the
        /// given kind names as a substring.
        /// </summary>
        private static void RemoveUnknownComposableLinksFromEquipment(XmlDocument xmlDocument, XmlNamespaceManager xmlNamespaceManager, string[] composableKinds)
        {
            XmlNodeList equipmentList = xmlDocument.DocumentElement.SelectNodes("//ComposableConfiguration[ComposableKind = 'Equipment']/Properties");
            if (equipmentList.Count == 1)
            {
                // The XPath starts with //, so it is evaluated from the document root rather than
                // relative to equipmentList[0].
                XmlNodeList propertyList = equipmentList[0].SelectNodes("//ComposableConfiguration[ComposableKind = 'Equipment']/*/ComposableConfigurationProperty", xmlNamespaceManager);
                for (int i = 0; i < propertyList.Count; i++)
                {
                    foreach (string composableKind in composableKinds)
                    {
                        if (propertyList[i].InnerXml.Contains(composableKind))
                        {
                            equipmentList[0].RemoveChild(propertyList[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Performs the single defined upward step, from 0 to 1: Bit-style masks become numeric bit
        /// values and "Axis Controller" channel types are renamed to PosSystemDigInChannel or
        /// PosSystemDigOutChannel by channel direction. Any other starting version throws.
        /// </summary>
        private static int ConvertXmlUp(XmlDocument xmlDocument, XmlNamespaceManager xmlNamespaceManager, int currentStoreVersion)
        {
            if (currentStoreVersion == 0)
            {
                // convert bit masks to individual bits
                XmlNodeList digOutList = xmlDocument.DocumentElement.SelectNodes("//Value[@xsi:type='DigitalOutConfiguration']/Values", xmlNamespaceManager);
                for (int i = 0; i < digOutList.Count; i++)
                {
                    digOutList[i].InnerText = ConvertBitMaskUp(digOutList[i].InnerText);
                }
                XmlNodeList digInList = xmlDocument.DocumentElement.SelectNodes("//Value[@xsi:type='DigitalInConfiguration']/Values", xmlNamespaceManager);
                for (int i = 0; i < digInList.Count; i++)
                {
                    digInList[i].InnerText = ConvertBitMaskUp(digInList[i].InnerText);
                }
                XmlNodeList digInputList = xmlDocument.DocumentElement.SelectNodes("//Value[@xsi:type='DigitalInputTriggerConfiguration']/Values", xmlNamespaceManager);
                for (int i = 0; i < digInputList.Count; i++)
                {
                    digInputList[i].InnerText = ConvertBitMaskUp(digInputList[i].InnerText);
                }

                // rename axis controller type
                XmlNodeList degInList = xmlDocument.DocumentElement.SelectNodes("//ComposableConfiguration[ComposableKind = 'DigitalInputChannel']/ComposableType", xmlNamespaceManager);
                if (degInList != null)
                {
                    for (int i = 0; i < degInList.Count; i++)
                    {
                        if (degInList[i].InnerText == "Axis Controller")
                        {
                            degInList[i].InnerText = "PosSystemDigInChannel";
                        }
                    }
                }
                XmlNodeList degOutList = xmlDocument.DocumentElement.SelectNodes("//ComposableConfiguration[ComposableKind = 'DigitalOutputChannel']/ComposableType", xmlNamespaceManager);
                if (degOutList != null)
                {
                    for (int i = 0; i < degOutList.Count; i++)
                    {
                        if (degOutList[i].InnerText == "Axis Controller")
                        {
                            degOutList[i].InnerText = "PosSystemDigOutChannel";
                        }
                    }
                }

                return SetStoreVersion(xmlDocument, xmlNamespaceManager, currentStoreVersion + 1);
            }

            // For example, a version-1 document asked to go higher ends here, and ConvertXml then
            // returns the original stream.
            throw new InvalidOperationException($"No conversion to convert up from version {currentStoreVersion}!");
        }

        /// <summary>
        /// Turns each "Bit&lt;hex&gt;" token into the decimal value of that single bit. Example:
        /// "Bit0 Bit3 BitA" gives hex offsets 0, 3 and 10, so the result is "1 8 1024". A blank or
        /// whitespace-only input becomes an empty string.
        /// </summary>
        private static string ConvertBitMaskUp(string bitAsString)
        {
            if (string.IsNullOrWhiteSpace(bitAsString))
            {
                return "";
            }

            // Splitting with an empty separator array splits on whitespace characters.
            string[] bitMasks = bitAsString.Split(Array.Empty<char>());

            // Substring(3) drops the three-character "Bit" prefix, and the rest is parsed as
            // hexadecimal before raising 2 to that power.
            List<string> bits = bitMasks.Select(bitMask => $"{(int)Math.Pow(2, int.Parse($"{bitMask.Substring(3)}", NumberStyles.AllowHexSpecifier))}").ToList();

            return string.Join(" ", bits);
        }

        /// <summary>
        /// Inverse of ConvertBitMaskUp: each decimal value becomes "Bit" followed by the base-2
        /// logarithm in uppercase hex. Example: "1 8 1024" gives offsets 0, 3 and 10, so the result
        /// is "Bit0 Bit3 BitA".
        /// </summary>
        private static string ConvertBitMaskDown(string bitAsString)
        {
            if (string.IsNullOrWhiteSpace(bitAsString))
            {
                return "";
            }

            string[] bits = bitAsString.Split(Array.Empty<char>());

            List<string> bitMasks = new List<string>();
            foreach (string bit in bits)
            {
                // The cast truncates the logarithm, so values are expected to be powers of two for
                // the result to match the original bit.
                int offset = (int)Math.Log(int.Parse(bit), 2);
                string bitMask = $"Bit{offset:X}";
                bitMasks.Add(bitMask);
            }

            return string.Join(" ", bitMasks);
        }

        /// <summary>
        /// Overwrites the first XmlVersion element under the root, or appends a new one to the root
        /// when none exists. It returns newVersion so callers can assign it directly.
        /// </summary>
        private static int SetStoreVersion(XmlDocument xmlDocument, XmlNamespaceManager xmlNamespaceManager, int newVersion)
        {
            XmlNodeList nodeList = xmlDocument.DocumentElement.SelectNodes("/ComposableConfigurationStore/XmlVersion", xmlNamespaceManager);
            if (nodeList.Count != 0)
            {
                // set store version
                nodeList[0].InnerText = $"{newVersion}";
            }
            else
            {
                // The root must be named ComposableConfigurationStore; otherwise the document is
                // not treated as a configuration file and this throws.
                XmlNodeList rootList = xmlDocument.DocumentElement.SelectNodes("/ComposableConfigurationStore", xmlNamespaceManager);
                if (rootList.Count == 0)
                {
                    throw new InvalidOperationException("Could not find root node! Please check if the file is a valid configuration file!");
                }
                // A document fragment lets the new element be written as markup text and then
                // appended under the root.
                XmlDocumentFragment documentFragment = xmlDocument.CreateDocumentFragment();
                documentFragment.InnerXml = $"<XmlVersion>{newVersion}</XmlVersion>";
                rootList[0].AppendChild(documentFragment);
            }

            return newVersion;
        }

        /// <summary>
        /// Despite its name, currentStoreVersion is the target here: the clone's StoreVersion is
        /// stepped toward it, and the passed-in store is not converted. ReplaceSharedBypassSs runs
        /// afterwards whether or not any version step took place.
        /// </summary>
        public static ComposableConfigurationStore ConvertStore(int currentStoreVersion, ComposableConfigurationStore composableConfigurationStore)
        {
            ComposableConfigurationStore newComposableConfigurationStore = composableConfigurationStore.Clone();
            if (newComposableConfigurationStore.StoreVersion < currentStoreVersion)
            {
                while (newComposableConfigurationStore.StoreVersion < currentStoreVersion)
                {
                    newComposableConfigurationStore = ConvertStoreUp(newComposableConfigurationStore);
                }

            }
            else if (newComposableConfigurationStore.StoreVersion > currentStoreVersion)
            {
                while (newComposableConfigurationStore.StoreVersion > currentStoreVersion)
                {
                    newComposableConfigurationStore = ConvertStoreDown(newComposableConfigurationStore);
                }
            }
            // Shared spectrum sources are split for every result, including stores already at the
            // requested version.
            newComposableConfigurationStore = ReplaceSharedBypassSs(newComposableConfigurationStore);

            return newComposableConfigurationStore;
        }

        /// <summary>
        /// Only version 1 has a downward step, which restores the separate spectral measurement
        /// channel layout of version 0. Stores at any other version are returned with StoreVersion
        /// unchanged.
        /// </summary>
        private static ComposableConfigurationStore ConvertStoreDown(ComposableConfigurationStore store)
        {
            if (store.StoreVersion == 1)
            {
                store = InjectSpectralMeasurementChannel(store);
                store.StoreVersion = 0;
            }

            return store;
        }

        /// <summary>
        /// Only version 0 has an upward step. Duplicate-link cleanup runs first, and only when the
        /// store's RequestedStoreVersion is above 0; then spectral channels are folded back into
        /// their measurement units.
        /// </summary>
        private static ComposableConfigurationStore ConvertStoreUp(ComposableConfigurationStore store)
        {
            if (store.StoreVersion == 0)
            {
                if (store.RequestedStoreVersion > 0)
                {
                    store = CleanupDuplicateLinks(store);
                }
                store = RemoveSpectralMeasurementChannel(store);
                store.StoreVersion = 1;
            }
            return store;
        }


        /// <summary>
        /// Derives StoreVersion from XmlVersion and writes it onto the store. XmlVersion 0 gives 0,
        /// and XmlVersion 1 gives 1 unless any SpectralMeasurementChannel configuration exists, in
        /// which case it gives 0. For any other XmlVersion the existing StoreVersion is returned
        /// untouched.
        /// </summary>
        public static int GetStoreVersion(ComposableConfigurationStore store)
        {
            if (store.XmlVersion == 0)
            {
                store.StoreVersion = 0;
            }

            if (store.XmlVersion == 1)
            {
                // Spectral measurement channels only belong to the version-0 layout, so their
                // presence marks the store as version 0.
                store.StoreVersion = !store.GetConfigurations(ComposableKind.SpectralMeasurementChannel).Any() ? 1 : 0;
            }

            return store.StoreVersion;
        }

        /// <summary>
        /// Needs exactly one Equipment configuration; otherwise it returns the store unchanged.
        /// From each non-Device reference group of that Equipment, it removes GUIDs that are
        /// already reachable through its Device references. Example: Equipment links Device D and
        /// MeasurementUnit M, and D links M, so M is removed from the Equipment's MeasurementUnit
        /// list.
        /// </summary>
        private static ComposableConfigurationStore CleanupDuplicateLinks(ComposableConfigurationStore store)
        {
            List<ComposableConfiguration> devices = store.GetConfigurations(ComposableKind.Equipment);
            if (devices.Count != 1)
            {
                return store;
            }

            ComposableConfigurationReferences[] references = devices[0].GetReferences();
            // The Device reference group acts as the root set for the reachability search in
            // IsDuplicateEntry.
            ComposableConfigurationReferences deviceReferences = references.FirstOrDefault(x => x.ComposableKind == ComposableKind.Device);
            foreach (ComposableConfigurationReferences deviceReference in references)
            {
                if (deviceReference.ComposableKind != ComposableKind.Device)
                {
                    // ToList collects the GUIDs to delete before any removal, so the References
                    // list is not changed while it is being enumerated.
                    foreach (Guid removedDeviceGuid in deviceReference.References.Where(referenceGuid => IsDuplicateEntry(store, store.GetConfiguration(referenceGuid), deviceReferences)).ToList())
                    {
                        deviceReference.References.Remove(removedDeviceGuid);
                    }
                }
            }

            return store;
        }

        /// <summary>
        /// Depth-first search: returns true if configuration's UniqueID is listed directly in
        /// references, or is reachable through any reference group of any configuration those
        /// references point to.
        /// </summary>
        private static bool IsDuplicateEntry(ComposableConfigurationStore store, ComposableConfiguration configuration, ComposableConfigurationReferences references)
        {
            foreach (Guid reference in references.References)
            {
                if (reference == configuration.UniqueID)
                {
                    return true;
                }
                ComposableConfiguration referenceConfiguration = store.GetConfiguration(reference);
                ComposableConfigurationReferences[] compositeDeviceReferences = referenceConfiguration.GetReferences();
                // Recurses into every reference group of the referenced configuration, not only
                // groups of one kind.
                if (compositeDeviceReferences.Any(compositeReference => IsDuplicateEntry(store, configuration, compositeReference)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Version-0 layout: each MeasurementUnit that holds a SpectrumSource reference property
        /// gets that property moved into a new SpectralMeasurementChannel configuration of type
        /// "Spectral". The new channel also carries a Name property copied from the unit. The unit
        /// instead gets a reference property pointing at the new channel's fresh GUID, and the
        /// channel is added to the store.
        /// </summary>
        private static ComposableConfigurationStore InjectSpectralMeasurementChannel(ComposableConfigurationStore store)
        {
            foreach (ComposableConfiguration source in store.GetConfigurations(ComposableKind.MeasurementUnit))
            {
                ComposableConfigurationReferences spectralReferences = source.GetReference(ComposableKind.SpectrumSource);
                if (spectralReferences != null)
                {
                    // The property object is looked up from its reference value so that the same
                    // property instance can be removed from the unit and reused in the new
                    // channel.
                    ComposableConfigurationProperty spectralReference = source.GetPropertyByValue(spectralReferences);
                    if (spectralReference != null)
                    {
                        source.Properties.Remove(spectralReference);
                        string name = (string)source.GetPropertyByName("Name").Value;
                        ComposableConfiguration spectralMeasurementChannel = new ComposableConfiguration(Guid.NewGuid(),
                                                                                    ComposableKind.SpectralMeasurementChannel, "Spectral",
                                                                                    $"{name} synthesized by ComposableConfigurationStoreConverter",
                                                                                    new List<ComposableConfigurationProperty>
                                                                                        {
                                                                                            spectralReference, new ComposableConfigurationProperty("Name", name)
                                                                                        });
                        // The property name follows the "Reference specification to <kind>"
                        // pattern that GetPropertyByName lookups elsewhere in this class rely on.
                        source.Properties.Add(new ComposableConfigurationProperty($"Reference specification to {ComposableKind.SpectralMeasurementChannel}",
                                                                                  new ComposableConfigurationReferences(ComposableKind.SpectralMeasurementChannel, new List<Guid> { spectralMeasurementChannel.UniqueID })));
                        store.ComposableConfigurations.Add(spectralMeasurementChannel);
                    }
                }
            }
            return store;
        }

        /// <summary>
        /// Reverses InjectSpectralMeasurementChannel. Each MeasurementUnit that references spectral
        /// channels gets one SpectrumSource reference property that collects the sources of all
        /// those channels, and loses its channel reference property. Then every
        /// SpectralMeasurementChannel configuration is removed from the store. Example: unit U
        /// points to channel C, which points to sources S1 and S2, so U ends up referencing [S1,
        /// S2].
        /// </summary>
        private static ComposableConfigurationStore RemoveSpectralMeasurementChannel(ComposableConfigurationStore store)
        {
            foreach (ComposableConfiguration source in store.GetConfigurations(ComposableKind.MeasurementUnit))
            {
                ComposableConfigurationReferences spectralReferences = source.GetReference(ComposableKind.SpectralMeasurementChannel);
                if (spectralReferences != null)
                {
                    List<Guid> newPivotComposables = new List<Guid>();
                    foreach (Guid guid in spectralReferences.References)
                    {
                        // Each referenced channel is expected to exist and to hold a
                        // SpectrumSource reference group.
                        ComposableConfigurationReferences pivotComposableReferences = store.GetConfiguration(guid).GetReference(ComposableKind.SpectrumSource);
                        newPivotComposables.AddRange(pivotComposableReferences.References);
                    }
                    source.Properties.Add(new ComposableConfigurationProperty($"Reference specification to {ComposableKind.SpectrumSource}", new ComposableConfigurationReferences(ComposableKind.SpectrumSource, newPivotComposables)));
                    source.Properties.Remove(source.GetPropertyByValue(spectralReferences));
                }
            }
            // Removal happens after the loop, so every unit's channel lookups are resolved before
            // the channels disappear.
            store.ComposableConfigurations.RemoveAll(c => c.ComposableKind == ComposableKind.SpectralMeasurementChannel);
            return store;
        }

        /// <summary>
        /// Maps every configuration of kindKey to the kindValue configurations whose kindKey
        /// reference group includes it. Keys that nothing references still get an empty list.
        /// Example: with sources S1 and S2, and units M1 and M2 both referencing S1, the result is
        /// S1 mapped to [M1, M2] and S2 mapped to [].
        /// </summary>
        private static Dictionary<ComposableConfiguration, List<ComposableConfiguration>> GetDictKeyToValues(ComposableConfigurationStore store, ComposableKind kindKey, ComposableKind kindValue)
        {
            List<ComposableConfiguration> keys = store.GetConfigurations(kindKey);
            List<ComposableConfiguration> values = store.GetConfigurations(kindValue);

            Dictionary<ComposableConfiguration, List<ComposableConfiguration>> dictKeysToValues = new Dictionary<ComposableConfiguration, List<ComposableConfiguration>>();
            foreach (ComposableConfiguration key in keys)
            {
                List<ComposableConfiguration> linkedValues = new List<ComposableConfiguration>();
                foreach (ComposableConfiguration value in values)
                {
                    ComposableConfigurationReferences valueRef = value.GetReference(kindKey);
                    if (valueRef != null)
                    {
                        // GUIDs are resolved to configuration objects so they can be compared with
                        // the key object itself.
                        if (valueRef.References.Select(x => store.GetConfiguration(x)).ToList().Contains(key))
                        {
                            linkedValues.Add(value);
                        }
                    }
                }
                dictKeysToValues.Add(key, linkedValues);
            }
            return dictKeysToValues;
        }

        /// <summary>
        /// For each spectrum source used by more than one measurement unit, and for each Device
        /// whose MeasurementUnit list holds more than one unit, the first unit of that device that
        /// uses the source keeps it. Every later unit of the same device is moved to a new copy of
        /// the source. Example: device D lists M1, M2 and M3, all using S, so M1 keeps S while M2
        /// and M3 each get their own new source. Returns at once when the store has no Device
        /// configuration.
        /// </summary>
        private static ComposableConfigurationStore ReplaceSharedBypassSs(ComposableConfigurationStore store)
        {
            List<ComposableConfiguration> equipment = store.GetConfigurations(ComposableKind.Device);
            if (equipment.Count == 0)
            {
                return store;
            }

            Dictionary<ComposableConfiguration, List<ComposableConfiguration>> dictBypassSSRefs = GetDictKeyToValues(store, ComposableKind.SpectrumSource, ComposableKind.MeasurementUnit);
            foreach (ComposableConfiguration targetComposable in dictBypassSSRefs.Keys)
            {
                List<ComposableConfiguration> targetMesUnitList = dictBypassSSRefs[targetComposable];
                // A source used by only one unit needs no split.
                if (targetMesUnitList?.Count > 1)
                {
                    foreach (ComposableConfiguration equip in equipment)
                    {
                        ComposableConfigurationReferences equipmentMesUnit = equip.GetReference(ComposableKind.MeasurementUnit);
                        if (equipmentMesUnit != null)
                        {
                            List<ComposableConfiguration> equipMesUnitList = equipmentMesUnit.References.Select(x => store.GetConfiguration(x)).ToList();
                            // A device with a single unit cannot share a source among its own
                            // units.
                            if (equipMesUnitList?.Count > 1)
                            {
                                // Reset for each device, so units of different devices that share
                                // one source are left alone; only sharing within a single device
                                // is split.
                                bool firstMatch = true;
                                foreach (ComposableConfiguration equipMesUnit in equipMesUnitList)
                                {
                                    if (targetMesUnitList.Contains(equipMesUnit))
                                    {
                                        if (firstMatch)
                                        {
                                            firstMatch = false;
                                        }
                                        else
                                        {
                                            // The copy takes a new GUID and reuses the original's
                                            // kind, type, name and Properties.
                                            ComposableConfiguration newBypassSS =
                                                new ComposableConfiguration(
                                                    Guid.NewGuid(),
                                                    targetComposable.ComposableKind, targetComposable.ComposableType, targetComposable.Name,
                                                    targetComposable.Properties);
                                            store.ComposableConfigurations.Add(newBypassSS);
                                            // The new source is added to the store even when this
                                            // pattern match fails; the unit's reference is swapped
                                            // only when its SpectrumSource property holds a
                                            // reference group.
                                            if (equipMesUnit.GetPropertyByName($"Reference specification to {ComposableKind.SpectrumSource}").Value is ComposableConfigurationReferences refsForSS)
                                            {
                                                refsForSS.References.Remove(targetComposable.UniqueID);
                                                refsForSS.References.Add(newBypassSS.UniqueID);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return store;
        }
    }
}
