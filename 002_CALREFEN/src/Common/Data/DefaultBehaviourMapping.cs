/*
 * Keeps, for one spectral measurement unit, the lamp beam state and multiplexer channel that each
 * spectral default behaviour should apply, plus whether that behaviour is supported at all, in a
 * form that XmlSerializer can store. Refresh binds the unit and brings the stored lamp and
 * multiplexer settings in line with the lamps and multiplexers its spectrum sources report,
 * filling in an entry for every defined behaviour. Execute then finds each configured component
 * among the unit's child components, sets it, switches it and polls until all are stable; IsSet
 * only compares. Execute and IsSet read SpectralMeasurementUnit, so Refresh must run first. The
 * static helpers compare or copy one behaviour's settings across all measurement units of a
 * spectrometer device.
 */
using System.Diagnostics;
using System.Linq;
using CALREFEN.Driver;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml.Serialization;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Reflection;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// implements the mapping of lamp and multiplexer GUIDs to spectral default behaviours
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "DefaultBehaviourMapping")]
    [ReflectionKnownType(ReflectionScope.AllAssemblies)] // required for Windows 10 IoT to discover lamp and multiplexer types
    public class DefaultBehaviourMapping
    {
        /// <summary>
        /// Runtime target used by Execute and IsSet; it is not written to XML and is assigned by
        /// Refresh.
        /// </summary>
        [XmlIgnore]
        public ISpectralMeasurementUnit SpectralMeasurementUnit { get; set; }

        /// <summary>
        /// One entry per lamp GUID; Refresh removes entries whose lamp is gone and adds entries for
        /// new lamps.
        /// </summary>
        [XmlArray(ElementName = "LampSettings")]
        [XmlArrayItem(ElementName = "DefaultBehaviourLampSetting")]
        public List<DefaultBehaviourLampSetting> LampSettings { get; set; }

        /// <summary>
        /// One entry per multiplexer GUID, kept in sync by Refresh in the same way as LampSettings.
        /// </summary>
        [XmlArray(ElementName = "MultiplexerSettings")]
        [XmlArrayItem(ElementName = "DefaultBehaviourMultiplexerSetting")]
        public List<DefaultBehaviourMultiplexerSetting> MultiplexerSettings { get; set; }

        /// <summary>
        /// Decides per behaviour whether Execute and IsSet act at all; both return false for an
        /// unsupported behaviour.
        /// </summary>
        [XmlElement(ElementName = "GeneralSettings")]
        public DefaultBehaviourGeneralSetting GeneralSettings { get; set; }

        /// <summary>
        /// GeneralSettings starts with a null Behaviour list, and that list is only filled when its
        /// CheckDefaultBehaviours runs.
        /// </summary>
        public DefaultBehaviourMapping()
        {
            LampSettings = new List<DefaultBehaviourLampSetting>();
            MultiplexerSettings = new List<DefaultBehaviourMultiplexerSetting>();
            GeneralSettings = new DefaultBehaviourGeneralSetting();
        }

        /// <summary>
        /// A null unit throws ArgumentException, not ArgumentNullException. The general settings
        /// are checked first so that every behaviour has a support entry before any lamp or
        /// multiplexer is touched.
        /// </summary>
        public void Refresh(ISpectralMeasurementUnit smu)
        {
            if (smu == null)
                throw new ArgumentException("SpectralMeasurementUnit");
            SpectralMeasurementUnit = smu;

            // Behaviours that are added here are marked unsupported. Existing entries keep their
            // stored flag, so a loaded configuration is not overwritten.
            GeneralSettings.CheckDefaultBehaviours(false);

            var spectrumSources = SpectralMeasurementUnit.SpectrumSources;

            UpdateLampSettings(spectrumSources);

            UpdateMultiplexerSettings(spectrumSources);
        }

        /// <summary>
        /// Returns false for an unsupported behaviour or when the components do not become stable
        /// in time, and true otherwise. If timeoutMs is zero or negative, it returns true right
        /// after switching and does not wait.
        /// </summary>
        public bool Execute(SpectralDefaultBehaviour beh, int timeoutMs = 30000)
        {
            if (SpectralMeasurementUnit == null)
                throw new ArgumentNullException("SpectralMeasurementUnit");

            if (!GeneralSettings.IsSupported(beh))
                return false;

            var lamps = new List<ISpectralContinuousLampControl>();
            var muxs = new List<ISpectralMultiplexerControl>();

            foreach (var lampSetting in LampSettings)
            {
                // A setting whose lamp is not found among the unit's child components is skipped
                // without error.
                var lamp = SpectralMeasurementUnit.GetAllChildComponents().OfType<ISpectralContinuousLampControl>()
                .FirstOrDefault(x => x.UniqueID.Equals(lampSetting.LampGuid));

                if(lamp!=null)
                {
                    // GetMeasuringBeamOpen throws if this setting has no entry for beh. Refresh
                    // fills an entry for every defined value except Undefined.
                    lamp.MeasuringBeamOpen = lampSetting.GetMeasuringBeamOpen(beh);
                    // Switch applies the new beam state. Only lamps that were switched are added
                    // to the list for the stability wait.
                    lamp.Switch();

                    lamps.Add(lamp);
                }
            }

            foreach (var muxSetting in MultiplexerSettings)
            {
                var mux = SpectralMeasurementUnit.GetAllChildComponents().OfType<ISpectralMultiplexerControl>()
                .FirstOrDefault(x => x.UniqueID.Equals(muxSetting.MultiplexerGuid));

                if (mux != null)
                {
                    // GetChannel throws if no entry for beh exists; a multiplexer that is not
                    // found is skipped just like a lamp.
                    mux.ChannelIndex = muxSetting.GetChannel(beh);
                    mux.Switch();

                    muxs.Add(mux);
                }
            }

            // Polls every 100 ms. The elapsed time is checked before each sleep, so with the
            // default of 30000 the call can take up to about 30100 ms before returning false. On
            // timeout the components stay switched.
            if (timeoutMs > 0)
            {
                // Wait max. timeoutMs for stable lamp and multiplexer states
                var sw = new Stopwatch();
                sw.Start();
                while (lamps.Any(x => x.RuntimeState != SpectralContinuousLampRuntimeState.Stable) ||
                       muxs.Any(x => x.RuntimeState != SpectralMultiplexerRuntimeState.Stable))
                {
                    if (sw.ElapsedMilliseconds > timeoutMs)
                        return false;
                    Thread.Sleep(100);
                }
                
            }
            return true;
        }

        /// <summary>
        /// Compares only the stored MeasuringBeamOpen and ChannelIndex values, not RuntimeState.
        /// Components that are not found are ignored, so the result is true when none of the
        /// configured GUIDs are present.
        /// </summary>
        public bool IsSet(SpectralDefaultBehaviour spectralDefaultBehaviour)
        {
            // all default definitions and the real state need to match
            if (!GeneralSettings.IsSupported(spectralDefaultBehaviour))
                return false;

            foreach (var lampSetting in LampSettings)
            {
                var lamp = SpectralMeasurementUnit.GetAllChildComponents().OfType<ISpectralContinuousLampControl>()
                .FirstOrDefault(x => x.UniqueID.Equals(lampSetting.LampGuid));

                if (lamp != null)
                {
                    if (lamp.MeasuringBeamOpen != lampSetting.GetMeasuringBeamOpen(spectralDefaultBehaviour))
                        return false;
                }
            }

            foreach (var muxSetting in MultiplexerSettings)
            {
                var mux = SpectralMeasurementUnit.GetAllChildComponents().OfType<ISpectralMultiplexerControl>()
                    .FirstOrDefault(x => x.UniqueID.Equals(muxSetting.MultiplexerGuid));

                if (mux != null)
                {
                    if (mux.ChannelIndex != muxSetting.GetChannel(spectralDefaultBehaviour))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Throws NotInitializedException for a device that is not initialized. Two mappings
        /// conflict only if both support beh and a lamp or multiplexer GUID they share differs for
        /// beh. GUIDs that appear in only one mapping are ignored.
        /// </summary>
        public static bool IsMappingConsistent(ISpectrometerDevice dev, SpectralDefaultBehaviour beh)
        {
            if (!dev.IsInitialized)
                throw new NotInitializedException(dev.UniqueID);

            // Only measurement units derived from SpectralMeasurementUnitBase take part; other
            // units are ignored.
            var mappings = dev.MeasurementUnits
                    .OfType<SpectralMeasurementUnitBase>()
                    .Select(x => x.DefaultBehaviourMapping).ToArray();

            if (mappings.Length < 2) // no multiple MU or mappings to compare
                return true;

            // Visits each unordered pair once. For 3 mappings that gives (0,1), (0,2) and (1,2),
            // so 3 comparisons.
            for (var i = 0; i < (mappings.Length - 1); ++i)
            {
                var mapping = mappings[i];
                for (var j = i + 1; j < mappings.Length; ++j)
                {
                    var nextMapping = mappings[j];

                    if (mapping.GeneralSettings.IsSupported(beh) && nextMapping.GeneralSettings.IsSupported(beh))
                    {
                        // for supported settings, check all mapping
                        foreach (var lamp1 in mapping.LampSettings)
                        {
                            var lamp2 = nextMapping.LampSettings.FirstOrDefault(x => x.LampGuid == lamp1.LampGuid);
                            if (lamp2 != null)
                            {
                                if (lamp2.GetMeasuringBeamOpen(beh) != lamp1.GetMeasuringBeamOpen(beh))
                                    return false;
                            }
                        }

                        foreach (var mux1 in mapping.MultiplexerSettings)
                        {
                            var mux2 =
                                nextMapping.MultiplexerSettings.FirstOrDefault(x => x.MultiplexerGuid == mux1.MultiplexerGuid);
                            if (mux2 != null)
                            {
                                if (mux2.GetChannel(beh) != mux1.GetChannel(beh))
                                    return false;
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Copies the beam state and channel for beh from one master mapping onto every other
        /// mapping that has the same lamp or multiplexer GUID. Support flags are not copied. Unlike
        /// IsMappingConsistent, this does not check whether the device is initialized.
        /// </summary>
        public static void MakeMappingConsistent(ISpectrometerDevice dev, SpectralDefaultBehaviour beh, bool supportedOnly)
        {
            var mappings = dev.MeasurementUnits
                .OfType<SpectralMeasurementUnitBase>()
                .Select(x => x.DefaultBehaviourMapping).ToArray();

            if (mappings.Length < 2) // no multiple MU or mappings to compare
                return;

            // take first mapping with the behaviour supported (if present)
            
            var masterMapping = mappings.FirstOrDefault(x => x.GeneralSettings.IsSupported(beh)) ?? mappings[0];

            // Iterates over all mappings and skips the master by reference. With supportedOnly,
            // targets that do not support beh keep their values.
            for (var i = 0; i < mappings.Length; ++i)
            {
                var mapping = masterMapping;
                var nextMapping = mappings[i];

                if (nextMapping == masterMapping) // don't attempt to copy onto myself
                    continue;

                if (supportedOnly && !nextMapping.GeneralSettings.IsSupported(beh)) // don't copy onto unsupported behaviour settings
                    continue;

                // copy all mapping
                foreach (var lamp1 in mapping.LampSettings)
                {
                    var lamp2 = nextMapping.LampSettings.FirstOrDefault(x => x.LampGuid == lamp1.LampGuid);
                    if (lamp2 != null)
                    {
                        // SetMeasuringBeamOpen does nothing when the target lacks an entry for
                        // beh. GetMeasuringBeamOpen on the master throws in that case.
                        lamp2.SetMeasuringBeamOpen(beh, lamp1.GetMeasuringBeamOpen(beh));
                    }
                }

                foreach (var mux1 in mapping.MultiplexerSettings)
                {
                    var mux2 =
                        nextMapping.MultiplexerSettings.FirstOrDefault(x => x.MultiplexerGuid == mux1.MultiplexerGuid);
                    if (mux2 != null)
                    {
                        // SetChannel throws ArgumentException if the target has no entry for beh,
                        // which stops copying onto any remaining mappings.
                        mux2.SetChannel(beh, mux1.GetChannel(beh));
                    }
                }
            }
        }

        /// <summary>
        /// Collects the distinct lamp GUIDs of all spectrum sources, drops settings for GUIDs not
        /// in that set, adds settings for new lamps and completes the behaviour entries of every
        /// setting. New entries get a closed beam (false).
        /// </summary>
        private void UpdateLampSettings(IEnumerable<ISpectrumSource> spectrumSources)
        {
            var lamps = new List<Guid>();
            foreach (var ss in spectrumSources)
            {
                foreach (var lamp in ss.ContinuousLamps)
                    if (!lamps.Contains(lamp.UniqueID))
                        lamps.Add(lamp.UniqueID);
            }

            // Removals are collected first and applied afterwards, because removing from
            // LampSettings while enumerating it throws InvalidOperationException.
            var remLampGuids = new List<DefaultBehaviourLampSetting>();

            //remove all settings, which don't have lamps in the SMU
            foreach (var lampSetting in LampSettings)
            {
                if (!lamps.Contains(lampSetting.LampGuid))
                    remLampGuids.Add(lampSetting);
            }
            foreach (var lampSetting in remLampGuids)
            {
                LampSettings.Remove(lampSetting);
            }

            //add missing lamps
            foreach (var lampGuid in lamps)
            {
                var lampSetting = GetLampSetting(lampGuid);
                if (lampSetting == null)
                {
                    var newLampSetting = new DefaultBehaviourLampSetting(lampGuid);
                    newLampSetting.CheckDefaultBehaviours(false);
                    LampSettings.Add(newLampSetting);
                }
                else
                {
                    lampSetting.CheckDefaultBehaviours(false);
                }
            }
        }

        /// <summary>
        /// Multiplexers are collected as objects, and duplicates are dropped through List.Contains,
        /// that is by the objects' equality rather than by GUID. Stale settings are then removed by
        /// GUID, the same way as for lamps.
        /// </summary>
        private void UpdateMultiplexerSettings(IEnumerable<ISpectrumSource> spectrumSources)
        {
            var muxs = new List<ISpectralMultiplexerControl>();
            foreach (var ss in spectrumSources)
            {
                // start to collect all mux on SS
                foreach (var mux in ss.Multiplexers)
                    if (!muxs.Contains(mux))
                        muxs.Add(mux);
            }

            // discover multiple mux, delete non-existent
            var remMuxGuids = new List<DefaultBehaviourMultiplexerSetting>();

            foreach (var multiplexerSetting in MultiplexerSettings)
            {
                // if there are no muxs, setting can be removed
                if (muxs.All(x => x.UniqueID != multiplexerSetting.MultiplexerGuid))
                    remMuxGuids.Add(multiplexerSetting);
            }

            foreach (var remMuxGuid in remMuxGuids)
            {
                MultiplexerSettings.Remove(remMuxGuid);
            }


            // add missing multiplexers
            foreach (var mux in muxs)
            {
                var muxGuid = mux.UniqueID;
                var muxSetting = GetMultiplexerSetting(muxGuid);
                if (muxSetting == null)
                {
                    muxSetting = new DefaultBehaviourMultiplexerSetting(muxGuid);
                    MultiplexerSettings.Add(muxSetting);
                }
                // Runs for both new and existing settings, so missing behaviour entries are filled
                // from the multiplexer's own default channel.
                muxSetting.CheckDefaultBehaviours(mux);
            }
        }

        /// <summary>
        /// Linear search that returns the first setting with a matching GUID, or null.
        /// </summary>
        private DefaultBehaviourLampSetting GetLampSetting(Guid lampGuid)
        {
            foreach (var ls in LampSettings)
            {
                if (ls.LampGuid.Equals(lampGuid))
                    return ls;
            }
            return null;
        }

        /// <summary>
        /// Same first-match linear search as GetLampSetting, over MultiplexerSettings.
        /// </summary>
        private DefaultBehaviourMultiplexerSetting GetMultiplexerSetting(Guid muxGuid)
        {
            foreach (var ms in MultiplexerSettings)
            {
                if (ms.MultiplexerGuid.Equals(muxGuid))
                    return ms;
            }
            return null;
        }

        /// <summary>
        /// Serialized per lamp. Behaviour holds one beam state per default behaviour.
        /// </summary>
        [Serializable]
        [XmlRoot(ElementName = "DefaultBehaviourLampSetting")]
        public class DefaultBehaviourLampSetting
        {
            [XmlElement(ElementName = "LampGuid")]
            public Guid LampGuid { get; set; }

            [XmlArray(ElementName = "Behaviour")]
            [XmlArrayItem(ElementName = "LampSetting")]
            public List<LampSettingDefault> Behaviour { get; set; }

            /// <summary>
            /// Needed by XmlSerializer. It leaves LampGuid empty and Behaviour null until
            /// deserialization or CheckDefaultBehaviours fills them.
            /// </summary>
            public DefaultBehaviourLampSetting()
                : this(Guid.Empty)
            {
            }

            public DefaultBehaviourLampSetting(Guid lampGuid)
            {
                LampGuid = lampGuid;
            }

            /// <summary>
            /// First drops entries whose behaviour is Undefined, which is what an unparseable name
            /// in the XML becomes. Then it adds one entry, with beam state alwaysOn, for each enum
            /// value except Undefined that has none. Existing entries are never changed. For
            /// example, an XML entry named with an unknown behaviour is removed, and the behaviour
            /// it replaced is added back with alwaysOn.
            /// </summary>
            public void CheckDefaultBehaviours(bool alwaysOn)
            {
                if (Behaviour == null)
                    Behaviour = new List<LampSettingDefault>();

                //remove default behaviour, which is not anymore
                foreach (var lampState in
                    Behaviour.ToList().Where(x => x.DefaultBehaviour == SpectralDefaultBehaviour.Undefined))
                {
                    Behaviour.Remove(lampState);
                }

                //add missing enum values as default behaviours
                foreach (
                    SpectralDefaultBehaviour behaviour in Enum.GetValues(typeof (SpectralDefaultBehaviour)))
                {
                    if (behaviour != SpectralDefaultBehaviour.Undefined
                        && !Behaviour.Any(aaa => aaa.DefaultBehaviour == behaviour))
                        Behaviour.Add(new LampSettingDefault(behaviour, alwaysOn));
                }
            }

            /// <summary>
            /// Returns the first matching entry's beam state and throws ArgumentException if there
            /// is none.
            /// </summary>
            public bool GetMeasuringBeamOpen(SpectralDefaultBehaviour defaultBehaviour)
            {
                foreach (var lampState in Behaviour)
                {
                    if (lampState.DefaultBehaviour == defaultBehaviour)
                        return lampState.MeasuringBeamOpen;
                }
                throw new ArgumentException(string.Format("Settings for default behaviour '{0}' not available",
                                                          defaultBehaviour));
            }

            /// <summary>
            /// Sets every matching entry. If there is none, it does nothing and does not throw.
            /// </summary>
            public void SetMeasuringBeamOpen(SpectralDefaultBehaviour defaultBehaviour, bool open)
            {
                foreach (var lampSetting in Behaviour.Where(lampSetting => lampSetting.DefaultBehaviour == defaultBehaviour))
                {
                    lampSetting.MeasuringBeamOpen = open;
                }
            }

            [Serializable]
            [XmlRoot(ElementName = "LampSettingDefault")]
            public class LampSettingDefault
            {
                [XmlIgnore]
                public SpectralDefaultBehaviour DefaultBehaviour { get; set; }

                /// <summary>
                /// Stored as the enum's name. Reading parses case-insensitively, and Enum.TryParse
                /// also accepts numeric text. Any failure yields Undefined, which
                /// CheckDefaultBehaviours later removes.
                /// </summary>
                [XmlElement(ElementName = "DefaultBehaviour")]
                public string DefaultBehaviourString
                {
                    get
                    {
                        return Enum.GetName(typeof (SpectralDefaultBehaviour), DefaultBehaviour);
                    }
                    set
                    {
                        SpectralDefaultBehaviour defBeh;
                        if (Enum.TryParse(value, true, out defBeh))
                            DefaultBehaviour = defBeh;
                        else
                            DefaultBehaviour = SpectralDefaultBehaviour.Undefined;
                    }
                }

                /// <summary>
                /// The XML element is called LampState but holds the measuring beam open flag.
                /// </summary>
                [XmlElement(ElementName = "LampState")]
                public bool MeasuringBeamOpen { get; set; }

                /// <summary>
                /// Used by XmlSerializer. If the XML has no LampState element, the beam stays open
                /// (true).
                /// </summary>
                public LampSettingDefault()
                    : this(SpectralDefaultBehaviour.None, true)
                {
                }

                public LampSettingDefault(SpectralDefaultBehaviour defaultBehaviour, bool lampState)
                {
                    DefaultBehaviour = defaultBehaviour;
                    MeasuringBeamOpen = lampState;
                }
            }
        }

        /// <summary>
        /// Serialized per multiplexer. Behaviour holds one channel per default behaviour.
        /// </summary>
        [Serializable]
        [XmlRoot(ElementName = "DefaultBehaviourMultiplexerSetting")]
        public class DefaultBehaviourMultiplexerSetting
        {
            [XmlElement(ElementName = "MultiplexerGuid")]
            public Guid MultiplexerGuid { get; set; }

            [XmlArray(ElementName = "Behaviour")]
            [XmlArrayItem(ElementName = "MultiplexerSetting")]
            public List<MultiplexerSettingDefault> Behaviour { get; set; }

            /// <summary>
            /// Used by XmlSerializer. MultiplexerGuid stays empty and Behaviour stays null until
            /// they are filled.
            /// </summary>
            public DefaultBehaviourMultiplexerSetting()
                : this(Guid.Empty)
            {
            }

            public DefaultBehaviourMultiplexerSetting(Guid guid)
            {
                MultiplexerGuid = guid;
            }

            /// <summary>
            /// Works the same way as the lamp version, but each added entry takes its channel from
            /// mux.GetDefaultChannel. mux is only called when an entry is missing.
            /// </summary>
            public void CheckDefaultBehaviours(ISpectralMultiplexerControl mux)
            {
                if (Behaviour == null)
                    Behaviour = new List<MultiplexerSettingDefault>();

                //remove default behaviour, which is not anymore
                foreach (var muxState in
                    Behaviour.ToList().Where(x => x.DefaultBehaviour == SpectralDefaultBehaviour.Undefined))
                {
                    Behaviour.Remove(muxState);
                }

                //add missing enum values as default behaviours
                foreach (
                    SpectralDefaultBehaviour behaviour in Enum.GetValues(typeof (SpectralDefaultBehaviour)))
                {
                    if (behaviour != SpectralDefaultBehaviour.Undefined
                        && !Behaviour.Any(aaa => aaa.DefaultBehaviour == behaviour))
                        Behaviour.Add(new MultiplexerSettingDefault(behaviour, mux.GetDefaultChannel(behaviour)));
                }
            }

            /// <summary>
            /// Updates only the first matching entry and throws ArgumentException when none exists.
            /// </summary>
            public void SetChannel(SpectralDefaultBehaviour defaultBehaviour, uint channel)
            {
                foreach (var muxState in Behaviour)
                {
                    if (muxState.DefaultBehaviour == defaultBehaviour)
                    {
                        muxState.Channel = channel;
                        return;
                    }
                }

                throw new ArgumentException(string.Format("Settings for default behaviour '{0}' not available",
                                                          defaultBehaviour));
            }

            /// <summary>
            /// Returns the first matching entry's channel and throws ArgumentException when none
            /// exists.
            /// </summary>
            public uint GetChannel(SpectralDefaultBehaviour defaultBehaviour)
            {
                foreach (var muxState in Behaviour)
                {
                    if (muxState.DefaultBehaviour == defaultBehaviour)
                        return muxState.Channel;
                }
                throw new ArgumentException(string.Format("Settings for default behaviour '{0}' not available",
                                                          defaultBehaviour));
            }

            [Serializable]
            [XmlRoot(ElementName = "MultiplexerSettingDefault")]
            public class MultiplexerSettingDefault
            {
                [XmlIgnore]
                public SpectralDefaultBehaviour DefaultBehaviour { get; set; }

                /// <summary>
                /// Same name mapping as the lamp entry: an unknown name in the XML becomes
                /// Undefined.
                /// </summary>
                [XmlElement(ElementName = "DefaultBehaviour")]
                public string DefaultBehaviourString
                {
                    get
                    {
                        return Enum.GetName(typeof (SpectralDefaultBehaviour), DefaultBehaviour);
                    }
                    set
                    {
                        SpectralDefaultBehaviour defBeh;
                        if (Enum.TryParse(value, true, out defBeh))
                            DefaultBehaviour = defBeh;
                        else
                            DefaultBehaviour = SpectralDefaultBehaviour.Undefined;
                    }
                }

                [XmlElement(ElementName = "Channel")]
                public uint Channel { get; set; }

                /// <summary>
                /// Used by XmlSerializer. If the XML has no Channel element, the channel stays 0.
                /// </summary>
                public MultiplexerSettingDefault()
                    : this(SpectralDefaultBehaviour.None, 0)
                {
                }

                public MultiplexerSettingDefault(SpectralDefaultBehaviour defaultBehaviour, uint channel)
                {
                    DefaultBehaviour = defaultBehaviour;
                    Channel = channel;
                }
            }
        }

        /// <summary>
        /// Holds the support flag for each default behaviour and is shared by the lamp and
        /// multiplexer settings of one unit.
        /// </summary>
        [Serializable]
        [XmlRoot(ElementName = "DefaultBehaviourGeneralSetting")]
        public class DefaultBehaviourGeneralSetting
        {
            [XmlArray(ElementName = "Behaviour")]
            [XmlArrayItem(ElementName = "GeneralSetting")]
            public List<GeneralSettingDefault> Behaviour { get; set; }

            /// <summary>
            /// Uses the same clean-up and fill rule as the lamp and multiplexer versions, marking
            /// added behaviours with isSupported.
            /// </summary>
            public void CheckDefaultBehaviours(bool isSupported)
            {
                if (Behaviour == null)
                    Behaviour = new List<GeneralSettingDefault>();

                //remove default behaviour, which is not anymore
                foreach (var muxState in
                    Behaviour.ToList().Where(x => x.DefaultBehaviour == SpectralDefaultBehaviour.Undefined))
                {
                    Behaviour.Remove(muxState);
                }

                //add missing enum values as default behaviours
                foreach (
                    SpectralDefaultBehaviour behaviour in Enum.GetValues(typeof (SpectralDefaultBehaviour)))
                {
                    if (behaviour != SpectralDefaultBehaviour.Undefined
                        && !Behaviour.Any(aaa => aaa.DefaultBehaviour == behaviour))
                        Behaviour.Add(new GeneralSettingDefault(behaviour, isSupported));
                }
            }

            /// <summary>
            /// Returns the first matching flag and throws ArgumentException if none exists. Because
            /// of this, Execute, IsSet and the static helpers throw for Undefined or for settings
            /// that were never checked.
            /// </summary>
            public bool IsSupported(SpectralDefaultBehaviour defaultBehaviour)
            {
                foreach (var muxState in Behaviour)
                {
                    if (muxState.DefaultBehaviour == defaultBehaviour)
                        return muxState.IsSupported;
                }
                throw new ArgumentException(string.Format("Settings for default behaviour '{0}' not available",
                                                          defaultBehaviour));
            }

            [Serializable]
            [XmlRoot(ElementName = "GeneralSettingDefault")]
            public class GeneralSettingDefault
            {
                [XmlIgnore]
                public SpectralDefaultBehaviour DefaultBehaviour { get; set; }

                /// <summary>
                /// An unknown name in the XML becomes Undefined, and the entry is then dropped by
                /// CheckDefaultBehaviours.
                /// </summary>
                [XmlElement(ElementName = "DefaultBehaviour")]
                public string DefaultBehaviourString
                {
                    get
                    {
                        return Enum.GetName(typeof (SpectralDefaultBehaviour), DefaultBehaviour);
                    }
                    set
                    {
                        SpectralDefaultBehaviour defBeh;
                        if (Enum.TryParse(value, true, out defBeh))
                            DefaultBehaviour = defBeh;
                        else
                            DefaultBehaviour = SpectralDefaultBehaviour.Undefined;
                    }
                }

                [XmlElement(ElementName = "IsSupported")]
                public bool IsSupported { get; set; }

                /// <summary>
                /// Used by XmlSerializer. If the XML has no IsSupported element, the behaviour
                /// counts as unsupported.
                /// </summary>
                public GeneralSettingDefault()
                    : this(SpectralDefaultBehaviour.None, false)
                {
                }

                public GeneralSettingDefault(SpectralDefaultBehaviour defaultBehaviour, bool isSupported)
                {
                    DefaultBehaviour = defaultBehaviour;
                    IsSupported = isSupported;
                }
            }
        }
    }
}
