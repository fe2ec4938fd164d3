/*
 * Holds per-spectrum status and trigger data, tracks why a spectrum is unsafe or invalid, and
 * reads and writes that state in a versioned binary layout. Unsafe and invalid reasons are kept in
 * two collections keyed by operation behaviour. The static Set/Clear helpers update those
 * collections together with the combined StatusFlags and the IsUnsafe/IsInvalid booleans, and the
 * instance overloads forward to them. The text helpers turn the same collections into a localized
 * status string, a long validity string or a list of localizable reasons, and
 * ImportFlagsFromValidityInfo rebuilds the collections from short and long validity strings. Save
 * always writes the current version with every block, while Load reads the version first and then
 * only the blocks that version contains, so both must keep the same field order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using CALREFEN.Babel;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Parameters that are specific for Raman/Transmission evaluation.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ExtendedSpectrumInfo : IExtendedSpectrumInfo, IExtendedStatusInfo, ICloneable<IExtendedSpectrumInfo>, ICloneable, ITriggerInfo
    {
        /// <summary>
        /// <list type="">
        /// <listheader>History of required changes on this interface:</listheader>
        /// <item>Version 5: Integrationstime as double; Ext.Fremd-Trigger Zeiten absteigend (0x80000000 = Fremdlicht);</item>
        /// <item>Version 4: Statusflags to one uint</item>
        /// </list>
        /// </summary>
        public const uint BinaryFileVersion = 5;

        #region Public Properties: interface ICSVersion

        /// <summary>
        /// The operation behaviour of the Spectrum
        /// </summary>
        [DataMember]
        public SpectralOperationBehavior OperationBehaviour { get; set; }

        /// <summary>
        /// The last ExecutionStep of the Spectrum
        /// </summary>
        [DataMember]
        public ModuleCompensationFlags ExecutionStep { get; set; }

        /// <summary>
        /// Type/usage (sample/reference/...) of the spectrum
        /// </summary>
        [DataMember]
        public SpectralMeasurementChannelType SourceType { get; set; }

        /// <summary>
        /// The temperature.
        /// </summary>
        [DataMember]
        public float Temperature { get; set; }

        /// <summary>
        /// The device serial number.
        /// </summary>
        [DataMember]
        public string DeviceSerialNo { get; set; }
        #endregion
        #region Public Properties: interface IExtendedStatusInfo

        /// <summary>
        /// The Spectrum StatusFlags 
        /// </summary>
        [DataMember]
        public SpectralStatusFlags StatusFlags { get; set; }

        /// <summary>
        /// The Distance from the spectrometer to the sample in mm.
        /// </summary>
        [DataMember]
        public int DistanceInMm { get; set; }

        /// <summary>
        /// Flag indication that the Spectrum is unsync or clipped
        /// </summary>
        [DataMember]
        public bool IsUnsafe { get; set; }

        /// <summary>
        /// Flag indicating that the Spectrum is invalid
        /// </summary>
        [DataMember]
        public bool IsInvalid { get; set; }

        /// <summary>
        /// read only flag for all unsafe flags.
        /// </summary>
        [DataMember]
        public KeyedSpectralStatusFlagCollection UnsafeFlags { get; private set; }

        /// <summary>
        /// read only flag for all invalid flags.
        /// </summary>
        [DataMember]
        public KeyedSpectralStatusFlagCollection InvalidFlags { get; private set; }
        #endregion
        #region Public Properties: interface ITriggerInfo

        /// <summary>
        /// Impulse counters of the digital inputs (if available and requested)
        /// </summary>
        [DataMember]
        public uint?[] DigInCounter { get; set; }

        /// <summary>
        /// Trigger/frame identification assigned since the last SetProcessingPhase()
        /// </summary>
        [DataMember]
        public int CycleId { get; set; }

        /// <summary>
        /// Meta data of the spectrum.
        /// </summary>
        public MetaInfoSpectrum MetaData { get; set; }

        /// <summary>
        /// Status of digital trigger inputs before measurement (if available and requested)
        /// </summary>
        public ushort? DigInsBeforeMeasurement { get; set; }

        /// <summary>
        /// Changes of digital trigger inputs during measurement (if available and requested)
        /// </summary>
        public ushort? DigInsChangeDuringMeasurement { get; set; }

        /// <summary>
        /// Status of digital trigger inputs after measurement (if available and requested)
        /// </summary>
        public ushort? DigInsAfterMeasurement { get; set; }

        /// <summary>
        /// Number of start trigger edges.
        /// </summary>
        public uint[] NumberOfStartTriggerEdges { get; set; }

        /// <summary>
        /// Number of stop trigger edges.
        /// </summary>
        public uint[] NumberOfStopTriggerEdges { get; set; }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ExtendedSpectrumInfo"/> class.
        /// </summary>
        public ExtendedSpectrumInfo()
            : base()
        {
            // Both flag collections and MetaData start non-null so that the Set/Clear helpers,
            // Clone and Save can use them directly. DigInCounter starts null, which
            // GetDigInImpulseCount reports as "no counter" for every index.
            ExecutionStep = ModuleCompensationFlags.None;
            SourceType = SpectralMeasurementChannelType.Unspecified;
            OperationBehaviour = SpectralOperationBehavior.SampleMeasurementBehaviour;
            StatusFlags = SpectralStatusFlags.None;
            IsUnsafe = false;
            IsInvalid = false;
            UnsafeFlags = new KeyedSpectralStatusFlagCollection();
            InvalidFlags = new KeyedSpectralStatusFlagCollection();
            DistanceInMm = 0;
            DigInCounter = null;
            MetaData = new MetaInfoSpectrum();
        }

        /// <summary>
        /// Erstellt einen lesbaren Zustandsstring zum Spektrum.
        /// </summary>
        /// <returns></returns>
        public string StatusToLocalizedString()
        {
            // Starts with the localized simulated marker when the IsSimulated bit is set in
            // StatusFlags, or with an empty string otherwise. Every later part is prefixed with a
            // comma, so the whole result reads as a suffix to append after other text, and a
            // spectrum that is neither simulated, unsafe nor invalid yields an empty string.
            string sStatus = (StatusFlags & SpectralStatusFlags.IsSimulated) != 0 ? ", " + "simulated".Localize() : string.Empty;
            if (IsInvalid || IsUnsafe)
            {
                sStatus += ", " + (IsInvalid ? "invalid".Localize() : "unsafe".Localize());

                // Invalid takes precedence: when both states are set, only the invalid collection
                // is listed and the unsafe entries are not shown.
                foreach (var item in IsInvalid ? InvalidFlags : UnsafeFlags)
                {
                    var opBeh = item.Key;
                    // An entry keyed by the internal maximum reference behaviour is labelled with
                    // the spectrum's own OperationBehaviour instead, so it can show as D, Min or
                    // S. The MaximumReferenceMeasurementBehaviourIntern case below is therefore
                    // reached only when OperationBehaviour itself has that value.
                    if (opBeh == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern)
                        opBeh = OperationBehaviour;
                    switch (opBeh)
                    {
                        case SpectralOperationBehavior.DarkMeasurementBehaviour:
                            sStatus += " ,D:";
                            break;
                        case SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour:
                        case SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern:
                            sStatus += " ,Max:";
                            break;
                        case SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour:
                            sStatus += " ,Min:";
                            break;
                        case SpectralOperationBehavior.SampleMeasurementBehaviour:
                            sStatus += " ,S:";
                            break;
                        default:
                            sStatus += " ,";
                            break;
                    }

                    // The flags of each entry are printed as at least four upper-case hex digits
                    // followed by h; for example a dark entry with value 0x1A appends " ,D:001Ah".
                    sStatus += $"{(uint) item.Value:X4}h";
                }
            }

            return sStatus;
        }

        /// <summary>
        /// Returns the long validity text of the invalid collection when invalid, otherwise of the
        /// unsafe collection when unsafe, otherwise null. As in the status string, invalid wins
        /// when both booleans are set.
        /// </summary>
        public string BuildValidityInfoLong()
        {
            if (IsInvalid)
            {
                return InvalidFlags.BuildValidityInfoLong();
            }

            if (IsUnsafe)
            {
                return UnsafeFlags.BuildValidityInfoLong();
            }

            return null;
        }

        public LocalizableText GetReasonsFromSpectrumFlags()
        {
            // Picks the collection the same way as the other text helpers; a null or empty
            // collection yields the single Unknown text instead of an empty result.
            var results = IsInvalid? InvalidFlags : UnsafeFlags;
            if (results ==null || !results.Any())
            {
                return "Unknown".ToLocalizableText();
            }

            var lines = new List<LocalizableText>();
            // Entries are sorted by their operation behaviour key, so the output order does not
            // depend on insertion order. Each key contributes one DetailInfo_ line built from its
            // enum description, followed by one line for each flag set in its value, skipping
            // None.
            foreach (var flag in results.OrderBy(x => x.Key))
            {
                lines.Add(new LocalizableText("DetailInfo_" + EnumDescriptionReflector.GetDescription(flag.Key, true)));
                var flags = flag.Value.GetFlags();
                foreach (Enum f in flags.Where(x => !Equals(x, SpectralStatusFlags.None)))
                {
                    // The {0} and {1} placeholders are removed from the flag description, since no
                    // format arguments are supplied when the text is built here.
                    lines.Add(new LocalizableText("DetailInfo_" + EnumDescriptionReflector.GetDescription(f, true).Replace("{0}", "").Replace("{1}", "")));
                }
            }
            
            // The lines are joined with the platform newline, giving one reason per line.
            return lines.JoinToLocalizableText(Environment.NewLine);
        }

        /// <summary>
        /// Gets the DigIn impulse count.
        /// </summary>
        /// <param name="counterIndex">The index of the counter.</param>
        /// <returns></returns>
        public uint? GetDigInImpulseCount(int counterIndex)
        {
            // A missing counter array, a negative index and an index at or beyond the array length
            // all return null, as does a slot that itself holds null. For example, with three
            // counters index 2 returns the last slot and index 3 returns null.
            if (DigInCounter == null || counterIndex < 0 || counterIndex >= DigInCounter.Length)
            {
                return null;
            }

            return DigInCounter[counterIndex];
        }

        /// <summary>
        /// Checks the correctness.
        /// </summary>
        /// <param name="clone">The clone.</param>
        public static void CheckCorrectness(IExtendedSpectrumInfo clone)
        {
        }

        /// <summary>
        /// Creates a clone of this object. Make sure that all properties are deep copied.
        /// </summary>
        /// <returns>
        /// A clone.
        /// </returns>
        public IExtendedSpectrumInfo Clone()
        {
            // MemberwiseClone copies value fields and references; the reference-typed members
            // below are then replaced with results of their own Clone methods instead of the
            // shared references.
            var clone = (ExtendedSpectrumInfo) MemberwiseClone();

            // A null collection on the source becomes an empty collection on the clone, so the
            // clone always has both flag collections.
            clone.UnsafeFlags = UnsafeFlags != null ? UnsafeFlags.Clone() : new KeyedSpectralStatusFlagCollection();
            clone.InvalidFlags = InvalidFlags != null ? InvalidFlags.Clone() : new KeyedSpectralStatusFlagCollection();
            // Array.Clone makes a new array with the same nullable values, which is a full copy
            // for an array of uint?; a null array stays null.
            clone.DigInCounter = (uint?[]) DigInCounter?.Clone();
            // MetaData is used without a null test, so it must be non-null when Clone is called;
            // the constructor provides one.
            clone.MetaData = MetaData.Clone();

            CheckCorrectness(clone);
            return clone;
        }

        /// <summary>
        /// Explicit ICloneable implementation that returns the same typed clone as the public
        /// Clone.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }

       

        /// <summary>
        /// Returns a description of the execution step.
        /// </summary>
        /// <param name="flags">A valid combination of flags that illustrates the exectuion steps.</param>
        /// <returns></returns>
        public static string LastExecutionStepAsString(ModuleCompensationFlags flags)
        {
            // The flags are first reduced to their highest set bit, so at most one bit is left and
            // the checks below only map that bit to a resource key. For example White | Black
            // reduces to Black, as LastExecutionStep's summary states, and yields the Black key. A
            // highest bit that is none of the tested flags falls through to RawSignal.
            flags = LastExecutionStep(flags);
            if ((flags & ModuleCompensationFlags.AdditionalCorrection) != 0)
            {
                return "CALREFEN.Common.Results.AdditionalCorrection";
            }

            if ((flags & ModuleCompensationFlags.Distance) != 0)
            {
                return "CALREFEN.Common.Results.Distance";
            }

            if ((flags & ModuleCompensationFlags.RfbCorrected) != 0)
            {
                return "CALREFEN.Common.Results.Rfb";
            }
            if ((flags & ModuleCompensationFlags.White) != 0)
            {
                return "CALREFEN.Common.Results.White";
            }

            if ((flags & ModuleCompensationFlags.Black) != 0)
            {
                return "CALREFEN.Common.Results.Black";
            }

            if ((flags & ModuleCompensationFlags.Normalized) != 0)
            {
                return "CALREFEN.Common.Results.Normalized";
            }

            if ((flags & ModuleCompensationFlags.RelativePower) != 0)
            {
                return "CALREFEN.Common.Results.RelativePower";
            }

            if ((flags & ModuleCompensationFlags.Interlink) != 0)
            {
                return "CALREFEN.Common.Results.Interlink";
            }

            if ((flags & ModuleCompensationFlags.NettoSignalRate) != 0)
            {
                return "CALREFEN.Common.Results.NettoSignalRate";
            }

            if ((flags & ModuleCompensationFlags.SpectralSensitivity) != 0)
            {
                return "CALREFEN.Common.Results.SpectralSensitivity";
            }

            if ((flags & ModuleCompensationFlags.InternalDetectorTemperature) != 0)
            {
                return "CALREFEN.Common.Results.InternalDetectorTemperature";
            }

            if ((flags & ModuleCompensationFlags.ExternalInfluence) != 0)
            {
                return "CALREFEN.Common.Results.ExternalInfluence";
            }

            if ((flags & ModuleCompensationFlags.Matrix) != 0)
            {
                return "CALREFEN.Common.Results.DirectStraylight";
            }

            if ((flags & ModuleCompensationFlags.StraylightDiffuse) != 0)
            {
                return "CALREFEN.Common.Results.DiffuseStraylight";
            }

            if ((flags & ModuleCompensationFlags.Nonlinearity) != 0)
            {
                return "CALREFEN.Common.Results.NonLinearityCompensated";
            }

            if ((flags & ModuleCompensationFlags.NettoSignal) != 0)
            {
                return "CALREFEN.Common.Results.NettoSignalCompensated";
            }

            if ((flags & ModuleCompensationFlags.Correction3S) != 0)
            {
                return "CALREFEN.Common.Results.3SCompensated";
            }

            if ((flags & ModuleCompensationFlags.RevisionPixelCompensated) != 0)
            {
                return "CALREFEN.Common.Results.RevisionPixelCompensated";
            }

            // Reached for None and for any highest bit that matches none of the flags tested
            // above.
            return "CALREFEN.Common.Results.RawSignal";
        }

        /// <summary>
        /// Returns the last reference state.
        /// Example: ModuleCompensationFlags.White | ModuleCompensationFlags.Black returns ModuleCompensationFlags.Black
        /// Example: ModuleCompensationFlags.Black returns ModuleCompensationFlags.Black
        /// Example: ModuleCompensationFlags.None returns ModuleCompensationFlags.None
        /// </summary>
        /// <param name="flags">A combination of module compesnation flags.</param>
        /// <returns></returns>
        public static ModuleCompensationFlags LastExecutionStep(ModuleCompensationFlags flags)
        {
            // Finds the highest set bit by halving: the loop counts how often the value can be
            // halved before reaching zero and doubles result each time. Example: 10 (binary 1010)
            // halves to 5, 2, 1 and then 0, so result doubles three times to 8, the highest bit of
            // 10. A single-bit value maps to itself, and None is returned unchanged.
            uint res = (uint) flags;
            if (res == (uint) ModuleCompensationFlags.None)
            {
                return flags;
            }

            uint result = 1;
            while ((res /= 2) != 0)
            {
                result *= 2;
            }

            return (ModuleCompensationFlags) result;
        }

        /// <summary>
        /// Describes the type of measurement: transmission, reflection or bypass.
        /// </summary>
        /// <param name="type">
        /// The type of measurement: transmission, reflection or bypass.
        /// </param>
        /// <returns></returns>
        public static string ChannelType(SpectralMeasurementChannelType type)
        {
            // Only the bypass, reflection and transmission channel types have a key; Unspecified
            // and any other value give an empty string.
            switch (type)
            {
                case SpectralMeasurementChannelType.Bypass:
                    return "BypassMeasurementChannel";

                case SpectralMeasurementChannelType.Reflection:
                    return "ReflectionMeasurementChannel";

                case SpectralMeasurementChannelType.Transmission:
                    return "TransmissionMeasurementChannel";

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Setzt den InvalidFlag, berechnet dabei, ob der Gesamtstatus der Spektrums welcher der 
        /// Falggs, die jetzt als Invalid gesetzt sind, überschrieben werden muss oder nicht.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="opBeh"></param>
        /// <param name="flags"></param>
        public static void SetInvalidFlag(IExtendedSpectrumInfo info, SpectralOperationBehavior opBeh, SpectralStatusFlags flags)
        {
            // Only bits in AllPossibleInvalidFlags are kept, so unsafe-only or neutral bits passed
            // here are ignored. If nothing remains, or info is null, the call returns without
            // changing anything.
            flags &= AllPossibleInvalidFlags;
            if (flags == SpectralStatusFlags.None || info == null)

            {
                return;
            }

            // One entry per operation behaviour is created on first use; the new bits are then
            // OR-ed into it, so repeated calls for the same behaviour accumulate rather than
            // replace.
            if (!info.InvalidFlags.Contains(opBeh))
            {
                info.InvalidFlags.Add(new KeyedSpectralStatusFlag(opBeh));
            }

            //Gesamtstatus des Spektrums um die Flags erweitern, die nun neue gesetzt sind.
            info.StatusFlags |= flags;

            info.InvalidFlags[opBeh].Value |= flags;

            //Gesamtstatus des Spektrums aktualisieren.
            info.IsInvalid = true;
        }

        /// <summary>
        /// Copies each invalid entry of the source onto the destination through SetInvalidFlag, so
        /// existing destination entries are merged with, not replaced by, the source's, and the
        /// invalid mask is applied again. srcInfo must be non-null, while a null destInfo turns
        /// each step into a no-op.
        /// </summary>
        public static void CopyInvalidFlags(IExtendedSpectrumInfo srcInfo, IExtendedSpectrumInfo destInfo)
        {
            foreach (var item in srcInfo.InvalidFlags)
            {
                SetInvalidFlag(destInfo, item.Key, item.Value);
            }
        }

        /// <summary>
        /// Entfernt die InvalidFlag, berechnet dabei, ob der Gesamtstatus des Spektrums welcher der Flags, die jetzt als nicht mehr Invalid gesetzt sind, entfernt
        /// werden muss oder nicht.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="opBeh"></param>
        /// <param name="flags"></param>
        public static void ClearInvalidFlag(IExtendedSpectrumInfo info, SpectralOperationBehavior opBeh, SpectralStatusFlags flags)
        {
            // An operation behaviour without an entry leaves everything unchanged, and info must
            // be non-null here, unlike in SetInvalidFlag. StatusFlags is never reduced by this
            // method, so bits set earlier stay in the combined status even after their entry is
            // removed.
            if (info.InvalidFlags.Contains(opBeh))
            {
                var item = info.InvalidFlags[opBeh];
                // Example: an entry holding EnergyOverflow | InsufficientEnergy keeps existing
                // after clearing EnergyOverflow, and is removed once InsufficientEnergy is cleared
                // as well.
                item.Value &= ~flags;
                // The entry is dropped once no bit from the invalid mask remains.
                // Any other bit that is still set does not keep the entry alive.
                if ((info.InvalidFlags[opBeh].Value
                     & AllPossibleInvalidFlags)
                    == SpectralStatusFlags.None)
                {
                    info.InvalidFlags.Remove(opBeh);
                }

                // IsInvalid is reset only when no operation behaviour has an entry left; with
                // entries for dark and sample, clearing the dark one keeps IsInvalid true.
                if (info.InvalidFlags.Count == 0)
                {
                    info.IsInvalid = false;
                }
            }

            CheckCorrectness(info);
        }

        /// <summary>
        /// Setzt den UnsafeFlag, berechnet dabei, ob der Gesamtstatus des Spektrums welcher der Flags, die jetzt als Unsafe gesetzt sind, verändert oder
        /// überschrieben werden muss oder nicht.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="opBeh"></param>
        /// <param name="flags"></param>
        public static void SetUnsafeFlag(IExtendedSpectrumInfo info, SpectralOperationBehavior opBeh, SpectralStatusFlags flags)
        {
            // The invalid and neutral masks are taken out of the flags, so an unsafe entry only
            // receives reasons that belong to neither mask; if nothing remains, or info is null,
            // the call returns without changes.
            flags = flags.RemoveFlags(AllPossibleInvalidFlags | NotUnsafeOrInvalidFlags);

            if (flags == SpectralStatusFlags.None || info == null)
            {
                return;
            }

            CheckCorrectness(info);

            // Same accumulate-per-key pattern as SetInvalidFlag: one entry per operation
            // behaviour, with new bits OR-ed into the existing value and into the combined
            // StatusFlags.
            if (!info.UnsafeFlags.Contains(opBeh))
            {
                info.UnsafeFlags.Add(new KeyedSpectralStatusFlag(opBeh));
            }

            info.UnsafeFlags[opBeh].Value |= flags;

            //Gesamtstatus des Spektrums um die Flags erweitern, die nun neue gesetzt sind.
            info.StatusFlags |= flags;

            //Gesamtstatus des Spektrums aktualisieren.
            info.IsUnsafe = true;

            CheckCorrectness(info);
        }

        /// <summary>
        /// Entfernt den UnsafeFlag, berechnet dabei, ob der Gesamtstatus des Spektrums welcher der Flags, die jetzt als nicht mehr Unsafe gesetzt sind, entfernt
        /// werden muss oder nicht.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="opBeh"></param>
        /// <param name="flags"></param>
        public static void ClearUnsafeFlag(IExtendedSpectrumInfo info, SpectralOperationBehavior opBeh, SpectralStatusFlags flags)
        {
            // Mirrors ClearInvalidFlag: behaviours without an entry are ignored, StatusFlags keeps
            // its bits, info must be non-null, and IsUnsafe drops to false only when the last
            // unsafe entry is gone.
            if (info.UnsafeFlags.Contains(opBeh))
            {
                var item = info.UnsafeFlags[opBeh];
                item.Value &= ~flags;
                // Bits in the invalid mask or the neutral mask
                // do not keep an unsafe entry alive, so an entry holding only those is removed.
                if ((info.UnsafeFlags[opBeh].Value
                     & ~(AllPossibleInvalidFlags | NotUnsafeOrInvalidFlags))
                    == SpectralStatusFlags.None)
                {
                    info.UnsafeFlags.Remove(opBeh);
                }

                if (info.UnsafeFlags.Count == 0)
                {
                    info.IsUnsafe = false;
                }
            }

            CheckCorrectness(info);
        }

        /// <summary>
        /// Merges the source's unsafe entries into the destination through SetUnsafeFlag, which
        /// filters the bits again and merges with any entries the destination already has.
        /// </summary>
        public static void CopyUnsafeFlags(IExtendedSpectrumInfo srcInfo, IExtendedSpectrumInfo destInfo)
        {
            foreach (var item in srcInfo.UnsafeFlags)
            {
                SetUnsafeFlag(destInfo, item.Key, item.Value);
            }
        }

        /// <summary>
        /// The instance overloads below forward to the static helpers with this object as the
        /// target, so both paths share the same masking and state rules.
        /// </summary>
        public void SetUnsafeFlag(SpectralOperationBehavior opBeh, SpectralStatusFlags flags)
        {
            SetUnsafeFlag(this, opBeh, flags);
        }

        public void ClearUnsafeFlag(SpectralOperationBehavior opBeh, SpectralStatusFlags flags)
        {
            ClearUnsafeFlag(this, opBeh, flags);
        }

        public void SetInvalidFlag(SpectralOperationBehavior opBeh, SpectralStatusFlags flags)
        {
            SetInvalidFlag(this, opBeh, flags);
        }

        public void ClearInvalidFlag(SpectralOperationBehavior opBeh, SpectralStatusFlags flags)
        {
            ClearInvalidFlag(this, opBeh, flags);
        }

        public void ImportFlagsFromValidityInfo(string infoShort, string infoLong)
        {
            bool isInvalid;
            bool isUnsafe;
            KeyedSpectralStatusFlagCollection validity;
            // Only one of IsInvalid and IsUnsafe can be true afterwards, and StatusFlags is not
            // updated from the parsed flags.
            SpectralMetaDataBase.ParseValidityInfoShort(infoShort, out isInvalid, out isUnsafe);
            validity = KeyedSpectralStatusFlagCollection.ParseValidityInfoLong(infoLong);
            // The parsed collection replaces the old one instead of being merged. The other kind
            // of flag is reset, and when the short info is not invalid the unsafe state follows
            // the short info.
            if (isInvalid)
            {
                IsInvalid = true;
                IsUnsafe = false;
                // The collection of the other kind keeps its previous content even though its
                // boolean is now false.
                InvalidFlags = validity;
            }
            else
            {
                IsUnsafe = isUnsafe;
                IsInvalid = false;
                UnsafeFlags = validity;
            }
        }
     
        /// <summary>
        /// Builds a fresh instance so the validity strings can be turned into localized reasons
        /// without an existing spectrum; its other collection is empty, so only the imported flags
        /// appear in the result.
        /// </summary>
        public static string GetReasonsFromSpectrumFlags(string infoShort, string infoLong)
        {
            var spectralInfo = new ExtendedSpectrumInfo();
            spectralInfo.ImportFlagsFromValidityInfo(infoShort, infoLong);
            return spectralInfo.GetReasonsFromSpectrumFlags().Localize();
        }
		
        /// <summary>
        /// Loads the specified reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns></returns>
        /// <exception cref="System.IO.InvalidDataException">Unsupported BinaryFileVersion of ExtendedSpectrumInfo.</exception>
        public static ExtendedSpectrumInfo Load(BinaryReader reader)
        {
            // Accepts versions 1 up to BinaryFileVersion; zero or a newer version throws before
            // any further byte is read. Each later block is read only if the stored version
            // contains it, so fields absent from older data keep the constructor defaults.
            uint version = reader.ReadUInt32();
            if (version < 1 || version > BinaryFileVersion)
                throw new InvalidDataException("Unsupported BinaryFileVersion of ExtendedSpectrumInfo.");

            ExtendedSpectrumInfo info = new ExtendedSpectrumInfo();

            // Integration time, averages and the serial number are read only to move the stream
            // past their slots; the values are not stored on the result.
            double integTime = reader.ReadDouble(); // compatibility elimination
            uint averages = reader.ReadUInt32(); // compatibility elimination
            info.OperationBehaviour = (SpectralOperationBehavior)reader.ReadInt32();
            info.ExecutionStep = (ModuleCompensationFlags)reader.ReadInt32();
            info.SourceType = (SpectralMeasurementChannelType)reader.ReadInt32();
            var serialNumber = reader.ReadString();// compatibility elimination
            info.Temperature = reader.ReadSingle();
            if (version >= 2)
            {
                info.StatusFlags = (SpectralStatusFlags)reader.ReadUInt32();
                info.DistanceInMm = reader.ReadInt32();
            }
            // The booleans are stored separately from the collections, so after loading they
            // reflect the saved values rather than being recomputed from the flags.
            if (version >= 3)
            {
                info.IsUnsafe = reader.ReadBoolean();
                info.IsInvalid = reader.ReadBoolean();
            }
            if (version >= 4)
            {
                // ReadStatusFlags returns null for a stored count of -1, so after loading either
                // collection may be null even though the constructor creates both.
                info.UnsafeFlags = ReadStatusFlags(reader);
                info.InvalidFlags = ReadStatusFlags(reader);
            }
            if (version >= 5)
            {
                // Version 5 fills the constructor-created MetaData in place; the order of reads
                // here must match Write(MetaInfoSpectrum) exactly.
                var data = info.MetaData;
                data.ListMetaInfoModule = ReadModuleInfos(reader);
                data.ListMetaInfoLamp = ReadLampInfos(reader);
                string timestamp = reader.ReadString();
                // Timestamps are parsed with the invariant culture and converted to UTC, with text
                // that carries no offset taken as local time. The main timestamp is parsed
                // unconditionally, so an empty string there makes DateTime.Parse throw.
                data.TimeStamp = DateTime.Parse(timestamp, CultureInfo.InvariantCulture,
                    DateTimeStyles.AdjustToUniversal | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AssumeLocal);
                timestamp = reader.ReadString();
                // An empty or whitespace string is how Save encodes a missing reference time, so
                // it leaves the property unset.
                if (!string.IsNullOrWhiteSpace(timestamp))
                    data.TimeOfLastInternalReference = DateTime.Parse(timestamp, CultureInfo.InvariantCulture,
                        DateTimeStyles.AdjustToUniversal | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AssumeLocal);
                timestamp = reader.ReadString();
                if (!string.IsNullOrWhiteSpace(timestamp))
                    data.TimeOfLastExternalReference = DateTime.Parse(timestamp, CultureInfo.InvariantCulture,
                        DateTimeStyles.AdjustToUniversal | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AssumeLocal);
                data.IsInvalid = reader.ReadBoolean();
                data.IsUnsafe = reader.ReadBoolean();
                data.DeviceTemperature = reader.ReadSingle();
                data.DistanceInMm = reader.ReadInt32();
                data.OperationBehaviour = (SpectralOperationBehavior)reader.ReadInt32();
                data.ExecutionStep = (ModuleCompensationFlags)reader.ReadInt32();
                data.ProducingApplication = reader.ReadString();
                data.DeviceType = reader.ReadString();
                data.DeviceSerial = reader.ReadString();
                data.DeviceProfile = reader.ReadString();
                data.WhiteCertificateName = reader.ReadString();
                data.BlackCertificateName = reader.ReadString();
                data.RfbCertificateName = reader.ReadString();
                data.AdditionalCorrectionNameR = reader.ReadString();
                data.AdditionalCorrectionNameT = reader.ReadString();
            }
            return info;
        }

        /// <summary>
        /// Saves the specified writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void Save(BinaryWriter writer)
        {
            // Always writes the current version and every block; an older layout cannot be
            // produced, and Load must accept BinaryFileVersion to read this output back.
            writer.Write(BinaryFileVersion);

            #region Version 1

            // The version-1 slots for integration time, averages and serial number are filled from
            // the first module in MetaData, or with 0 and an empty string when there is none, so
            // the version-1 layout keeps those slots. MetaData must be non-null here.
            var module = MetaData.ListMetaInfoModule.FirstOrDefault();
            uint averages = module?.Average?? 0;
            double integTime = module?.IntegTimeMsOrFlashNumber ?? 0;
            var serialNumber = module?.SerialNumber;
            writer.Write(integTime); // compatibility elimination
            writer.Write(averages); // compatibility elimination
            writer.Write((int)OperationBehaviour);
            writer.Write((int)ExecutionStep);
            writer.Write((int)SourceType);
            writer.Write(serialNumber ?? string.Empty); // compatibility elimination
            writer.Write(Temperature);

            #endregion
            #region Version 2

            writer.Write((uint)StatusFlags);
            writer.Write(DistanceInMm);

            #endregion
            #region Version 3

            writer.Write(IsUnsafe);
            writer.Write(IsInvalid);

            #endregion
            #region Version 4 and 5

            // SaveUnsafeFlags and SaveInvalidFlags
            Write(UnsafeFlags, writer);
            // A null collection is written with count -1 so Load can restore it as null rather
            // than empty.
            Write(InvalidFlags, writer);

            // meta data
            Write(MetaData, writer);

            #endregion
        }

        // count = -1 is an invalid case and will return null.
        private static KeyedSpectralStatusFlagCollection ReadStatusFlags(BinaryReader reader)
        {
            // A count of -1 marks a collection that was null when saved; any other count is
            // followed by that many pairs, each an Int32 behaviour key and a UInt32 flag value.
            // Keys are added through the collection's Add, so duplicate keys depend on how that
            // collection handles them.
            int count = reader.ReadInt32();
            if (count == -1)
                return null;

            KeyedSpectralStatusFlagCollection result = new KeyedSpectralStatusFlagCollection();
            for (int i = 0; i < count; ++i)
            {
                result.Add((SpectralOperationBehavior)reader.ReadInt32(), (SpectralStatusFlags)reader.ReadUInt32());
            }
            return result;
        }

        /// <summary>
        /// Reads a count followed by that many module records in the field order
        /// Write(MetaInfoModule) uses. The module timestamp is always parsed, so an empty string
        /// there throws.
        /// </summary>
        private static List<MetaInfoModule> ReadModuleInfos(BinaryReader reader)
        {
            List<MetaInfoModule> data = new List<MetaInfoModule>();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                var info = new MetaInfoModule
                {
                    Name = reader.ReadString(),
                    SerialNumber = reader.ReadString(),
                    SpectralRange = (SpectralRange)reader.ReadInt32(),
                    SpectralType = (SpectralMeasurementChannelType)reader.ReadInt32(),
                    GeneralCompensationCertificateName = reader.ReadString(),
                    DirectedStraylightCompensationCertificateName = reader.ReadString(),
                    SensitivityCompensationCertificateName = reader.ReadString(),
                    TimeStamp = DateTime.Parse(reader.ReadString(), CultureInfo.InvariantCulture,
                        DateTimeStyles.AdjustToUniversal | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AssumeLocal),
                    IntegTimeMsOrFlashNumber = reader.ReadDouble(),
                    Average = reader.ReadUInt32(),
                    TemperatureInC = reader.ReadDouble(),
                    ExecutionStep = (ModuleCompensationFlags)reader.ReadUInt32(),
                    IsInvalid = reader.ReadBoolean(),
                    IsUnsafe = reader.ReadBoolean()
                };

                data.Add(info);
            }

            return data;
        }

        /// <summary>
        /// Reads a count and then that many lamp records in the order Write(MetaInfoLamp) writes
        /// them; nullable values come back as the 0 or 0.0 that Save wrote for null.
        /// </summary>
        private static List<MetaInfoLamp> ReadLampInfos(BinaryReader reader)
        {
            List<MetaInfoLamp> data = new List<MetaInfoLamp>();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                var info = new MetaInfoLamp
                {
                    Name = reader.ReadString(),
                    IsFlash = reader.ReadBoolean(),
                    TemperatureInC = reader.ReadDouble(),
                    CurrentMa = reader.ReadUInt32(),
                    VoltageMv = reader.ReadUInt32(),
                    CurrentLifeTimeHours = reader.ReadUInt32(),
                    TimeForFlashInMs = reader.ReadDouble()
                };

                data.Add(info);
            }
            return data;
        }

        private static void Write(KeyedSpectralStatusFlagCollection data, BinaryWriter writer)
        {
            // -1 stands for a null collection and 0 for an empty one, so Load can tell the two
            // apart.
            writer.Write(data?.Count ?? -1);
            if (data != null)
            {
                foreach (KeyedSpectralStatusFlag flag in data)
                {
                    writer.Write((int)flag.Key);
                    writer.Write((uint)flag.Value);
                }
            }
        }

        private static void Write(MetaInfoSpectrum data, BinaryWriter writer)
        {
            if (data == null)
                return;

            writer.Write(data.ListMetaInfoModule.Count);
            foreach (MetaInfoModule nfo in data.ListMetaInfoModule)
            {
                Write(nfo, writer);
            }
            writer.Write(data.ListMetaInfoLamp.Count);
            foreach (MetaInfoLamp nfo in data.ListMetaInfoLamp)
            {
                Write(nfo, writer);
            }
            // The K specifier appends Z for UTC values, the local offset for local values and
            // nothing for unspecified ones, and the invariant culture keeps the digits and
            // separators fixed so Load can parse the text back.
            writer.Write(data.TimeStamp.ToString("yyyy-MM-dd'T'HH:mm:ss.fffK", CultureInfo.InvariantCulture));
            // A null reference time is written as an empty string, which Load reads back as an
            // unset value.
            writer.Write((data.TimeOfLastInternalReference?.ToString("yyyy-MM-dd'T'HH:mm:ss.fffK", CultureInfo.InvariantCulture) ?? string.Empty));
            writer.Write((data.TimeOfLastExternalReference?.ToString("yyyy-MM-dd'T'HH:mm:ss.fffK", CultureInfo.InvariantCulture) ?? string.Empty));
            writer.Write(data.IsInvalid);
            writer.Write(data.IsUnsafe);
            writer.Write(data?.DeviceTemperature ?? 0.0f);
            writer.Write(data?.DistanceInMm ?? 0);
            writer.Write((int)data.OperationBehaviour);
            writer.Write((int)data.ExecutionStep);
            writer.Write(data.ProducingApplication ?? string.Empty);
            writer.Write(data.DeviceType ?? string.Empty);
            writer.Write(data.DeviceSerial ?? string.Empty);
            writer.Write(data.DeviceProfile ?? string.Empty);
            writer.Write(data.WhiteCertificateName ?? string.Empty);
            writer.Write(data.BlackCertificateName ?? string.Empty);
            writer.Write(data.RfbCertificateName ?? string.Empty);
            writer.Write(data.AdditionalCorrectionNameR ?? string.Empty);
            writer.Write(data.AdditionalCorrectionNameT ?? string.Empty);
        }

        private static void Write(MetaInfoModule data, BinaryWriter writer)
        {
            // Null strings are written as empty strings, so after loading they come back empty
            // rather than null.
            writer.Write(data.Name ?? string.Empty);
            writer.Write(data.SerialNumber ?? string.Empty);
            writer.Write((int)data.SpectralRange);
            writer.Write((int)data.SpectralType);
            writer.Write(data.GeneralCompensationCertificateName ?? string.Empty);
            writer.Write(data.DirectedStraylightCompensationCertificateName ?? string.Empty);
            writer.Write(data.SensitivityCompensationCertificateName ?? string.Empty);
            writer.Write(data.TimeStamp.ToString("yyyy-MM-dd'T'HH:mm:ss.fffK", CultureInfo.InvariantCulture));
            writer.Write(data.IntegTimeMsOrFlashNumber);
            writer.Write(data.Average);
            // A null temperature is stored as 0.0 and cannot be told apart from a real zero after
            // loading.
            writer.Write(data.TemperatureInC ?? 0.0);
            writer.Write((uint)data.ExecutionStep);
            writer.Write(data.IsInvalid);
            writer.Write(data.IsUnsafe);
        }

        private static void Write(MetaInfoLamp data, BinaryWriter writer)
        {
            // Lamp fields are written in the same order ReadLampInfos reads them; a null name
            // becomes an empty string and null numbers become zero.
            writer.Write(data.Name ?? string.Empty);
            writer.Write(data.IsFlash);
            writer.Write(data.TemperatureInC ?? 0.0);
            writer.Write(data?.CurrentMa ?? 0);
            writer.Write(data?.VoltageMv ?? 0);
            writer.Write(data?.CurrentLifeTimeHours ?? 0);
            writer.Write(data?.TimeForFlashInMs ?? 0.0);
        }

        /// <summary>
        /// Bits that make a spectrum invalid: SetInvalidFlag keeps only these, SetUnsafeFlag strips
        /// them, and both Clear helpers use them to decide when an entry is empty. As a static
        /// field that is not readonly, any change to it at runtime changes how all of those helpers
        /// classify flags.
        /// </summary>
        public static SpectralStatusFlags AllPossibleInvalidFlags = SpectralStatusFlags.EnergyOverflow | SpectralStatusFlags.InsufficientEnergy | SpectralStatusFlags.Invalid_SignalLevel | SpectralStatusFlags.Invalid_DistanceOutOfRange;
        /// <summary>
        /// Bits that mark a spectrum neither unsafe nor invalid; they are stripped from unsafe
        /// entries and do not keep one alive. IsSimulated is one of them, which
        /// StatusToLocalizedString reads from StatusFlags instead of from the collections.
        /// </summary>
        public static SpectralStatusFlags NotUnsafeOrInvalidFlags = SpectralStatusFlags.EdgeDetected | SpectralStatusFlags.GapDetected | SpectralStatusFlags.IsSimulated;
         
    }
}
