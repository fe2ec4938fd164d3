/*
 * Drives one spectrometer module together with its linked multiplexers, continuous lamps and flash
 * lamps as a single spectrum source, and exposes their settings as one set of measurement
 * parameters. Init wraps each enabled device in a command, builds OrderedCommands and
 * SwitchingCommands from them, and copies ranges and info values from the module into
 * MeasurementParameter. After that, Do and Switch move all commands step by step toward
 * DestinationActionCommandState. When Do reaches Finished, it fetches the module result and stores
 * it with lamp, multiplexer and module metadata in a buffer; SwitchResult later publishes that
 * buffer as Result. Parameter setters clamp values to the module ranges and push them to every
 * command. When flash lamps are linked, the integration time is handled as a number of flashes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using CALREFEN.Composables.StatusValues;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Interfaces;
using CALREFEN.Driver.Spectrometer.Centaurus;
using CALREFEN.Driver.Spectrometer.Common;
using CALREFEN.Driver.Spectrometer.Simulation;
using CALREFEN.Properties;

namespace CALREFEN.Driver.Spectrometer
{
    /// <summary>
    /// ISpectrumSource Superklasse, kann Messmodule für Messungen verwenden
    /// </summary>
    [ComposableType(ComposableKind.SpectrumSource, "Sensor", "Generic Spectrum Source")]
    public class SpectralSpectrumSource :
        ParameterizableBase, ISpectrumSourceActionCommand, ITimeStampSynchronize
    {
        /// <summary>
        /// Every command that Do drives, in the order Init builds them: continuous lamps, then
        /// multiplexers, then flash lamps, with the module command last. Null until the first
        /// successful Init call.
        /// </summary>
        protected List<IActionCommand> OrderedCommands;
        /// <summary>
        /// Only the continuous lamp and multiplexer commands, which Switch drives so the optical
        /// path can be set without a flash or a module measurement.
        /// </summary>
        protected List<IActionCommand> SwitchingCommands;

        /// <summary>
        /// Gets or sets Modules
        /// </summary>
        [ComposableLink(ComposableKind.SpectrometerModule, 1, 1, 1)]
        public IComposableCollection<ISpectralModule> Modules { get; set; }

        /// <summary>
        /// Gets or sets Multiplexers
        /// </summary>
        [ComposableLink(ComposableKind.SpectrometerMultiplexer, 2, 0, 4)]
        public IComposableCollection<ISpectralMultiplexerControl> Multiplexers { get; set; }

        /// <summary>
        /// Gets or sets continuous lamps
        /// </summary>
        [ComposableLink(ComposableKind.SpectrometerContinuousLamp, 3, 0, 4)]
        public IComposableCollection<ISpectralContinuousLampControl> ContinuousLamps { get; set; }

        /// <summary>
        /// Gets or sets flash lamps
        /// </summary>
        [ComposableLink(ComposableKind.SpectrometerFlashLamp, 4, 0, 4)]
        public IComposableCollection<ISpectralFlashLampControl> FlashLamps { get; set; }

        /// <summary>
        /// Gets or sets OperationBehaviourMapping
        /// </summary>
        [Property("OperationBehaviourMapping", "Operation Behaviour Mapping", "Config", "Mapping for each operation behaviour",
            null, EditorType = EditorType.OperationBehaviourMapping)]
        public OperationBehaviourMapping OperationBehaviourMapping { get; set; }

        /// <summary>
        /// Gets or sets SpectralType
        /// </summary>
        [Property("SpectralType", "Spectral type",
            "Config", "Spectral type", SpectralMeasurementChannelType.Sample)]
        public SpectralMeasurementChannelType SpectralType { get; set; }

        /// <summary>
        /// Gets or sets ReferenceData
        /// </summary>
        [Property("References", "References", "Config", "Module dependend reference values set after initialization",
            null, EditorType = EditorType.File, FileExtensions = new[]
            {
                @"Spectral Files"
                , @"dat"
            })]
        public NamedByteData ReferenceData { get; set; }

        /// <summary>
        /// Backing value in milliseconds; the setter snaps it to the current step width, and null
        /// means not yet set.
        /// </summary>
        private double? _referenceMeasurementModuleIntegrationTimeMs;

        [Property("ReferenceMeasurementModuleIntegrationTimeMs", "ReferenceMeasurementModuleIntegrationTimesMs",
            "ExternalReferenceCategory", "ReferenceMeasurementModuleIntegrationTimesMsDescription", SortOrder = 303)]
        public double? ReferenceMeasurementModuleIntegrationTimeMs
        {
            get
            {
                return _referenceMeasurementModuleIntegrationTimeMs;
            }
            set
            {
                // Null passes straight through, so RemoveHardwareSpecificData can clear the value
                // and CheckDefaultAverageIntegrationTimeMs can later refill it.
                if (value == null)
                {
                    _referenceMeasurementModuleIntegrationTimeMs = null;
                }
                else
                {
                    // Before initialization the module range is unknown, so a fixed grid of 0.01
                    // is used. Afterwards the step width comes from IntegrationTimeMsWithRange,
                    // which is 1 when a flash lamp is linked, so a flash count such as 4.3 is
                    // snapped to the whole-flash grid.
                    var stepWidth = IsInitialized ? IntegrationTimeMsWithRange.StepWidth : 0.01;
                    _referenceMeasurementModuleIntegrationTimeMs = IntegrationTime.EnsureStepWidth(value.Value, stepWidth);
                }
            }
        }


        [Property("ReferenceMeasurementAverage", "ReferenceMeasurementAverages", "ExternalReferenceCategory",
            "ReferenceMeasurementAveragesDescription", SortOrder = 304)]
        public uint? ReferenceMeasurementAverage { get; set; }

        /// <summary>
        /// Backing value for the sample integration time; unlike the reference value, a change here
        /// is reported as a status value.
        /// </summary>
        private double? _sampleMeasurementModuleIntegrationTimeMs;
        [Property("SampleMeasurementModuleIntegrationTimeMs", "SampleMeasurementModuleIntegrationTimesMs",
            "SampleMeasurementCategory", "SampleMeasurementModuleIntegrationTimesMsDescription", SortOrder = 204)]
        [StatusValueProperty("SampleMeasurementModuleIntegrationTimeMs", StatusValueClass.Condition, StatusValueScope.Device)]
        public double? SampleMeasurementModuleIntegrationTimeMs
        {
            get
            {
                return _sampleMeasurementModuleIntegrationTimeMs;
            }
            set
            {
                // The value is snapped first and then compared with the stored one, so a set that
                // rounds to the current value raises no change event.
                double? newValue = null;

                if (value != null)
                {
                    // Same step-width rule as the reference setter: 0.01 before Init, otherwise
                    // the range step width.
                    var stepWidth = IsInitialized ? IntegrationTimeMsWithRange.StepWidth : 0.01;
                    newValue = IntegrationTime.EnsureStepWidth(value.Value, stepWidth);
                }
                // Nullable comparison: a change from a number to null also counts and is reported
                // with a null value.
                if (newValue != _sampleMeasurementModuleIntegrationTimeMs)
                {
                    _sampleMeasurementModuleIntegrationTimeMs = newValue;
                    OnStatusValuePropertyChanged(newValue, "SampleMeasurementModuleIntegrationTimeMs");
                }
            }
        }

        private uint? _sampleMeasurementAverage;
        [Property("SampleMeasurementAverage", "SampleMeasurementAverages", "SampleMeasurementCategory",
            "SampleMeasurementAveragesDescription", SortOrder = 205)]
        [StatusValueProperty("SampleMeasurementAverage", StatusValueClass.Condition,
            StatusValueScope.Device)]
        public uint? SampleMeasurementAverage
        {
            get
            {
                return _sampleMeasurementAverage;
            }
            set
            {
                // A change event is raised only when the nullable value really differs, including
                // a change to or from null.
                if (value != _sampleMeasurementAverage)
                {
                    _sampleMeasurementAverage = value;
                    OnStatusValuePropertyChanged(value, "SampleMeasurementAverage");
                }
            }
        }

        public int? OrderIndex { get; set; }

        public SpectrumSourceCompensation SourceCompensation { get; set; }

        /// <summary>
        /// Guid.Empty stands for "no module linked", because Module returns null when Modules is
        /// empty.
        /// </summary>
        public Guid ModuleId
        {
            get
            {
                if (HasModule)
                {
                    return Module.UniqueID;
                }
                else
                {
                    return Guid.Empty;
                }
            }
        }


        private bool HasModule
        {
            get
            {
                return Module != null;
            }
        }

        /// <summary>
        /// Always the first entry of Modules; the link attribute allows exactly one module.
        /// Assigning through this property throws, so the module can only be changed through the
        /// Modules collection.
        /// </summary>
        public ISpectralModule Module
        {
            get
            {
                return Modules.FirstOrDefault();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public ModuleCompensationInfo CompensationInfo { get; private set; }

        public int ResultRows
        {
            get
            {
                // Falls back to 0 rows when no module is linked.
                return Module?.ResultRows ?? 0;
            }
        }

        /// <summary>
        /// Caller id passed in by Reset; it is used to fetch the module result in Do.
        /// </summary>
        private Guid _callerId;
        public Guid CallerId
        {
            get
            {
                return _callerId;
            }
            private set
            {
                _callerId = value;
            }
        }
        /// <summary>
        /// Parent caller id from the last Reset; child commands instead receive this source's
        /// UniqueID as their parent.
        /// </summary>
        private Guid _callerIdParent;

        public Guid CallerIdParent
        {
            get
            {
                return _callerIdParent;
            }
            private set
            {
                _callerIdParent = value;
            }
        }

        public bool UseLocalTime
        {
            get
            {
                // Without a module, local time is reported; setting the value then has no effect.
                return !HasModule || Module.UseLocalTime;
            }
            set
            {
                if (HasModule)
                {
                    Module.UseLocalTime = value;
                }
            }
        }

        public ReferenceMeasurementSettings ReferenceVerification { get; set; }

        /// <summary>
        /// The module command holds the current behaviour; before Init creates it, the getter
        /// reports MinimumReferenceMeasurementBehaviour.
        /// </summary>
        public SpectralOperationBehavior OperationBehaviour
        {
            get
            {
                return ModuleCommand?.OperationBehaviour ?? SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour;
            }
            set
            {
                // Before Init there are no commands to update, so the whole set is ignored rather
                // than only stored.
                if (ModuleCommand == null) return;
                // Both parameter forms are kept in step, the enum entry and the string entry.
                // Either one may have been removed by GetParameter, so each is checked for null
                // first.
                if (MeasurementParameter["OperationBehaviourEnum"] != null)
                {
                    MeasurementParameter["OperationBehaviourEnum"].Value = value;
                }
                if (MeasurementParameter["OperationBehaviour"] != null)
                {
                    MeasurementParameter["OperationBehaviour"].Value =
                        OperationBehaviourConverter.GetString(value);
                }
                // The behaviour is then handed to every child command. Each one looks up its own
                // channel or lamp state for it in the shared OperationBehaviourMapping.
                ModuleCommand.OperationBehaviour = value;
                foreach (var keyValuePair in LampsFlashCommands)
                {
                    keyValuePair.Value.OperationBehaviour = value;
                }
                foreach (var keyValuePair in LampsContinuousCommands)
                {
                    keyValuePair.Value.OperationBehaviour = value;
                }
                foreach (var keyValuePair in MultiplexerCommands)
                {
                    keyValuePair.Value.OperationBehaviour = value;
                }
            }
        }

        /// <summary>
        /// Gets SpectralRange
        /// </summary>
        public SpectralRange SpectralRange
        {
            get
            {
                if (HasModule)
                {
                    return Module.SpectralRange;
                }
                else
                {
                    return SpectralRange.UNKNOWN;
                }
            }
        }

        /// <summary>
        /// Read mode and the stream settings below are passed only to the module and flash lamp
        /// commands; continuous lamp and multiplexer commands keep their own values.
        /// </summary>
        public ReadMode ReadMode
        {
            get
            {
                // Defaults to single reads when the module command does not exist yet.
                return ModuleCommand?.ReadMode ?? ReadMode.Single;
            }
            set
            {
                if (ModuleCommand != null)
                {
                    ModuleCommand.ReadMode = value;
                }
                // The null check is needed because ResetCommands sets the flash dictionary to null
                // during de-initialization and before a rebuild.
                if (LampsFlashCommands != null)
                {
                    foreach (var keyValuePair in LampsFlashCommands)
                    {
                        keyValuePair.Value.ReadMode = value;
                    }
                }
            }
        }

        public uint StreamCycleCount
        {
            get
            {
                return ModuleCommand?.StreamCycleCount ?? 0;
            }
            set
            {
                if (ModuleCommand != null)
                {
                    ModuleCommand.StreamCycleCount = value;
                }
                if (LampsFlashCommands != null)
                {
                    foreach (var keyValuePair in LampsFlashCommands)
                    {
                        keyValuePair.Value.StreamCycleCount = value;
                    }
                }
            }
        }

        public uint StreamCycleIntervalMs
        {
            get
            {
                return ModuleCommand?.StreamCycleIntervalMs ?? 0;
            }
            set
            {
                if (ModuleCommand != null)
                {
                    ModuleCommand.StreamCycleIntervalMs = value;
                }
                if (LampsFlashCommands != null)
                {
                    foreach (var keyValuePair in LampsFlashCommands)
                    {
                        keyValuePair.Value.StreamCycleIntervalMs = value;
                    }
                }
            }
        }

        /// <summary>
        /// Delay applies to the module command only; lamps are not delayed here.
        /// </summary>
        public uint MeasurementDelayMs
        {
            get
            {
                return ModuleCommand?.MeasurementDelayMs ?? 0;
            }
            set
            {
                if (ModuleCommand != null)
                {
                    ModuleCommand.MeasurementDelayMs = value;
                }
            }
        }

        public bool StreamIsAcceleratedByHw
        {
            get
            {
                return HasModule && Module.StreamIsAcceleratedByHw;
            }
            set
            {
                if (HasModule)
                {
                    Module.StreamIsAcceleratedByHw = value;
                }
            }
        }

        /// <summary>
        /// Filled by the constructor with the five behaviours this source supports, from minimum
        /// reference to sample.
        /// </summary>
        public OperationBehaviorCollection AvailableOperationBehavior { get; private set; }

        /// <summary>
        /// Keyed by the lamp's UniqueID. Only enabled lamps get a command, and the dictionary is
        /// null until Init or after ResetCommands.
        /// </summary>
        public Dictionary<Guid, LampContinuousCommand> LampsContinuousCommands { get; protected set; }

        public Dictionary<Guid, LampFlashCommand> LampsFlashCommands { get; protected set; }

        /// <summary>
        /// Keyed by the multiplexer's UniqueID, with one command for each enabled multiplexer.
        /// </summary>
        public Dictionary<Guid, MultiplexerCommand> MultiplexerCommands { get; protected set; }

        public ModuleCommand ModuleCommand { get; protected set; }

        /// <summary>
        /// Target state that Do and Switch try to reach; the caller sets it before calling them.
        /// </summary>
        public ActionCommandState DestinationActionCommandState { get; set; }

        public ActionCommandState CurrentActionCommandState { get; set; }

        /// <summary>
        /// Tells whether a dark spectrum can be taken without manual action. The first multiplexer
        /// with MuxCanDark decides first: file and simulation modules always qualify; otherwise
        /// each mapping for that multiplexer must select a different channel for external and
        /// internal maximum reference. If that check does not return true, the lamps decide.
        /// </summary>
        public bool AutoDark
        {
            get
            {
                if (Multiplexers.Any())
                {
                    var darkMux = Multiplexers.FirstOrDefault(mm => mm.MuxCanDark);
                    if (darkMux != null)
                    {
                        if (Module is SpectraFileModule || Module is SimSpectrometerModule)
                        {
                            return true;
                        }
                        // All on an empty sequence is true, so a dark-capable multiplexer with no
                        // mapping entries also yields automatic dark.
                        if (OperationBehaviourMapping.MultiplexerSettings.Where(mm => mm.MultiplexerGuid == darkMux.UniqueID).All(mm => mm.GetChannel(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour) != mm.GetChannel(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern)))
                        {
                            return true;
                        }
                    }

                }
                // Without a dark-capable multiplexer that decided above, a manual continuous
                // lamp rules out automatic dark.
                if (ContinuousLamps.ToList().OfType<ManualContinuousLamp>().Any())
                {
                    return false;
                }
                // With only switchable continuous lamps, automatic dark also requires every lamp
                // setting to keep the measuring beam closed for DarkMeasurementBehaviour. For
                // example, two switchable lamps with one setting that opens the beam for dark give
                // false.
                if (ContinuousLamps.Any())
                {
                    var result = ContinuousLamps.All(ll => ll.LampIsSwitchable);
                    if (result)
                    {
                        result = OperationBehaviourMapping.LampSettings.All(lampSetting => !lampSetting.MeasuringBeamOpen(SpectralOperationBehavior.DarkMeasurementBehaviour));
                    }

                    return result;
                }
                // Flash lamps give dark simply by not flashing, so their presence alone is enough.
                if (FlashLamps.Any())
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Guards _resultInput, which Do writes while TimeStampOfResultInput and SwitchResult read
        /// it, possibly from other threads.
        /// </summary>
        private readonly object _resultInputLockObject = new object();
        /// <summary>
        /// Pending result from the last finished measurement; it stays invisible to status
        /// consumers until SwitchResult copies it into Result.
        /// </summary>
        private SpectralChannelData _resultInput;

        [StatusValueProperty("Raw Spectrum", StatusValueClass.Data, StatusValueScope.Device, Type = typeof(CALREFEN.Common.Data.Spectrum))]
        public SpectralChannelData Result { get; set; }

        public DateTime TimeStampOfResultInput
        {
            get
            {
                lock (_resultInputLockObject)
                {
                    // DateTime.MinValue means no measurement has finished yet.
                    return _resultInput?.TimeStamp ?? DateTime.MinValue;
                }
            }
        }

        /// <summary>
        /// Turns a module integration time into a flash count when flash lamps are active, and
        /// returns other values unchanged. The time for one flash is the largest Time4FlashsInMs(1)
        /// over the enabled flash commands. The count is at least the largest MinFlashNumb and
        /// otherwise integ divided by that time, rounded down. Example: 100 ms with 10 ms per flash
        /// gives 10.01, floored to 10 flashes; 5 ms with a minimum of 2 flashes gives 2.
        /// </summary>
        public double GetIntegFlash(double integ)
        {
            if ((LampsFlashCommands?.Count ?? 0) > 0)
            {
                var flashDelay = LampsFlashCommands.Max(x => x.Value.Lamp.Time4FlashsInMs(1));
                // The extra 0.01 keeps an exact division such as 30/10 from landing on 2.9999
                // after floating-point rounding and being floored to 2.
                var minFlashCount = System.Math.Max(FlashLamps.Max(x => x.MinFlashNumb), integ / flashDelay + 0.01);

                return System.Math.Floor(minFlashCount);
            }

            return integ;
        }

        /// <summary>
        /// With flash lamps this property is a flash count, not milliseconds; getter and setter
        /// convert through the flash timing.
        /// </summary>
        [StatusValueProperty("IntegrationTime", StatusValueClass.Parameter, StatusValueScope.Device, Unit = EngineeringUnitCode.Millisecond)]
        public double IntegrationTimeMs
        {
            get
            {
                // Returns 0 until the module command exists and is initialized, so reads taken
                // before Init do not fail.
                if (ModuleCommand == null) return 0;
                if (!ModuleCommand.IsInitialized) return 0;
                return GetIntegFlash(ModuleCommand.IntegrationTimeMsWithRange.Value);
            }
            set
            {
                // Unlike the getters, writing before Init throws, because there is no range to
                // clamp against.
                if (ModuleCommand == null)
                {
                    throw new NotInitializedException(UniqueID, "Measurement parameter not usable".Localize(), Name);
                }
                // Flash path: the value is a flash count. The module gets the time of the longest
                // lamp for that count, and the parameter and status value store the count.
                if (LampsFlashCommands?.Count > 0)
                {
                    // The lower bound is the largest minimum flash number over all linked flash
                    // lamps, so the value is at least that number.
                    var minFlashDelay = FlashLamps.Max(x => x.MinFlashNumb);
                    if (value < minFlashDelay)
                    {
                        value = minFlashDelay;
                    }
                    // Adding 0.1 before truncation makes a value like 4.95 become 5 flashes, while
                    // 4.5 becomes 4.
                    var flashNumb = (uint)(value + 0.1);
                    double timeForLongestFlash = 0;
                    foreach (var keyValuePair in LampsFlashCommands)
                    {
                        keyValuePair.Value.FlashNumb = flashNumb;
                        // With several flash lamps the module must integrate long enough for the
                        // slowest one, so the largest per-lamp time wins. Example: 5 flashes at 8
                        // ms and 12 ms per flash gives 60 ms.
                        timeForLongestFlash = System.Math.Max(timeForLongestFlash,
                            keyValuePair.Value.Lamp.Time4FlashsInMs(flashNumb));
                    }
                    ModuleCommand.IntegrationTimeMsWithRange.Value = timeForLongestFlash;
                    MeasurementParameter["IntegrationTimeMs"].Value = flashNumb;
                    OnStatusValuePropertyChanged(flashNumb, "IntegrationTimeMs");
                    return;
                }
                // Plain path: the value is clamped into the module range. For example, with range
                // 0.1 to 5000, an input of 0 becomes 0.1.
                if (value < ModuleCommand.IntegrationTimeMsWithRange.Min)
                {
                    value = ModuleCommand.IntegrationTimeMsWithRange.Min;
                }
                else if (value > ModuleCommand.IntegrationTimeMsWithRange.Max)
                {
                    value = ModuleCommand.IntegrationTimeMsWithRange.Max;
                }

                ModuleCommand.IntegrationTimeMsWithRange.Value = value;
                // The stored parameter and the status value are read back from the range object,
                // so they show whatever that object kept.
                MeasurementParameter["IntegrationTimeMs"].Value = ModuleCommand.IntegrationTimeMsWithRange.Value;
                OnStatusValuePropertyChanged(ModuleCommand.IntegrationTimeMsWithRange.Value, "IntegrationTimeMs");
            }
        }

        /// <summary>
        /// Plain stored value; nothing in this class reads or writes it.
        /// </summary>
        public double IntegrationTimeMsForAutoInteg { get; set; }

        /// <summary>
        /// Range for IntegrationTimeMs in the same unit as that property: milliseconds without
        /// flash lamps, flash counts with them. Before Init a zero range with step 0.1 is returned,
        /// holding the current value.
        /// </summary>
        public IntegrationTime IntegrationTimeMsWithRange
        {
            get
            {
                if (ModuleCommand == null || ModuleCommand.IntegrationTimeMsWithRange == null)
                {
                    return new IntegrationTime(IntegrationTimeMs, 0, 0, 0.1);
                }

                var maxIntegTime = GetIntegFlash(ModuleCommand.IntegrationTimeMsWithRange.Max);
                // The minimum is kept at 0.01 or above so that a module range starting at 0 still
                // gives a positive lower bound.
                var minIntegTime = System.Math.Max(0.01, GetIntegFlash(ModuleCommand.IntegrationTimeMsWithRange.Min));
                var stepWidth = ModuleCommand.IntegrationTimeMsWithRange.StepWidth;
                var flashLamp = FlashLamps.FirstOrDefault();
                // With a flash lamp the range is also limited by the first flash lamp's flash
                // number limits and moves in whole flashes. Example: a module range giving 1 to
                // 500 flashes, with lamp limits 2 to 100, becomes 2 to 100 in steps of 1.
                if (flashLamp != null)
                {
                    maxIntegTime = System.Math.Min(maxIntegTime, flashLamp.MaxFlashNumb);
                    minIntegTime = System.Math.Max(minIntegTime, flashLamp.MinFlashNumb);
                    stepWidth = 1;
                }
                return new IntegrationTime(IntegrationTimeMs, minIntegTime, maxIntegTime, stepWidth);
            }
        }

        public double MeasurementDurationMs
        {
            get
            {
                // Uses the module's raw time in milliseconds, not the flash count, times the
                // average. Example: 3 ms and 20 averages give 60 ms; with no module command it is
                // 0.
                return (ModuleCommand?.IntegrationTimeMsWithRange?.Value ?? 0) *
                       (ModuleCommand?.AverageWithRange?.Value ?? 1);
            }
        }

        [StatusValueProperty("Average", StatusValueClass.Parameter,
            StatusValueScope.Device)]
        public uint Average
        {
            get
            {
                // Returns 0 before Init, in line with the IntegrationTimeMs getter.
                if (ModuleCommand == null) return 0;
                if (!ModuleCommand.IsInitialized) return 0;
                return ModuleCommand.AverageWithRange.Value;
            }
            set
            {
                if (ModuleCommand == null)
                {
                    throw new NotInitializedException(UniqueID, "Measurement parameter not usable".Localize(), Name);
                }
                // Clamped into the module's average range before being stored, then passed on to
                // every flash command so each lamp fires for every averaged scan.
                if (value < ModuleCommand.AverageWithRange.Min)
                {
                    value = ModuleCommand.AverageWithRange.Min;
                }
                else if (value > ModuleCommand.AverageWithRange.Max)
                {
                    value = ModuleCommand.AverageWithRange.Max;
                }
                MeasurementParameter["Average"].Value = value;
                ModuleCommand.AverageWithRange.Value = value;
                // No null check here; this setter depends on Init having created
                // LampsFlashCommands, which it has whenever ModuleCommand exists.
                foreach (var keyValuePair in LampsFlashCommands)
                {
                    keyValuePair.Value.Average = value;
                }
                OnStatusValuePropertyChanged(value, "Average");
            }
        }

        public Average AverageWithRange
        {
            get
            {
                if (ModuleCommand == null || ModuleCommand.AverageWithRange == null)
                {
                    // A default Average object stands in before Init so callers always get a range
                    // object.
                    return new Average();
                }
                return ModuleCommand.AverageWithRange;
            }
        }

        public TriggerMode TriggerMode
        {
            get
            {
                // Only modules whose command parameters contain a "TriggerMode" entry support
                // triggering; the rest report None.
                if (ModuleCommand != null && ModuleCommand.CommandParameter.Contains("TriggerMode"))
                {

                    return (TriggerMode)ModuleCommand.CommandParameter["TriggerMode"].Value;
                }
                return TriggerMode.None;
            }
            set
            {
                if (ModuleCommand == null)
                {
                    throw new NotInitializedException(UniqueID, "Measurement parameter not usable".Localize(), Name);
                }
                // The mode is stored only where the module offers the entry. Visibility is updated
                // and CheckParameter is called anyway, so the module can re-check its parameters.
                if (ModuleCommand.CommandParameter.Contains("TriggerMode"))
                {
                    ModuleCommand.CommandParameter["TriggerMode"].Value = value;
                }
                var show = value == TriggerMode.PlaterecognitionWithInterval ||
                           value == TriggerMode.PlaterecognitionWithHardwareTrigger;
                ShowHideGarmerioPara(show);
                ModuleCommand.CheckParameter();
            }
        }

        /// <summary>
        /// Sets visibility only for keys that exist in MeasurementParameter; missing keys are
        /// skipped, so modules that lack some of these parameters do not cause errors.
        /// </summary>
        private void ShowHideGarmerioPara(bool show, string[] keys)
        {
            foreach (var e in keys)
            {
                if (MeasurementParameter.Contains(e))
                {
                    MeasurementParameter[e].IsVisible = show;
                }
            }
        }

        /// <summary>
        /// Each group of keys is shown only when show is true and the module reports support for
        /// that group, so a module without master-module support keeps "OptoMasterModule" hidden
        /// even in the matching trigger modes.
        /// </summary>
        private void ShowHideGarmerioPara(bool show)
        {
            var keys = new[] {"OptoMonitorPixel", "OptoMeasBoxWidth", "OptoMeasBoxHeightInPercent", "OptoLevelDiffInPercent",
                "OptoSafetyInMs", "OptoFloatingReference", "OptoDarkEvery"};
            ShowHideGarmerioPara(show && Module.SupportsGarmerioCommands, keys);

            keys = new[] { "OptoMasterModule" };
            ShowHideGarmerioPara(show && Module.SupportsMasterModuleCommands, keys);

            keys = new[] { "OptoAverageReference", "OptoAverageSample" };
            ShowHideGarmerioPara(show && Module.SupportsOptoAverageModeCommands, keys);

            keys = new[] { "OptoLevelDark", "OptoLevelWhite" };
            ShowHideGarmerioPara(show && Module.SupportsOptoReflectionModeCommands, keys);
        }

        public TriggerModeCollection AvailableTriggerModes
        {
            get
            {
                return Module?.AvailableTriggerModes;
            }
        }

        public double AdcMin
        {
            get
            {
                return Module?.AdcMin ?? 0;
            }
        }

        public double AdcMax
        {
            get
            {
                return Module?.AdcMax ?? 0;
            }
        }

        /// <summary>
        /// A new wrapper is built on each read; with no module it wraps null.
        /// </summary>
        public SpectralArgument WavelengthArray => new SpectralArgument(Module?.WavelengthArray);

        public bool ReversedOrder
        {
            get
            {
                return Module?.ReversedOrder ?? false;
            }
        }

        public string ModuleSerial
        {
            get
            {
                return Module?.ModuleSerial ?? "";
            }
        }

        public string DeviceSerial
        {
            get
            {
                return Module?.DeviceSerial ?? "";
            }
        }

        /// <summary>
        /// Publishes the pending result from the last finished Do as Result under the same lock, so
        /// a result is never published half built. Calling it twice without a new measurement
        /// publishes the same data again.
        /// </summary>
        public void SwitchResult()
        {
            lock (_resultInputLockObject)
            {
                Result = _resultInput;
                OnStatusValuePropertyChanged(_resultInput?.Data, "Result");
            }
        }

        /// <summary>
        /// Reset to zero on every Init call.
        /// </summary>
        public TimeSpan TimeOffset4SynchronizingResults { get; set; }

        protected readonly Dictionary<int, PropertyCollection> LockList = new Dictionary<int, PropertyCollection>(10);

        /// <summary>
        /// Adds the hidden operation-behaviour parameters in both forms, the enum and its string
        /// conversion, plus a read-only ReversedOrder entry. Both start at
        /// MinimumReferenceMeasurementBehaviour. The OperationBehaviour property and GetParameter
        /// rely on these names.
        /// </summary>
        protected void BuildDefaultSpectrumSourceMeasurementParameter(PropertyCollection measurementParameter)
        {
            if (measurementParameter == null)
            {
                throw new ArgumentNullException("measurementParameter".Localize());
            }

            var propertyItem = new Property("OperationBehaviourEnum", typeof(SpectralOperationBehavior), SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour)
            {
                IsReadOnly = false,
                IsVisible = false,
                Category = CommonResources.General,
                DisplayName = DataResources.OpBehavior,
                SortOrder = 30
            };
            measurementParameter.Add(propertyItem);
            propertyItem = new Property("OperationBehaviour", typeof(string), OperationBehaviourConverter.GetString(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour))
            {
                IsReadOnly = false,
                IsVisible = false,                
                Category = CommonResources.General,
                DisplayName = DataResources.OpBehavior,
                SortOrder = 30
            };
            measurementParameter.Add(propertyItem);

            propertyItem = new Property("ReversedOrder", false)
            {
                IsReadOnly = true,
                IsVisible = false,
                Description = "ReversedOrder_Description",
                DisplayName = "ReversedOrder",
                Category = CommonResources.Info,
                SortOrder = 20010
            };
            measurementParameter.Add(propertyItem);
        }

        /// <summary>
        /// Setup the default list of parameters.
        /// </summary>
        /// <param name="measurementParameter">The measurement parameter.</param>
        protected void BuildDefaultModuleMeasurementParameter(PropertyCollection measurementParameter)
        {
            if (measurementParameter == null)
            {
                throw new ArgumentNullException("measurementParameter".Localize());
            }

            // Start values only: 3 ms within 0.1 to 5000 ms. Init replaces the bounds, and with
            // flash lamps the entry becomes a flash count.
            var propertyItem = new Property("IntegrationTimeMs", typeof(double), 3.0)
            {
                MinValue = 0.1,
                MaxValue = 5000,
                Category = CommonResources.General,
                Description = "IntegrationTimeMs_Description",
                DisplayName = "Integration Time (ms)",
                SortOrder = 10
            };
            measurementParameter.Add(propertyItem);
            propertyItem = new Property("Average", typeof(uint), 1u)
            {
                MinValue = 1,
                MaxValue = 5000,
                Category = CommonResources.General,
                Description = "Average_Description",
                DisplayName = DataResources.Averge,
                SortOrder = 20
            };
            measurementParameter.Add(propertyItem);
            propertyItem = new Property("WavelengthArray", typeof(SpectralArgument), new SpectralArgument(new double[0]))
            {
                Category = CommonResources.Info,
                Description = "WavelengthArray_Description",
                DisplayName = DataResources.Lambda,
                IsReadOnly = true,
                SortOrder = 20000
            };
            measurementParameter.Add(propertyItem);
            propertyItem = new Property("PixelNumb", typeof(uint), 0U)
            {
                Category = CommonResources.Info,
                Description = "PixelNumb_Description",
                IsReadOnly = true,
                DisplayName = DataResources.PixelNumber,
                SortOrder = 20001
            };
            measurementParameter.Add(propertyItem);

            propertyItem = new Property("ModuleSerial", typeof(string), string.Empty)
            {
                Category = CommonResources.Info,
                Description = "ModuleSerial_Description",
                IsReadOnly = true,
                DisplayName = DataResources.ModuleNo,
                SortOrder = 20002
            };
            measurementParameter.Add(propertyItem);

            propertyItem = new Property("ReversedOrder", false)
            {
                IsReadOnly = true,
                IsVisible = false,
                Description = "ReversedOrder_Description",
                SortOrder = 20003
            };
            measurementParameter.Add(propertyItem);

            propertyItem = new Property("ADCMin", typeof(int), 0)
            {
                Category = CommonResources.Info,
                Description = "ADCMin_Description",
                IsReadOnly = true,
                DisplayName = "ADCMin",
                IsVisible = true,
                SortOrder = 20004
            };
            measurementParameter.Add(propertyItem);

            propertyItem = new Property("ADCMax", typeof(uint), 65535u)
            {
                Category = CommonResources.Info,
                Description = "ADCMax_Description",
                IsReadOnly = true,
                DisplayName = "ADCMax",
                IsVisible = true,
                SortOrder = 20005
            };
            measurementParameter.Add(propertyItem);
        }

        /// <summary>
        /// The mapping and the parameter entries are created here, before any Init call, because
        /// property setters and SetParameter index MeasurementParameter by name and would otherwise
        /// find nothing.
        /// </summary>
        public SpectralSpectrumSource()
            : base()
        {
            IsInitialized = false;

            OperationBehaviourMapping = new OperationBehaviourMapping();

            var availableBehaviors = new OperationBehaviorCollection
            {
                SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour,
                SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour,
                SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern,
                SpectralOperationBehavior.DarkMeasurementBehaviour,
                SpectralOperationBehavior.SampleMeasurementBehaviour
            };

            AvailableOperationBehavior = availableBehaviors;

            BuildDefaultSpectrumSourceMeasurementParameter(MeasurementParameter);

            BuildDefaultModuleMeasurementParameter(MeasurementParameter);
        }

        /// <summary>
        /// Lets the mapping update itself from this source's current links; returns false only when
        /// no mapping object is set.
        /// </summary>
        public override bool RefreshConfigurationProperties()
        {
            if (OperationBehaviourMapping != null)
            {
                OperationBehaviourMapping.Refresh(this);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Zurücksetzen des gesamten Geräts.
        /// </summary>
        public virtual void Reset(Guid callerIdMu, Guid callerIdParent)
        {
            CurrentActionCommandState = ActionCommandState.Undefined;
            CallerId = callerIdMu;
            CallerIdParent = callerIdParent;

            if (LampsContinuousCommands != null)
            {
                foreach (var keyValuePair in LampsContinuousCommands)
                {
                    keyValuePair.Value.Reset(callerIdMu, UniqueID);
                }
            }
            if (MultiplexerCommands != null)
            {
                foreach (var keyValuePair in MultiplexerCommands)
                {
                    keyValuePair.Value.Reset(callerIdMu, UniqueID);
                }
            }
            if (LampsFlashCommands != null)
            {
                foreach (var keyValuePair in LampsFlashCommands)
                {
                    keyValuePair.Value.Reset(callerIdMu, UniqueID);
                }
            }
            ModuleCommand?.Reset(callerIdMu, UniqueID);
        }

        /// <summary>
        /// Rebuilds both command lists from the dictionaries. The order matters: lamps and
        /// multiplexers come first, so Do moves the light path before flash lamps fire and the
        /// module, added last, reads the spectrum. Flash lamps are left out of SwitchingCommands so
        /// Switch never triggers a flash.
        /// </summary>
        private void BuildCommandList()
        {
            OrderedCommands = new List<IActionCommand>();
            SwitchingCommands = new List<IActionCommand>();
            if (LampsContinuousCommands != null)
            {
                foreach (var keyValuePair in LampsContinuousCommands)
                {
                    OrderedCommands.Add(keyValuePair.Value);
                    SwitchingCommands.Add(keyValuePair.Value);
                }
            }
            if (MultiplexerCommands != null)
            {
                foreach (var keyValuePair in MultiplexerCommands)
                {
                    OrderedCommands.Add(keyValuePair.Value);
                    SwitchingCommands.Add(keyValuePair.Value);
                }
            }
            if (LampsFlashCommands != null)
            {
                foreach (var keyValuePair in LampsFlashCommands)
                {
                    OrderedCommands.Add(keyValuePair.Value);
                }
            }

            OrderedCommands.Add(ModuleCommand);
        }

        public override void PreSubcomponentsInit()
        {
        }

        public override bool PostSubcomponentsInit()
        {
            return true;
        }

        /// <summary>
        /// Drops all commands before subcomponents are de-initialized, so a later Init builds fresh
        /// commands for the current links.
        /// </summary>
        public override void PreSubcomponentsDeInit()
        {
            ResetCommands();
        }

        /// <summary>
        /// Setting the dictionaries to null matters because each Get*2Command method returns early
        /// when its field is already set.
        /// </summary>
        private void ResetCommands()
        {
            LampsContinuousCommands = null;
            LampsFlashCommands = null;
            MultiplexerCommands = null;
            ModuleCommand = null;
        }

        public override bool Init()
        {
            // A disabled source counts as initialized so it does not block the device's
            // initialization.
            if (!IsEnabled)
            {
                return true;
            }

            CheckPropertiesAndLinks();
            TimeOffset4SynchronizingResults = TimeSpan.FromMilliseconds(0);

            // Once initialized, a repeated Init only re-initializes the subcomponents and keeps
            // the existing commands and parameter values.
            if (IsInitialized)
            {
                //do some stuff if already initialized
                //E.g reload after calibration

                DoInitSubcomponents(); //done also in sensor, but sensor may use base method additional to its specifics.

                InitCount++;
                return true;
            }

            // First build: the commands are cleared and rebuilt from the current links, then every
            // command is initialized in execution order. All commands run even after one fails, so
            // each device gets an Init attempt.
            ResetCommands();
            GetModule2Command();
            GetContinuousLamps2Command();
            GetFlashLamps2Command();
            GetMultiplexers2Command();
            BuildCommandList();


            var allInit = true;
            foreach (var cmd in OrderedCommands)
            {
                cmd.Init();
                if (!cmd.IsInitialized)
                {
                    allInit = false;
                }
            }

            // Parameter values are taken from the module only when every command is initialized,
            // because the steps below read module ranges. Pre sets the default average, Update
            // copies ranges and info values, CheckDefault clamps the stored reference and sample
            // settings, and Past is a hook for derived classes.
            if (allInit)
            {
                PreUpdateDefaultModuleMeasurementParameter();
                UpdateDefaultModuleMeasurementParameter();
                CheckDefaultAverageIntegrationTimeMs();
                PastUpdateDefaultModuleMeasurementParameter();

                CompensationInfo = Module.CompensationInfo;

                IsInitialized = true;
                InitCount++;
            }
            // False when any command failed to initialize; the next Init call then repeats the
            // full build.
            return IsInitialized;
        }

        /// <summary>
        /// Fills empty reference and sample settings with defaults (1 average with flash lamps,
        /// otherwise 20) and, when the module is initialized, clamps all four values into the
        /// module ranges. Example: a stored average of 20 with a module range of 1 to 10 becomes
        /// 10, and an unset integration time takes the range minimum.
        /// </summary>
        private void CheckDefaultAverageIntegrationTimeMs()
        {
            if (!ReferenceMeasurementAverage.HasValue)
            {
                ReferenceMeasurementAverage = (uint)(FlashLamps.Count > 0 ? 1 : 20); //Für Blitzlampen sollte der Default-Wert 1 sein, es ist aber auch so möglich, das die Gui einen anderen Wert vorgibt
            }
            if (!SampleMeasurementAverage.HasValue)
            {
                SampleMeasurementAverage = (uint)(FlashLamps.Count > 0 ? 1 : 20); //Für Blitzlampen sollte der Default-Wert 1 sein, es ist aber auch so möglich, das die Gui einen anderen Wert vorgibt
            }
            // The cast to IIsInitialized is null-safe through ?., so a missing module skips the
            // clamping instead of throwing.
            if (((IIsInitialized)Module)?.IsInitialized ?? false)
            {
                ReferenceMeasurementAverage = System.Math.Max(Module.AverageWithRange.Min,
                    System.Math.Min(ReferenceMeasurementAverage.Value, Module.AverageWithRange.Max));
                SampleMeasurementAverage = System.Math.Max(Module.AverageWithRange.Min,
                    System.Math.Min(SampleMeasurementAverage.Value, Module.AverageWithRange.Max));

                // The range is read once so all four values are clamped against the same bounds;
                // with flash lamps these are flash counts.
                var timeWithRange = IntegrationTimeMsWithRange;
                if (!ReferenceMeasurementModuleIntegrationTimeMs.HasValue)
                {
                    ReferenceMeasurementModuleIntegrationTimeMs = timeWithRange.Min;
                }
                if (!SampleMeasurementModuleIntegrationTimeMs.HasValue)
                {
                    SampleMeasurementModuleIntegrationTimeMs = timeWithRange.Min;
                }
                // The clamped value goes through the property setter again, so it is also snapped
                // to the step width.
                ReferenceMeasurementModuleIntegrationTimeMs = System.Math.Max(timeWithRange.Min,
                    System.Math.Min(ReferenceMeasurementModuleIntegrationTimeMs.Value, timeWithRange.Max));
                SampleMeasurementModuleIntegrationTimeMs = System.Math.Max(timeWithRange.Min,
                    System.Math.Min(SampleMeasurementModuleIntegrationTimeMs.Value, timeWithRange.Max));
            }
        }

        /// <summary>
        /// Advances every command that is behind the target and moves this source's own state only
        /// when none of them still lags. The caller keeps calling Do until the returned state
        /// reaches the target. States are compared with &lt;, so the enum's declaration order
        /// defines progress.
        /// </summary>
        public ActionCommandState Do()
        {
            if (CurrentActionCommandState < DestinationActionCommandState)
            {
                var anyCommandBlocks = false;
                foreach (var command in OrderedCommands)
                {
                    // Commands that already reached the target are not called again, so repeated
                    // Do calls only poll the ones still working.
                    if (command.CurrentActionCommandState < DestinationActionCommandState)
                    {
                        command.DestinationActionCommandState = DestinationActionCommandState;
                        var state = command.Do();
                        if (state < DestinationActionCommandState)
                        {
                            anyCommandBlocks = true;
                        }
                    }
                }

                if (!anyCommandBlocks)
                {
                    CurrentActionCommandState = DestinationActionCommandState;
                    // On Finished the module result is wrapped with this source's id and name and
                    // given extended metadata. This happens under the result lock, because
                    // SwitchResult and TimeStampOfResultInput read the same buffer.
                    if (CurrentActionCommandState == ActionCommandState.Finished)
                    {
                        lock (_resultInputLockObject)
                        {
                            _resultInput = new SpectralChannelData(UniqueID, Name, Module.GetResult(CallerId));
                            var info = BuildExtendedSpectrumInfo(_resultInput.Data.TimeStamp);

                            // A temperature of 0 is read as "not known", so it does not overwrite
                            // the module's temperature status.
                            if (Module is IModuleControlStatus ss && info.DeviceTemperature != 0)
                            {
                                ss.RefreshTemperatures(info.DeviceTemperature);
                            }

                            // A measurement taken before a continuous lamp's last extended switch
                            // time is marked unsafe; this applies to switchable lamps with an
                            // extended delay and no shutter. The timestamp is moved to UTC to
                            // match LastExtendedSwitchTimeUtc. The check is skipped when the
                            // module reports MaximumReferenceMeasurementBehaviour.
                            if (ReferenceVerification.VerifyExtendedLampSwitchTime && Module.OperationBehavior != SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour)
                            {
                                var checkTime = _resultInput.Data.TimeStamp.ToUniversalTime();
                                if (ContinuousLamps.Any(lamp => lamp.LampIsSwitchable && lamp.LampSwitchExtendedDelay > 0 && !lamp.LampHasShutter &&
                                                                        lamp.LastExtendedSwitchTimeUtc != null &&
                                                                        checkTime < lamp.LastExtendedSwitchTimeUtc))
                                {
                                    info.SetUnsafeFlag(info.OperationBehaviour, SpectralStatusFlags.Unsafe_ExtendedSwitchTime);
                                }
                            }

                            // Only SpectralModuleBase modules report wavelength-check flags; other
                            // modules give the default value and skip this block.
                            var flags = (Module as SpectralModuleBase)?.CheckWavelengthStatus ?? default(SpectralStatusFlags);
                            if (flags != default(SpectralStatusFlags))
                            {
                                // A failed wavelength trace makes the result invalid only in
                                // MinimumReferenceMeasurementBehaviour and only when that flag is
                                // the whole value; every other non-default flag value only marks
                                // the result unsafe.
                                if (info.OperationBehaviour == SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour && flags == SpectralStatusFlags.Invalid_WaveTrace)
                                {
                                    info.SetInvalidFlag(info.OperationBehaviour, SpectralStatusFlags.Invalid_WaveTrace);
                                }
                                else
                                {
                                    info.SetUnsafeFlag(info.OperationBehaviour, SpectralStatusFlags.Unsafe_WaveTrace);
                                }
                            }

                            _resultInput.Data.ExtendedInfo = info;
                        }
                    }
                }
            }

            return CurrentActionCommandState;
        }

        /// <summary>
        /// Same step-by-step progress as Do, but only over the continuous lamps and multiplexers,
        /// and without fetching a result. It sets up the light path without measuring.
        /// </summary>
        public ActionCommandState Switch()
        {
            if (CurrentActionCommandState < DestinationActionCommandState)
            {
                var anyCommandBlocks = false;
                foreach (var command in SwitchingCommands)
                {
                    if (command.CurrentActionCommandState < DestinationActionCommandState)
                    {
                        command.DestinationActionCommandState = DestinationActionCommandState;
                        var state = command.Do();
                        if (state < DestinationActionCommandState)
                        {
                            anyCommandBlocks = true;
                        }
                    }
                }

                if (!anyCommandBlocks)
                {
                    CurrentActionCommandState = DestinationActionCommandState;
                }
            }

            return CurrentActionCommandState;
        }

        /// <summary>
        /// Fills the info with metadata: one lamp entry for each continuous and each flash lamp, a
        /// head entry for each recognized multiplexer, and one module entry for a
        /// SpectralModuleBase module. Being static, it can be used with devices that belong to no
        /// source instance. Null flash lamp or multiplexer lists are allowed; the continuous lamps
        /// list may be null too.
        /// </summary>
        public static void InitBasicInfoMembers(SpectrumInformation info, DateTime timeStamp, string name, int? orderIndex, SpectralMeasurementChannelType spectralType,
            ISpectralModule module, IEnumerable<ISpectralContinuousLampControl> continuousLamps, IEnumerable<ISpectralFlashLampControl> flashLamps = null,
            IEnumerable<ISpectralMultiplexerControl> multiplexers = null)
        {
            if (continuousLamps != null)
            {
                foreach (var continuousLamp in continuousLamps)
                {
                    var lampInfo = new LampInformation() { IsFlash = false, Name = continuousLamp.Name };
                    info.ListMetaInfoLamp.Add(lampInfo);
                    // Status values are copied only from lamps that expose ILampControlStatus; a
                    // NaN temperature is left unset instead of being rounded.
                    if (continuousLamp is ILampControlStatus myContinuousLamp)
                    {
                        if (!double.IsNaN(myContinuousLamp.TemperatureInC))
                        {
                            lampInfo.TemperatureInC = CalculationSource.RoundValue(myContinuousLamp.TemperatureInC, 100);
                        }
                        lampInfo.CurrentMa = myContinuousLamp.CurrentMa;
                        lampInfo.VoltageMv = myContinuousLamp.VoltageMv;
                        lampInfo.CurrentLifeTimeHours = myContinuousLamp.CurrentLifeTimeHours;
                        lampInfo.MaximumLifeTimeHours = myContinuousLamp.MaximumLifeTimeHours;
                        lampInfo.SerialNumber = myContinuousLamp.SerialNo;
                    }
                }
            }
            if (flashLamps != null)
            {
                foreach (var flashLamp in flashLamps)
                {
                    var lampInfo = new LampInformation() { IsFlash = true, Name = flashLamp.Name };
                    info.ListMetaInfoLamp.Add(lampInfo);
                    if (flashLamp is ISpectralFlashLampControl myFlashLamp)
                    {
                        // The time for a single flash is stored so the module entry below can turn
                        // its integration time into a flash count.
                        lampInfo.TimeForFlashInMs = myFlashLamp.Time4FlashsInMs(1);
                    }
                }
            }
            if (multiplexers != null)
            {
                foreach (var multiplexer in multiplexers)
                {
                    // Only these multiplexer types produce head entries; a revolver multiplexer
                    // that matches none of the three variant flags adds nothing. A simulated
                    // multiplexer is listed only when its serial number is not empty.
                    if (multiplexer is CenSpectrometerRevolverMultiplexerA10 myMultiplexer)
                    {
                        if (myMultiplexer.IsA10)
                        {
                            var mulInfo = new HeadInformation()
                            {
                                Name = "OFR A10",
                                SerialNumber = myMultiplexer.SerialNo
                            };
                            info.ListMetaInfoHead.Add(mulInfo);
                        }
                        else if (myMultiplexer.IsA10c)
                        {
                            var mulInfo = new HeadInformation()
                            {
                                Name = "OFR A10c",
                                SerialNumber = myMultiplexer.SerialNo
                            };
                            info.ListMetaInfoHead.Add(mulInfo);
                        }
                        else if (myMultiplexer.IsA8)
                        {
                            var mulInfo = new HeadInformation()
                            {
                                Name = "OFR A8",
                                SerialNumber = myMultiplexer.SerialNo
                            };
                            info.ListMetaInfoHead.Add(mulInfo);
                        }
                    }
                    else if (multiplexer is SimSpectrometerMultiplexer simMultiplexer)
                    {
                        if (simMultiplexer.SerialNo?.Any() == true)
                        {
                            var mulInfo = new HeadInformation()
                            {
                                Name = simMultiplexer.Name,
                                SerialNumber = simMultiplexer.SerialNo
                            };
                            info.ListMetaInfoHead.Add(mulInfo);
                        }
                    }
                }
            }
            if (module is SpectralModuleBase myModuleBase)
            {
                // For each certificate name, a file that has data takes precedence over the copy
                // stored on the device; with neither, the name is null.
                var generalInfo = NamedByteData.HasData(myModuleBase.CompensationInfoData)
                    ? myModuleBase.CompensationInfoData.Name
                    : NamedByteData.HasData(myModuleBase.CompensationInfoDataOnDevice) ? myModuleBase.CompensationInfoDataOnDevice.Name : null;
                var directedInfo = NamedByteData.HasData(myModuleBase.CompensationMatrixData)
                    ? myModuleBase.CompensationMatrixData.Name
                    : NamedByteData.HasData(myModuleBase.CompensationMatrixOnDevice) ? myModuleBase.CompensationMatrixOnDevice.Name : null;
                var sensitivityInfo = NamedByteData.HasData(myModuleBase.SpectralSensitivityInfoData)
                    ? myModuleBase.SpectralSensitivityInfoData.Name
                    : NamedByteData.HasData(myModuleBase.SpectralSensitivityInfoOnDevice) ? myModuleBase.SpectralSensitivityInfoOnDevice.Name : null;

                var moduleInfo = new ModuleInformation(name, orderIndex, myModuleBase.SpectralRange, spectralType)
                {
                    SerialNumber = myModuleBase.ModuleSerial,
                    GeneralCompensationCertificateName = generalInfo,
                    DirectedStraylightCompensationCertificateName = directedInfo,
                    SensitivityCompensationCertificateName = sensitivityInfo,
                    TimeStamp = timeStamp,
                    IntegTimeMs = CalculationSource.RoundValue(myModuleBase.IntegrationTimeMsWithRange.Value, 100),
                    FlashNumber = 0,
                    Average = myModuleBase.AverageWithRange.Value,
                    CheckWavelengthCurrent = myModuleBase.CheckWavelengthCurrent,
                    CheckWavelengthOrig = myModuleBase.CheckWavelengthOrig,
                    CycleId = myModuleBase.CycleId
                };
                myModuleBase.AddAdditionalPropertiesFromModule(moduleInfo);

                // With a flash lamp, the flash count is derived from the rounded integration time.
                // Example: 49.98 ms at 10 ms per flash gives 4.998 + 0.1 = 5.098, truncated to 5.
                var flashLamp = info.ListMetaInfoLamp.FirstOrDefault(x => x.IsFlash);
                if (flashLamp != null)
                {
                    moduleInfo.FlashNumber = (uint)(moduleInfo.IntegTimeMs / flashLamp.TimeForFlashInMs + 0.1);
                }

                // Modules with a status interface provide their own temperature; other modules
                // give the nullable Temperature value.
                if (myModuleBase is IModuleControlStatus myStatusModule)
                {
                    moduleInfo.TemperatureInC = myStatusModule.TemperatureInC;
                }
                else
                {
                    moduleInfo.TemperatureInC = myModuleBase.Temperature;
                }
                info.ListMetaInfoModule.Add(moduleInfo);
                info.OperationBehaviour = myModuleBase.OperationBehavior;
                info.SourceType = myModuleBase.SpectralType;
                if (myModuleBase.Temperature != null)
                {
                    // A failed rounding of the temperature is only logged, so a bad sensor value
                    // does not stop the metadata from being built.
                    try
                    {
                        info.DeviceTemperature = CalculationSource.RoundValue(myModuleBase.Temperature.Value, 100);
                    }
                    catch (Exception)
                    {
                        Logger.Warning($"Invalid module temperature {myModuleBase.Temperature.Value}");
                    }
                }
                info.StatusFlags = myModuleBase.StatusFlags;
                info.DistanceInMm = myModuleBase.DistanceInMm;
                info.DigInCounter = myModuleBase.DigInCounter;
                info.CycleId = myModuleBase.CycleId ?? 0;
                info.DigInsBeforeMeasurement = myModuleBase.DigInsBeforeMeasurement;
                info.DigInsChangeDuringMeasurement = myModuleBase.DigInsChangeDuringMeasurement;
                info.DigInsAfterMeasurement = myModuleBase.DigInsAfterMeasurement;
                info.NumberOfStartTriggerEdges = myModuleBase.NumberOfStartTriggerEdges;
                info.NumberOfStopTriggerEdges = myModuleBase.NumberOfStopTriggerEdges;
            }
        }

        /// <summary>
        /// Collects metadata from this source's own name, order index, type, module and linked
        /// devices.
        /// </summary>
        private SpectrumInformation BuildExtendedSpectrumInfo(DateTime timeStamp)
        {
            var info = new SpectrumInformation(timeStamp);
            InitBasicInfoMembers(info, timeStamp, Name, OrderIndex, SpectralType, Module, ContinuousLamps, FlashLamps, Multiplexers);

            return info;
        }

        /// <summary>
        /// Stops the running module measurement and every flash lamp under the caller ids of their
        /// commands. Continuous lamps and multiplexers are left in their current state.
        /// </summary>
        public void Abort()
        {
            ModuleCommand?.Module.StopMeasurement(ModuleCommand.CallerId);

            if (LampsFlashCommands != null)
            {
                foreach (var keyValuePair in LampsFlashCommands)
                {
                    keyValuePair.Value.Lamp.StopMeasurement(keyValuePair.Value.CallerId);
                }
            }
        }

        public void CheckParameter()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Creates the module command once and gives both the command and the module this source's
        /// spectral type.
        /// </summary>
        protected void GetModule2Command()
        {
            if (ModuleCommand != null) return;

            var module = Modules.First();
            if (module != null)
            {
                ModuleCommand = new ModuleCommand
                {
                    Module = module,
                    SpectralType = SpectralType
                };
                ModuleCommand.Module.SpectralType = SpectralType;
            }
        }

        /// <summary>
        /// Each of these builders returns early when its dictionary exists; Init empties them first
        /// through ResetCommands. Disabled lamps get no command, and every command shares this
        /// source's OperationBehaviourMapping.
        /// </summary>
        protected void GetContinuousLamps2Command()
        {
            if (LampsContinuousCommands != null) return;
            LampsContinuousCommands = new Dictionary<Guid, LampContinuousCommand>();
            foreach (var item in ContinuousLamps.Where(x => x.IsEnabled))
            {
                var command = new LampContinuousCommand(OperationBehaviourMapping)
                {
                    Lamp = item
                };
                LampsContinuousCommands.Add(item.UniqueID, command);
            }
        }

        protected void GetFlashLamps2Command()
        {
            if (LampsFlashCommands != null) return;
            LampsFlashCommands = new Dictionary<Guid, LampFlashCommand>();
            foreach (var item in FlashLamps.Where(x => x.IsEnabled))
            {
                var command = new LampFlashCommand(OperationBehaviourMapping)
                {
                    Lamp = item
                };
                LampsFlashCommands.Add(item.UniqueID, command);
            }
        }

        protected void GetMultiplexers2Command()
        {
            if (MultiplexerCommands != null) return;
            MultiplexerCommands = new Dictionary<Guid, MultiplexerCommand>();
            foreach (var item in Multiplexers.Where(x => x.IsEnabled))
            {
                var command = new MultiplexerCommand(OperationBehaviourMapping)
                {
                    Multiplexer = item
                };
                MultiplexerCommands.Add(item.UniqueID, command);
            }
        }

        /// <summary>
        /// The public form always passes false, which selects the string form of the operation
        /// behaviour for the lookup below.
        /// </summary>
        public override PropertyCollection GetParameter(ParameterFilter parameterFilter,
            ParameterAccessTypeFilter parameterAccessTypeFilter)
        {
            return GetParameter(parameterFilter, parameterAccessTypeFilter, false);
        }

        private PropertyCollection GetParameter(ParameterFilter parameterFilter,
            ParameterAccessTypeFilter parameterAccessTypeFilter, bool oldOperationBehaviour)
        {
            // The filters are bit flags, so one call can ask for read and write access and for
            // several parameter groups at once.
            var isReadAllowed = ((int)parameterAccessTypeFilter & (int)ParameterAccessTypeFilter.Read) != 0;
            var isWriteAllowed = ((int)parameterAccessTypeFilter & (int)ParameterAccessTypeFilter.Write) != 0;

            var paraList = new PropertyCollection();
            if (((int)parameterFilter & (int)ParameterFilter.DeviceParameter) != 0)
            {
                // The entry chosen by the flag is removed from MeasurementParameter itself, not
                // only from the returned list; after the public call only the enum entry remains,
                // which SetParameter then uses.
                var oldOpBehPara = MeasurementParameter[oldOperationBehaviour ? "OperationBehaviourEnum" : "OperationBehaviour"];
                if (oldOpBehPara != null)
                {
                    MeasurementParameter.Remove(oldOpBehPara);
                }
                GetSpecialParameter(paraList, MeasurementParameter, isReadAllowed, isWriteAllowed);
                // Live values replace the stored ones for these four names, so the caller sees the
                // current integration time (a flash count with flash lamps), average and
                // behaviour.
                foreach (var propertyItem in paraList)
                {
                    if (propertyItem.Name.Equals("IntegrationTimeMs"))
                    {
                        propertyItem.Value = IntegrationTimeMs;
                    }
                    else if (propertyItem.Name.Equals("Average"))
                    {
                        propertyItem.Value = Average;
                    }
                    else if (propertyItem.Name.Equals("OperationBehaviour"))
                    {
                        propertyItem.Value = OperationBehaviourConverter.GetString(OperationBehaviour);
                    }
                    else if (propertyItem.Name.Equals("OperationBehaviourEnum"))
                    {
                        propertyItem.Value = OperationBehaviour;
                    }
                }
            }

            if (((int)parameterFilter & (int)ParameterFilter.ConfigProperty) != 0)
            {
                GetSpecialParameter(paraList, ConfigurationProperties, isReadAllowed, isWriteAllowed);
            }

            if (((int)parameterFilter & (int)ParameterFilter.SubcomponentParameter) != 0)
            {
                // Module parameters are added with read and write allowed, whatever access filter
                // the caller gave.
                var childParas = Module.GetParameter(parameterFilter, parameterAccessTypeFilter);
                GetSpecialParameter(paraList, childParas, true, true);
            }

            // An empty result is returned as null rather than as an empty collection.
            if (paraList.Count > 0)
            {
                return paraList;
            }

            return null;
        }

        /// <summary>
        /// Passes a trigger mode straight to the module command without the visibility update and
        /// the parameter check that the TriggerMode setter does.
        /// </summary>
        public void SetCommandParameterDirectly(Property para)
        {
            if (para.Name == "TriggerMode")
            {
                if (ModuleCommand.CommandParameter.Contains("TriggerMode"))
                {
                    ModuleCommand.CommandParameter["TriggerMode"].Value = para.Clone().Value;
                }
            }
        }

        public override void SetParameter(PropertyCollection parameter)
        {
            // Which behaviour form is applied depends on which entry still exists: if the enum
            // entry is present, a string value is only stored.
            var useOldOpBeh = MeasurementParameter["OperationBehaviourEnum"] != null;
            var childPara = new PropertyCollection();
            foreach (var paraItem in parameter)
            {
                // Read-only entries are skipped, so info values sent back by a client do not
                // overwrite the module data.
                if (paraItem.IsReadOnly)
                {
                    continue;
                }

                // Names unknown to this source are passed on to the module only when they are
                // module calibration parameters; other unknown names are dropped.
                if (!MeasurementParameter.Contains(paraItem.Name))
                {
                    if (Module.CalibrationParameter.Contains(paraItem.Name))
                    {
                        childPara.Add(paraItem);
                    }
                    continue;
                }

                //Werte die als spziell behandelt werden
                var isSaved = false;
                // ApplyParameterPastSubcomponentsInternal passes MeasurementParameter itself, so
                // the copy is skipped when a collection would be copied onto itself.
                if (MeasurementParameter != parameter)
                    MeasurementParameter[paraItem.Name].Value = paraItem.Clone().Value;
                switch (paraItem.Name)
                {
                    case "OperationBehaviour":
                        {
                            if (!useOldOpBeh)
                            {
                                OperationBehaviour = OperationBehaviourConverter.GetEnum((string)MeasurementParameter["OperationBehaviour"].Value);
                            }
                            isSaved = true;
                            break;
                        }
                    case "OperationBehaviourEnum":
                        {
                            if (useOldOpBeh)
                            {
                                OperationBehaviour = (SpectralOperationBehavior)MeasurementParameter["OperationBehaviourEnum"].Value;
                            }
                            isSaved = true;
                            break;
                        }
                    case "Average":
                        {
                            // Average and integration time go through their property setters, so
                            // the clamping and flash conversion there also apply to incoming
                            // values.
                            Average = (uint)paraItem.Value;
                            isSaved = true;
                            break;
                        }
                    case "IntegrationTimeMs":
                        {
                            IntegrationTimeMs = (double)paraItem.Value;
                            isSaved = true;
                            break;
                        }
                }
                // In diesem Fall muss der Wert doppelt gespeichert werden
                if (!isSaved)
                {
                    // Any other known parameter is also copied into the module command's own
                    // parameters, when that collection has an entry with the same name.
                    if (ModuleCommand.CommandParameter.Contains(paraItem.Name))
                    {
                        ModuleCommand.CommandParameter[paraItem.Name].Value = paraItem.Clone().Value;
                    }
                }
            }

            // The applied values are also kept as stored defaults. Dark and internal maximum
            // reference update the reference settings; sample updates the sample settings; minimum
            // reference updates both, but only for a weather channel.
            switch (OperationBehaviour)
            {
                case SpectralOperationBehavior.DarkMeasurementBehaviour:
                case SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern:
                    {
                        ReferenceMeasurementModuleIntegrationTimeMs = IntegrationTimeMs;
                        ReferenceMeasurementAverage = Average;
                        break;
                    }
                case SpectralOperationBehavior.SampleMeasurementBehaviour:
                    {
                        SampleMeasurementModuleIntegrationTimeMs = IntegrationTimeMs;
                        SampleMeasurementAverage = Average;
                        break;
                    }
                case SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour:
                    {
                        if (SpectralType != SpectralMeasurementChannelType.Weather)
                        {
                            break;
                        }
                        SampleMeasurementModuleIntegrationTimeMs = IntegrationTimeMs;
                        SampleMeasurementAverage = Average;

                        ReferenceMeasurementModuleIntegrationTimeMs = IntegrationTimeMs;
                        ReferenceMeasurementAverage = Average;
                        break;
                    }
                case SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour:
                    {
                        // For external maximum reference, both settings are overwritten only when
                        // neither matches the current integration time yet.
                        if (SampleMeasurementModuleIntegrationTimeMs != IntegrationTimeMs &&
                            ReferenceMeasurementModuleIntegrationTimeMs != IntegrationTimeMs)
                        {
                            SampleMeasurementModuleIntegrationTimeMs = IntegrationTimeMs;
                            ReferenceMeasurementModuleIntegrationTimeMs = IntegrationTimeMs;
                        }
                        break;
                    }
            }

            // Module calibration parameters collected above are applied in one call at the end,
            // after the source's own values are set.
            if (childPara.Count > 0)
            {
                Module.SetParameter(childPara);
            }
        }

        protected override void ApplyParameterPastSubcomponentsInternal()
        {
            // Re-applies this source's stored parameters once the subcomponents are ready.
            SetParameter(MeasurementParameter);
        }

        protected virtual void PreUpdateDefaultModuleMeasurementParameter()
        {
            // Default average before the module values are copied: 1 with flash lamps, otherwise
            // 20.
            ModuleCommand.AverageWithRange.Value = (uint)(FlashLamps.Count > 0 ? 1 : 20);
        }

        protected virtual void PastUpdateDefaultModuleMeasurementParameter()
        {
        }

        /// <summary>
        /// Copies the module's real ranges and info values into MeasurementParameter and adds every
        /// module parameter this source does not define itself. Each step sets paraName first, so
        /// the exception built from any failure names the parameter that broke.
        /// </summary>
        protected void UpdateDefaultModuleMeasurementParameter()
        {
            var moduleParas = ModuleCommand.Module.GetParameter(ParameterFilter.DeviceParameter,
                ParameterAccessTypeFilter.ReadWrite);
            string paraName = null;
            try
            {
                // Setting these through the property setters clamps them into the module ranges
                // and converts the integration time into a flash count when flash lamps are
                // present.
                IntegrationTimeMs = GetIntegFlash(ModuleCommand.IntegrationTimeMsWithRange.Value);
                Average = ModuleCommand.AverageWithRange.Value;
                OperationBehaviour = SpectralOperationBehavior.DarkMeasurementBehaviour; //für wtc3
                // With flash lamps the integration time entry is relabeled as a flash number, so
                // its shown bounds are flash counts.
                var whiteFlashAvail = LampsFlashCommands.Count > 0;
                var integTime = IntegrationTimeMsWithRange;
                paraName = "IntegrationTimeMs";
                MeasurementParameter[paraName].DisplayName = whiteFlashAvail ? "FlashNumb" : "Integration Time (ms)";
                MeasurementParameter[paraName].Description = whiteFlashAvail
                    ? "FlashNumb"
                    : "IntegrationTimeMs_Description";
                MeasurementParameter[paraName].MinValue = integTime.Min;
                MeasurementParameter[paraName].MaxValue = integTime.Max;

                var avg = AverageWithRange;
                paraName = "Average";
                MeasurementParameter[paraName].MinValue = avg.Min;
                MeasurementParameter[paraName].MaxValue = avg.Max;

                paraName = "WavelengthArray";
                var moduleValue = moduleParas[paraName].Value;
                // The module may report its wavelengths as a plain double array or as a
                // SpectralArgument; both are stored as a SpectralArgument.
                SpectralArgument spectralArg = moduleValue is double[] args ? new SpectralArgument(args) : moduleValue as SpectralArgument;
                MeasurementParameter[paraName].Value = spectralArg;
                // The pixel count is the length of the first data row; missing data gives 0.
                MeasurementParameter["PixelNumb"].Value = (uint)(spectralArg?.Data?[0]?.Length ?? 0);

                paraName = "ModuleSerial";
                MeasurementParameter[paraName].Value = moduleParas[paraName].Value;

                paraName = "ReversedOrder";
                MeasurementParameter[paraName].Value = moduleParas[paraName].Value;

                paraName = "ADCMax";
                MeasurementParameter[paraName].Value = moduleParas[paraName].Value;

                paraName = "ADCMin";
                MeasurementParameter[paraName].Value = moduleParas[paraName].Value;
            }
            catch (Exception e)
            {
                throw new NotInitializedException(UniqueID, "Module does not support parameter '" + paraName + "' properly (" + e.Message + ").", Name);
            }

            // Module parameters with names this source already has only have their attributes
            // merged; all others are added as they are.
            foreach (var moduleItem in moduleParas)
            {
                if (!MeasurementParameter.Contains(moduleItem.Name))
                {
                    MeasurementParameter.Add(moduleItem);
                }
                else
                {
                    MeasurementParameter[moduleItem.Name].MergeAttributes(moduleItem);
                }
            }

            // The plate-recognition ("Garmerio") parameters are visible only for the two
            // plate-recognition trigger modes, and each group only if the module supports it.
            var show = TriggerMode == TriggerMode.PlaterecognitionWithInterval ||
                       TriggerMode == TriggerMode.PlaterecognitionWithHardwareTrigger;
            ShowHideGarmerioPara(show);
        }

        /// <summary>
        /// Passes the time synchronization straight to the module.
        /// </summary>
        public bool SynchronizeTime()
        {
            return Module.SynchronizeTime();
        }

        public void DropHwTriggerResult()
        {
            // Acts only on a finished source: it and its commands go back to Processing so the
            // next Do waits for a new hardware-triggered result.
            if (CurrentActionCommandState != ActionCommandState.Finished)
            {
                return;
            }

            CurrentActionCommandState = ActionCommandState.Processing;
            foreach (var command in OrderedCommands)
            {
                command.CurrentActionCommandState = ActionCommandState.Processing;
                Module.DropHwTriggerResult();
            }
        }

        /// <summary>
        /// True when this source and another one cannot run in the same action group, because the
        /// module commands or a lamp or multiplexer pair conflict. Sources of other types never
        /// conflict.
        /// </summary>
        public bool IsContradictory(IActionCommand cmd2Compare)
        {
            if (!(cmd2Compare is SpectralSpectrumSource spectrumSourceCommand))
            {
                return false;
            }

            if (ModuleCommand.IsContradictory(spectrumSourceCommand.ModuleCommand))
            {
                return true;
            }

            foreach (var keyValuePair1 in LampsContinuousCommands)
            {
                foreach (var keyValuePair2 in spectrumSourceCommand.LampsContinuousCommands)
                {
                    if (keyValuePair1.Value.IsContradictory(keyValuePair2.Value))
                    {
                        return true;
                    }
                }
            }

            foreach (var keyValuePair1 in MultiplexerCommands)
            {
                foreach (var keyValuePair2 in spectrumSourceCommand.MultiplexerCommands)
                {
                    if (keyValuePair1.Value.IsContradictory(keyValuePair2.Value))
                    {
                        return true;
                    }
                    if (ModuleCommand.Module == spectrumSourceCommand.ModuleCommand.Module)
                    {
                        return true;
                    }
                }
            }

            foreach (var keyValuePair1 in LampsFlashCommands)
            {
                foreach (var keyValuePair2 in spectrumSourceCommand.LampsFlashCommands)
                {
                    // In stream mode, sources that share a flash lamp must use identical flash
                    // settings, so a conflict there throws instead of only splitting the sources.
                    if (keyValuePair1.Value.IsContradictory(keyValuePair2.Value))
                    {
                        if (ReadMode == ReadMode.Stream)
                        {
                            throw new MeasurementRuntimeException(keyValuePair1.Value.Lamp.UniqueID, "Identical parameters required for all spectrum sources using this flash lamp", keyValuePair1.Value.Lamp.Name);
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True when the other source's module depends on this one's module and this source has no
        /// multiplexer, or when both use the same flash lamp object. A source never depends on
        /// itself.
        /// </summary>
        public bool IsDependentFrom(ISpectrumSource comparer)
        {
            if (!(comparer is SpectralSpectrumSource compareSs))
            {
                return false;
            }
            if (compareSs == this)
            {
                return false;
            }

            if (compareSs.Module.IsDependentFrom(Module) && Multiplexers.Count == 0)
            {
                return true;
            }
            return compareSs.FlashLamps.Any(lamp1 => FlashLamps.Any(lamp2 => lamp1 == lamp2));
        }

        /// <summary>
        /// Checks how two spectrum sources may share hardware. A source linked from more than one
        /// enabled device profile is an error. Sources with different modules are fine. With the
        /// same module, both must either sit under one enabled device and share a type, or both
        /// have multiplexers and different types, unless they share the first multiplexer in a
        /// device with several measurement units.
        /// </summary>
        protected override void AdvertiseAndCheckInternal(IComposable composable)
        {
            if (!(composable is SpectralSpectrumSource other))
            {
                return;
            }

            var spectrometerList = new List<ISpectrometerDevice>();
            GetConnectedParentObjectsOfType(this, spectrometerList);
            // Profiles that are not active are removed first, so a source linked from inactive
            // profiles alone does not raise an error.
            RemoveNonActiveProfiles(spectrometerList);

            //List recursively all connected spectrometers and allow ONE spectrometer with MULTIPLE enabled profiles -> ERRORMESSAGE
            if (spectrometerList.Count(ddd => ddd.IsAllChildsEnabled == true) > 1)
            {
                throw new SharedObjectException(spectrometerList[0].UniqueID, spectrometerList[1].UniqueID, "Spectrum source {0} can not be shared between devices".Fi(Name), spectrometerList[0].Name, spectrometerList[1].Name);
            }

            //Ab Hier ohne nicht-enabled Linked Objekten, da sonst wegen nicht-enabled fehlern auftreten können
            if (!IsParentDeviceEnabled() || !composable.IsParentDeviceEnabled())
            {
                return;
            }

            if (Module != other.Module)
            {
                //Unterschiedliche Module =OK
                return;
            }

            // Same module without multiplexers: only sources under one common enabled device may
            // share it, and then only with the same spectral type.
            if (Multiplexers.Count == 0 && other.Multiplexers.Count == 0)
            {
                //Gleiches Modul, keine Mux, aber mehr als ein Gerät
                if (GetSharedEnabledParentObjectOfType<ISpectrometerDevice>(this, composable) == null)
                {
                    throw new SharedObjectException(UniqueID, other.UniqueID, "module '{0}' without configured multiplexer".Fi(Module.Name), Name, other.Name);
                }
                if (SpectralType != other.SpectralType)
                {
                    throw new SharedObjectException(UniqueID, other.UniqueID, "Spectrum sources {0} and {1} with shared module must have the same spectral type".Fi(Name, other.Name), Name, other.Name);
                }
            }
            else if (Multiplexers.Count > 0 && other.Multiplexers.Count > 0)
            {
                //Gleiches Modul, beide haben MUX
                var isSharedMux = false;
                var device = GetSharedEnabledParentObjectOfType<ISpectrometerDevice>(this, composable);
                if (device != null)
                {
                    if (Multiplexers[0] == other.Multiplexers[0]) //same Multiplexer (when more multiplexer for 1 device are possible this is wrong)
                    {
                        // Sharing the first multiplexer counts as allowed only when the common
                        // device has more than one measurement unit.
                        isSharedMux = device.MeasurementUnits.Count > 1;
                    }
                }
                if (!isSharedMux)
                {
                    if (SpectralType == other.SpectralType)
                    {
                        throw new SharedObjectException(UniqueID, other.UniqueID, "Spectrum sources {0} and {1} with shared module must have different spectral types".Fi(Name, other.Name), Name, other.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the source-level defaults in the mapping, treating a Bypass type as bypass. Each
        /// lamp setting then checks its defaults and, when the lamp is always on, is forced on.
        /// </summary>
        public void SetDefaultBehaviours(bool internalMaximumReferenceSupport, bool isTripleBeam, bool isLampAlwaysOn)
        {
            OperationBehaviourMapping.SpectrumSourceSettings.SetDefaultBehaviours(internalMaximumReferenceSupport, SpectralType == SpectralMeasurementChannelType.Bypass, isTripleBeam);

            foreach (var lampSetting in OperationBehaviourMapping.LampSettings)
            {
                lampSetting.CheckDefaultBehaviours(isLampAlwaysOn);
                if (isLampAlwaysOn)
                {
                    lampSetting.ForceAlwaysOn();
                }
            }
        }

        public void ForceLampAlwaysOn()
        {
            foreach (var lampSetting in OperationBehaviourMapping.LampSettings)
            {
                lampSetting.ForceAlwaysOn();
            }
        }

        /// <summary>
        /// Gives a snapshot of the module settings: ranges and wavelengths are cloned, so later
        /// changes to the source do not affect it. With flash lamps it also holds the time of one
        /// flash of the first flash lamp.
        /// </summary>
        public virtual Data.SpectrumSourceParameter GetModuleParameter()
        {
            var isFlash = FlashLamps.Count > 0;
            var timeForFlash = 0.0;
            if (isFlash)
            {
                timeForFlash = FlashLamps[0].Time4FlashsInMs(1);
            }
            return new Data.SpectrumSourceParameter(UniqueID, ModuleSerial, IntegrationTimeMsWithRange.Clone(),
                AverageWithRange.Clone(), SpectralType, SpectralRange, WavelengthArray.Clone(), isFlash, timeForFlash,
                AdcMax)
            {
                AdcMin = AdcMin,
                ModuleDriverType = Module != null ? Module.ComposableType : ""
            };
        }

        /// <summary>
        /// Applies through the clamping setters, so out-of-range values in the snapshot are
        /// corrected rather than rejected.
        /// </summary>
        public virtual void SetModuleParameter(Data.SpectrumSourceParameter moduleParameter)
        {
            IntegrationTimeMs = moduleParameter.IntegrationTime.Value;
            Average = moduleParameter.Average.Value;
        }

        /// <summary>
        /// Gives every module command in a group of two or more sources the same list of all their
        /// modules; a single source clears the list. Only SpectralSpectrumSource entries are
        /// included.
        /// </summary>
        public void PopulateModulCommands(IList<ISpectrumSourceActionCommand> listSs)
        {
            if (listSs.Count < 2)
            {
                ModuleCommand.ListModulesInActionGroup = null;
            }
            else
            {
                var list = listSs.OfType<SpectralSpectrumSource>().Select(x => x.ModuleCommand.Module).ToList();
                foreach (var ss in listSs)
                {
                    if (ss is SpectralSpectrumSource singleSs)
                    {
                        singleSs.ModuleCommand.ListModulesInActionGroup = list;
                    }
                }
            }
        }

        /// <summary>
        /// Clears values that belong to one physical module, so a copied configuration refills them
        /// from the next module's ranges at Init.
        /// </summary>
        public override void RemoveHardwareSpecificData()
        {
            ReferenceMeasurementAverage = null;
            ReferenceMeasurementModuleIntegrationTimeMs = null;

            SampleMeasurementAverage = null;
            SampleMeasurementModuleIntegrationTimeMs = null;

            ReferenceData = null;
        }
    }
}
