/*
 * Extends a spectral measurement unit with glass-detector checks, swiveling reference settings,
 * lamp-based profile names and glass/gap events. When the tree holds a Centaurus or simulation
 * lamp and no ProfiledDevice ancestor, ProfileName reads and writes that lamp's index as "Lamp
 * {n}" text, cached in _profileName and dropped whenever the parent or child set changes. The
 * measurement hooks read the glass detector's digital input, either captured in the action
 * position or read live, and let derived classes turn glass presence into a scan validity.
 * RaiseDataReadEvent wraps the base data event so that GlassDetected and GapDetected are raised
 * around it or instead of it. PreSubcomponentsInit rejects incomplete detector or reference-bit
 * configuration before the base initialization runs.
 */
using CALREFEN.Babel;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Data.Positioning;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Driver.Spectrometer.Centaurus;
using CALREFEN.Driver.Spectrometer.Simulation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace CALREFEN.Driver.MeasurementUnits
{
    public abstract class GarmerioSpectralMeasurementUnitBase : SpectralMeasurementUnitBase, IGarmerioSpectralMeasurementUnit
    {
        /// <summary>
        /// Lazily filled by IsGarmerioIIIPHardware on first read and kept afterwards; unlike
        /// _profileName, none of the tree-change hooks in this class clear it.
        /// </summary>
        private bool? _isGarmerioIIIPHardware;
        /// <summary>
        /// Cached lamp profile name; null means the getter rebuilds it from the current lamp index
        /// on the next read. Every parent or child change clears it, because adding or removing a
        /// lamp or a ProfiledDevice ancestor changes which branch of the getter applies.
        /// </summary>
        private string _profileName;

        [CALREFEN.Composables.Property("HardwareTriggerBits", "Hardware Trigger Bits", "General", "HardwareTriggerBits_Description", EditorType = EditorType.DigitalMask)]
        public DigitalOutConfiguration HardwareTriggerBits { get; set; }

        [CALREFEN.Composables.Property("StreamIsAcceleratedByHw", "Streaming accelerated", "Advanced Settings", "StreamIsAcceleratedByHw_Description", false, SortOrder = 1006, IsVisible = true)]
        public override bool IsStreamModeAcceleratedByHardware { get; set; }

        /// <summary>
        /// Implemented by derived units; CheckValidityForNonHardwareTriggeredMeasurement calls it
        /// with the unit's OperationBehaviour and whether the detector saw glass, and its result
        /// overwrites the scan's validity.
        /// </summary>
        protected abstract ScanValidity GetValidityForOperationBehavior(SpectralOperationBehavior spectralOperationBehavior, bool hasGlass);

        [CALREFEN.Composables.Property("DisplayName", "Profile_Name", "General", "Profile_Name_Description", SortOrder = 3, IsVisible = false)]
        public override string ProfileName
        {
            get
            {
                // Lamp-profile mode needs all three conditions: the unit is built, a Centaurus or
                // simulation lamp exists below it, and no ProfiledDevice exists above it.
                // Otherwise the base property handles the name.
                if (IsBuilt && SupportsSpareLamp() && !IsProfiledDevice())
                {
                    if (_profileName == null)
                    {
                        // For example, a Centaurus lamp with Index 4 yields the text built from
                        // "Lamp {0}" with parameter 4, and that text is cached until the tree
                        // changes.
                        _profileName = GetProfileNameFromLampIndex(GetCurrentLampIndex());
                    }

                    return _profileName;
                }

                return base.ProfileName;
            }
            set
            {
                // A value equal to the cached name skips SetProfileName, so references are not
                // cleared and saved again. That value then falls through to the base setter
                // instead.
                if (IsBuilt && SupportsSpareLamp() && !IsProfiledDevice() && value != _profileName)
                {
                    SetProfileName(value);
                }
                else
                {
                    base.ProfileName = value;
                }
            }
        }

        [CALREFEN.Composables.Property("DurationBetweenMeasurementsMs", "DurationBetweenMeasurementsMs", "Advanced Settings", "DurationBetweenMeasurementsMs_Description", 25.0, SortOrder = 1003, IsVisible = true)]
        public override double DurationBetweenMeasurementsMs { get; set; }

        protected override void OnParentAdded(IComposable parent)
        {
            // The same cache reset appears in all four tree hooks. It happens before the base
            // call, so any read triggered by the base notification recomputes the name.
            _profileName = null;
            base.OnParentAdded(parent);
        }

        protected override void OnParentRemoved(IComposable parent)
        {
            _profileName = null;
            base.OnParentRemoved(parent);
        }

        protected override void OnChildAdded(IComposable child)
        {
            _profileName = null;
            base.OnChildAdded(child);
        }

        protected override void OnChildRemoved(IComposable child)
        {
            _profileName = null;
            base.OnChildRemoved(child);
        }

        private void SetProfileName(string profileName)
        {
            // Parsing happens before the branch check, but its result is used only in the lamp
            // branch.
            var parsedIdx = GetLampIndexFromProfileName(profileName);
            //if not ProfiledDevice and part of No Profile Hardware
            if (SupportsSpareLamp() && !IsProfiledDevice())
            {
                //Centaurus
                if (IsInitialized)
                {
                    // The lamp can only be switched while the unit is not initialized. The
                    // exception is raised before any lamp index or reference is touched.
                    throw new InvalidOperationException("Cannot change profile while measurement device is in use! Call DeInit() first!");
                }

                // If both a Centaurus lamp and a simulation lamp are present, both receive the
                // parsed index.
                var centaurusLamp = AllComposables().OfType<CenSpectrometerContinuousLampIntern>().FirstOrDefault();
                if (centaurusLamp != null)
                {
                    centaurusLamp.Index = parsedIdx.Value;
                }

                var simLamp = AllComposables().OfType<SimSpectrometerContinuousLamp>().FirstOrDefault();
                if (simLamp != null)
                {
                    simLamp.SlotIndex = parsedIdx.Value;
                }

                // This runs after the lamp index has been updated, so the saved defaults are
                // stored for the newly selected lamp.
                ClearReferences(); // "reset" the reference containers for future use
                SaveReferences(); // save the default reference with the measurement settings of the current unit
                // The name is rebuilt from the parsed index rather than stored as given. A legacy
                // name such as "Spare 5" therefore becomes the same encoded "Lamp {0}" text with
                // parameter 5.
                _profileName = GetProfileNameFromLampIndex(parsedIdx.Value);
            }
            //For ProfiledDevice -> overwrite DisplayName
            else
            {
                _profileName = profileName;
            }
        }

        /// <summary>
        /// Returns null when no index can be found in the name. It returns the parsed unsigned
        /// value otherwise.
        /// </summary>
        private uint? GetLampIndexFromProfileName(string profileName)
        {
            uint parsedIdx;
            if (profileName.IsEncodedLocalizableText())
            {
                // For encoded localizable text, the index is taken from the last parameter; text
                // built by GetProfileNameFromLampIndex carries the index as its only parameter.
                var encodedIdx = profileName.ToLocalizableText().Parameters.LastOrDefault();
                if (encodedIdx == null)
                {
                    return null;
                }

                // Convert.ToUInt32 throws on a parameter that is not a valid non-negative number
                // within uint range, rather than returning null.
                parsedIdx = Convert.ToUInt32(encodedIdx);
            }
            else // legacy - try to extract index number out of user profile name
            {
                // The pattern skips leading non-digits and captures the first run of digits. "Lamp
                // 12 (spare)" gives 12, a name without digits fails to match and returns null, and
                // a digit run beyond uint range fails TryParse and also returns null.
                var regex = new Regex("\\D*(\\d+).*");
                var match = regex.Match(profileName);
                if (!match.Success || !uint.TryParse(match.Groups[1].Value, out parsedIdx))
                {
                    return null;
                }
            }

            return parsedIdx;
        }

        private string GetProfileNameFromLampIndex(uint index)
        {
            if (SupportsSpareLamp() && !IsProfiledDevice())
            {
                // The index is stored as the text's parameter, not as part of the pattern string,
                // so GetLampIndexFromProfileName can read it back from the last parameter.
                return (string)new LocalizableText("Lamp {0}", new object[] { index });
            }

            // Outside lamp-profile mode the base profile name is returned unchanged.
            return base.ProfileName;
        }

        private bool IsProfiledDevice()
        {
            // A ProfiledDevice at any depth above this unit switches profile handling back to the
            // base class.
            return this.FindParentComponentsOfTypeRecursive<ProfiledDevice>().Any();
        }

        private bool SupportsSpareLamp()
        {
            // Either lamp type counts. Each call enumerates AllComposables up to twice, so callers
            // that test this repeatedly repeat the tree walks.
            return AllComposables().OfType<CenSpectrometerContinuousLampIntern>().Any()
                || AllComposables().OfType<SimSpectrometerContinuousLamp>().Any();
        }

        private uint GetCurrentLampIndex()
        {
            // The Centaurus lamp is checked before the simulation lamp, so a Centaurus lamp's
            // Index wins when both are present.
            var centaurusLamp = AllComposables().OfType<CenSpectrometerContinuousLampIntern>().FirstOrDefault();
            if (centaurusLamp != null)
            {
                return centaurusLamp.Index;
            }

            var simLamp = AllComposables().OfType<SimSpectrometerContinuousLamp>().FirstOrDefault();
            if (simLamp != null)
            {
                return simLamp.SlotIndex;
            }

            // Sentinel for "no lamp". The callers here only format a lamp index when a lamp
            // exists, so this value does not become a profile name.
            return uint.MaxValue;
        }

        private IEnumerable<uint> GetAvailableLampIndexes()
        {
            if (!SupportsSpareLamp())
            {
                throw new InvalidOperationException("This device does not support spare lamp!");
            }

            var centaurusLamp = AllComposables().OfType<CenSpectrometerContinuousLampIntern>().FirstOrDefault();
            if (centaurusLamp != null)
            {
                // A null list from the Centaurus lamp is turned into an empty sequence, which
                // yields no lamp profiles.
                return centaurusLamp.GetAvailableLightSourceIndexes() ?? Array.Empty<uint>();
            }

            var simLamp = AllComposables().OfType<SimSpectrometerContinuousLamp>().FirstOrDefault();
            if (simLamp != null)
            {
                // The simulation lamp offers a fixed pair of slots, which become the profiles
                // "Lamp 4" and "Lamp 5".
                return new uint[] { 4, 5 };
            }

            return Array.Empty<uint>();
        }

        /// <summary>
        /// Names the digital input channel and bit mask that CheckForGlass tests;
        /// PreSubcomponentsInit requires it whenever HasGlassDetector is set.
        /// </summary>
        [CALREFEN.Composables.Property("GlassDetector", "Glass Detector", "Glass Detector", "GlassDetector_Description", EditorType = CALREFEN.Common.Constants.EditorType.DigitalMask, SortOrder = 21)]
        public DigitalInConfiguration GlassDetectorConfiguration { get; set; }

        /// <summary>
        /// When false, CheckForGlass reports glass as present and the validity check leaves scans
        /// unchanged.
        /// </summary>
        [CALREFEN.Composables.Property("HasGlassDetector", "Has Glass Detector", "Glass Detector", "Specifies whether the unit has the optional glass detector mounted.", SortOrder = 20)]
        public bool HasGlassDetector { get; set; }

        [CALREFEN.Composables.Property("MeasurementHeadDiameter", "Measurement Head Diameter", "Sizes and Offsets", "MeasurementHeadDiameter_Description", 120.0, MinValue = 1, SortOrder = 43)]
        public double MeasurementHeadDiameter { get; set; }

        [CALREFEN.Composables.Property("MeasurementSpotDiameter", "Measurement Spot Diameter", "Sizes and Offsets", "MeasurementSpotDiameter_Description", 15.0, MinValue = 1, SortOrder = 44)]
        public double MeasurementSpotDiameter { get; set; }

        [CALREFEN.Composables.Property("ParallelOffset", "LateralOffset", "Sizes and Offsets", "LateralOffsetDescription", 0.0, SortOrder = 41)]
        public double LateralOffset { get; set; }

        [CALREFEN.Composables.Property("OrthogonalOffset", "LongitudinalOffset", "Sizes and Offsets", "LongitudinalOffsetDescription", 0.0, SortOrder = 40)]
        public double LongitudinalOffset { get; set; }

        [CALREFEN.Composables.Property("GlassDetectorDelay", "Glass Detector Delay", "Sizes and Offsets", "The delay in ms of the detectors", 0.0, SortOrder = 45)]
        public double GlassDetectorDelay { get; set; }

        [CALREFEN.Composables.Property("GlassDetectorSpotDiameter", "Glass Detector Spot Diameter", "Sizes and Offsets", "Diameter in mm of the spot of one detector", 5.0, MinValue = 1, SortOrder = 45)]
        public double GlassDetectorSpotDiameter { get; set; }

        [CALREFEN.Composables.Property("GlassDetectorCount", "Glass Detector Count", "Sizes and Offsets", "Number of glass detectors", 4, 0, 4, SortOrder = 45)]
        public int GlassDetectorCount { get; set; }

        /// <summary>
        /// The four detector offsets default to a symmetric pattern: ±34 parallel and ±55.2
        /// orthogonal, one sign combination per detector.
        /// </summary>
        [CALREFEN.Composables.Property("GlassDetector1ParallelOffset", "Glass Detector 1 Parallel Offset", "Sizes and Offsets", "GlassDetectorParallelOffset_Description", -34.0, SortOrder = 49)]
        public double GlassDetector1ParallelOffset { get; set; }

        [CALREFEN.Composables.Property("GlassDetector1OrthogonalOffset", "Glass Detector 1 Orthogonal Offset", "Sizes and Offsets", "GlassDetectorOthogonalOffset_Description", 55.2, SortOrder = 49)]
        public double GlassDetector1OrthogonalOffset { get; set; }

        [CALREFEN.Composables.Property("GlassDetector2ParallelOffset", "Glass Detector 2 Parallel Offset", "Sizes and Offsets", "GlassDetectorParallelOffset_Description", 34.0, SortOrder = 49)]
        public double GlassDetector2ParallelOffset { get; set; }

        [CALREFEN.Composables.Property("GlassDetector2OrthogonalOffset", "Glass Detector 2 Orthogonal Offset", "Sizes and Offsets", "GlassDetectorOthogonalOffset_Description", 55.2, SortOrder = 49)]
        public double GlassDetector2OrthogonalOffset { get; set; }

        [CALREFEN.Composables.Property("GlassDetector3ParallelOffset", "Glass Detector 3 Parallel Offset", "Sizes and Offsets", "GlassDetectorParallelOffset_Description", 34.0, SortOrder = 49)]
        public double GlassDetector3ParallelOffset { get; set; }

        [CALREFEN.Composables.Property("GlassDetector3OrthogonalOffset", "Glass Detector 3 Orthogonal Offset", "Sizes and Offsets", "GlassDetectorOthogonalOffset_Description", -55.2, SortOrder = 49)]
        public double GlassDetector3OrthogonalOffset { get; set; }

        [CALREFEN.Composables.Property("GlassDetector4ParallelOffset", "Glass Detector 4 Parallel Offset", "Sizes and Offsets", "GlassDetectorParallelOffset_Description", -34.0, SortOrder = 49)]
        public double GlassDetector4ParallelOffset { get; set; }

        [CALREFEN.Composables.Property("GlassDetector4OrthogonalOffset", "Glass Detector 4 Orthogonal Offset", "Sizes and Offsets", "GlassDetectorOthogonalOffset_Description", -55.2, SortOrder = 49)]
        public double GlassDetector4OrthogonalOffset { get; set; }

        /// <summary>
        /// These three referencing positions are hidden from the editor and default to 0, 60 and
        /// 120.
        /// </summary>
        [CALREFEN.Composables.Property("ReferencePositionBlack", "Reference Position Black", "Referencing Positions", "ReferencePositionBlack_Description", 0.0, IsVisible = false)]
        public double ReferencePositionBlack { get; set; }

        [CALREFEN.Composables.Property("ReferencePositionWhiteDiffuse", "Reference Position White (diffuse)", "Referencing Positions", "ReferencePositionWhiteDiffuse_Description", 60.0, IsVisible = false)]
        public double ReferencePositionWhiteDiffuse { get; set; }

        [CALREFEN.Composables.Property("ReferencePositionWhiteMirror", "Reference Position White (mirror)", "Referencing Positions", "ReferencePositionWhiteMirror_Description", 120.0, IsVisible = false)]
        public double ReferencePositionWhiteMirror { get; set; }

        /// <summary>
        /// Marked as affecting other properties, so RefreshConfigurationProperties shows or hides
        /// the white-reference bit, feedback bit and delay based on this flag.
        /// </summary>
        [CALREFEN.Composables.Property("HasSwivelingWhiteReference", "Has Swiveling White Reference", "Swiveling White Reference", "HasSwivelingReference_Description", SortOrder = 30, MayAffectOtherProperties = true)]
        public override bool HasSwivelingWhiteReference { get; set; }

        [CALREFEN.Composables.Property("WhiteReferenceBitConfiguration", "White Reference Bit", "Swiveling White Reference", "ReferenceBitConfiguration_Description", EditorType = CALREFEN.Common.Constants.EditorType.DigitalMask, SortOrder = 31)]
        public override DigitalOutConfiguration WhiteReferenceBitConfiguration { get; set; }

        [CALREFEN.Composables.Property("WhiteReferenceFeedbackBitConfiguration", "White Reference Feedback Bit", "Swiveling White Reference", "ReferenceFeedbackBitConfiguration_Description", EditorType = CALREFEN.Common.Constants.EditorType.DigitalMask, SortOrder = 32)]
        public override DigitalInConfiguration WhiteReferenceFeedbackBitConfiguration { get; set; }

        [CALREFEN.Composables.Property("WhiteReferenceDelayMs", "Swivel Delay [ms] White Reference", "Swiveling White Reference", "ReferenceDelayMs_Description", 1000, 0, 10000, SortOrder = 33)]
        public override int WhiteReferenceDelayMs { get; set; }

        [CALREFEN.Composables.Property("HasSwivelingBlackReference", "Has Swiveling Black Reference", "Swiveling Black Reference", "HasSwivelingReference_Description", SortOrder = 30, MayAffectOtherProperties = true)]
        public override bool HasSwivelingBlackReference { get; set; }

        [CALREFEN.Composables.Property("BlackReferenceBitConfiguration", "Black Reference Bit", "Swiveling Black Reference", "ReferenceBitConfiguration_Description", EditorType = CALREFEN.Common.Constants.EditorType.DigitalMask, SortOrder = 31)]
        public override DigitalOutConfiguration BlackReferenceBitConfiguration { get; set; }

        [CALREFEN.Composables.Property("BlackReferenceDelayMs", "Swivel Delay [ms] Black Reference", "Swiveling Black Reference", "ReferenceDelayMs_Description", 1000u, 0u, 10000u, SortOrder = 33)]
        public override int BlackReferenceDelayMs { get; set; }

        /// <summary>
        /// The glass detector and swiveling reference configurations pick one of these linked
        /// channels by channel ID.
        /// </summary>
        [CALREFEN.Composables.ComposableLink(ComposableKind.DigitalInputChannel, 1, 0, 5)]
        public override IComposableCollection<IDigitalInputChannel> DigitalInputChannels { get; set; }

        [CALREFEN.Composables.ComposableLink(ComposableKind.DigitalOutputChannel, 1, 0, 5)]
        public override IComposableCollection<IDigitalOutputChannel> DigitalOutputChannels { get; set; }

        /// <summary>
        /// After the measurement ends, glass presence is judged from DigInT2 of the action
        /// position. With no action position the value is null and the check reads the input live.
        /// </summary>
        protected override void BetweenEndMeasurementAndAddResults(ChannelScan allRequestedResults, ActionPosition currentActionPosition)
        {
            base.BetweenEndMeasurementAndAddResults(allRequestedResults, currentActionPosition);

            CheckValidityForNonHardwareTriggeredMeasurement(allRequestedResults, currentActionPosition?.DigInT2);
        }

        /// <summary>
        /// Before the measurement starts, the same check uses DigInT1, so a scan is validated both
        /// before and after it is taken.
        /// </summary>
        protected override void BetweenResetResultsAndStartMeasurement(ChannelScan allRequestedResults, ActionPosition currentActionPosition)
        {
            base.BetweenResetResultsAndStartMeasurement(allRequestedResults, currentActionPosition);

            CheckValidityForNonHardwareTriggeredMeasurement(allRequestedResults, currentActionPosition?.DigInT1);
        }

        /// <summary>
        /// GlassSensor detection fires at the leading edge of the material.
        /// If Garmerio 3Plugus has the glass detection, then a synchronized timestamp is added to the event
        /// </summary>
        public event OnGlassOrGapDetectedEventHandler GlassDetected;
        /// <summary>
        /// Raised alongside GlassDetected from RaiseDataReadEvent. Its timing and timestamp depend
        /// on the hardware branch taken there.
        /// </summary>
        public event OnGlassOrGapDetectedEventHandler GapDetected;

        protected override void RaiseDataReadEvent(ChannelScan channelScan)
        {
            // With no subscriber to either event, the scan goes straight to the base event with no
            // flag inspection.
            if (GlassDetected != null || GapDetected != null)
            {
                if (IsGarmerioIIIPHardware)
                {
                    //GlassSensor detection fires at leading edge of the glass but the measurement
                    //takes place by the legacy Garmerio (without glass sensor) after the end of the glass plant.
                    //Because of, the delay (time of flight) of the glass, we have to synchronize the measurement time and the glass detection time.
                    //the glassPlant was completly done immediate after measurement done.
                    var hasMeasurementScan = channelScan.GetSpectralChannelDataArray().Any(s => s.Data.ExtendedInfo.OperationBehaviour == SpectralOperationBehavior.Data);
                    // Only scans containing spectra with the Data behavior raise glass or gap
                    // events here; reference scans only raise the base data event.
                    if (hasMeasurementScan)
                    {
                        // Order for subscribers: GlassDetected, backdated to the leading edge,
                        // then the data event, then GapDetected stamped with the current UTC time.
                        // Both glass and gap events fire only in PlaterecognitionWithInterval
                        // trigger mode.
                        if (GlassDetected != null && TriggerMode == TriggerMode.PlaterecognitionWithInterval)
                        {
                            //timestamp of measurement -(Optosafetytime)
                            GlassDetected(this, new GlassOrGapDetectedEventArgs(GetLeadingEdgeTimestamp(channelScan.GetOldestTimestamp())));
                        }

                        base.RaiseDataReadEvent(channelScan);

                        if (GapDetected != null && TriggerMode == TriggerMode.PlaterecognitionWithInterval)
                        {
                            GapDetected(this, new GlassOrGapDetectedEventArgs(CalrefenDateTime.UtcNow));
                        }
                    }
                    else
                    {
                        base.RaiseDataReadEvent(channelScan);
                    }
                }
                else
                {
                    if (GlassDetected != null)
                    {
                        // On non-IIIP hardware a scan flagged EdgeDetected raises GlassDetected and
                        // returns early, so the base data-read event is not raised for that scan;
                        // the same holds for GapDetected below.
                        if (channelScan.GetSpectralChannelDataArray().Any(scd => SpectrumHasFlag(SpectralStatusFlags.EdgeDetected, scd.Data)))
                        {
                            GlassDetected(this, new GlassOrGapDetectedEventArgs(channelScan.GetOldestTimestamp()));
                            return;
                        }
                    }

                    if (GapDetected != null)
                    {
                        // The gap check is reached only when no spectrum carried EdgeDetected or
                        // GlassDetected has no subscriber. A scan with both flags therefore raises
                        // only GlassDetected.
                        if (channelScan.GetSpectralChannelDataArray().Any(scd => SpectrumHasFlag(SpectralStatusFlags.GapDetected, scd.Data)))
                        {
                            GapDetected(this, new GlassOrGapDetectedEventArgs(channelScan.GetOldestTimestamp()));
                            return;
                        }
                    }

                    // A scan with neither flag, or with no subscriber for the flag it carries,
                    // goes to the base data event.
                    base.RaiseDataReadEvent(channelScan);
                }
            }
            else
            {
                base.RaiseDataReadEvent(channelScan);
            }
        }

        private DateTime GetLeadingEdgeTimestamp(DateTime timestamp)
        {
            // Only the first spectrum source is consulted; if it is not a
            // GarmerioSpectralSpectrumSource, the timestamp is returned unchanged.
            if (SpectrumSources.First() is GarmerioSpectralSpectrumSource source)
            {
                // Substracting safety time/delay of the optosafety signal to get the leading edge of the glass
                return timestamp.Subtract(TimeSpan.FromMilliseconds(source.OptoSafetyInMs));
            }

            return timestamp;
        }

        private bool IsGarmerioIIIPHardware
        {
            get
            {
                if (!_isGarmerioIIIPHardware.HasValue)
                {
                    // True if any spectral module in the tree is a Garmerio or simulation
                    // component according to the factory, so simulated units follow the IIIP
                    // branch of RaiseDataReadEvent.
                    _isGarmerioIIIPHardware = AllComposables().OfType<SpectralModuleBase>().Any(mod => DriverComposableFactory.IsGarmerioComponent(mod) || DriverComposableFactory.IsSimulationComponent(mod));
                }

                return _isGarmerioIIIPHardware.Value;
            }
        }

        /// <summary>
        /// Checks at least if the given spectrum has the flag set...
        /// </summary>
        private static bool SpectrumHasFlag(SpectralStatusFlags flag, Spectrum data)
        {
            // A spectrum without extended info counts as not flagged, rather than failing.
            var info = data.ExtendedInfo;
            return info != null && info.StatusFlags.HasFlag(flag);
        }

        private void CheckValidityForNonHardwareTriggeredMeasurement(ChannelScan scan, uint? digitalInFromActionPosition)
        {
            // In each early return the scan's validity is left as it was: the scan is already
            // invalid, the trigger is hardware, or no detector is fitted.
            if (scan.Validity == ScanValidity.Invalid)
            {
                return;
            }

            if (TriggerMode == TriggerMode.Hardware)
            {
                return;
            }

            if (!HasGlassDetector)
            {
                return;
            }

            bool isGlassUnderMeasurementUnit;
            // A digital input captured in the action position is preferred over a live read, so
            // the check reflects the input at that point of the measurement.
            if (digitalInFromActionPosition.HasValue)
            {
                isGlassUnderMeasurementUnit = CheckForGlass(this, digitalInFromActionPosition.Value);
            }
            else
            {
                // The channel is matched by UniqueID against the configured channel ID. This
                // relies on GlassDetectorConfiguration being set, which PreSubcomponentsInit
                // enforces when HasGlassDetector is true.
                var digitalInputChannel = DigitalInputChannels
                    .FirstOrDefault(chnl => chnl.UniqueID.Equals(GlassDetectorConfiguration.DigitalInputChannelId));

                var digitalChannelData = digitalInputChannel?.Read();
                Logger.Trace(Name, digitalInputChannel != null ? $"Checking digital input channel {digitalInputChannel.Name}..." : "No digital input channel to check for glass!");
                // When no channel matches or the read returns nothing, validity is left unchanged
                // instead of being forced either way.
                if (digitalChannelData == null)
                {
                    return;
                }

                isGlassUnderMeasurementUnit = CheckForGlass(this, digitalChannelData.Data);
                Logger.Trace(Name, $"CheckForGlass returned {isGlassUnderMeasurementUnit} with data {digitalChannelData.Data}...");
            }

            // Validity follows the unit's current OperationBehaviour and the single glass reading,
            // not the behaviour of individual spectra in the scan.
            scan.Validity = GetValidityForOperationBehavior(OperationBehaviour, isGlassUnderMeasurementUnit);
        }

        /// <summary>
        /// Checks run in a fixed order: glass detector, white reference, black reference. The first
        /// failure throws a ComposableException, and base initialization is reached only when all
        /// checks pass.
        /// </summary>
        public override void PreSubcomponentsInit()
        {
            if (HasGlassDetector)
            {
                if (DigitalInputChannels.Count == 0)
                {
                    throw new ComposableException(UniqueID, "No digital input channels configured. Either uncheck 'Has Glass Dector' or add digital input channels.", Name);
                }

                // A null from the channel indexer is treated as "configured channel does not
                // exist".
                if (GlassDetectorConfiguration == null || DigitalInputChannels[GlassDetectorConfiguration.DigitalInputChannelId] == null)
                {
                    throw new ComposableException(UniqueID, "No digital input configuration for the glass detector. Either uncheck 'Has Glass Dector' or configure a digital input bit.", Name);
                }

                // An empty mask is rejected because CheckForGlass ANDs the input with it, which
                // would always report no glass.
                if (GlassDetectorConfiguration.Values == WordBitMask.None)
                {
                    throw new ComposableException(UniqueID, "No checked bit in \"Bit Mask\" of glass detector.", Name);
                }
            }

            if (HasSwivelingWhiteReference)
            {
                if (WhiteReferenceBitConfiguration == null || DigitalOutputChannels[WhiteReferenceBitConfiguration.DigitalOutputChannelId] == null)
                {
                    throw new ComposableException(UniqueID, "No digital output configuration for \"White Reference Bit\". Either uncheck 'Has Swiveling White Reference' or configure a digital output bit.", Name);
                }

                if (WhiteReferenceBitConfiguration.Values == WordBitMask.None)
                {
                    throw new ComposableException(UniqueID, "No checked bit in \"Bit Mask\" of \"White Reference Bit\".", Name);
                }
            }

            if (HasSwivelingBlackReference)
            {
                if (BlackReferenceBitConfiguration == null || DigitalOutputChannels[BlackReferenceBitConfiguration.DigitalOutputChannelId] == null)
                {
                    throw new ComposableException(UniqueID, "No digital output configuration for \"Black Reference Bit\". Either uncheck 'Has Swiveling Black Reference' or configure a digital output bit.", Name);
                }

                if (BlackReferenceBitConfiguration.Values == WordBitMask.None)
                {
                    throw new ComposableException(UniqueID, "No checked bit in \"Bit Mask\" of \"Black Reference Bit\".", Name);
                }
            }

            base.PreSubcomponentsInit();
        }

        public override bool PostSubcomponentsInit()
        {
            // Time synchronization runs only after base initialization, and the base result is
            // returned unchanged.
            var result = base.PostSubcomponentsInit();

            SynchronizeTime();

            return result;
        }

        /// <summary>
        /// Returns true when no detector is fitted or the configured channel is not linked;
        /// otherwise it reads the channel live and negates CheckForGlass.
        /// </summary>
        public bool CheckIfNoGlassIsUnderTheMeasurementUnit()
        {
            if (!HasGlassDetector)
            {
                return true;
            }
            if (HasGlassDetector && GlassDetectorConfiguration == null)
            {
                throw new InvalidOperationException(String.Format("The measurement unit {0} does not have a valid configuration to check for material!".Localize(), Name));
            }

            if (DigitalInputChannels[GlassDetectorConfiguration.DigitalInputChannelId] != null)
            {
                var data = DigitalInputChannels[GlassDetectorConfiguration.DigitalInputChannelId].Read();
                return !CheckForGlass(this, data.Data);
            }

            return true;
        }

        public static bool CheckForGlass(GarmerioSpectralMeasurementUnitBase garmerioSpectralMeasurementUnitBase, DigitalArgument diScan)
        {
            // Assume glas is in it, when no Glass Detector
            var value = DigitalArgument.ConvertBoolArrayToUInt(diScan.Value);
            return CheckForGlass(garmerioSpectralMeasurementUnitBase, value);
        }

        public static bool CheckForGlass(GarmerioSpectralMeasurementUnitBase garmerioSpectralMeasurementUnitBase, uint valueAsUInt)
        {
            // Assume glas is in it, when no Glass Detector
            if (!garmerioSpectralMeasurementUnitBase.HasGlassDetector)
            {
                return true;
            }

            // Inversion flips all bits before masking. With mask 0b0100 and raw input 0, an
            // inverted configuration gives ~0, bit 2 is set and glass is reported; without
            // inversion the result is false.
            valueAsUInt = garmerioSpectralMeasurementUnitBase.GlassDetectorConfiguration.Invert ? ~valueAsUInt : valueAsUInt;

            // Any masked bit set counts as glass. With mask 0b0011 and value 0b0010 the AND is
            // nonzero, so the result is true.
            return (valueAsUInt & (uint)garmerioSpectralMeasurementUnitBase.GlassDetectorConfiguration.Values) != 0;
        }

        public override string GetCurrentDeviceProfile()
        {
            // The base profile wins when it is non-null; only then is the lamp-derived name used.
            return base.GetCurrentDeviceProfile() ?? GetProfileNameFromLampIndex(GetCurrentLampIndex());
        }

        /// <summary>
        /// Profiles come from one of three sources in order of priority: a ProfiledDevice ancestor,
        /// the lamp indexes, or else an empty list.
        /// </summary>
        protected override string[] GetAvailableDeviceProfiles()
        {
            // check if at least one instance of the ProfiledDevice is located at the root of the assembly tree
            if (IsProfiledDevice())
            {
                return base.GetAvailableDeviceProfiles();
            }

            // construct profiles for lamps
            if (SupportsSpareLamp())
            {
                // For the simulation lamp this yields the two encoded names for slots 4 and 5.
                return GetAvailableLampIndexes().Select(GetProfileNameFromLampIndex).ToArray();
            }

            base.GetAvailableDeviceProfiles();
            return new string[] { };
        }

        public void ResetCounter(uint counterIndex)
        {
            // The upward search may find several spectrometer devices, and the last match it
            // returns is used. With none found the call does nothing.
            var spectrometerDevice = this.FindParentComponentsOfTypeRecursive<ISpectrometerDevice>().LastOrDefault();
            if (spectrometerDevice != null)
            {
                foreach (var multifunctionalDigitalInput in spectrometerDevice
                    .FindChildComponentsOfTypeRecursive<IMultifunctionalDigitalInputChannel>())
                {
                    // Every multifunctional digital input anywhere below that device has the given
                    // counter reset to 0, not only the unit's own linked channels.
                    multifunctionalDigitalInput.Reset(counterIndex, 0);
                }
            }
        }

        protected override SpectralUnitParameter GetUnitParameterBase()
        {
            // Builds a parameter snapshot of the current settings. The per-module time, factor and
            // average collections are passed through ShallowCopy rather than handed over directly.
            return new GarmerioSpectralUnitParameter(UniqueID, Name, AvailableTriggerModes, TriggerMode, AvailableOperationBehavior, IsInitialized, IsEnabled, MeasurementDurationMs, DurationBetweenMeasurementsMs, IsStreamModeAcceleratedByHardware,
                MeasurementDelayMs, StreamIntervalMs, StreamCycleCount, SynchronizeMeasurements,
                SampleMeasurementUseManualIntegrationTime, SampleMeasurementMeasuringTimeMs, SampleMeasurementIntegrationTimeFactors.ShallowCopy(), SampleMeasurementModuleIntegrationTimesMs.ShallowCopy(), SampleMeasurementAverages.ShallowCopy(),
                ReferenceMeasurementMeasuringTimeMs, ReferenceMeasurementModuleIntegrationTimesMs.ShallowCopy(), ReferenceMeasurementAverages.ShallowCopy(),
                AllowExternalReferencing);
        }

        /// <summary>
        /// The base result is ignored and true is always returned after the visibility of the
        /// dependent properties has been updated.
        /// </summary>
        public override bool RefreshConfigurationProperties()
        {
            base.RefreshConfigurationProperties();

            var props = ((IComposable)this).ComposableProperties;

            var hasSwivelBlackRef = HasSwivelingBlackReference;

            ComposableBase.ShowConfigurationProperty(props, "BlackReferenceBitConfiguration", hasSwivelBlackRef);
            ComposableBase.ShowConfigurationProperty(props, "BlackReferenceFeedbackBitConfiguration", hasSwivelBlackRef);
            ComposableBase.ShowConfigurationProperty(props, "BlackReferenceDelayMs", hasSwivelBlackRef);

            var hasSwivelWhiteRef = HasSwivelingWhiteReference;

            ComposableBase.ShowConfigurationProperty(props, "WhiteReferenceBitConfiguration", hasSwivelWhiteRef);
            ComposableBase.ShowConfigurationProperty(props, "WhiteReferenceFeedbackBitConfiguration", hasSwivelWhiteRef);
            ComposableBase.ShowConfigurationProperty(props, "WhiteReferenceDelayMs", hasSwivelWhiteRef);
            // The profile name, registered under the key "DisplayName", is editable only in
            // service mode.
            ComposableBase.ShowConfigurationProperty(props, "DisplayName", ServiceMode);

            return true;
        }
    }
}
