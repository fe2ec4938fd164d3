/*
 * Reads and writes spectrum calibration certificate metadata and turns a spectrum's additional
 * properties into one of three version-specific certificate models. LoadModel reads the
 * CertificateSpecificationVersion property and builds a V0, V1 or V2 model from the same property
 * sequence. The file helpers choose a persistence class from the file extension and always dispose
 * it after use. Each model caches its PropertyList in the shared _propertyList field, and
 * Invalidate clears that cache. EnumExtensions converts enum members to and from their ValidValues
 * text by reflection, which PropertyList uses for writing and AssignFromPropertyList uses for
 * reading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Holds the text form of an enum member. AllowMultiple lets one member accept several
    /// spellings when read, while GetSerializationName writes only one of them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class ValidValuesAttribute : Attribute
    {
        /// <summary>
        /// The reader compares the attribute's constructor argument, not this property, by exact
        /// and case-sensitive string equality.
        /// </summary>
        public string Name { get; }

        public ValidValuesAttribute(string name)
        {
            Name = name;
        }
    }

    /// <summary>
    /// Base for the three certificate versions. It holds the static load, save and append helpers
    /// that pick a concrete model or persistence class.
    /// </summary>
    public abstract class SpectrumCertificateModel
    {
        /// <summary>
        /// None has no ValidValues text and equals default(CertificateVersion), so it is what
        /// GetValueFromSerializationName returns when no version name matches.
        /// </summary>
        public enum CertificateVersion
        {
            None = 0,
            
            [ValidValues("v0")]
            [System.ComponentModel.Description("v0")]
            v0 = 1,

            [ValidValues("v1")]
            [System.ComponentModel.Description("v1")]
            v1 = 2,

            [ValidValues("v2")]
            [System.ComponentModel.Description("v2")]
            v2 = 3,
        }
        
        public abstract CertificateVersion CertificateSpecificationVersion { get; protected set; }
        /// <summary>
        /// Cache behind PropertyList. Null means the next get rebuilds it from the fields (V1, V2)
        /// or returns a new empty list (V0).
        /// </summary>
        internal IEnumerable<Property> _propertyList;

        /// <summary>
        /// The method returns true with the spectrum type the certificate's unit maps to, or false
        /// with SpectrumType.Unknown when there is no usable unit.
        /// </summary>
        public abstract bool GetActualYUnit(out SpectrumType type);

        /// <summary>
        /// Each subclass decides what it caches here and whether its setter also copies the values
        /// into fields.
        /// </summary>
        public abstract IEnumerable<Property> PropertyList { get; protected set; }

        /// <summary>
        /// V1 and V2 property setters do not clear the cache, so after changing a field, call this
        /// before reading PropertyList, or the old list is returned.
        /// </summary>
        public void Invalidate() => _propertyList = null;

        /// <summary>
        /// Returns null for a null argument, and also when the version resolves to anything other
        /// than v0, v1 or v2.
        /// </summary>
        public static SpectrumCertificateModel LoadModel(CALREFEN.IO.MetaDataSpectrum metaDataSpectrum)
        {
            if (metaDataSpectrum == null)
                return null;

            var certificateSpecificationVersion = CertificateVersion.v1;
            // A missing CertificateSpecificationVersion property, or text that is neither an
            // integer nor a known version name, leaves the default v1. A number is taken as the
            // raw enum value, so "1" gives v0 and "3" gives v2. Text such as "v2", the form
            // PropertyList writes, is matched against the version names.
            var versionText = (string)metaDataSpectrum.Spectrum.ExtendedInfo.AdditionalProperties
                .Where(prop => prop.Name == "CertificateSpecificationVersion").FirstOrDefault()?.Value;
            if (Int32.TryParse(versionText, out var result))
                certificateSpecificationVersion = (CertificateVersion)result;
            else
            {
                // The lookup returns None when no ValidValues text equals versionText, and that
                // includes null, because no constructor argument compares equal to null.
                var namedVersion = certificateSpecificationVersion.GetValueFromSerializationName<CertificateVersion>(versionText);
                if (namedVersion != CertificateVersion.None)
                    certificateSpecificationVersion = namedVersion;
            }

            // Integers outside 1 to 3, such as "0", which gives None, or "7", reach the default
            // branch and yield null.
            switch (certificateSpecificationVersion)
            {
                case CertificateVersion.v0:
                    // Every model gets the same AdditionalProperties sequence: V0 keeps it as its
                    // PropertyList, and V1 and V2 copy the entries they recognise into fields.
                    return new SpectrumCertificateModelV0(metaDataSpectrum.Spectrum.ExtendedInfo.AdditionalProperties);
                case CertificateVersion.v1:
                    return new SpectrumCertificateModelV1(metaDataSpectrum.Spectrum.ExtendedInfo.AdditionalProperties);
                case CertificateVersion.v2:
                    return new SpectrumCertificateModelV2(metaDataSpectrum.Spectrum.ExtendedInfo.AdditionalProperties);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns null for an empty name, an unrecognised extension, or a file that LoadInternal
        /// could not read.
        /// </summary>
        public static SpectrumCertificateModel LoadModel(string filename)
        {
            CALREFEN.IO.ISpectralFilePersistence readFile = null;
            // The empty-string case returns early. Every other name goes to the default branch,
            // because C# matches case labels regardless of where default is written.
            switch (filename)
            {
                default:
                    {
                        // Lowercasing first means ".DAT" also matches. The two checks exclude each
                        // other because a name ending in ".sdat" does not end in ".dat".
                        if (filename.ToLower().EndsWith(".dat", StringComparison.CurrentCulture))
                        {
                            readFile = new CALREFEN.IO.Aspect.AspectFilePersistence { Filename = filename };
                        }
                        if (filename.ToLower().EndsWith(".sdat", StringComparison.CurrentCulture))
                        {
                            readFile = new CALREFEN.IO.Aspect.SerialAspectFilePersistence { Filename = filename };
                        }

                        break;
                    }
                case "":
                    return null;
            }
            if (readFile == null)
                return null;

            // A null result from LoadInternal passes through LoadModel's null check and comes back
            // as null.
            return LoadModel(LoadInternal(readFile));
        }

        /// <summary>
        /// Uses the same extension rules as LoadModel(string), but returns the raw metadata without
        /// building a model.
        /// </summary>
        public static CALREFEN.IO.MetaDataSpectrum LoadMetaDataSpectrum(string filename)
        {
            CALREFEN.IO.ISpectralFilePersistence readFile = null;
            switch (filename)
            {
                default:
                    {
                        if (filename.ToLower().EndsWith(".dat", StringComparison.CurrentCulture))
                        {
                            readFile = new CALREFEN.IO.Aspect.AspectFilePersistence { Filename = filename };
                        }
                        if (filename.ToLower().EndsWith(".sdat", StringComparison.CurrentCulture))
                        {
                            readFile = new CALREFEN.IO.Aspect.SerialAspectFilePersistence { Filename = filename };
                        }

                        break;
                    }
                case "":
                    return null;
            }
            if(readFile == null)
                return null;

            return LoadInternal(readFile);
        }

        /// <summary>
        /// Reads the file and disposes the reader in the finally block on every path. Serialization
        /// and argument errors are traced and turned into null, and other exceptions still
        /// propagate after disposal.
        /// </summary>
        private static CALREFEN.IO.MetaDataSpectrum LoadInternal(CALREFEN.IO.ISpectralFilePersistence readFile)
        {
            try
            {
                {
                    readFile.Read();

                    // Only the first spectrum is returned, even if the file holds several. An
                    // empty file gives null.
                    return readFile.MetaSpectra.FirstOrDefault();
                }
            }
            catch (System.Runtime.Serialization.SerializationException ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
                return null;
            }
            catch (ArgumentException ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
                return null;
            }
            finally
            {
                readFile.Dispose();
            }
        }

        /// <summary>
        /// Wraps the single spectrum in a one-item collection so both overloads share the same
        /// path.
        /// </summary>
        public static bool SaveMetaDataSpectrum(string filename, CALREFEN.IO.MetaDataSpectrum metaDataSpectrum)
        {
            return SaveMetaDataSpectrum(filename, new CALREFEN.IO.MetaDataSpectrumCollection() { metaDataSpectrum });
        }

        public static bool SaveMetaDataSpectrum(string filename, CALREFEN.IO.MetaDataSpectrumCollection metaDataSpectra)
        {
            // An empty collection returns false before any file is created.
            if (metaDataSpectra?.Count == 0)
                return false;

            CALREFEN.IO.ISpectralFilePersistence saveFile = null;
            switch (filename)
            {
                default:
                    {
                        // Same extension selection as the load helpers. Any other extension leaves
                        // saveFile null and returns false.
                        if (filename.ToLower().EndsWith(".dat", StringComparison.CurrentCulture))
                        {
                            saveFile = new CALREFEN.IO.Aspect.AspectFilePersistence { Filename = filename };
                        }
                        if (filename.ToLower().EndsWith(".sdat", StringComparison.CurrentCulture))
                        {
                            saveFile = new CALREFEN.IO.Aspect.SerialAspectFilePersistence { Filename = filename };
                        }
                        break;
                    }
                case "":
                    return false;
            }
            if (saveFile == null)
                return false;

            return SaveInternal(saveFile, metaDataSpectra);
        }

        /// <summary>
        /// Refreshes each item's metadata entry before writing it, then disposes the writer
        /// whatever the outcome.
        /// </summary>
        private static bool SaveInternal(CALREFEN.IO.ISpectralFilePersistence saveFile,
            CALREFEN.IO.MetaDataSpectrumCollection metaDataSpectra)
        {
            try
            {
                {
                    // replace the AspectMetaData with the current used v1/v2 definition
                    foreach (var item in metaDataSpectra)
                    {
                        // Builds metadata from the spectrum's current state in the Standard
                        // subformat, so the file receives what the spectrum holds now.
                        var amd = AspectMetaData.FromSpectrum(item.Spectrum, CALREFEN.Common.Utility.AspectSubFormat.Standard);
                        // Only the entry named "METADATA" is replaced, taken from the same
                        // position in the freshly built metadata. Items without that entry are
                        // written unchanged.
                        var metaDataIndex = item.MetaDataBase.IndexOf("METADATA");
                        if(metaDataIndex != -1)
                            item.MetaDataBase[metaDataIndex] = amd[metaDataIndex];
                        saveFile.Write(item, true);
                    }

                    // True only after every item was written. An ArgumentException part-way
                    // returns false, though earlier items may already have gone to saveFile.
                    return true;
                }
            }
            catch (ArgumentException ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
                return false;
            }
            finally
            {
                saveFile.Dispose();
            }
        }

        /// <summary>
        /// Wraps the single spectrum in a one-item collection for the collection overload.
        /// </summary>
        public static bool AppendSerialSpectrum(string filePath, CALREFEN.IO.MetaDataSpectrum metaDataSpectra)
        {
            return AppendSerialSpectrum(filePath, new CALREFEN.IO.MetaDataSpectrumCollection() { metaDataSpectra });
        }

        /// <summary>
        /// Always uses the serial format whatever the path's extension. An empty collection returns
        /// false without opening the file.
        /// </summary>
        public static bool AppendSerialSpectrum(string filePath, CALREFEN.IO.MetaDataSpectrumCollection metaDataSpectrum)
        {
            if (metaDataSpectrum?.Count == 0)
                return false;

            return AppendInternal(new CALREFEN.IO.Aspect.SerialAspectFilePersistence { Filename = filePath }, metaDataSpectrum);
        }

        /// <summary>
        /// Unlike SaveInternal, this does not refresh each item's metadata before appending it. The
        /// writer is disposed in the finally block.
        /// </summary>
        private static bool AppendInternal(CALREFEN.IO.Aspect.SerialAspectFilePersistence SaveFile,
            IEnumerable<CALREFEN.IO.MetaDataSpectrum> metaDataSpectra)
        {
            try
            {
                {
                    foreach (var item in metaDataSpectra)
                    {
                        SaveFile.Append(item, true);
                    }

                    return true;
                }
            }
            catch (ArgumentException ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
                return false;
            }
            finally
            {
                SaveFile.Dispose();
            }
        }
    }

    /// <summary>
    /// Maps enum members to and from their ValidValues text. The models use it for every enum
    /// property they write or read.
    /// </summary>
    internal static class EnumExtensions
    {
        /// <summary>
        /// Returns the member's ValidValues text. A value with no matching field falls back to
        /// ToString: for example, (WhyUnit)7 gives "7", GetField("7") finds nothing, and "7" is
        /// returned.
        /// </summary>
        public static string GetSerializationName(this Enum value)
        {
            var fi = value?.GetType().GetField(value.ToString());
            if (fi == null)
                return value.ToString();

            // Takes the first ValidValues attribute that reflection returns. For WhyUnit.rPercent,
            // which carries "%R" and "R%", only one of them is written, though both are read back.
            return fi.GetCustomAttributes(typeof(ValidValuesAttribute)).ToList()[0]
                is ValidValuesAttribute attributes ? attributes.Name : value.ToString();
        }

        /// <summary>
        /// The value argument only supplies the enum type to search, and its current value plays no
        /// part. T must be that same enum type for the name to parse.
        /// </summary>
        public static T GetValueFromSerializationName<T>(this Enum value, string SerializationName)
        where T : struct
        {
            // GetFields also returns the enum's instance field value__, which has no ValidValues
            // attribute and is therefore skipped by the filter below.
            var fields = value.GetType().GetFields();
            var name = "";
            // Finds the first field whose ValidValues argument equals the text exactly. For
            // example, "R%" matches rPercent, but "r%" matches nothing because the comparison is
            // case-sensitive.
            foreach (var field in fields.SelectMany(field => field.CustomAttributes.ToList()
                .Where(attribute => attribute.AttributeType.Name == "ValidValuesAttribute")
                .SelectMany(attribute => attribute.ConstructorArguments
                    .Where(args => (string)args.Value == SerializationName)
                    .Select(args => field))))
            {
                name = field.Name;
                break;
            }

            // With no match, name stays "", TryParse fails, and default(T) is returned, which is
            // the member with value 0 (Invalid, or None for CertificateVersion). Text "" itself
            // matches Invalid through its ValidValues("").
            if(Enum.TryParse(name, out T result))
                return result;

            return default;
        }
    }

    /// <summary>
    /// Version 0 model: it keeps the loaded properties as they are and interprets none of them.
    /// </summary>
    public class SpectrumCertificateModelV0 : SpectrumCertificateModel
    {
        public override CertificateVersion CertificateSpecificationVersion { get; protected set; } = CertificateVersion.v0;

        public override IEnumerable<Property> PropertyList
        {
            // Returns the list given to the constructor, or a new empty list when that was null.
            get => _propertyList ??
                   (_propertyList = new List<Property>());
            protected set => _propertyList = value;
        }

        public SpectrumCertificateModelV0(IEnumerable<Property> properties)
        {
            PropertyList = properties;
        }

        /// <summary>
        /// Always throws NotSupportedException, so callers must check the model's version before
        /// asking a V0 model for its unit.
        /// </summary>
        public override bool GetActualYUnit(out SpectrumType type)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Version 1 model: each known property becomes a typed field, and PropertyList regenerates the
    /// key and value list from those fields.
    /// </summary>
    public class SpectrumCertificateModelV1 : SpectrumCertificateModel
    {
        public override CertificateVersion CertificateSpecificationVersion { get; protected set; } =
            CertificateVersion.v1;

        public string Description { get; set; } = "";

        /// <summary>
        /// The default is today's date in the current culture's format.
        /// GetActualExpirationDateBasedOnEnum parses this text back with the same culture.
        /// </summary>
        public string CreationDate { get; set; } = System.DateTime.Today.ToString();

        /// <summary>
        /// Fills the fields directly and leaves _propertyList null, so the first read of
        /// PropertyList builds the list from the fields.
        /// </summary>
        public SpectrumCertificateModelV1(IEnumerable<Property> properties)
        {
            AssignFromPropertyList(properties);
        }

        public override IEnumerable<Property> PropertyList
        {
            // Builds 16 entries. Their keys are the member names that AssignFromPropertyList
            // switches on, and enum values are written as their ValidValues text, so reading the
            // list back restores the same members.
            get => _propertyList ??
                   (_propertyList = new List<Property>
                   {
                       new Property(nameof(CertificateSpecificationVersion), typeof(string), CertificateSpecificationVersion.GetSerializationName()),
                       new Property(nameof(VendorSerialNumber), typeof(string), VendorSerialNumber),
                       new Property(nameof(VendorCertificateNumber), typeof(string), VendorCertificateNumber),
                       new Property(nameof(CertificateNumber), typeof(string), CertificateNumber),
                       new Property(nameof(Type), typeof(string), Type.GetSerializationName()),
                       new Property(nameof(SubType), typeof(string), SubType.GetSerializationName()),
                       new Property(nameof(Name), typeof(string), Name.GetSerializationName()),
                       new Property(nameof(DisplayName), typeof(string), DisplayName.GetSerializationName()),
                       new Property(nameof(Vendor), typeof(string), Vendor.GetSerializationName()),
                       new Property(nameof(Description), typeof(string), Description),
                       new Property(nameof(YUnit), typeof(string), YUnit.GetSerializationName()),
                       new Property(nameof(CreationDate), typeof(string), CreationDate),
                       new Property(nameof(ExpirationDate), typeof(string), ExpirationDate.GetSerializationName()),
                       new Property(nameof(ValidityDate), typeof(string), ValidityDate),
                       new Property(nameof(TestEquipmentNumber), typeof(string), TestEquipmentNumber),
                       new Property(nameof(MaterialNumber),typeof(string), MaterialNumber.GetSerializationName())
                   });
            // AssignFromPropertyList calls Invalidate, so the list just stored is dropped and the
            // next get rebuilds it from the fields, with each enum in its written spelling.
            protected set
            {
                _propertyList = value;
                AssignFromPropertyList(_propertyList);
            }
        }

        // FEATURE #6137
        public enum CertType
        {
            [ValidValues("")]
            [System.ComponentModel.Description("Invalid")]
            Invalid = 0,

            [ValidValues("Photom. Reflexionsstandard")]
            [System.ComponentModel.Description("PhotomStandard")]
            PhotomStandard = 1,

            [ValidValues("Photom. Reflexionsstandardsatz")]
            [System.ComponentModel.Description("PhotomStandardsatz")]
            PhotomStandardsatz = 2,

            [ValidValues("Wellenlängenstandard")]
            [System.ComponentModel.Description("Wellenlaenge")]
            Wellenlaenge = 3
        }

        public CertType Type { get; set; }

        // FEATURE #12430
        public enum MeasSetup
        {
            [ValidValues("")]
            [System.ComponentModel.Description("Invalid")]
            Invalid = 0,

            /// <summary>
            /// The two spellings differ only in letter case, and both are needed because the reader
            /// compares text case-sensitively.
            /// </summary>
            [ValidValues("AURA handheld NIR")]
            [ValidValues("AURA Handheld NIR")]
            [System.ComponentModel.Description("AuraHand")]
            AuraHand = 1,

            [ValidValues("Corona extreme")]
            [ValidValues("Corona Extreme")]
            [System.ComponentModel.Description("CoronaExtreme")]
            CoronaExtreme = 2,

            /// <summary>
            /// Two accepted spellings for the same member, one with a hyphen. Writing uses
            /// whichever attribute reflection returns first.
            /// </summary>
            [ValidValues("Ulbricht-Kugel")]
            [ValidValues("Ulbrich Kugel")]
            [System.ComponentModel.Description("Ulbricht")]
            Ulbricht = 3,

            [ValidValues("CORONA PLUS Spot")]
            [System.ComponentModel.Description("CoronaPlusSpot")]
            CoronaPlusSpot = 4,

            [ValidValues("ARMOR")]
            [System.ComponentModel.Description("ARMOR")]
            ARMOR = 5,

            [ValidValues("Corona process")]
            [System.ComponentModel.Description("CoronaProcess")]
            CoronaProcess = 6,

            /// <summary>
            /// The text is accepted with or without the space.
            /// </summary>
            [ValidValues("OFR 155")]
            [ValidValues("OFR155")]
            [System.ComponentModel.Description("OFR155")]
            OFR155 = 7
        }

        public MeasSetup SubType { get; set; }

        // FEATURE #12430
        public enum DefType
        {
            [ValidValues("")]
            [System.ComponentModel.Description("Invalid")]
            Invalid = 0,

            [ValidValues("Weißstandard")]
            [System.ComponentModel.Description("white")]
            white = 1,

            [ValidValues("2% Graustandard")]
            [System.ComponentModel.Description("greyx2")]
            greyx2 = 2,

            [ValidValues("5% Graustandard")]
            [System.ComponentModel.Description("greyx5")]
            greyx5 = 3,

            [ValidValues("10% Graustandard")]
            [System.ComponentModel.Description("greyx10")]
            greyx10 = 4,

            [ValidValues("20% Graustandard")]
            [System.ComponentModel.Description("greyx20")]
            greyx20 = 5,

            [ValidValues("40% Graustandard")]
            [System.ComponentModel.Description("greyx40")]
            greyx40 = 6,

            [ValidValues("60% Graustandard")]
            [System.ComponentModel.Description("greyx60")]
            greyx60 = 7,

            [ValidValues("80% Graustandard")]
            [System.ComponentModel.Description("greyx80")]
            greyx80 = 8,

            [ValidValues("BK7 Glas")]
            [System.ComponentModel.Description("bk7glass")]
            bk7glass = 9, // do not serialize "BK7" because this is a reserved name in LiteDB!

            [ValidValues("Spiegel")]
            [System.ComponentModel.Description("mirror")]
            mirror = 10
        }

        public DefType Name { get; set; }

        // FEATURE #12430
        public enum DispName
        {
            [ValidValues("")]
            [System.ComponentModel.Description("Invalid")]
            Invalid = 0,

            [ValidValues("White standard")]
            [System.ComponentModel.Description("whiteDisp")]
            white = 1,

            [ValidValues("Grey standard 2% R")]
            [System.ComponentModel.Description("greyx2Disp")]
            greyx2 = 2,

            [ValidValues("Grey standard 5% R")]
            [System.ComponentModel.Description("greyx5Disp")]
            greyx5 = 3,

            [ValidValues("Grey standard 10% R")]
            [System.ComponentModel.Description("greyx10Disp")]
            greyx10 = 4,

            [ValidValues("Grey standard 20% R")]
            [System.ComponentModel.Description("greyx20Disp")]
            greyx20 = 5,

            [ValidValues("Grey standard 40% R")]
            [System.ComponentModel.Description("greyx40Disp")]
            greyx40 = 6,

            [ValidValues("Grey standard 60% R")]
            [System.ComponentModel.Description("greyx60Disp")]
            greyx60 = 7,

            [ValidValues("Grey standard 80% R")]
            [System.ComponentModel.Description("greyx80Disp")]
            greyx80 = 8,

            [ValidValues("BK7 glass")]
            [System.ComponentModel.Description("bk7glassDisp")]
            bk7glass = 9, // do not serialize "BK7" because this is a reserved name in LiteDB!

            [ValidValues("Mirror")]
            [System.ComponentModel.Description("mirrorDisp")]
            mirror = 10
        }

        public DispName DisplayName { get; set; }

        // FEATURE #12430
        public enum Manufactr
        {
            [ValidValues("")]
            [System.ComponentModel.Description("Invalid")]
            Invalid = 0,

            [ValidValues("ZENLELIO")]
            [System.ComponentModel.Description("zenlelio")]
            zenlelio = 1,

            [ValidValues("Sphere Optics")]
            [System.ComponentModel.Description("sphereOptics")]
            sphereOptics = 2,

            [ValidValues("Hellma")]
            [System.ComponentModel.Description("hellma")]
            hellma = 3,

            [ValidValues("Edmund Optics")]
            [System.ComponentModel.Description("edmundOptics")]
            edmundOptics = 4,

            [ValidValues("Lucideon")]
            [System.ComponentModel.Description("lucideon")]
            lucideon = 5,

            [ValidValues("Labsphere")]
            [System.ComponentModel.Description("labsphere")]
            labsphere = 6
        }

        public Manufactr Vendor { get; set; }

        // FEATURE #12430
        public enum WhyUnit
        {
            [ValidValues("")]
            [System.ComponentModel.Description("Invalid")]
            Invalid = 0,

            /// <summary>
            /// Both orders of the unit text read as rPercent. The same holds for tPercent below.
            /// </summary>
            [ValidValues("%R")]
            [ValidValues("R%")]
            [System.ComponentModel.Description("rPercent")]
            rPercent = 1,

            [ValidValues("%T")]
            [ValidValues("T%")]
            [System.ComponentModel.Description("tPercent")]
            tPercent = 2,

            [ValidValues("AU")]
            [System.ComponentModel.Description("au")]
            au = 3,
        }

        public WhyUnit YUnit { get; set; }

        // FEATURE #12430
        public enum ExpDate
        {
            [ValidValues("")]
            [System.ComponentModel.Description("Invalid")]
            Invalid = 0,
            
            /// <summary>
            /// GetActualExpirationDateBasedOnEnum takes each value minus one as a number of years,
            /// so oneYear (2) adds 1 year and fiveYears (6) adds 5. Renumbering these members would
            /// change the computed dates.
            /// </summary>
            [ValidValues("1/2 Jahr")]
            [System.ComponentModel.Description("halfAYear")]
            halfAYear = 1,

            [ValidValues("1 Jahr")]
            [System.ComponentModel.Description("oneYear")]
            oneYear = 2,

            [ValidValues("2 Jahre")]
            [System.ComponentModel.Description("twoYears")]
            twoYears = 3,

            [ValidValues("3 Jahre")]
            [System.ComponentModel.Description("threeYears")]
            threeYears = 4,

            [ValidValues("4 Jahre")]
            [System.ComponentModel.Description("fourYears")]
            fourYears = 5,

            [ValidValues("5 Jahre")]
            [System.ComponentModel.Description("fiveYears")]
            fiveYears = 6
        }

        public ExpDate ExpirationDate { get; set; }

        public string ValidityDate { get; set; }

        public string TestEquipmentNumber { get; set; }

        public string CertificateNumber { get; set; }

        // FEATURE #12430
        public enum SAP_Num
        {
            [ValidValues("")]
            [System.ComponentModel.Description("Invalid")]
            Invalid = 0,

            [ValidValues("2393-701")]
            [System.ComponentModel.Description("SapNum1")]
            SapNum1 = 1,

            [ValidValues("2394-676")]
            [System.ComponentModel.Description("SapNum2")]
            SapNum2 = 2,

            [ValidValues("0468-292")]
            [System.ComponentModel.Description("SapNum3")]
            SapNum3 = 3,

            [ValidValues("1174-683")]
            [System.ComponentModel.Description("SapNum4")]
            SapNum4 = 4,

            [ValidValues("1181-556")]
            [System.ComponentModel.Description("SapNum5")]
            SapNum5 = 5,

            [ValidValues("1864-206")]
            [System.ComponentModel.Description("SapNum6")]
            SapNum6 = 6,

            [ValidValues("2130-897")]
            [System.ComponentModel.Description("SapNum7")]
            SapNum7 = 7,

            [ValidValues("0466-995")]
            [System.ComponentModel.Description("SapNum8")]
            SapNum8 = 8,

            [ValidValues("2272-340")]
            [System.ComponentModel.Description("SapNum9")]
            SapNum9 = 9,

            [ValidValues("2268-158")]
            [System.ComponentModel.Description("SapNum10")]
            SapNum10 = 10
        }

        public SAP_Num MaterialNumber { get; set; }

        public string VendorCertificateNumber { get; set; }

        public string VendorSerialNumber { get; set; }

        /// <summary>
        /// Copies recognised entries into fields. Names that no case lists are ignored, a repeated
        /// name keeps its last value, and absent names leave the field unchanged.
        /// </summary>
        public void AssignFromPropertyList(IEnumerable<Property> properties)
        {
            if (properties == null)
                return;

            // Dropping the cache here makes the next PropertyList read reflect the values assigned
            // below.
            Invalidate();

            foreach (var property in properties)
            {
                switch (property.Name)
                {
                    case nameof(CertificateNumber):
                        CertificateNumber = (string)property.Value;
                        break;
                    case nameof(VendorSerialNumber):
                        VendorSerialNumber = (string)property.Value;
                        break;
                    case nameof(VendorCertificateNumber):
                        VendorCertificateNumber = (string)property.Value;
                        break;
                    case nameof(Type):
                        // Text that matches no ValidValues, including null, sets the field to
                        // Invalid. A non-string value makes the cast throw InvalidCastException.
                        Type = Type.GetValueFromSerializationName<CertType>((string)property.Value);
                        break;
                    case nameof(SubType):
                        SubType = SubType.GetValueFromSerializationName<MeasSetup>((string)property.Value);
                        break;
                    case nameof(Name):
                        Name = Name.GetValueFromSerializationName<DefType>((string)property.Value);
                        break;
                    case nameof(DisplayName):
                        DisplayName = DisplayName.GetValueFromSerializationName<DispName>((string)property.Value);
                        break;
                    case nameof(Vendor):
                        Vendor = Vendor.GetValueFromSerializationName<Manufactr>((string)property.Value);
                        break;
                    case nameof(Description):
                        // Text is copied as is, so null replaces the default "" with null.
                        Description = (string)property.Value; // does not use enum because this is freetext
                        break;
                    case nameof(YUnit):
                        YUnit = YUnit.GetValueFromSerializationName<WhyUnit>((string)property.Value);
                        break;
                    case nameof(CreationDate):
                        CreationDate = (string)property.Value; // does not use enum because this has no validation enum values
                        break;
                    case nameof(ExpirationDate):
                        ExpirationDate = ExpirationDate.GetValueFromSerializationName<ExpDate>((string)property.Value);
                        break;
                    case nameof(ValidityDate):
                        ValidityDate = (string)property.Value; // does not use enum because this has no validation enum values
                        break;
                    case nameof(TestEquipmentNumber):
                        TestEquipmentNumber = (string)property.Value; // does not use enum because this has no validation enum values
                        break;
                    case nameof(MaterialNumber):
                        MaterialNumber = MaterialNumber.GetValueFromSerializationName<SAP_Num>((string)property.Value);
                        break;
                }
            }
        }

        /// <summary>
        /// The method calculate the actual month of expiration that has to be considered. This means the current month and not the first day in the creation month.
        /// </summary>
        /// <param name="ExpirationDate">Value of the enum to be considered for Expiration date calculation of the Reflection standard</param>
        /// <returns>A string that represents the actual month/time of expiration</returns>
        public string GetActualExpirationDateBasedOnEnum(ExpDate ExpirationDate)
        {
            // CreationDate must parse under the current culture, otherwise DateTime.Parse throws
            // FormatException.
            var time = System.DateTime.Parse(CreationDate);
            // Invalid adds no time and returns the creation date itself in the short date pattern.
            if (ExpirationDate == ExpDate.Invalid)
            {
                //3 Step to change the format of the date back to a string thats similar to system time 
                return time.ToString("d");
            }

            //Calculate the next expiration date based on Creationdate and Expiration Date enum ExpDate

            if (ExpirationDate == ExpDate.halfAYear)
            {
                // Six months from a day in month 3 lands in month 9 of the same year, and the
                // steps below turn that into the last day of month 9.
                time = time.AddMonths(6);
            }
            else
            {
                // oneYear has value 2, so 2 - 1 = 1 year is added. A creation day in month 3
                // becomes the same day in month 3 of the next year.
                time = time.AddYears((int)ExpirationDate - 1);
            }

            //move to the last day of the expiration month
            var firstOfDataMonth = new System.DateTime(time.Year, time.Month, 1);
            // Moving from the first of the expiry month to the first of the following month is the
            // step that allows the day before it to be found.
            firstOfDataMonth = firstOfDataMonth.AddMonths(1);


            // One day before the first of the next month is the last day of the expiry month, for
            // example the 30th for month 9 or the 31st for month 3.
            var lastDayOFDateMonth = firstOfDataMonth.AddDays(-1);

            //3 stop to change the format of the date back to a string thats similar to system time 
            return lastDayOFDateMonth.ToString("d");

        }

        /// <summary>
        /// Maps the unit to a spectrum type. Invalid, or any undefined value, gives Unknown and
        /// false.
        /// </summary>
        public override bool GetActualYUnit(out SpectrumType type)
        {
            switch (YUnit)
            {
                case WhyUnit.rPercent:
                    type = SpectrumType.R;
                    return true;
                case WhyUnit.tPercent:
                    type = SpectrumType.T;
                    return true;
                case WhyUnit.au:
                    type = SpectrumType.Absorbance;
                    return true;
                default:
                    type = SpectrumType.Unknown;
                    return false;
            }
        }
    }

    /// <summary>
    /// Version 2 model: only the certificate type and measurement setup are read and written.
    /// </summary>
    public class SpectrumCertificateModelV2 : SpectrumCertificateModel
    {
        public override CertificateVersion CertificateSpecificationVersion { get; protected set; } = CertificateVersion.v2;

        /// <summary>
        /// These defaults stay when the input has no matching key. A key that is present but holds
        /// unmatched text sets the property to Invalid.
        /// </summary>
        public CertType CertificateType { get; set; } = CertType.PhotomStandardsatz;
        public MeasSetup MeasurementSetup { get; set; } = MeasSetup.AuraHand;

        public SpectrumCertificateModelV2(IEnumerable<Property> properties)
        {
            // Fills the two fields and leaves _propertyList null, so the first read builds the
            // three-entry list.
            AssignFromPropertyList(properties);
        }

        /// <summary>
        /// A separate type from V1's CertType, with the same texts, so values do not convert
        /// between the two models without a cast.
        /// </summary>
        public enum CertType
        {
            [ValidValues("")]
            [System.ComponentModel.Description("Invalid")]
            Invalid = 0,

            [ValidValues("Photom. Reflexionsstandard")]
            [System.ComponentModel.Description("PhotomStandard")]
            PhotomStandard = 1,

            [ValidValues("Photom. Reflexionsstandardsatz")]
            [System.ComponentModel.Description("PhotomStandardsatz")]
            PhotomStandardsatz = 2,

            [ValidValues("Wellenlängenstandard")]
            [System.ComponentModel.Description("Wellenlaenge")]
            Wellenlaenge = 3
        }

        /// <summary>
        /// Accepts fewer members and spellings than V1's MeasSetup, so some text that V1 reads
        /// becomes Invalid here.
        /// </summary>
        public enum MeasSetup
        {
            [ValidValues("")]
            [System.ComponentModel.Description("Invalid")]
            Invalid = 0,

            [ValidValues("AURA Handheld NIR")]
            [System.ComponentModel.Description("AuraHand")]
            AuraHand = 1,

            [ValidValues("Corona Extreme")]
            [System.ComponentModel.Description("CoronaExtreme")]
            CoronaExtreme = 2,

            [ValidValues("Ulbricht-Kugel")]
            [ValidValues("Ulbrich Kugel")]
            [System.ComponentModel.Description("Ulbricht")]
            Ulbricht = 3
        }

        public override IEnumerable<Property> PropertyList
        {
            // The keys "Type" and "SubType" are written, and the reader below accepts them as well
            // as the member names.
            get => _propertyList ??
                   (_propertyList = new List<Property>
                   {
                       new Property(nameof(CertificateSpecificationVersion), typeof(string), CertificateSpecificationVersion.GetSerializationName()),
                       new Property("Type", typeof(string), CertificateType.GetSerializationName()),
                       new Property("SubType", typeof(string), MeasurementSetup.GetSerializationName())
                   });
            // Unlike V1, this keeps the given list as the cache, because V2's
            // AssignFromPropertyList does not call Invalidate, so PropertyList then returns that
            // list unchanged.
            protected set
            {
                _propertyList = value;
                AssignFromPropertyList(_propertyList);
            }
        }

        /// <summary>
        /// Both the written key and the member name are accepted for each field, and every other
        /// property name is ignored.
        /// </summary>
        public void AssignFromPropertyList(IEnumerable<Property> properties)
        {
            if (properties == null)
                return;

            foreach (var property in properties)
            {
                switch (property.Name)
                {
                    case "Type":
                    case nameof(CertificateType):
                        CertificateType = CertificateType.GetValueFromSerializationName<CertType>((string)property.Value);
                        break;
                    case "SubType":
                    case nameof(MeasurementSetup):
                        MeasurementSetup = MeasurementSetup.GetValueFromSerializationName<MeasSetup>((string)property.Value);
                        break;
                }
            }
        }

        /// <summary>
        /// Always reports Unknown and false, because this model holds no unit.
        /// </summary>
        public override bool GetActualYUnit(out SpectrumType type)
        {
            type = SpectrumType.Unknown;
            return false;
        }
    }
}
