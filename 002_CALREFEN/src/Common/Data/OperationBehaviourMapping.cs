/*
 * Maps each spectral operation behaviour to three kinds of settings: whether the spectrum source
 * measures it at all, whether each lamp's measuring beam is open, and which channel each
 * multiplexer uses. The whole mapping round-trips through XmlSerializer, and behaviours are stored
 * as enum names so unknown names can be dropped. Refresh must run against a spectrum source before
 * Execute or the lookup methods are used. It prunes settings for lamps and multiplexers that are
 * gone and fills in defaults for new components and behaviours. Execute then reads these settings
 * for one behaviour, switches the matching hardware and polls until everything reports Stable or a
 * timeout passes.
 */
using CALREFEN.Common.Constants;
using CALREFEN.Common.Reflection;
using CALREFEN.Driver;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Top-level container, found by reflection as a global known type, holding per-lamp and
    /// per-multiplexer entries keyed by GUID plus one source-wide measure/skip table.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "OperationBehaviourMapping")]
    [ReflectionKnownType(ReflectionScope.Global)]
    public class OperationBehaviourMapping
    {
        /// <summary>
        /// One entry per lamp GUID; lookups return the first match, so a duplicate GUID hides any
        /// later entries.
        /// </summary>
        [XmlArray(ElementName = "LampSettings")]
        [XmlArrayItem(ElementName = "OperationBehaviourLampSetting")]
        public List<OperationBehaviourLampSetting> LampSettings { get; set; }

        /// <summary>
        /// One entry per multiplexer GUID, searched linearly by GetMultiplexerBehaviour.
        /// </summary>
        [XmlArray(ElementName = "MultiplexerSettings")]
        [XmlArrayItem(ElementName = "OperationBehaviourMultiplexerSetting")]
        public List<OperationBehaviourMultiplexerSetting> MultiplexerSettings { get; set; }

        /// <summary>
        /// Source-wide table of which behaviours are skipped entirely; Execute consults it before
        /// touching any hardware.
        /// </summary>
        public OperationBehaviourSpectrumSourceSetting SpectrumSourceSettings { get; set; }

        /// <summary>
        /// A new mapping has no lamp or multiplexer entries, and every known behaviour is marked as
        /// measured (DontMeasure false) until Refresh or deserialized data changes it.
        /// </summary>
        public OperationBehaviourMapping()
        {
            LampSettings = new List<OperationBehaviourLampSetting>();
            MultiplexerSettings = new List<OperationBehaviourMultiplexerSetting>();
            SpectrumSourceSettings = new OperationBehaviourSpectrumSourceSetting();
            SpectrumSourceSettings.CreateDefaultBehaviours();
        }

        /// <summary>
        /// Brings stored settings in line with the hardware: completes the source table, then
        /// rebuilds lamp and multiplexer entries. Existing stored values for still-present
        /// components and behaviours are kept.
        /// </summary>
        public void Refresh(ISpectrumSource spectrumSource)
        {
            CompleteSpectrumSourceSettings();
            UpdateLampSettings(spectrumSource);
            UpdateMultiplexerSettings(spectrumSource);           
        }

        /// <summary>
        /// A behaviour with no entry in the source table counts as not measured, because the inner
        /// lookup returns true when nothing matches.
        /// </summary>
        public bool DontMeasure(SpectralOperationBehavior operationBehaviour)
        {
            return SpectrumSourceSettings.DontMeasure(operationBehaviour);
        }

        /// <summary>
        /// Throws ArgumentException when the lamp GUID has no entry, naming the lamp by lampName or
        /// by GUID if the name is null or empty; a missing behaviour on a known lamp also throws,
        /// from the inner lookup.
        /// </summary>
        public bool MeasuringBeamOpen(Guid lampGuid, SpectralOperationBehavior operationBehaviour, string lampName)
        {
            var setting = GetLampBehaviour(lampGuid);
            if (setting == null)
                throw new ArgumentException(string.Format("Operation behaviour for lamp '{0}' not available", string.IsNullOrEmpty(lampName) ? lampGuid.ToString() : lampName));

            return setting.MeasuringBeamOpen(operationBehaviour);
        }

        /// <summary>
        /// Reads the stored channel; an unknown multiplexer GUID or an unknown behaviour both end
        /// in ArgumentException.
        /// </summary>
        public uint MultiplexerChannel(Guid multiplexerGuid, SpectralOperationBehavior operationBehaviour)
        {
            var setting = GetMultiplexerBehaviour(multiplexerGuid);
            if (setting == null)
                throw new ArgumentException(string.Format("Operation behaviour for multiplexer '{0}' not available", multiplexerGuid));

            return setting.GetChannel(operationBehaviour);
        }

        /// <summary>
        /// Overwrites the stored channel for one behaviour; nothing is sent to the hardware until
        /// Execute runs.
        /// </summary>
        public void MultiplexerChannel(Guid multiplexerGuid, SpectralOperationBehavior operationBehaviour, uint channel)
        {
            var setting = GetMultiplexerBehaviour(multiplexerGuid);
            if (setting == null)
                throw new ArgumentException(string.Format("Operation behaviour for multiplexer '{0}' not available", multiplexerGuid));

            setting.SetChannel(operationBehaviour, channel);
        }

        /// <summary>
        /// Returns false without switching anything when the behaviour is skipped. It also returns
        /// false on timeout, but by then the switches have already been issued and are not undone.
        /// With a timeout of zero or less it returns true as soon as the switch commands are sent.
        /// The calling thread is blocked while it waits.
        /// </summary>
        public bool Execute(SpectralOperationBehavior beh, ISpectrumSource spectrumSource, int timeoutMs = 30000)         
        {
            if (DontMeasure(beh))
                return false;
            
            List<ISpectralContinuousLampControl> operationLamps = new List<ISpectralContinuousLampControl>();
            List<ISpectralMultiplexerControl> operationMuxs = new List<ISpectralMultiplexerControl>();

            // Only lamp settings whose GUID matches a continuous-lamp control among the source's
            // child components are switched; settings with no match, such as those for flash
            // lamps, are skipped silently.
            foreach (var lampSetting in LampSettings)
            {
                var lamp = spectrumSource.GetAllChildComponents().OfType<ISpectralContinuousLampControl>().FirstOrDefault(x => x.UniqueID.Equals(lampSetting.LampGuid));
                if (lamp != null)
                {
                    // The stored beam state is assigned first and Switch is called after it, so
                    // the lamp acts on the new value; a lamp entry lacking this behaviour throws
                    // here, part-way through the switching.
                    lamp.MeasuringBeamOpen = lampSetting.MeasuringBeamOpen(beh);
                    lamp.Switch();
                    operationLamps.Add(lamp);
                }
            }

            // Same pattern for multiplexers: the channel for this behaviour is assigned and then
            // Switch applies it.
            foreach (var muxSetting in MultiplexerSettings)
            {
                var mux = spectrumSource.GetAllChildComponents().OfType<ISpectralMultiplexerControl>().FirstOrDefault(x => x.UniqueID.Equals(muxSetting.MultiplexerGuid));
                if (mux != null)
                {
                    mux.ChannelIndex = muxSetting.GetChannel(beh);
                    mux.Switch();
                    operationMuxs.Add(mux);
                }
            }

            // Only components actually switched above are polled, so a source with no matching
            // lamps or multiplexers leaves the loop at once.
            if (timeoutMs > 0)
            {
                Stopwatch timer = new Stopwatch();
                timer.Start();

                // Polls every 100 ms until every switched lamp and multiplexer reports Stable;
                // with the default 30000 ms this is about 300 checks before giving up.
                while (
                    operationLamps.Any(x => x.RuntimeState != SpectralContinuousLampRuntimeState.Stable) ||
                    operationMuxs.Any(x => x.RuntimeState != SpectralMultiplexerRuntimeState.Stable)
                    )
                {
                    // The elapsed time is checked only after a failed stability test, so a
                    // component that is already stable never causes a sleep.
                    if (timer.ElapsedMilliseconds > timeoutMs)
                        return false;

                    Thread.Sleep(100);
                }
            }

            return true;
        }

        /// <summary>
        /// A null source table is rebuilt with every behaviour measured. An existing table keeps
        /// its entries, and behaviours missing from it are added as not measured.
        /// </summary>
        private void CompleteSpectrumSourceSettings()
        {
            if (SpectrumSourceSettings == null)
            {
                SpectrumSourceSettings = new OperationBehaviourSpectrumSourceSetting();
                SpectrumSourceSettings.CreateDefaultBehaviours();
            }
            else
            {
                SpectrumSourceSettings.AddMissingBehaviours();
            }
        }

        /// <summary>
        /// Works in three steps: collect GUIDs of lamps present now, drop entries for lamps no
        /// longer present, then create or complete an entry for each present lamp.
        /// </summary>
        private void UpdateLampSettings(ISpectrumSource spectrumSource)
        {   
            // Starts true and is cleared by any continuous lamp that cannot be switched or has no
            // shutter; with no continuous lamps it stays true, so the dark default below is
            // closed.
            bool lampsAreNotSwitchable = true;
            List<Guid> availableLamps = new List<Guid>();

            foreach (var lamp in spectrumSource.ContinuousLamps)
            {
                if (!lamp.LampIsSwitchable || !lamp.LampHasShutter)
                    lampsAreNotSwitchable = false;

                // Duplicate GUIDs are collected once, so a lamp appearing twice still gets one
                // entry.
                if (!availableLamps.Contains(lamp.UniqueID))
                    availableLamps.Add(lamp.UniqueID);
            }

            // Flash lamps get entries too, but they do not affect the flag, which looks only at
            // continuous lamps.
            foreach (var lamp in spectrumSource.FlashLamps)
            {
                if (!availableLamps.Contains(lamp.UniqueID))
                    availableLamps.Add(lamp.UniqueID);
            }

            // Removals are gathered first and applied afterwards, because removing from
            // LampSettings while enumerating it would throw.
            List<OperationBehaviourLampSetting> removeList = new List<OperationBehaviourLampSetting>();
            foreach (var lampSetting in LampSettings)
            {
                if (!availableLamps.Contains(lampSetting.LampGuid))
                    removeList.Add(lampSetting);
            }
            foreach (var lampSetting in removeList)
            {
                LampSettings.Remove(lampSetting);
            }

            // A lamp's dark beam defaults to open only when there is exactly one
            // multiplexer, that multiplexer reports MuxCanDark, and the flag above was cleared. If
            // any condition fails, the dark defaults to closed. This value only fills
            // behaviours that are missing and never overwrites stored entries.
            bool alwaysOn = spectrumSource.Multiplexers.Count == 1;
            // Example: one multiplexer with MuxCanDark and one continuous lamp without a shutter
            // clears the flag, so alwaysOn ends true; with two multiplexers it is false no matter
            // what the lamps are.
            if (alwaysOn)
            {
                alwaysOn = spectrumSource.Multiplexers[0].MuxCanDark;
                if (alwaysOn)
                    alwaysOn = !lampsAreNotSwitchable;
            }

            foreach (var guid in availableLamps)
            {
                var lampSetting = GetLampBehaviour(guid);
                if (lampSetting == null)
                {
                    var newSetting = new OperationBehaviourLampSetting(guid);
                    newSetting.CheckDefaultBehaviours(alwaysOn);
                    LampSettings.Add(newSetting);
                }
                else
                {
                    lampSetting.CheckDefaultBehaviours(alwaysOn);
                }
            }
        }

        /// <summary>
        /// Mirrors the lamp update: collect present multiplexer GUIDs, drop entries for absent
        /// ones, then create or complete an entry for each present multiplexer.
        /// </summary>
        private void UpdateMultiplexerSettings(ISpectrumSource spectrumSource)
        {
            List<Guid> availableMuxsGuids = new List<Guid>();

            foreach (var mux in spectrumSource.Multiplexers)
            {
                if (!availableMuxsGuids.Contains(mux.UniqueID))
                    availableMuxsGuids.Add(mux.UniqueID);
            }

            // Two-phase removal for the same reason as the lamp list: MultiplexerSettings cannot
            // change while it is being enumerated.
            List<OperationBehaviourMultiplexerSetting> removeList = new List<OperationBehaviourMultiplexerSetting>();
            foreach (var muxSetting in MultiplexerSettings)
            {
                if (!availableMuxsGuids.Contains(muxSetting.MultiplexerGuid))
                    removeList.Add(muxSetting);
            }
            foreach (var muxSetting in removeList)
            {
                MultiplexerSettings.Remove(muxSetting);
            }

            foreach (var guid in availableMuxsGuids)
            {
                // The multiplexer object is fetched by GUID so missing behaviours can take that
                // device's own default channel.
                var mux = spectrumSource.Multiplexers[guid];
                var muxSetting = GetMultiplexerBehaviour(guid);
                if (muxSetting == null)
                {
                    var newSetting = new OperationBehaviourMultiplexerSetting(guid);
                    newSetting.CheckDefaultBehaviours(mux);
                    MultiplexerSettings.Add(newSetting);
                }
                else
                {
                    muxSetting.CheckDefaultBehaviours(mux);
                }
            }
        }

        /// <summary>
        /// Linear search returning the first entry with this GUID, or null if there is none;
        /// callers turn null into an exception or a new entry.
        /// </summary>
        private OperationBehaviourLampSetting GetLampBehaviour(Guid lampGuid)
        {
            foreach (var lampSetting in LampSettings)
            {
                if (lampSetting.LampGuid.Equals(lampGuid))
                    return lampSetting;
            }
            return null;
        }

        /// <summary>
        /// Public counterpart for multiplexers with the same first-match and null-on-miss rules.
        /// </summary>
        public OperationBehaviourMultiplexerSetting GetMultiplexerBehaviour(Guid muxGuid)
        {
            foreach (var muxSetting in MultiplexerSettings)
            {
                if (muxSetting.MultiplexerGuid.Equals(muxGuid))
                    return muxSetting;
            }
            return null;
        }


        /// <summary>
        /// Source-wide skip table. It has no constructor of its own, so Behaviour stays null until
        /// CreateDefaultBehaviours, AddMissingBehaviours or deserialization sets it.
        /// </summary>
        [Serializable]
        [XmlRoot(ElementName = "OperationBehaviourSpectrumSourceSetting")]
        public class OperationBehaviourSpectrumSourceSetting
        {
            [XmlArray(ElementName = "Behaviour")]
            [XmlArrayItem(ElementName = "SpectrumSourceSetting")]
            public List<SpectrumSourceSetting> Behaviour { get; set; }

            /// <summary>
            /// Replaces any existing list, so stored flags are lost; every behaviour except
            /// UnknownBehaviour is added as measured.
            /// </summary>
            public void CreateDefaultBehaviours()
            {
                Behaviour = new List<SpectrumSourceSetting>();
                // Distinct keeps enum members that share a numeric value from producing two
                // entries for the same behaviour.
                foreach (SpectralOperationBehavior behaviour in Enum.GetValues(typeof(SpectralOperationBehavior)).Cast<SpectralOperationBehavior>().Distinct())
                {
                    if (behaviour != SpectralOperationBehavior.UnknownBehaviour)
                        Behaviour.Add(new SpectrumSourceSetting(behaviour, false));
                }
            }

            /// <summary>
            /// Unlike CreateDefaultBehaviours, this keeps stored entries. Behaviours that were
            /// absent are added with DontMeasure true, so they are skipped until changed.
            /// </summary>
            public void AddMissingBehaviours()
            {
                if (Behaviour == null)
                {
                    CreateDefaultBehaviours();
                }
                else
                {
                    // remove unknown
                    foreach (var behaviour in Behaviour.ToList().Where(x => x.OperationBehaviour == SpectralOperationBehavior.UnknownBehaviour))
                    {
                        // Entries whose stored name did not parse become UnknownBehaviour and are
                        // removed here. The list is copied with ToList first, so removing entries
                        // does not break the enumeration.
                        Behaviour.Remove(behaviour);
                    }

                    // add missing
                    foreach (SpectralOperationBehavior behaviour in Enum.GetValues(typeof(SpectralOperationBehavior)).Cast<SpectralOperationBehavior>().Distinct())
                    {
                        if (behaviour != SpectralOperationBehavior.UnknownBehaviour)
                        {
                            // All(... != behaviour) is true only when no entry has this behaviour,
                            // so the negation skips behaviours already present.
                            if (!Behaviour.All(sss => sss.OperationBehaviour != behaviour))
                                continue;

                            Behaviour.Add(new SpectrumSourceSetting(behaviour, true));
                        }
                    }
                }
            }

            /// <summary>
            /// This overwrites every behaviour's flag, not just the missing ones. With internal
            /// maximum reference support, the dark is always measured. The internal maximum reference is
            /// measured only in bypass, and every other behaviour only when not in bypass. Without
            /// that support, everything except the internal maximum reference is measured.
            /// </summary>
            public void SetDefaultBehaviours(bool internalMaximumReferenceSupport, bool isBypass, bool isTripleBeam)
            {
                // Makes sure every behaviour has an entry, because the DontMeasure setter below
                // silently ignores behaviours that are not in the list.
                AddMissingBehaviours();

                foreach (SpectralOperationBehavior behaviour in Enum.GetValues(typeof(SpectralOperationBehavior)).Cast<SpectralOperationBehavior>().Distinct())
                {
                    if (behaviour == SpectralOperationBehavior.UnknownBehaviour)
                        continue;

                    if (internalMaximumReferenceSupport)
                    {
                        switch (behaviour)
                        {
                            case SpectralOperationBehavior.DarkMeasurementBehaviour:
                                DontMeasure(behaviour, false);
                                break;
                            case SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern:
                                DontMeasure(behaviour, !isBypass);
                                break;
                            default:
                                DontMeasure(behaviour, isBypass);
                                break;
                        }
                    }
                    else
                    {
                        if (behaviour == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern)
                            DontMeasure(behaviour, true);
                        else
                            DontMeasure(behaviour, false);

                    }
                }
            }

            /// <summary>
            /// Returns the flag of the first entry for the behaviour; if none matches it returns
            /// true, so an unlisted behaviour is treated as skipped.
            /// </summary>
            public bool DontMeasure(SpectralOperationBehavior operationBehaviour)
            {
                foreach (var behaviour in Behaviour)
                {
                    if (behaviour.OperationBehaviour == operationBehaviour)
                        return behaviour.DontMeasure;
                }
                return true;
            }

            /// <summary>
            /// Sets the first matching entry only; if the behaviour is absent nothing is added and
            /// no error is raised.
            /// </summary>
            public void DontMeasure(SpectralOperationBehavior operationBehaviour, bool dontMeasure)
            {
                foreach (var behaviour in Behaviour)
                {
                    if (behaviour.OperationBehaviour == operationBehaviour)
                    {
                        behaviour.DontMeasure = dontMeasure;
                        return;
                    }
                }
            }

            /// <summary>
            /// One source-wide row: a behaviour and whether it is skipped.
            /// </summary>
            [Serializable]
            [XmlRoot(ElementName = "SpectrumSourceSetting")]
            public class SpectrumSourceSetting
            {
                [XmlIgnore]
                public SpectralOperationBehavior OperationBehaviour { get; set; }

                /// <summary>
                /// XML carries the enum name instead of the number. Parsing ignores case, and text
                /// that does not parse becomes UnknownBehaviour so the cleanup loops can drop it.
                /// </summary>
                [XmlElement(ElementName = "OperationBehaviour")]
                public string OperationBehaviourString
                {
                    get { return Enum.GetName(typeof(SpectralOperationBehavior), OperationBehaviour); }
                    set
                    {
                        if (Enum.TryParse(value, true, out SpectralOperationBehavior parsed))
                            OperationBehaviour = parsed;
                        else
                            OperationBehaviour = SpectralOperationBehavior.UnknownBehaviour;
                    }
                }

                /// <summary>
                /// DoMeasure below is its inverse and is not serialized, so only this flag is
                /// stored.
                /// </summary>
                [XmlElement(ElementName = "DontMeasure")]
                public bool DontMeasure { get; set; }

                [XmlIgnore]
                public bool DoMeasure
                {
                    get { return !this.DontMeasure; }
                    set { this.DontMeasure = !value; }
                }


                /// <summary>
                /// Parameterless constructor for XmlSerializer; if the XML has no
                /// OperationBehaviour element, the entry keeps
                /// MaximumReferenceMeasurementBehaviourIntern instead of becoming UnknownBehaviour.
                /// </summary>
                public SpectrumSourceSetting() : this(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern, false) { }

                public SpectrumSourceSetting(SpectralOperationBehavior operationBehaviour, bool dontMeasure)
                {
                    this.OperationBehaviour = operationBehaviour;
                    this.DontMeasure = dontMeasure;
                }
            }
        }


        /// <summary>
        /// Beam states for one lamp, one row per behaviour. Behaviour stays null until
        /// CheckDefaultBehaviours or deserialization fills it.
        /// </summary>
        [Serializable]
        [XmlRoot(ElementName = "OperationBehaviourLampSetting")]
        public class OperationBehaviourLampSetting
        {
            [XmlElement(ElementName = "LampGuid")]
            public Guid LampGuid { get; set; }

            [XmlArray(ElementName = "Behaviour")]
            [XmlArrayItem(ElementName = "LampSetting")]
            public List<LampSetting> Behaviour { get; set; }


            /// <summary>
            /// Parameterless constructor for XmlSerializer; Guid.Empty is replaced by the stored
            /// LampGuid.
            /// </summary>
            public OperationBehaviourLampSetting() : this(Guid.Empty) { }

            public OperationBehaviourLampSetting(Guid lampGuid)
            {
                LampGuid = lampGuid;
            }

            /// <summary>
            /// Creates the list if needed, drops unparsed entries and adds any missing behaviour.
            /// Stored beam states are never changed.
            /// </summary>
            public void CheckDefaultBehaviours(bool alwaysOn)
            {
                if (Behaviour == null) Behaviour = new List<LampSetting>();

                // remove unknown
                foreach (var behaviour in Behaviour.ToList().Where(x => x.OperationBehaviour == SpectralOperationBehavior.UnknownBehaviour))
                {
                    Behaviour.Remove(behaviour);
                }

                // add missing
                foreach (SpectralOperationBehavior behaviour in Enum.GetValues(typeof(SpectralOperationBehavior)).Cast<SpectralOperationBehavior>().Distinct())
                {
                    if (behaviour != SpectralOperationBehavior.UnknownBehaviour)
                    {
                        // Behaviours that already have an entry keep their stored beam state, so
                        // alwaysOn only affects newly added rows.
                        if (Behaviour.Any(aaa => aaa.OperationBehaviour == behaviour))
                            continue;

                        // Every behaviour added here defaults to an open beam, except
                        // the dark, which is open only when alwaysOn is true.
                        Behaviour.Add(new LampSetting(behaviour, alwaysOn || (behaviour != SpectralOperationBehavior.DarkMeasurementBehaviour)));
                    }
                }
            }

            /// <summary>
            /// Opens the beam for every stored behaviour; a null list is left untouched.
            /// </summary>
            public void ForceAlwaysOn()
            {
                // The assignment inside All evaluates to true, so All never stops early and visits
                // every entry.
                Behaviour?.All(aaa => aaa.MeasuringBeamOpen = true);
            }

            /// <summary>
            /// Throws ArgumentException when the behaviour has no entry; a null list throws as
            /// well, so CheckDefaultBehaviours should have run first.
            /// </summary>
            public bool MeasuringBeamOpen(SpectralOperationBehavior operationBehaviour)
            {
                foreach (var behaviour in Behaviour)
                {
                    if (behaviour.OperationBehaviour == operationBehaviour)
                        return behaviour.MeasuringBeamOpen;
                }
                throw new ArgumentException(string.Format("Settings for operation behaviour '{0}' not available", operationBehaviour));
            }

            [Serializable]
            [XmlRoot(ElementName = "LampSetting")]
            public class LampSetting
            {
                [XmlIgnore]
                public SpectralOperationBehavior OperationBehaviour { get; set; }

                [XmlElement(ElementName = "OperationBehaviour")]
                public string OperationBehaviourString
                {
                    get { return Enum.GetName(typeof(SpectralOperationBehavior), OperationBehaviour); }
                    set
                    {
                        if (Enum.TryParse(value, true, out SpectralOperationBehavior parsed))
                            OperationBehaviour = parsed;
                        else
                            OperationBehaviour = SpectralOperationBehavior.UnknownBehaviour;
                    }
                }

                [XmlElement(ElementName = "LampState")]
                public bool MeasuringBeamOpen { get; set; }

                /// <summary>
                /// Parameterless constructor for XmlSerializer; deserialized elements overwrite
                /// these defaults (beam open) when present.
                /// </summary>
                public LampSetting() : this(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern, true) { }

                public LampSetting(SpectralOperationBehavior operationBehaviour, bool lampState)
                {
                    this.OperationBehaviour = operationBehaviour;
                    this.MeasuringBeamOpen = lampState;
                }
            }
        }

        /// <summary>
        /// Channel choices for one multiplexer, one row per behaviour, filled by
        /// CheckDefaultBehaviours.
        /// </summary>
        [Serializable]
        [XmlRoot(ElementName = "OperationBehaviourMultiplexerSetting")]
        public class OperationBehaviourMultiplexerSetting
        {
            [XmlElement(ElementName = "MultiplexerGuid")]
            public Guid MultiplexerGuid { get; set; }

            [XmlArray(ElementName = "Behaviour")]
            [XmlArrayItem(ElementName = "MultiplexerSetting")]
            public List<MultiplexerSetting> Behaviour { get; set; }


            /// <summary>
            /// Parameterless constructor for XmlSerializer; the stored MultiplexerGuid replaces
            /// Guid.Empty.
            /// </summary>
            public OperationBehaviourMultiplexerSetting() : this(Guid.Empty) { }

            public OperationBehaviourMultiplexerSetting(Guid guid)
            {
                MultiplexerGuid = guid;
            }

            /// <summary>
            /// Same cleanup-and-fill steps as the lamp version, but a missing behaviour takes the
            /// channel that the given multiplexer reports as its default for it.
            /// </summary>
            public void CheckDefaultBehaviours(ISpectralMultiplexerControl mux)
            {
                if (Behaviour == null) Behaviour = new List<MultiplexerSetting>();

                // remove unknown
                foreach (var behaviour in Behaviour.ToList().Where(x => x.OperationBehaviour == SpectralOperationBehavior.UnknownBehaviour))
                {
                    Behaviour.Remove(behaviour);
                }

                // add missing
                foreach (SpectralOperationBehavior behaviour in Enum.GetValues(typeof(SpectralOperationBehavior)).Cast<SpectralOperationBehavior>().Distinct())
                {
                    if (behaviour != SpectralOperationBehavior.UnknownBehaviour)
                    {
                        if (Behaviour.Any(aaa => aaa.OperationBehaviour == behaviour))
                            continue;

                        // mux must be non-null whenever a behaviour is missing, since its default
                        // channel is read here.
                        Behaviour.Add(new MultiplexerSetting(behaviour, mux.GetDefaultChannel(behaviour)));
                    }
                }
            }

            /// <summary>
            /// Changes only the first entry for the behaviour. Unlike the source table's setter, an
            /// unknown behaviour throws instead of being ignored.
            /// </summary>
            public void SetChannel(SpectralOperationBehavior operationBehaviour, uint channel)
            {
                foreach (var behaviour in Behaviour)
                {
                    if (behaviour.OperationBehaviour == operationBehaviour)
                    {
                        behaviour.Channel = channel;
                        return;
                    }
                }

                throw new ArgumentException(string.Format("Settings for operation behaviour '{0}' not available", operationBehaviour));
            }

            /// <summary>
            /// Returns the stored channel unchanged; whether the hardware accepts that channel is
            /// not checked here.
            /// </summary>
            public uint GetChannel(SpectralOperationBehavior operationBehaviour)
            {
                foreach (var behaviour in Behaviour)
                {
                    if (behaviour.OperationBehaviour == operationBehaviour)
                        return behaviour.Channel;
                }
                throw new ArgumentException(string.Format("Settings for operation behaviour '{0}' not available", operationBehaviour));
            }

            [Serializable]
            [XmlRoot(ElementName = "MultiplexerSetting")]
            public class MultiplexerSetting
            {
                [XmlIgnore]
                public SpectralOperationBehavior OperationBehaviour { get; set; }

                [XmlElement(ElementName = "OperationBehaviour")]
                public string OperationBehaviourString
                {
                    get { return Enum.GetName(typeof(SpectralOperationBehavior), OperationBehaviour); }
                    set
                    {
                        if (Enum.TryParse(value, true, out SpectralOperationBehavior parsed))
                            OperationBehaviour = parsed;
                        else
                            OperationBehaviour = SpectralOperationBehavior.UnknownBehaviour;
                    }
                }

                [XmlElement(ElementName = "Channel")]
                public uint Channel { get; set; }

                /// <summary>
                /// Parameterless constructor for XmlSerializer; channel 0 and
                /// MaximumReferenceMeasurementBehaviourIntern remain only if the XML omits those
                /// elements.
                /// </summary>
                public MultiplexerSetting() : this(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern, 0) { }

                public MultiplexerSetting(SpectralOperationBehavior operationBehaviour, uint channel)
                {
                    this.OperationBehaviour = operationBehaviour;
                    this.Channel = channel;
                }
            }
        }
    }
}
