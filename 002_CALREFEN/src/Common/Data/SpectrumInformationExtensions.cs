/*
 * Extension methods built around the spectrum metadata record SpectrumInformation. They stamp each
 * spectral channel of a scan with device, software, certificate and reference-time details taken
 * from the measurement unit, and they merge module, lamp and head lists from another record. They
 * keep the per-operation invalid and unsafe flag collections, the combined StatusFlags and the
 * IsInvalid/IsUnsafe booleans in step as flags are set and cleared. They also convert the record
 * to and from JSON, XML and a versioned binary stream. Save writes only the newest binary layout,
 * while Load also accepts every older version up to BinaryFileVersion.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Data;
using CALREFEN.Driver;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Spectrometer;

// ReSharper disable once CheckNamespace
namespace CALREFEN.Common.Data
{
    public static class SpectrumInformationExtensions
    {
        /// <summary>
        /// Key of the AdditionalProperties entry that holds the tolerance spectrum source; the
        /// getter and setter both look the entry up by this name, so they must share it.
        /// </summary>
        private const string ToleranceSpectrumSourceAdditionalPropertyName = "ToleranceSpectrumSource";

        /// <summary>
        /// Written first by Save and used by Load as the highest accepted version; Load handles
        /// version 6 as compressed JSON and versions 1 to 5 with the field-by-field reader, so
        /// raising this number needs a matching branch in Load.
        /// </summary>
        public const uint BinaryFileVersion = 6;

        /// <summary>
        /// Fills the shared metadata of every spectral channel in the scan from one measurement
        /// unit. The device type comes from the topmost enabled spectrometer, and the version from
        /// the running assembly. Certificate names are chosen per channel, and reference times are
        /// gathered per module.
        /// </summary>
        public static void AddSpectrumMetaInfosAndSortModuleInfos(this ChannelScan results, ISpectralMeasurementUnit smuToAdd)
        {
            // Climbs from the unit through its parents, each time taking the first enabled
            // ISpectrometerDevice; the loop stops when a level has none, leaving comp at the
            // outermost enabled spectrometer, or at the unit itself if no parent qualifies.
            IComposable comp = smuToAdd;
            while(true)
            {
                var spect = comp.ParentComponents.Values.OfType<ISpectrometerDevice>().FirstOrDefault(ddd => ddd.IsEnabled);
                if(spect == null)
                {
                    break;
                }

                comp = spect;
            }

            // The display name is split on dots and empty parts are dropped; with three or more
            // parts the second and third form the type, so "A.B.C.D" gives "B - C", while a name
            // with fewer parts is used unchanged.
            var fullDeviceChain = comp.ComposableDisplayName;
            var fullDeviceChainSplit = fullDeviceChain.Split(new[] { "." }, StringSplitOptions.RemoveEmptyEntries);
            var deviceType = fullDeviceChainSplit.Length >= 3 ? fullDeviceChainSplit[1] + " - " + fullDeviceChainSplit[2] : fullDeviceChain;

            // GetEntryAssembly can return null, for example when no managed entry point exists, so
            // the assembly that defines SpectrumInformation is the fallback source of product name
            // and file version.
            var applicationVersion =
                FileVersionInfo.GetVersionInfo((Assembly.GetEntryAssembly() ?? Assembly.GetAssembly(typeof(SpectrumInformation))).Location);
            var softwareVersion = applicationVersion.ProductName + " " + applicationVersion.FileVersion;

            // smuBase is dereferenced right away, so the unit passed in must derive from
            // SpectralMeasurementUnitBase for this method to get past this point.
            var smuBase = smuToAdd as SpectralMeasurementUnitBase;
            var deviceProfile = smuBase.GetCurrentDeviceProfile();

            // Entries that are not SpectralChannelData carry no ExtendedInfo to fill and are
            // skipped.
            foreach(IChannelData ch in results)
            {
                if(!(ch is SpectralChannelData channelData))
                {
                    continue;
                }

                // Orders module entries by OrderIndex, with null counted as 0, before the
                // reference timestamps are gathered; List.Sort is not stable, so modules with
                // equal indexes may change places.
                channelData.Data.ExtendedInfo.ListMetaInfoModule.Sort(
                    (a, b) =>
                        (a.OrderIndex ?? 0).CompareTo(b.OrderIndex ?? 0));
                channelData.Data.ExtendedInfo.DeviceType = deviceType;
                channelData.Data.ExtendedInfo.DeviceProfile = deviceProfile;
                channelData.Data.ExtendedInfo.ProducingApplication = softwareVersion;
                channelData.Data.ExtendedInfo.DeviceSerial = smuToAdd.DeviceSerial;
                // For this name and each of the four after it, the data loaded in software wins
                // when NamedByteData.HasData reports content, otherwise the copy stored on the
                // device is used, and the name stays null when that copy is null.
                channelData.Data.ExtendedInfo.WhiteCertificateName =
                    (NamedByteData.HasData(smuBase.MaximumCertificateData)
                        ? smuBase.MaximumCertificateData
                        : smuBase.MaximumCertificateDataOnDevice)?.Name;
                channelData.Data.ExtendedInfo.BlackCertificateName =
                    (NamedByteData.HasData(smuBase.MinimumCertificateData)
                        ? smuBase.MinimumCertificateData
                        : smuBase.MinimumCertificateDataOnDevice)?.Name;
                channelData.Data.ExtendedInfo.RfbCertificateName =
                    (NamedByteData.HasData(smuBase.RfbCertificateData)
                        ? smuBase.RfbCertificateData
                        : smuBase.RfbCertificateDataOnDevice)?.Name;
                channelData.Data.ExtendedInfo.AdditionalCorrectionNameR =
                    (NamedByteData.HasData(smuBase.AdditionalCorrectionDataR)
                        ? smuBase.AdditionalCorrectionDataR
                        : smuBase.AdditionalCorrectionDataROnDevice)?.Name;
                channelData.Data.ExtendedInfo.AdditionalCorrectionNameT =
                    (NamedByteData.HasData(smuBase.AdditionalCorrectionDataT)
                        ? smuBase.AdditionalCorrectionDataT
                        : smuBase.AdditionalCorrectionDataTOnDevice)?.Name;

                // Runs after the sort, so the per-module reference arrays are written to the
                // module entries in their sorted order.
                UpdateReferenceTimestamps(channelData.Data.ExtendedInfo, smuToAdd);
            }
        }

        /// <summary>
        /// Appends modules from infoToAdd that are not yet present; an existing entry blocks one
        /// only when both OrderIndex and Name match, so a module with the same name but another
        /// index is still added. The added objects are the same instances, not copies.
        /// </summary>
        public static void AddModuleMetaInfos(this SpectrumInformation info, SpectrumInformation infoToAdd)
        {
            List<ModuleInformation> list = info.ListMetaInfoModule;
            foreach(ModuleInformation infoModule in infoToAdd.ListMetaInfoModule)
            {
                if(list.All(x => x.OrderIndex != infoModule.OrderIndex || x.Name != infoModule.Name))
                {
                    list.Add(infoModule);
                }
            }
        }

        /// <summary>
        /// Lamps are matched by Name alone: the first entry with a name is kept and a later lamp
        /// with that name is ignored even if its other values differ.
        /// </summary>
        public static void AddLampMetaInfos(this SpectrumInformation info, SpectrumInformation infoToAdd)
        {
            List<LampInformation> list = info.ListMetaInfoLamp;
            foreach(LampInformation infoLamp in infoToAdd.ListMetaInfoLamp)
            {
                if(list.All(x => x.Name != infoLamp.Name))
                {
                    list.Add(infoLamp);
                }
            }
        }

        /// <summary>
        /// Heads are merged like lamps, by Name alone, keeping the entry already in the list.
        /// </summary>
        public static void AddHeadMetaInfos(this SpectrumInformation info, SpectrumInformation infoToAdd)
        {
            List<HeadInformation> list = info.ListMetaInfoHead;
            foreach(HeadInformation infoHead in infoToAdd.ListMetaInfoHead)
            {
                if(list.All(x => x.Name != infoHead.Name))
                {
                    list.Add(infoHead);
                }
            }
        }

        /// <summary>
        /// Returns a new list whose items are each item's own Clone result cast back to T, so how
        /// deep the copy goes depends on each type's Clone.
        /// </summary>
        public static List<T> Clone<T>(this List<T> listToClone) where T : ICloneable
        {
            return listToClone.Select(item => (T)item.Clone()).ToList();
        }

        /// <summary>
        /// Serialization goes through SpectrumInformationDataModel; Save compresses this same JSON,
        /// so a change to the model changes the binary format as well.
        /// </summary>
        public static string ToJson(this SpectrumInformation info)
        {
            SpectrumInformationDataModel model = new SpectrumInformationDataModel(info);
            return model.ToJson();
        }

        /// <summary>
        /// A null or empty string yields no record instead of an exception; any other text is
        /// parsed into the data model and converted back.
        /// </summary>
        public static SpectrumInformation FromJson(this string json)
        {
            if(string.IsNullOrEmpty(json))
            {
                return default;
            }

            SpectrumInformationDataModel model = SpectrumInformationDataModel.FromJson(json);
            return model.ToSpectrumInformation();
        }

        public static string ToXml(this SpectrumInformation info)
        {
            return new SpectrumInformationDataModel(info).ToXml();
        }

        /// <summary>
        /// For each module, the matching spectrum source is taken by OrderIndex (null means 0). The
        /// latest external and internal reference stamps are merged into info, and the module
        /// receives fresh arrays of reference integration times and averages.
        /// </summary>
        private static void UpdateReferenceTimestamps(SpectrumInformation info, ISpectralMeasurementUnit smu)
        {
            foreach(ModuleInformation moduleInfo in info.ListMetaInfoModule)
            {
                SpectrumSourceCompensation sourceCompensation = smu.SpectrumSources[moduleInfo.OrderIndex ?? 0].SourceCompensation;

                // stampMin ends up as the newer of the two external reference buffers: a max
                // reference at 10:00 and a min reference at 10:05 give 10:05; an empty buffer
                // contributes nothing.
                DateTime? stampMin = sourceCompensation.BufferMaxRef.IsEmpty ? default(DateTime?) : sourceCompensation.BufferMaxRef.StampOfRaw;
                if(!sourceCompensation.BufferMinRef.IsEmpty)
                {
                    if(!stampMin.HasValue || (sourceCompensation.BufferMinRef.StampOfRaw > stampMin.Value))
                    {
                        stampMin = sourceCompensation.BufferMinRef.StampOfRaw;
                    }
                }

                DateTime? stampDark = sourceCompensation.BufferDarkTimeLast.IsEmpty
                    ? default(DateTime?)
                    : sourceCompensation.BufferDarkTimeLast.StampOfRaw;

                // The record's times only move forward, so across modules the latest stamp wins
                // whatever the order: modules at 10:05 and 09:50 leave 10:05.
                if(stampMin.HasValue && (!info.TimeOfLastExternalReference.HasValue || (stampMin.Value > info.TimeOfLastExternalReference.Value)))
                {
                    info.TimeOfLastExternalReference = stampMin;
                }

                if(stampDark.HasValue && (!info.TimeOfLastInternalReference.HasValue || (stampDark.Value > info.TimeOfLastInternalReference.Value)))
                {
                    info.TimeOfLastInternalReference = stampDark;
                }

                // One slot per ReferenceBufferIndex value used below; slots that no buffer fills
                // remain 0 in what the module receives.
                double[] integs = new double[6];
                uint[] averages = new uint[6];

                // The max-reference buffer fills its own slot and, when it holds a dark spectrum,
                // the matching dark slot too.
                GetIntegAverage(
                    sourceCompensation.BufferMaxRef,
                    integs,
                    averages,
                    ReferenceBufferIndex.MaxRefExt,
                    ReferenceBufferIndex.MaxRefExtDark);
                GetIntegAverage(sourceCompensation.BufferMinRef, integs, averages, ReferenceBufferIndex.MinRefExt, ReferenceBufferIndex.MinRefExtDark);
                // Passing Unknown as the dark index means the last dark buffer fills only its own
                // slot.
                GetIntegAverage(
                    sourceCompensation.BufferDarkTimeLast,
                    integs,
                    averages,
                    ReferenceBufferIndex.Dark,
                    ReferenceBufferIndex.Unknown);
                // The sample buffer is recorded under MaxRefInt, which GetIntegAverage accepts
                // only when the buffer is in bypass.
                GetIntegAverage(sourceCompensation.BufferSample, integs, averages, ReferenceBufferIndex.MaxRefInt, ReferenceBufferIndex.Unknown);

                moduleInfo.ReferenceIntegTimesMs = integs;
                moduleInfo.ReferenceAverages = averages;
            }
        }

        /// <summary>
        /// Copies a buffer's last integration time and average into the slots named by the two
        /// indexes; both slots receive the same pair of values, and Unknown disables a slot.
        /// </summary>
        private static void GetIntegAverage(
            this ModuleCompensationBuffer buf,
            double[] integs,
            uint[] averages,
            ReferenceBufferIndex indexSample,
            ReferenceBufferIndex indexDark)
        {
            // An empty buffer writes nothing, leaving its slots at 0.
            if(buf.IsEmpty)
            {
                return;
            }

            // A MaxRefInt slot is filled only from a bypass buffer; any other buffer leaves it
            // unwritten, dark slot included.
            if((indexSample == ReferenceBufferIndex.MaxRefInt) && !buf.IsBypass)
            {
                return;
            }

            if(indexSample != ReferenceBufferIndex.Unknown)
            {
                int i = (int)indexSample;
                integs[i] = buf.LastIntegrationTimeMs;
                averages[i] = buf.LastAverage;
            }

            // The dark slot is written only when the buffer actually carries a dark spectrum.
            if((indexDark != ReferenceBufferIndex.Unknown) && (buf.Dark != null))
            {
                int i = (int)indexDark;
                integs[i] = buf.LastIntegrationTimeMs;
                averages[i] = buf.LastAverage;
            }
        }

        /// <summary>
        /// Builds a suffix meant to be appended, each part led by ", ". A simulated, invalid record
        /// gives ", simulated, invalid, " plus the invalid flags' view. Invalid outranks unsafe,
        /// and a record with neither state and no simulation gives an empty string.
        /// </summary>
        public static string StatusToLocalizedString(this SpectrumInformation info)
        {
            string s = ((info.StatusFlags & SpectralStatusFlags.IsSimulated) == SpectralStatusFlags.IsSimulated) ? ", " + "simulated".Localize() : string.Empty;
            if(info.IsInvalid || info.IsUnsafe)
            {
                s = s + ", " + (info.IsInvalid ? "invalid".Localize() : "unsafe".Localize());
                KeyedSpectralStatusFlagCollection statusFlagsSpectalModuleLocalisation = info.IsInvalid ? info.InvalidFlags : info.UnsafeFlags;
                s = s + ", " + statusFlagsSpectalModuleLocalisation.BuildValidityInfoMetaDataView();
            }

            return s;
        }

        /// <summary>
        /// Long validity text of the invalid flags, else of the unsafe flags, else null; a record
        /// that is both reports only its invalid flags.
        /// </summary>
        public static string BuildValidityInfoLong(this SpectrumInformation info)
        {
            if(info.IsInvalid)
            {
                return info.InvalidFlags.BuildValidityInfoLong();
            }
            if(info.IsUnsafe)
            {
                return info.UnsafeFlags.BuildValidityInfoLong();
            }
            return null;
        }

        /// <summary>
        /// Lists one "DetailInfo_" line per operation, in key order, each followed by one line per
        /// flag set for it, joined by new lines. The invalid collection is used when IsInvalid is
        /// set, otherwise the unsafe one, and "Unknown" is returned when that collection is null or
        /// empty.
        /// </summary>
        public static LocalizableText GetReasonsFromSpectrumFlags(this SpectrumInformation info)
        {
            KeyedSpectralStatusFlagCollection statusFlags = info.IsInvalid ? info.InvalidFlags : info.UnsafeFlags;
            if(statusFlags == null || !statusFlags.Any())
            {
                return "Unknown".ToLocalizableText();
            }

            List<LocalizableText> descriptions = new List<LocalizableText>();
            // When an entry carries any of these limit-violation flags, its EnergyOverflow flag is
            // left out of the listing.
            SpectralStatusFlags calibrationSaturatedFlags = SpectralStatusFlags.Invalid_UpperErrLimitViolation | SpectralStatusFlags.Unsafe_UpperWarnLimitViolation | SpectralStatusFlags.Unsafe_LowerWarnLimitViolation;
            foreach(var statusFlag in statusFlags.OrderBy(x => x.Key))
            {
                descriptions.Add(new LocalizableText("DetailInfo_" + statusFlag.Key.GetDescription(true)));
                SpectralStatusFlags flags = statusFlag.Value;
                if((flags & calibrationSaturatedFlags) != (SpectralStatusFlags)0)
                {
                    flags &= ~SpectralStatusFlags.EnergyOverflow;
                }

                // GetFlags splits the combined value into single flags; None is dropped so it adds
                // no line.
                var flagsList = flags.GetFlags().Where(x => !x.Equals(SpectralStatusFlags.None));
                foreach(Enum flag in flagsList)
                {
                    // The "{0}" and "{1}" placeholders are stripped from the description, since no
                    // values are passed to fill them in.
                    descriptions.Add(new LocalizableText("DetailInfo_" + flag.GetDescription(true).Replace("{0}", "").Replace("{1}", "")));
                }
            }

            return descriptions.JoinToLocalizableText(Environment.NewLine);
        }

        /// <summary>
        /// Masking comes first, so bits that are not invalid flags are dropped. If nothing remains,
        /// or info is null, the call does nothing; for example, passing only unsafe bits changes
        /// nothing. Otherwise the bits are ORed into the operation's entry, which is created if
        /// missing, and into StatusFlags, and IsInvalid is set.
        /// </summary>
        public static void SetInvalidFlag(this SpectrumInformation info, SpectralOperationBehavior opBeh, SpectralStatusFlags flags)
        {
            flags &= FlagsExtension.AllPossibleInvalidFlags; // Check for valid input
            if((flags == SpectralStatusFlags.None) || (info == null))
            {
                return;
            }

            if(!info.InvalidFlags.Contains(opBeh))
            {
                info.InvalidFlags.Add(new KeyedSpectralStatusFlag(opBeh));
            }

            info.StatusFlags |= flags;
            info.InvalidFlags[opBeh].Value |= flags;
            info.IsInvalid = true;
        }

        /// <summary>
        /// Merges through SetInvalidFlag, so the destination keeps its own flags and gains the
        /// source's bits per operation.
        /// </summary>
        public static void CopyInvalidFlags(this SpectrumInformation srcInfo, SpectrumInformation destInfo)
        {
            foreach(var opFlag in srcInfo.InvalidFlags)
            {
                destInfo.SetInvalidFlag(opFlag.Key, opFlag.Value);
            }
        }

        /// <summary>
        /// Clears bits from one operation's entry and drops the entry once no invalid bit is left;
        /// IsInvalid falls to false only when no entry remains. A bit leaves StatusFlags only if no
        /// remaining entry still holds it: if A and B both carry bit X, clearing X from A keeps X
        /// in StatusFlags. An unknown operation changes nothing.
        /// </summary>
        public static void ClearInvalidFlag(this SpectrumInformation info, SpectralOperationBehavior opBeh, SpectralStatusFlags flags)
        {
            flags &= FlagsExtension.AllPossibleInvalidFlags; // Check for valid input parameter
            if(info.InvalidFlags.Contains(opBeh))
            {
                info.InvalidFlags[opBeh].Value &= ~flags;
                if((info.InvalidFlags[opBeh].Value & FlagsExtension.AllPossibleInvalidFlags) == SpectralStatusFlags.None)
                {
                    info.InvalidFlags.Remove(opBeh);
                }

                if(info.InvalidFlags.Count == 0)
                {
                    info.IsInvalid = false;
                }

                if(info.InvalidFlags.All(key => (key.Value & flags) == SpectralStatusFlags.None))
                {
                    info.StatusFlags &= ~flags;
                }
            }

            CheckCorrectness(info);
        }

        /// <summary>
        /// Clears the bits from every operation. The keys are copied to a list first because each
        /// call may remove entries from the collection being looped over.
        /// </summary>
        private static void ClearInvalidFlag(this SpectrumInformation info, SpectralStatusFlags flags)
        {
            foreach(SpectralOperationBehavior spectralOperationBehavior in info.InvalidFlags.Select(ooo => ooo.Key).ToList())
            {
                ClearInvalidFlag(info, spectralOperationBehavior, flags);
            }
        }

        /// <summary>
        /// The unsafe mask excludes the invalid bits and the invalid mask keeps only them, so each
        /// half clears its own bits and the order of the two calls does not matter.
        /// </summary>
        public static void ClearUnsafeInvalidFlag(this SpectrumInformation info, SpectralStatusFlags flags)
        {
            ClearUnsafeFlag(info, flags);
            ClearInvalidFlag(info, flags);
        }

        /// <summary>
        /// Unsafe bits are all bits that are neither invalid flags nor NotUnsafeOrInvalidFlags.
        /// Like SetInvalidFlag, it ignores a null record or an empty mask, ORs the bits into the
        /// operation's entry and into StatusFlags, and sets IsUnsafe.
        /// </summary>
        public static void SetUnsafeFlag(this SpectrumInformation info, SpectralOperationBehavior opBeh, SpectralStatusFlags flags)
        {
            flags &= ~(FlagsExtension.AllPossibleInvalidFlags | FlagsExtension.NotUnsafeOrInvalidFlags); // Check for valid input parameter
            if((flags == SpectralStatusFlags.None) || (info == null))
            {
                return;
            }

            CheckCorrectness(info);

            if(!info.UnsafeFlags.Contains(opBeh))
            {
                info.UnsafeFlags.Add(new KeyedSpectralStatusFlag(opBeh));
            }

            info.UnsafeFlags[opBeh].Value |= flags;
            info.StatusFlags |= flags;

            info.IsUnsafe = true;

            CheckCorrectness(info);
        }

        /// <summary>
        /// Same rules as the invalid-flag clear under the unsafe mask: the entry goes once no
        /// unsafe bit is left, IsUnsafe falls only when the collection is empty, and StatusFlags
        /// loses a bit only when no entry still holds it.
        /// </summary>
        public static void ClearUnsafeFlag(this SpectrumInformation info, SpectralOperationBehavior opBeh, SpectralStatusFlags flags)
        {
            flags &= ~(FlagsExtension.AllPossibleInvalidFlags | FlagsExtension.NotUnsafeOrInvalidFlags);
            if(info.UnsafeFlags.Contains(opBeh))
            {
                info.UnsafeFlags[opBeh].Value &= ~flags;
                if(((info.UnsafeFlags[opBeh].Value & ~(FlagsExtension.AllPossibleInvalidFlags | FlagsExtension.NotUnsafeOrInvalidFlags)) ==
                    SpectralStatusFlags.None))
                {
                    info.UnsafeFlags.Remove(opBeh);
                }

                // ReSharper disable once ConvertIfStatementToSwitchStatement
                if(info.UnsafeFlags.Count == 0)
                {
                    info.IsUnsafe = false;
                }

                if(info.UnsafeFlags.All(key => (key.Value & flags) == SpectralStatusFlags.None))
                {
                    info.StatusFlags &= ~flags;
                }
            }

            CheckCorrectness(info);
        }

        /// <summary>
        /// Keys are copied to a list first, because clearing can remove entries from the collection
        /// while it is being looped over.
        /// </summary>
        private static void ClearUnsafeFlag(this SpectrumInformation info, SpectralStatusFlags flags)
        {
            foreach(SpectralOperationBehavior spectralOperationBehavior in info.UnsafeFlags.Select(ooo => ooo.Key).ToList())
            {
                ClearUnsafeFlag(info, spectralOperationBehavior, flags);
            }
        }

        /// <summary>
        /// Merges through SetUnsafeFlag, so the destination keeps its existing unsafe entries and
        /// gains the source's bits per operation.
        /// </summary>
        public static void CopyUnsafeFlags(this SpectrumInformation srcInfo, SpectrumInformation destInfo)
        {
            CheckCorrectness(srcInfo);
            CheckCorrectness(destInfo);

            foreach(var opFlag in srcInfo.UnsafeFlags)
            {
                destInfo.SetUnsafeFlag(opFlag.Key, opFlag.Value);
            }
        }

        /// <summary>
        /// ORs every entry value from both collections into one mask. Each out flag is true when
        /// its collection has at least one entry, so the result follows the collections' contents,
        /// not the IsInvalid or IsUnsafe properties. A null collection counts as empty.
        /// </summary>
        public static SpectralStatusFlags GetOverallState(this SpectrumInformation srcInfo, out bool isUnsafe, out bool isInvalid)
        {
            SpectralStatusFlags flags = SpectralStatusFlags.None;
            isUnsafe = false;
            isInvalid = false;

            foreach(KeyedSpectralStatusFlag o in srcInfo.InvalidFlags ?? new KeyedSpectralStatusFlagCollection())
            {
                flags |= o.Value;
                isInvalid = true;
            }

            foreach(KeyedSpectralStatusFlag o in srcInfo.UnsafeFlags ?? new KeyedSpectralStatusFlagCollection())
            {
                flags |= o.Value;
                isUnsafe = true;
            }

            return flags;
        }

        /// <summary>
        /// Parses stored short and long validity strings into a temporary record only to produce
        /// its localized reason text; the record is then discarded.
        /// </summary>
        public static string GetReasonsFromSpectrumFlags(string infoShort, string infoLong)
        {
            SpectrumInformation si = new SpectrumInformation(CalrefenDateTime.MinValueUtc);
            si.ImportFlagsFromValidityInfo(infoShort, infoLong);
            return si.GetReasonsFromSpectrumFlags().Localize();
        }

        public static void CheckCorrectness(this SpectrumInformation info)
        {
        }

        /// <summary>
        /// Returns null instead of throwing when there is no counter array or the index is outside
        /// it: with two counters, index 2 or -1 gives null.
        /// </summary>
        public static uint? GetDigInImpulseCount(this SpectrumInformation info, int counterIndex)
        {
            if((info.DigInCounter == null) || (counterIndex < 0) || (counterIndex >= info.DigInCounter.Length))
            {
                return null;
            }

            return info.DigInCounter[counterIndex];
        }

        /// <summary>
        /// Resets both states first, then gives the parsed long text to one collection only: the
        /// invalid one when the short text marks the record invalid, otherwise the unsafe one when
        /// it marks it unsafe. Invalid wins when both are marked.
        /// </summary>
        public static void ImportFlagsFromValidityInfo(this SpectrumInformation info, string infoShort, string infoLong)
        {
            SpectralMetaDataBase.ParseValidityInfoShort(infoShort, out bool isInv, out bool isUns);
            KeyedSpectralStatusFlagCollection parsedInfoLong = KeyedSpectralStatusFlagCollection.ParseValidityInfoLong(infoLong);
            info.ResetInvalidUnsafe();
            if(isInv)
            {
                info.IsInvalid = true;
                info.InvalidFlags = parsedInfoLong;
            }
            else if(isUns)
            {
                info.IsUnsafe = true;
                info.UnsafeFlags = parsedInfoLong;
            }
        }

        /// <summary>
        /// Maps the most significant compensation step to its result text key. Because only the
        /// highest bit survives LastExecutionStep, at most one branch can match, and a bit matching
        /// none of the listed members ends at the raw-signal key.
        /// </summary>
        public static string LastExecutionStepAsString(this ModuleCompensationFlags flags)
        {
            flags = LastExecutionStep(flags);
            if(flags.HasFlag(ModuleCompensationFlags.AdditionalCorrection))
            {
                return "CALREFEN.Common.Results.AdditionalCorrection";
            }

            if(flags.HasFlag(ModuleCompensationFlags.Distance))
            {
                return "CALREFEN.Common.Results.Distance";
            }

            if(flags.HasFlag(ModuleCompensationFlags.RfbCorrected))
            {
                return "CALREFEN.Common.Results.Rfb";
            }

            if(flags.HasFlag(ModuleCompensationFlags.White))
            {
                return "CALREFEN.Common.Results.White";
            }

            if(flags.HasFlag(ModuleCompensationFlags.Black))
            {
                return "CALREFEN.Common.Results.Black";
            }

            if(flags.HasFlag(ModuleCompensationFlags.Normalized))
            {
                return "CALREFEN.Common.Results.Normalized";
            }

            if(flags.HasFlag(ModuleCompensationFlags.RelativePower))
            {
                return "CALREFEN.Common.Results.RelativePower";
            }

            if(flags.HasFlag(ModuleCompensationFlags.WavelengthShift))
            {
                return "CALREFEN.Common.Results.WavelengthShift";
            }

            if(flags.HasFlag(ModuleCompensationFlags.Interlink))
            {
                return "CALREFEN.Common.Results.Interlink";
            }

            if(flags.HasFlag(ModuleCompensationFlags.NettoSignalRate))
            {
                return "CALREFEN.Common.Results.NettoSignalRate";
            }

            if(flags.HasFlag(ModuleCompensationFlags.SpectralSensitivity))
            {
                return "CALREFEN.Common.Results.SpectralSensitivity";
            }

            if(flags.HasFlag(ModuleCompensationFlags.InternalDetectorTemperature))
            {
                return "CALREFEN.Common.Results.InternalDetectorTemperature";
            }

            if(flags.HasFlag(ModuleCompensationFlags.ExternalInfluence))
            {
                return "CALREFEN.Common.Results.ExternalInfluence";
            }

            // The Matrix flag is reported under the direct-straylight key.
            if(flags.HasFlag(ModuleCompensationFlags.Matrix))
            {
                return "CALREFEN.Common.Results.DirectStraylight";
            }

            if(flags.HasFlag(ModuleCompensationFlags.StraylightDiffuse))
            {
                return "CALREFEN.Common.Results.DiffuseStraylight";
            }

            if(flags.HasFlag(ModuleCompensationFlags.Nonlinearity))
            {
                return "CALREFEN.Common.Results.NonLinearityCompensated";
            }

            if(flags.HasFlag(ModuleCompensationFlags.NettoSignal))
            {
                return "CALREFEN.Common.Results.NettoSignalCompensated";
            }

            if(flags.HasFlag(ModuleCompensationFlags.Correction3S))
            {
                return "CALREFEN.Common.Results.3SCompensated";
            }

            if(flags.HasFlag(ModuleCompensationFlags.RevisionPixelCompensated))
            {
                return "CALREFEN.Common.Results.RevisionPixelCompensated";
            }

            return "CALREFEN.Common.Results.RawSignal";
        }

        /// <summary>
        /// Keeps only the highest set bit of the flag value by halving it until zero while doubling
        /// res. For 11 (binary 1011), the shifts give 5, 2, 1 and then 0, so res doubles three
        /// times and ends at 8. Zero is returned unchanged.
        /// </summary>
        public static ModuleCompensationFlags LastExecutionStep(this ModuleCompensationFlags flags)
        {
            uint flag = (uint)flags;

            if(flag == 0)
            {
                return flags;
            }

            uint res = 1;
            while((flag >>= 1) != 0)
            {
                res <<= 1;
            }

            return (ModuleCompensationFlags)res;
        }

        /// <summary>
        /// Maps the three named channel types to their fixed names; any other value gives an empty
        /// string.
        /// </summary>
        public static string ChannelType(this SpectralMeasurementChannelType type)
        {
            return type == SpectralMeasurementChannelType.Bypass
                ? "BypassMeasurementChannel"
                : type == SpectralMeasurementChannelType.Reflection
                    ? "ReflectionMeasurementChannel"
                    : type == SpectralMeasurementChannelType.Transmission ? "TransmissionMeasurementChannel" : string.Empty;
        }

        /// <summary>
        /// Null when no property with the key exists or its value is not a string.
        /// </summary>
        public static string GetToleranceSpectrumSource(this SpectrumInformation m)
        {
            return (m.AdditionalProperties.FirstOrDefault(x => x.Name == ToleranceSpectrumSourceAdditionalPropertyName)?.Value) as string;
        }

        /// <summary>
        /// A null source removes the property if it exists. Otherwise an existing entry is updated
        /// in place, so the list never holds the key twice, and a missing one is added as a
        /// string-typed property.
        /// </summary>
        public static void SetToleranceSpectrumSource(this SpectrumInformation m, string source)
        {
            Property property = m.AdditionalProperties.FirstOrDefault(x => x.Name == ToleranceSpectrumSourceAdditionalPropertyName);
            if(source == null)
            {
                if(property != null)
                {
                    m.AdditionalProperties.Remove(property);
                }

                return;
            }

            if(property != default)
            {
                property.Value = source;
            }
            else
            {
                m.AdditionalProperties.Add(new Property(ToleranceSpectrumSourceAdditionalPropertyName, typeof(string), source));
            }
        }

        /// <summary>
        /// Reads the version first and throws InvalidDataException when it is 0 or above
        /// BinaryFileVersion. Version 6 is a length-prefixed compressed JSON block, the same one
        /// Save writes. Versions 1 to 5 are read field by field, and each newer version appends
        /// fields after the older ones, so the read order must match the stream exactly.
        /// </summary>
        public static SpectrumInformation Load(BinaryReader reader)
        {
            uint version = reader.ReadUInt32();
            if((version < 1) || (version > BinaryFileVersion))
            {
                throw new InvalidDataException("Unsupported BinaryFileVersion of SpectrumInformation.");
            }

            SpectrumInformation result;
            if(version >= 6)
            {
                int length = reader.ReadInt32();
                string strCompressed = reader.ReadBytes(length).Decompress();
                return SpectrumInformationDataModel.FromJson(strCompressed).ToSpectrumInformation();   
            }

            result = new SpectrumInformation(CalrefenDateTime.MinValueUtc);

            // These two values and the string below are read only to move past them; their
            // contents are not kept.
            reader.ReadDouble();
            reader.ReadUInt32();
            result.OperationBehaviour = (SpectralOperationBehavior)reader.ReadInt32();
            result.ExecutionStep = (ModuleCompensationFlags)(uint)reader.ReadInt32();
            result.SourceType = (SpectralMeasurementChannelType)reader.ReadInt32();
            reader.ReadString();
            result.DeviceTemperature = reader.ReadSingle();
            // Version 2 appended the status flags and the distance.
            if(version >= 2)
            {
                result.StatusFlags = (SpectralStatusFlags)reader.ReadUInt32();
                result.DistanceInMm = reader.ReadInt32();
            }

            if(version >= 3)
            {
                result.IsUnsafe = reader.ReadBoolean();
                result.IsInvalid = reader.ReadBoolean();
            }

            // Version 4 appended the unsafe and then the invalid flag collections, each of which
            // may be stored as null.
            if(version >= 4)
            {
                result.UnsafeFlags = ReadStatusFlags(reader);
                result.InvalidFlags = ReadStatusFlags(reader);
            }

            // Version 5 appends a complete second block that sets several properties again, such
            // as the states, temperature, distance, operation and step, so its values replace the
            // ones read above. Here invalid is read before unsafe, the reverse of the version 3
            // order.
            if(version >= 5)
            {
                result.ListMetaInfoModule = ReadModuleInfos(reader);
                result.ListMetaInfoLamp = ReadLampInfos(reader);
                string dateTimeString = reader.ReadString();
                // Times are stored as invariant-culture strings; a string without an offset is
                // taken as local time and converted to UTC. This stamp is always parsed, so a
                // malformed string throws, while blank reference-time strings below leave those
                // properties unset.
                result.TimeStamp = DateTime.Parse(
                    dateTimeString,
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.AdjustToUniversal | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AllowLeadingWhite |
                    DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AssumeLocal);
                dateTimeString = reader.ReadString();
                if(!string.IsNullOrWhiteSpace(dateTimeString))
                {
                    result.TimeOfLastInternalReference = DateTime.Parse(
                        dateTimeString,
                        CultureInfo.InvariantCulture,
                        DateTimeStyles.AdjustToUniversal | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AllowLeadingWhite |
                        DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AssumeLocal);
                }

                dateTimeString = reader.ReadString();
                if(!string.IsNullOrWhiteSpace(dateTimeString))
                {
                    result.TimeOfLastExternalReference = DateTime.Parse(
                        dateTimeString,
                        CultureInfo.InvariantCulture,
                        DateTimeStyles.AdjustToUniversal | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AllowLeadingWhite |
                        DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AssumeLocal);
                }

                result.IsInvalid = reader.ReadBoolean();
                result.IsUnsafe = reader.ReadBoolean();
                result.DeviceTemperature = reader.ReadSingle();
                result.DistanceInMm = reader.ReadInt32();
                result.OperationBehaviour = (SpectralOperationBehavior)reader.ReadInt32();
                result.ExecutionStep = (ModuleCompensationFlags)(uint)reader.ReadInt32();
                result.ProducingApplication = reader.ReadString();
                result.DeviceType = reader.ReadString();
                result.DeviceSerial = reader.ReadString();
                result.DeviceProfile = reader.ReadString();
                result.WhiteCertificateName = reader.ReadString();
                result.BlackCertificateName = reader.ReadString();
                result.RfbCertificateName = reader.ReadString();
                result.AdditionalCorrectionNameR = reader.ReadString();
                result.AdditionalCorrectionNameT = reader.ReadString();
                // Count-prefixed list of additional properties, each in the ReadProperty layout.
                int count = reader.ReadInt32();
                for(int i = 0; i < count; i++)
                {
                    Property p = reader.ReadProperty();
                    result.AdditionalProperties.Add(p);
                }
            }

            return result;
        }

        /// <summary>
        /// Always writes the newest layout: version number, byte length, then the compressed JSON
        /// bytes, which the version 6 branch of Load reads back in that order.
        /// </summary>
        public static void Save(this SpectrumInformation info, BinaryWriter writer)
        {
            writer.Write(BinaryFileVersion);
            var str = info.ToJson();
            var binar = str.Compress();
            writer.Write(binar.Length);
            writer.Write(binar);
        }

        /// <summary>
        /// A length of -1 marks a null collection, which stays distinct from an empty one written
        /// with 0.
        /// </summary>
        private static KeyedSpectralStatusFlagCollection ReadStatusFlags(BinaryReader reader)
        {
            int len = reader.ReadInt32();
            if(len == -1)
            {
                return null;
            }

            KeyedSpectralStatusFlagCollection res = new KeyedSpectralStatusFlagCollection();
            for(int i = 0; i < len; i++)
            {
                res.Add((SpectralOperationBehavior)reader.ReadInt32(), (SpectralStatusFlags)reader.ReadUInt32());
            }

            return res;
        }

        /// <summary>
        /// Each module is read in a fixed order: name, order index, range, channel type, then the
        /// initializer's fields. C# evaluates object initializers top to bottom, so reordering
        /// those lines would change which bytes each field receives. The order index is stored as a
        /// plain int and so is never null after loading.
        /// </summary>
        private static List<ModuleInformation> ReadModuleInfos(BinaryReader reader)
        {
            List<ModuleInformation> res = new List<ModuleInformation>();
            int count = reader.ReadInt32();
            for(int i = 0; i < count; i++)
            {
                string name = reader.ReadString();
                int? orderIndex = reader.ReadInt32();
                SpectralRange range = (SpectralRange)reader.ReadInt32();
                SpectralMeasurementChannelType measurementSpectralRange = (SpectralMeasurementChannelType)reader.ReadInt32();
                ModuleInformation element = new ModuleInformation(name, orderIndex, range, measurementSpectralRange)
                                                {
                                                    SerialNumber = reader.ReadString(),
                                                    GeneralCompensationCertificateName = reader.ReadString(),
                                                    DirectedStraylightCompensationCertificateName = reader.ReadString(),
                                                    SensitivityCompensationCertificateName = reader.ReadString(),
                                                    TimeStamp =
                                                        DateTime.Parse(
                                                            reader.ReadString(),
                                                            CultureInfo.InvariantCulture,
                                                            DateTimeStyles.AdjustToUniversal | DateTimeStyles.AllowInnerWhite |
                                                            DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite |
                                                            DateTimeStyles.AssumeLocal),
                                                    IntegTimeMs = reader.ReadDouble(),
                                                    Average = reader.ReadUInt32(),
                                                    TemperatureInC = reader.ReadDouble(),
                                                    ExecutionStep = (ModuleCompensationFlags)reader.ReadUInt32(),
                                                    IsInvalid = reader.ReadBoolean(),
                                                    IsUnsafe = reader.ReadBoolean()
                                                };
                res.Add(element);
            }

            return res;
        }

        /// <summary>
        /// Lamp fields come in initializer order, the same top-to-bottom evaluation that
        /// ModuleInformation relies on; moving a line changes the stream order it expects.
        /// </summary>
        private static List<LampInformation> ReadLampInfos(BinaryReader reader)
        {
            List<LampInformation> res = new List<LampInformation>();
            int count = reader.ReadInt32();
            for(int i = 0; i < count; i++)
            {
                LampInformation x = new LampInformation
                                        {
                                            Name = reader.ReadString(),
                                            IsFlash = reader.ReadBoolean(),
                                            TemperatureInC = reader.ReadDouble(),
                                            CurrentMa = reader.ReadUInt32(),
                                            VoltageMv = reader.ReadUInt32(),
                                            CurrentLifeTimeHours = reader.ReadUInt32(),
                                            TimeForFlashInMs = reader.ReadDouble()
                                        };
                res.Add(x);
            }

            return res;
        }

        /// <summary>
        /// A stored property holds name, display name, category and an assembly-qualified type
        /// name, then a length-prefixed BinaryFormatter payload. Type.GetType gives null for a name
        /// it cannot resolve, and the Property is then built with a null type.
        /// </summary>
        private static Property ReadProperty(this BinaryReader reader)
        {
            string name = reader.ReadString();
            string displayName = reader.ReadString();
            string category = reader.ReadString();
            Type type = Type.GetType(reader.ReadString());
            int length = reader.ReadInt32();
            byte[] data = reader.ReadBytes(length);

            using(MemoryStream memoryStream = new MemoryStream())
            {
                memoryStream.Write(data, 0, data.Length);
                memoryStream.Seek(0, SeekOrigin.Begin);
                // The binder decides which types the payload may resolve to during
                // deserialization; any other type makes BindToType throw SerializationException,
                // which ends the load.
                BinaryFormatter formatter = new BinaryFormatter { Binder = new PropertyValueBinder() };
                object value = formatter.Deserialize(memoryStream);

                return new Property(name, type, value) { DisplayName = displayName, Category = category };
            }
        }

        /// <summary>
        /// Resolves the type from its name and assembly. Only primitives, enums, string, decimal,
        /// DateTime, TimeSpan, Guid and NamedByteData are returned; an unresolved name or any other
        /// type throws.
        /// </summary>
        private sealed class PropertyValueBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if((type != null) && (type.IsPrimitive || type.IsEnum || (type == typeof(string)) || (type == typeof(decimal)) ||
                                      (type == typeof(DateTime)) || (type == typeof(TimeSpan)) || (type == typeof(Guid)) ||
                                      (type == typeof(NamedByteData))))
                {
                    return type;
                }

                throw new SerializationException("Type '" + typeName + "' is not permitted as a property value.");
            }
        }
    }
}
