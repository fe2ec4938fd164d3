/*
 * Captures the device and application context of a spectral measurement unit into a
 * MetaInfoSpectrum, refreshes per-measurement values on copies of it, and turns such copies into
 * JSON. ApplyStaticEnvironment must run first: it builds Info and, through BuildLists, fills two
 * name-keyed lookups from module and lamp names back to the live spectrum sources and lamp
 * controls. CloneAndUpdate then clones Info and uses those lookups to write current averages,
 * integration times, temperatures, lamp readings and the latest reference timestamps into the
 * clone. The static ToJson overloads add a spectrum's timestamp and flags to another clone, map it
 * onto the nested DataContract classes, which expose dates, enums and validity as strings, and
 * serialize it; FromJson reads that shape back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Serialization;
using CALREFEN.Driver;

using CALREFEN.Driver.Spectrometer;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Holds the state built by ApplyStaticEnvironment. CloneAndUpdate reads that state, so a new
    /// helper must be given a measurement unit first.
    /// </summary>
    public class MetaInfoHelper
    {
        #region Public Fields

        /// <summary>
        /// Template describing the current device. Each ApplyStaticEnvironment call replaces it as
        /// a whole, and CloneAndUpdate works on copies of it.
        /// </summary>
        public MetaInfoSpectrum Info { get; private set; }

        #endregion Public Fields

        #region Private Fields

        // containes the current MetaInfoModule , key is the SpectrumSource.Name
        private Dictionary<string, ISpectrumSource> _dictMetaInfoModuleToSpectrumSources;

        // containes the current MetaInfoLamp , key is the lamp name
        private Dictionary<string, ILampControl> _dictMetaInfoLampToLampControl;

        #endregion Private Fields

        #region Public Methods

        /// <summary>
        /// Captures the fixed description of smu and rebuilds the module and lamp lookups. Calling
        /// it again replaces Info and the lookups, so clones made earlier keep the old data.
        /// </summary>
        public void ApplyStaticEnvironment(string composableDisplayName, ISpectralMeasurementUnit smu)
        {
            // Only the second and third dot-separated parts are used: for "X.Model.Variant" the
            // device type becomes "Model - Variant". With fewer than three non-empty parts the
            // full name is kept, and parts beyond the third are ignored.
            string[] splitted = composableDisplayName.Split(new[] { "." }, StringSplitOptions.RemoveEmptyEntries);
            // GetEntryAssembly returns null when the process was not started from a managed
            // executable, so the assembly containing MetaInfoSpectrum is used instead.
            var assembly = (Assembly.GetEntryAssembly() ?? Assembly.GetAssembly(typeof(MetaInfoSpectrum)));
            // The product name and file version of that assembly form ProducingApplication, joined
            // by a space.
            var version = System.Diagnostics.FileVersionInfo.GetVersionInfo(assembly.Location);

            // The profile and certificate names come from the base class, so smu must derive from
            // SpectralMeasurementUnitBase. Otherwise baseSmu is null and building Info throws
            // NullReferenceException.
            var baseSmu = smu as Driver.Spectrometer.SpectralMeasurementUnitBase;

            // Through the null-conditional access, a certificate or correction that is not loaded
            // yields a null name rather than an error.
            Info = new MetaInfoSpectrum
            {
                DeviceType = splitted.Length >= 3 ? splitted[1] + " - " + splitted[2] : composableDisplayName,
                ProducingApplication = version.ProductName + " " + version.FileVersion,
                DeviceSerial = smu.DeviceSerial,
                DeviceProfile = baseSmu.GetCurrentDeviceProfile(),
                WhiteCertificateName = baseSmu.MaximumCertificateData?.Name,
                BlackCertificateName = baseSmu.MinimumCertificateData?.Name,
                RfbCertificateName = baseSmu.RfbCertificateData?.Name,
                AdditionalCorrectionNameR = baseSmu.AdditionalCorrectionDataR?.Name,
                AdditionalCorrectionNameT = baseSmu.AdditionalCorrectionDataT?.Name,
            };
            // Must follow the assignment above, because BuildLists fills the lists of this new
            // Info and rebuilds the lookups that later calls rely on.
            BuildLists(smu);
        }

        /// <summary>
        /// Returns a copy of Info refreshed with live values for the given behaviour. If
        /// ApplyStaticEnvironment has not run, Info is still null and this throws.
        /// </summary>
        public MetaInfoSpectrum CloneAndUpdate(SpectralOperationBehavior opBeh)
        {
            MetaInfoSpectrum info = Info.Clone();

            // Writes into the clone's module and lamp entries. IsRealClone can check that the
            // clone shares no list or entry object with Info.
            ApplyMeasurementEnvironment(info, opBeh);

            return info;
        }

        /// <summary>
        /// Merges modules from infoToAdd into info, matching by OrderIndex. An entry is appended
        /// only when no module already in info has the same index, including ones appended earlier
        /// in this loop. For example, info holding indices 0 and 1 plus infoToAdd holding 1 and 2
        /// ends with 0, 1 and 2.
        /// </summary>
        public static void AddModuleMetaInfos(MetaInfoSpectrum info, MetaInfoSpectrum infoToAdd)
        {
            List<MetaInfoModule> my = info.ListMetaInfoModule;

            foreach (MetaInfoModule metaToAdd in infoToAdd.ListMetaInfoModule)
            {
                bool found = my.All(x => x.OrderIndex != metaToAdd.OrderIndex);
                if (found) { my.Add(metaToAdd); }
            }
        }

        /// <summary>
        /// Works on a clone so the caller's info is not stamped with this spectrum's values. A null
        /// spectrum leaves the clone's own timestamp and flags in place.
        /// </summary>
        public static string ToJson(MetaInfoSpectrum info, Spectrum spectrum)
        {
            MetaInfoSpectrum tmp = info.Clone();
            ApplySpectrumInfo(tmp, spectrum);
            var metaInfo = new MetaInfoSpectrumJson(tmp);

            // Reference times are converted to local time so the K specifier in the JSON getters
            // writes the machine's UTC offset. For example, 08:00 UTC on a machine at UTC+2 is
            // written as 10:00:00.000+02:00. ToLocalTime treats a value of unspecified kind as
            // UTC.
            if (metaInfo.TimeOfLastInternalReference.HasValue)
            {
                metaInfo.TimeOfLastInternalReference = metaInfo.TimeOfLastInternalReference.Value.ToLocalTime();
            }

            if (metaInfo.TimeOfLastExternalReference.HasValue)
            {
                metaInfo.TimeOfLastExternalReference = metaInfo.TimeOfLastExternalReference.Value.ToLocalTime();
            }

            // TimeStamp is not nullable, so it is converted unconditionally.
            metaInfo.TimeStamp = metaInfo.TimeStamp.ToLocalTime();
            return ToJson(metaInfo);
        }

        public static string ToJson(MetaInfoSpectrumJson info)
        {
            return JsonSerializer.Serialize(info);
        }

        public static MetaInfoSpectrumJson FromJson(string json)
        {
            return JsonSerializer.Deserialize<MetaInfoSpectrumJson>(json);
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Rebuilds the module and lamp entries of Info from the sources of smu and pairs each
        /// entry with its live object in the lookups, keyed by name. A lamp reachable from several
        /// sources is listed once, because AddItem skips an object already seen. One module entry
        /// is added per source.
        /// </summary>
        private void BuildLists(ISpectralMeasurementUnit smu)
        {
            // Clearing first keeps Info's lists and the new lookups describing the same set of
            // objects.
            Info.ListMetaInfoModule.Clear();
            Info.ListMetaInfoLamp.Clear();

            _dictMetaInfoModuleToSpectrumSources = new Dictionary<string, ISpectrumSource>();
            _dictMetaInfoLampToLampControl = new Dictionary<string, ILampControl>();

            // Seen-lists for AddItem, kept separately for continuous and flash lamps.
            var listSpectrumContio = new List<ISpectralContinuousLampControl>();
            var listSpectrumFlash = new List<ISpectralFlashLampControl>();

            foreach (ISpectrumSource ss in smu.SpectrumSources)
            {
                foreach (ISpectralContinuousLampControl lamp in ss.ContinuousLamps)
                {
                    if (AddItem(lamp, listSpectrumContio, out int index))
                    {
                        var info = new MetaInfoLamp
                        {
                            IsFlash = false,
                            Name = lamp.Name
                        };
                        Info.ListMetaInfoLamp.Add(info);
                        // Dictionary.Add throws ArgumentException when two different lamp objects
                        // carry the same name, because the key is the name while duplicates are
                        // detected by object equality.
                        _dictMetaInfoLampToLampControl.Add(info.Name, lamp);
                    }
                }

                foreach (ISpectralFlashLampControl lamp in ss.FlashLamps)
                {
                    if (AddItem(lamp, listSpectrumFlash, out int index))
                    {
                        var info = new MetaInfoLamp
                        {
                            IsFlash = true,
                            Name = lamp.Name
                        };
                        if (info.IsFlash)
                        {
                            if (lamp is ISpectralFlashLampControl sfc)
                            {
                                // Stores the flash time the lamp reports for an argument of 1.
                                info.TimeForFlashInMs = sfc.Time4FlashsInMs(1);
                            }
                        }
                        Info.ListMetaInfoLamp.Add(info);
                        _dictMetaInfoLampToLampControl.Add(info.Name, lamp);
                    }
                }

                ISpectralModule module = ss.Module;
                // Average and integration time here are the values at setup time. UpdateModuleInfo
                // overwrites both on every clone.
                var modInfo = new MetaInfoModule
                {
                    Average = ss.Average,
                    IntegTimeMsOrFlashNumber = ss.IntegrationTimeMs,
                    SpectralType = ss.SpectralType,
                    Name = ss.Name,
                    SerialNumber = module.ModuleSerial,
                    SpectralRange = module.SpectralRange,
                    GeneralCompensationCertificateName = module.CompensationInfoData?.Name,
                    SensitivityCompensationCertificateName = module.SpectralSensitivityInfoData?.Name,
                    DirectedStraylightCompensationCertificateName = module.CompensationMatrixData?.Name
                };
                Info.ListMetaInfoModule.Add(modInfo);
                // Source names must be unique across smu, otherwise Add throws ArgumentException.
                // The name is the only link later used to find the source again.
                _dictMetaInfoModuleToSpectrumSources.Add(modInfo.Name, ss);
            }
        }

        /// <summary>
        /// Copies the spectrum's timestamp. When ExtendedInfo exists, it also copies the validity
        /// flags, device temperature, distance and execution step; without it, those keep the
        /// values already in info.
        /// </summary>
        private static void ApplySpectrumInfo(MetaInfoSpectrum info, Spectrum spectrum)
        {
            if (spectrum == null) { return; }
            info.TimeStamp = spectrum.TimeStamp;

            SpectrumInformation exInfo = spectrum.ExtendedInfo;
            if (exInfo != null)
            {
                info.IsInvalid = exInfo.IsInvalid;
                info.IsUnsafe = exInfo.IsUnsafe;
                info.DeviceTemperature = exInfo.DeviceTemperature;
                info.DistanceInMm = exInfo.DistanceInMm;
                info.ExecutionStep = exInfo.ExecutionStep;
            }
        }

        /// <summary>
        /// Requires info to derive from this helper's Info, because each module and lamp entry is
        /// looked up by name in the lookups built by BuildLists. A name not registered there makes
        /// the indexer throw KeyNotFoundException.
        /// </summary>
        private void ApplyMeasurementEnvironment(MetaInfoSpectrum info, SpectralOperationBehavior opBeh)
        {
            info.OperationBehaviour = opBeh;
            foreach (MetaInfoModule metaInfoModule in info.ListMetaInfoModule)
            {
                UpdateModuleInfo(metaInfoModule, _dictMetaInfoModuleToSpectrumSources[metaInfoModule.Name], opBeh);
            }

            foreach (MetaInfoLamp metaInfoLamp in info.ListMetaInfoLamp)
            {
                UpdateLampInfo(metaInfoLamp, _dictMetaInfoLampToLampControl[metaInfoLamp.Name]);
            }

            // Reads only entry names and compensation buffers, so running it after the per-module
            // updates does not change its result.
            UpdateReferenceTimestamps(info);
        }

        /// <summary>
        /// Refreshes one module entry from its live source for the given behaviour.
        /// </summary>
        private static void UpdateModuleInfo(MetaInfoModule metaInfoModule, ISpectrumSource ss, SpectralOperationBehavior opBeh)
        {
            metaInfoModule.Average = ss.Average;
            metaInfoModule.IntegTimeMsOrFlashNumber = ss.IntegrationTimeMs;

            // The execution step comes from the compensation buffer selected by opBeh. If that
            // buffer, its processed spectrum or its extended info is missing, the step falls back
            // to the value 0.
            metaInfoModule.ExecutionStep =
                ss.SourceCompensation.GetCompensationBuffer(opBeh)?.ProcessedSpectrum?.ExtendedInfo?.ExecutionStep ?? 0;

            // A module that reports status gives its current temperature. Otherwise the
            // temperature recorded with the source's last result is used, which is null when there
            // is no result or no extended info.
            if (ss.Module is IModuleControlStatus msi)
            {
                metaInfoModule.TemperatureInC = msi.TemperatureInC;
            }
            else
            {
                metaInfoModule.TemperatureInC = ss.Result?.Data?.ExtendedInfo?.DeviceTemperature;
            }
        }

        /// <summary>
        /// Lamps without ILampControlStatus leave temperature, current, voltage and lifetime as
        /// they were in the clone.
        /// </summary>
        private static void UpdateLampInfo(MetaInfoLamp info, ILampControl lamp)
        {
            if (lamp is ILampControlStatus lcs)
            {
                info.TemperatureInC = lcs.TemperatureInC;
                info.CurrentMa = lcs.CurrentMa;
                info.VoltageMv = lcs.VoltageMv;
                info.CurrentLifeTimeHours = lcs.CurrentLifeTimeHours;
            }
        }

        /// <summary>
        /// Across all modules, sets the external reference time to the latest raw stamp of any
        /// maximum or minimum reference buffer, and the internal reference time to the latest dark
        /// buffer stamp. Empty buffers are skipped, and values already in info are replaced only by
        /// later ones, so with no filled buffer the times stay as cloned.
        /// </summary>
        private void UpdateReferenceTimestamps(MetaInfoSpectrum info)
        {
            foreach (MetaInfoModule modInfo in info.ListMetaInfoModule)
            {
                SpectrumSourceCompensation sc = _dictMetaInfoModuleToSpectrumSources[modInfo.Name].SourceCompensation;

                // Example: a maximum reference at 10:00 and a minimum at 10:05 give 10:05 for this
                // module. A second module at 10:10 then raises the overall external time to 10:10.
                DateTime? max = sc.BufferMaxRef.IsEmpty ? null : (DateTime?)sc.BufferMaxRef.StampOfRaw;
                if (!sc.BufferMinRef.IsEmpty)
                {
                    if (!max.HasValue || sc.BufferMinRef.StampOfRaw > max.Value)
                    {
                        max = sc.BufferMinRef.StampOfRaw;
                    }
                }

                DateTime? dark = sc.BufferDarkTimeLast.IsEmpty ? null : (DateTime?)sc.BufferDarkTimeLast.StampOfRaw;

                if (max.HasValue)
                {
                    if (!info.TimeOfLastExternalReference.HasValue || max.Value > info.TimeOfLastExternalReference.Value)
                    {
                        info.TimeOfLastExternalReference = max.Value;
                    }
                }

                if (dark.HasValue)
                {
                    if (!info.TimeOfLastInternalReference.HasValue || dark.Value > info.TimeOfLastInternalReference.Value)
                    {
                        info.TimeOfLastInternalReference = dark.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Appends item when the list's Contains does not find it and returns whether it did. Index
        /// is the new position or the existing one. With items [A], adding B returns true and index
        /// 1; adding A again returns false and index 0.
        /// </summary>
        private static bool AddItem<T>(T item, IList<T> items, out int index)
        {
            bool added = !items.Contains(item);
            index = added ? items.Count : items.IndexOf(item);
            if (added)
            {
                items.Add(item);
            }

            return added;
        }

        /// <summary>
        /// Tells whether toCheck shares no module or lamp list, and no entry at the same position,
        /// with from. Returns false when a list object is shared, when exactly one side's list is
        /// null, or when any index below the shorter count holds the same object on both sides.
        /// Entries are compared by reference only, not by value.
        /// </summary>
        public static bool IsRealClone(MetaInfoSpectrum from, MetaInfoSpectrum toCheck)
        {
            // Two null lists are also reference-equal, so both sides lacking a list counts as not
            // a clone. Together with the next check, this guarantees that both lists are non-null
            // when the loops below run.
            if (ReferenceEquals(toCheck.ListMetaInfoModule, from.ListMetaInfoModule))
            {
                return false;
            }

            if (toCheck.ListMetaInfoModule == null && from.ListMetaInfoModule != null || toCheck.ListMetaInfoModule != null && from.ListMetaInfoModule == null)
            {
                return false;
            }

            if (ReferenceEquals(toCheck.ListMetaInfoLamp, from.ListMetaInfoLamp))
            {
                return false;
            }

            if (toCheck.ListMetaInfoLamp == null && from.ListMetaInfoLamp != null || toCheck.ListMetaInfoLamp != null && from.ListMetaInfoLamp == null)
            {
                return false;
            }

            // Lists of different length are compared only over the shorter count; extra entries on
            // either side are not checked.
            for (int i = 0; i < System.Math.Min(toCheck.ListMetaInfoModule.Count, from.ListMetaInfoModule.Count); i++)
            {
                if (ReferenceEquals(toCheck.ListMetaInfoModule[i], from.ListMetaInfoModule[i]))
                {
                    return false;
                }
            }

            for (int i = 0; i < System.Math.Min(toCheck.ListMetaInfoLamp.Count, from.ListMetaInfoLamp.Count); i++)
            {
                if (ReferenceEquals(toCheck.ListMetaInfoLamp[i], from.ListMetaInfoLamp[i]))
                {
                    return false;
                }
            }

            return true;
        }

        #endregion Private Methods

        #region Json Relevant

        /// <summary>
        /// Serialized shape of a MetaInfoSpectrum. Dates, enums and validity are exposed through
        /// private string members carrying DataMember, while the typed properties without it stay
        /// outside the contract. Order sets each member's position.
        /// </summary>
        [DataContract]
        public class MetaInfoSpectrumJson
        {
            #region Fields

            /// <summary>
            /// Zero ticks with UTC kind: the earliest DateTime, which the K specifier formats with
            /// a Z suffix.
            /// </summary>
            private static readonly DateTime MinValueUtc = new DateTime(0, DateTimeKind.Utc);

            #endregion Fields

            #region Profiles

            /// <summary>
            /// Leaves both lists null; only the copying constructor creates them.
            /// </summary>
            public MetaInfoSpectrumJson()
            {
                TimeStamp = MinValueUtc;
            }

            /// <summary>
            /// Copies every field of src and converts each module and lamp into its JSON form. The
            /// lists are always created, and stay empty when src has none or a null list.
            /// </summary>
            public MetaInfoSpectrumJson(MetaInfoSpectrum src)
            {
                ListMetaInfoModule = new List<MetaInfoModuleJson>();
                if (src.ListMetaInfoModule?.Count > 0)
                {
                    foreach (MetaInfoModule info in src.ListMetaInfoModule)
                    {
                        ListMetaInfoModule.Add(new MetaInfoModuleJson(info));
                    }
                }

                ListMetaInfoLamp = new List<MetaInfoLampJson>();
                if (src.ListMetaInfoLamp?.Count > 0)
                {
                    foreach (MetaInfoLamp info in src.ListMetaInfoLamp)
                    {
                        ListMetaInfoLamp.Add(new MetaInfoLampJson(info));
                    }
                }
                TimeStamp = src.TimeStamp;
                TimeOfLastInternalReference = src.TimeOfLastInternalReference;
                TimeOfLastExternalReference = src.TimeOfLastExternalReference;
                IsInvalid = src.IsInvalid;
                IsUnsafe = src.IsUnsafe;
                DeviceTemperature = src.DeviceTemperature;
                DistanceInMm = src.DistanceInMm;
                OperationBehaviour = src.OperationBehaviour;
                ExecutionStep = src.ExecutionStep;
                ProducingApplication = src.ProducingApplication;
                DeviceType = src.DeviceType;
                DeviceSerial = src.DeviceSerial;
                DeviceProfile = src.DeviceProfile;
                WhiteCertificateName = src.WhiteCertificateName;
                BlackCertificateName = src.BlackCertificateName;
                RfbCertificateName = src.RfbCertificateName;
                AdditionalCorrectionNameR = src.AdditionalCorrectionNameR;
                AdditionalCorrectionNameT = src.AdditionalCorrectionNameT;
            }

            #endregion Profiles

            #region Properties

            public DateTime TimeStamp { get; set; }
            public DateTime? TimeOfLastInternalReference { get; set; }
            public DateTime? TimeOfLastExternalReference { get; set; }
            public bool IsInvalid { get; set; }
            public bool IsUnsafe { get; set; }
            public SpectralOperationBehavior OperationBehaviour { get; set; }
            public ModuleCompensationFlags ExecutionStep { get; set; }

            #endregion Properties

            #region Fields to serialize

            /// <summary>
            /// Written as year-month-day and time with milliseconds, followed by the suffix from K:
            /// Z for UTC, the local offset for local time, and nothing for unspecified kind.
            /// </summary>
            [DataMember(Name = "Timestamp", Order = 1)]
            private string TimeStamp_ISO8601
            {
                get => TimeStamp.ToString("yyyy-MM-dd'T'HH:mm:ss.fffK", CultureInfo.InvariantCulture);

                // Parsing assumes local time when the text has no offset and then converts to UTC,
                // so 10:00:00.000+02:00 is read back as 08:00 UTC. Unlike the reference times, a
                // null or unreadable value throws.
                set => TimeStamp = DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AssumeLocal);
            }

            [DataMember(Name = "TimeOfLastInternalReference", Order = 10)]
            private string TimeOfLastInternalReference_ISO8601
            {
                // Yields null when no reference time is set.
                get => TimeOfLastInternalReference?.ToString("yyyy-MM-dd'T'HH:mm:ss.fffK", CultureInfo.InvariantCulture);

                set
                {
                    // A null or unreadable string is read as no reference time rather than raising
                    // an error.
                    if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AssumeLocal, out DateTime dt))
                    {
                        TimeOfLastInternalReference = dt;
                    }
                    else
                    {
                        TimeOfLastInternalReference = null;
                    }
                }
            }

            [DataMember(Name = "TimeOfLastExternalReference", Order = 11)]
            private string TimeOfLastExternalReference_ISO8601
            {
                get => TimeOfLastExternalReference?.ToString("yyyy-MM-dd'T'HH:mm:ss.fffK", CultureInfo.InvariantCulture);

                set
                {
                    if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AssumeLocal, out DateTime dt))
                    {
                        TimeOfLastExternalReference = dt;
                    }
                    else
                    {
                        TimeOfLastExternalReference = null;
                    }
                }
            }

            /// <summary>
            /// Invalid takes precedence: when both flags are set only "Invalid" is written, so
            /// IsUnsafe is lost on a round trip. An empty string means neither flag is set.
            /// </summary>
            [DataMember(Order = 15)]
            private string Validity
            {
                get => IsInvalid ? "Invalid" : IsUnsafe ? "Uncertain" : "";

                set
                {
                    // The comparison ignores case. Any other text, including empty, clears both
                    // flags, so at most one of them is set after reading.
                    IsInvalid = string.Compare(value, "Invalid", StringComparison.InvariantCultureIgnoreCase) == 0;
                    IsUnsafe = string.Compare(value, "Uncertain", StringComparison.InvariantCultureIgnoreCase) == 0;
                }
            }

            [DataMember(Order = 30)]
            public float? DeviceTemperature { get; set; }

            [DataMember(Order = 35)]
            public int? DistanceInMm { get; set; }

            [DataMember(Name = "Behaviour", Order = 50)]
            private string OperationBehaviourString
            {
                // Enum.GetName returns null for a value that is not a single named member.
                get => Enum.GetName(typeof(SpectralOperationBehavior), OperationBehaviour);

                // Parsing ignores case and throws for names not in SpectralOperationBehavior.
                set => OperationBehaviour = (SpectralOperationBehavior)Enum.Parse(typeof(SpectralOperationBehavior), value, true);
            }

            [DataMember(Name = "ExecutionSteps", Order = 55)]
            private string ExecutionStepString
            {
                // Enum.Parse accepts what ToString produces, including comma-separated names and
                // plain numbers, so combined values survive the round trip.
                get => ExecutionStep.ToString();

                set => ExecutionStep = (ModuleCompensationFlags)Enum.Parse(typeof(ModuleCompensationFlags), value, true);
            }

            /// <summary>
            /// Module entries come after the top-level fields, followed by the lamps and then the
            /// certificate names at 520 to 524.
            /// </summary>
            [DataMember(Name = "ModuleInformation", Order = 500)]
            public IList<MetaInfoModuleJson> ListMetaInfoModule { get; set; }

            [DataMember(Name = "LampInformation", Order = 510)]
            public IList<MetaInfoLampJson> ListMetaInfoLamp { get; set; }

            [DataMember(Order = 2)]
            public string ProducingApplication { get; set; }

            [DataMember(Order = 3)]
            public string DeviceType { get; set; }

            [DataMember(Order = 4)]
            public string DeviceSerial { get; set; }

            [DataMember(Order = 5)]
            public string DeviceProfile { get; set; }

            [DataMember(Order = 520)]
            public string WhiteCertificateName { get; set; }

            [DataMember(Order = 521)]
            public string BlackCertificateName { get; set; }

            [DataMember(Order = 522)]
            public string RfbCertificateName { get; set; }

            [DataMember(Order = 523)]
            public string AdditionalCorrectionNameR { get; set; }

            [DataMember(Order = 524)]
            public string AdditionalCorrectionNameT { get; set; }

            #endregion Fields to serialize
        }

        /// <summary>
        /// Serialized shape of one module. Validity, enums and timestamp follow the same string
        /// conventions as the spectrum class.
        /// </summary>
        [DataContract]
        public class MetaInfoModuleJson
        {
            #region Profiles

            public MetaInfoModuleJson()
            { }

            public MetaInfoModuleJson(MetaInfoModule src)
            {
                Name = src.Name;
                SerialNumber = src.SerialNumber;
                SpectralType = src.SpectralType;
                SpectralRange = src.SpectralRange;
                OrderIndex = src.OrderIndex;
                // The source's GeneralCompensationCertificateName is stored under the name
                // GenericCompensationCertificateName.
                GenericCompensationCertificateName = src.GeneralCompensationCertificateName;
                SensitivityCompensationCertificateName = src.SensitivityCompensationCertificateName;
                DirectedStraylightCompensationCertificateName = src.DirectedStraylightCompensationCertificateName;
                IntegTimeMsOrFlashNumber = src.IntegTimeMsOrFlashNumber;
                Average = src.Average;
                ExecutionStep = src.ExecutionStep;
                TemperatureInC = src.TemperatureInC;
                TimeStamp = src.TimeStamp;
                IsUnsafe = src.IsUnsafe;
                IsInvalid = src.IsInvalid;
            }

            #endregion Profiles

            #region Properties

            /// <summary>
            /// These typed properties have no DataMember; their values travel through the string
            /// members below.
            /// </summary>
            public ModuleCompensationFlags ExecutionStep { get; set; }
            public SpectralRange SpectralRange { get; set; }
            public SpectralMeasurementChannelType SpectralType { get; set; }
            public DateTime TimeStamp { get; set; }
            public bool IsInvalid { get; set; }
            public bool IsUnsafe { get; set; }

            [DataMember(Name = "SpectralRange", Order = 3)]
            private string SpectralRangeString
            {
                get => SpectralRange.ToString();

                set => SpectralRange = (SpectralRange)Enum.Parse(typeof(SpectralRange), value, true);
            }

            [DataMember(Name = "SpectralType", Order = 4)]
            private string SpectralTypeString
            {
                get => SpectralType.ToString();

                set => SpectralType = (SpectralMeasurementChannelType)Enum.Parse(typeof(SpectralMeasurementChannelType), value, true);
            }

            [DataMember(Name = "ExecutionSteps", Order = 105)]
            private string ExecutionStepString
            {
                get => ExecutionStep.ToString();

                set => ExecutionStep = (ModuleCompensationFlags)Enum.Parse(typeof(ModuleCompensationFlags), value, true);
            }

            [DataMember(Name = "Timestamp", Order = 100)]
            private string TimeStamp_ISO8601
            {
                get => TimeStamp.ToString("yyyy-MM-dd'T'HH:mm:ss.fffK", CultureInfo.InvariantCulture);

                set => TimeStamp = DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AssumeLocal);
            }

            /// <summary>
            /// Same rules as the spectrum-level Validity: "Invalid" wins over "Uncertain", and any
            /// other text clears both.
            /// </summary>
            [DataMember(Order = 15)]
            private string Validity
            {
                get => IsInvalid ? "Invalid" : IsUnsafe ? "Uncertain" : "";

                set
                {
                    IsInvalid = string.Compare(value, "Invalid", StringComparison.InvariantCultureIgnoreCase) == 0;
                    IsUnsafe = string.Compare(value, "Uncertain", StringComparison.InvariantCultureIgnoreCase) == 0;
                }
            }

            #endregion Properties

            #region Fields to serialize

            [DataMember(Order = 1)]
            public string Name { get; set; }

            [DataMember(Order = 2)]
            public string SerialNumber { get; set; }

            [DataMember(Order = 5)]
            public int OrderIndex { get; set; }

            [DataMember(Order = 500)]
            public string GenericCompensationCertificateName { get; set; }

            [DataMember(Order = 505)]
            public string DirectedStraylightCompensationCertificateName { get; set; }

            [DataMember(Order = 510)]
            public string SensitivityCompensationCertificateName { get; set; }

            [DataMember(Order = 101)]
            public double IntegTimeMsOrFlashNumber { get; set; }

            [DataMember(Order = 102)]
            public uint Average { get; set; }

            [DataMember(Order = 108)]
            public double? TemperatureInC { get; set; }

            #endregion Fields to serialize
        }

        /// <summary>
        /// Serialized shape of one lamp. The nullable readings stay as copied for lamps without
        /// status, and BuildLists fills TimeForFlashInMs only for flash lamps.
        /// </summary>
        [DataContract]
        public class MetaInfoLampJson
        {
            #region Profiles

            public MetaInfoLampJson()
            { }

            public MetaInfoLampJson(MetaInfoLamp src)
            {
                IsFlash = src.IsFlash;
                Name = src.Name;
                TimeForFlashInMs = src.TimeForFlashInMs;
                TemperatureInC = src.TemperatureInC;
                CurrentMa = src.CurrentMa;
                VoltageMv = src.VoltageMv;
                CurrentLifeTimeHours = src.CurrentLifeTimeHours;
            }

            #endregion Profiles

            #region Fields to serialize

            [DataMember(Order = 1)]
            public string Name { get; set; }

            [DataMember(Order = 2)]
            public bool IsFlash { get; set; }

            [DataMember(Order = 10)]
            public double? TemperatureInC { get; set; }

            [DataMember(Order = 11)]
            public uint? CurrentMa { get; set; }

            [DataMember(Order = 12)]
            public uint? VoltageMv { get; set; }

            [DataMember(Order = 13)]
            public uint? CurrentLifeTimeHours { get; set; }

            [DataMember(Order = 14)]
            public double? TimeForFlashInMs { get; set; }

            #endregion Fields to serialize
        }

        #endregion Json Relevant
    }

    /// <summary>
    /// Helpers for the metadata types. The class is internal, so they are usable only within this
    /// assembly.
    /// </summary>
    internal static class MetaDataExtensions
    {
        #region Public Methods

        /// <summary>
        /// Proxy for the deep cloning
        /// </summary>
        public static List<T> Clone<T>(List<T> listToClone)
            where T : ICloneable
        {
            // Each element is copied through its own Clone, so the depth of the copy depends on T.
            // A null list or a null element throws.
            return listToClone.Select(item => (T)item.Clone()).ToList();
        }

        #endregion Public Methods
    }
}
