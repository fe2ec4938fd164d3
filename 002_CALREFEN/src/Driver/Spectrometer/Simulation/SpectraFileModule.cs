/*
 * Simulates a spectrometer module that replays spectra from configured dark, minimum reference,
 * maximum reference and sample files. PreSubcomponentsInit creates the four data sets.
 * PostSubcomponentsInit then sets the ADC and integration ranges, takes the wavelength grid from
 * the first file that has data, and loads each set onto that grid with default levels derived from
 * the ADC range. Unless the module is in bypass, it also normalizes the sample against the maximum
 * reference and dark sets. StartMeasurement records an end time and decides once whether minimum
 * and maximum references are swapped. CheckMeasuringAndCreateResult is polled until that end time
 * passes; it then picks a data set by operation behavior, scales it by integration time, fills in
 * jittered temperature and distance, and marks the run finished. AdvertiseAndCheckInternal copies
 * the spectral type from enabled parent spectrum sources.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;
using CALREFEN.IO;
using Action = CALREFEN.Composables.Action.ComposableActionAttribute;

namespace CALREFEN.Driver.Spectrometer.Simulation
{
    [ComposableType(ComposableKind.SpectrometerModule, "Simulation File Module", CompatibleNames = new[] {"Spectra File Module"})]
    public class SpectraFileModule : SpectralModuleBase, ISimulatedModule
    {
        // UTC tick count at which the simulated measurement ends; set in StartMeasurement and
        // compared in CheckMeasuringAndCreateResult.
        private long _measurementEndTimeInTicks;

        // The four data sets are created in PreSubcomponentsInit and filled in
        // PostSubcomponentsInit; GetWavelengthValues needs them to exist already.
        private SpectralSimulData _SampleSpectra;
        private SpectralSimulData _MinRefSpectra;
        private SpectralSimulData _MaxRefSpectra;
        private SpectralSimulData _DarkSpectra;

        // Seeded in PostSubcomponentsInit and used only for the temperature and distance jitter.
        private Random _random;

        // Null until the first StartMeasurement, which computes it once and keeps it; true swaps
        // the minimum and maximum reference sets.
        private bool? _switchMinMaxForTb;

        protected override bool SupportsWaveTraceInHardware => true;

        // The four file properties supply raw energy spectra; at least one of them must hold data,
        // or initialization throws.
        [Property("DarkSpectraData", "Dark compensation", "Data for raw energy", "Dark compensation values", EditorType = EditorType.FileSelection, FileExtensions = new[] {"Spectral Files", "dat;csv;blob"})]
        public NamedByteData DarkData { get; set; }

        [Property("MaxSampleSpectraData", "Maximum reference", "Data for raw energy", "Maximum reference values", EditorType = EditorType.FileSelection, FileExtensions = new[] {"Spectral Files", "dat;csv;blob"})]
        public NamedByteData MaximumReferenceData { get; set; }

        [Property("MinSampleSpectraData", "Minimum reference", "Data for raw energy", "Minimum reference values", EditorType = EditorType.FileSelection, FileExtensions = new[] {"Spectral Files", "dat;csv;blob"})]
        public NamedByteData MinimumReferenceData { get; set; }

        [Property("SampleSpectraData", "Sample", "Data for raw energy", "Sample values", EditorType = EditorType.FileSelection, FileExtensions = new[] {"Spectral Files", "dat;csv;blob"})]
        public NamedByteData SampleData { get; set; }

        [Property(nameof(ModuleSerial), "Serial number", "Simulation", "Serial number of module", "111")]
        public override string ModuleSerial { get; set; }

        [Property("IntegMin", "Integration time minimum", "Simulation", "Integration time in ms", 0.1, 0.01, 100, SortOrder = 10090)]
        public double EepIntegMin { get; set; }

        [Property("IntegMax", "Integration time maximum", "Simulation", "Integration time in ms", 5555, 3, 10000.0, SortOrder = 10093)]
        public double EepIntegMax { get; set; }

        [Property("ADCMax", "ADCMax", "Simulation", "ADCMax_Description", 65535u, SortOrder = 10100)]
        public override uint EepAdcMax { get; set; }

        [Property("ADCMin", "ADCMin", "Simulation", "ADCMin_Description", 0, SortOrder = 10110)]
        public override int EepAdcMin { get; set; }

        [Property(nameof(IntegMsForSimulatedValues), "Integration time", "Simulation", "Integration time in ms for simulated values", 20.0, SortOrder = 10200)]
        public double IntegMsForSimulatedValues { get; set; }

        [Property(nameof(TemperatureInGradForSimulatedValues), "Temperature", "Simulation", "Temperature in grad for simulated values", 46.4, -300, 300, SortOrder = 10300)]
        public double TemperatureInGradForSimulatedValues { get; set; }

        [Property(nameof(IsConstantTemperature), "Temperature is constant", "Simulation", "Simulated temperature is constant", false, SortOrder = 10350)]
        public bool IsConstantTemperature { get; set; }

        [Property(nameof(DistanceInMmForSimulatedValues), "Distance", "Simulation", "Distance in mm for simulated values", 143, -100, 1000, SortOrder = 10400)]
        public int DistanceInMmForSimulatedValues { get; set; }

        [Property(nameof(IsConstantDistance), "Distance is constant", "Simulation", "Simulated distance is constant", false, SortOrder = 10450)]
        public bool IsConstantDistance { get; set; }

        [Property("SimulateMeasuringTime", "SimulateMeasuringTime_Name", "Simulation", "SimulateMeasuringTime_Description", true, SortOrder = 10500)]
        public bool SimulatedMeasuringTime { get; set; }

        public double? SimulatedCheckWavelength { get; set; }

        [Property("CooledNir", "Cooled NIR", "Simulation", "", true, SortOrder = 10550)]
        public override bool IsCooledNir { get; set; }

        [ComposableLink(ComposableKind.SpectrometerFrame, new[] {"Simulation"}, 0, 0, 1)]
        public IComposableCollection<SimSpectrometerFrame> Frames { get; set; }

        // Null when no frame is linked.
        public SimSpectrometerFrame Frame => Frames.FirstOrDefault();

        public SpectraFileModule()
        {
            // Only the None and Software trigger modes are offered.
            _availableTriggerModes = new TriggerModeCollection(new List<TriggerMode>
            {
                TriggerMode.None,
                TriggerMode.Software
            });

            // The file properties start as empty objects rather than null.
            DarkData = new NamedByteData();
            MinimumReferenceData = new NamedByteData();
            MaximumReferenceData = new NamedByteData();
            SampleData = new NamedByteData();

            // Placeholder values; PostSubcomponentsInit overwrites all four calibration entries.
            CalibrationParameter.Add(new Property("Calib_ModuleSerial", typeof(string), "0"));
            CalibrationParameter.Add(new Property("Calib_SerialNo", typeof(string), "0"));
            CalibrationParameter.Add(new Property("Calib_ManufactureDate", typeof(DateTime), DateTime.MinValue));
            CalibrationParameter.Add(new Property("Calib_CalibrationDate", typeof(DateTime), DateTime.MinValue));
        }

        public override void PreSubcomponentsInit()
        {
            base.PreSubcomponentsInit();
            // Passed identically to each of the four data sets.
            var recalcWavelengthsValues = true;

            _SampleSpectra = new SpectralSimulData(UniqueID, recalcWavelengthsValues, Name);
            _MaxRefSpectra = new SpectralSimulData(UniqueID, recalcWavelengthsValues, Name);
            _MinRefSpectra = new SpectralSimulData(UniqueID, recalcWavelengthsValues, Name);
            _DarkSpectra = new SpectralSimulData(UniqueID, recalcWavelengthsValues, Name);
        }


        // Order matters here: GetWavelengthValues loads the selected file and sets the wavelength
        // order before the other sets are loaded onto its grid, and IsInitialized must be true
        // before SetDefaultPara and TransmitPara, which return early otherwise.
        public override bool PostSubcomponentsInit()
        {
            // Mixing the tick count with the hash code gives modules initialized in the same tick
            // different random sequences.
            _random = new Random(Environment.TickCount + GetHashCode());
            _runtimeState = SpectralModuleRuntimeState.Undefined;

            // Min and Max make the range ordered even if the configured bounds are swapped, e.g.
            // EepIntegMin 50 and EepIntegMax 20 give an integration range of 20 to 50 ms.
            MeasurementParameter["ADCMax"].Value = System.Math.Max(EepAdcMax, EepAdcMin);
            MeasurementParameter["ADCMin"].Value = System.Math.Min(EepAdcMax, EepAdcMin);

            var integMin = System.Math.Min(EepIntegMax, EepIntegMin);
            var integMax = System.Math.Max(EepIntegMax, EepIntegMin);
            // Starts at IntegMsForSimulatedValues with a step of 0.01 ms.
            IntegrationTimeMsWithRange = new IntegrationTime(IntegMsForSimulatedValues, integMin, integMax, 0.01);

            // Averages range from 1 to 1000 and start at 1.
            AverageWithRange = new Average(1, 1, 1000);

            // Also returns the default dark, minimum and maximum levels and the device serial
            // found in the chosen file.
            var waveValues = GetWavelengthValues(out var defaultDark, out var defaultMin, out var defaultMax, out var deviceSerial);

            MeasurementParameter["WavelengthArray"].Value = waveValues.GetLine(0);
            MeasurementParameter["ReversedOrder"].Value = _invertedWavelengthOrder;
            MeasurementParameter["ModuleSerial"].Value = ModuleSerial;

            CalibrationParameter["Calib_ModuleSerial"].Value = ModuleSerial;
            var now = CalrefenDateTime.Now;
            CalibrationParameter["Calib_ManufactureDate"].Value = now - new TimeSpan(7, 5, 0, 0);
            CalibrationParameter["Calib_CalibrationDate"].Value = now;

            // The serial is passed by ref through each load, and its final value feeds
            // Calib_SerialNo.
            _DarkSpectra.Load(DarkData, waveValues, IntegMsForSimulatedValues, defaultDark, ref deviceSerial);
            _MinRefSpectra.Load(MinimumReferenceData, waveValues, IntegMsForSimulatedValues, defaultMin, ref deviceSerial);
            _MaxRefSpectra.Load(MaximumReferenceData, waveValues, IntegMsForSimulatedValues, defaultMax, ref deviceSerial);

            // In bypass the sample is loaded with the peak of the first maximum reference spectrum
            // as its default level; otherwise it is loaded and then normalized to energy using the
            // first maximum reference and dark spectra.
            if (IsBypass)
            {
                _SampleSpectra.Load(SampleData, waveValues, IntegMsForSimulatedValues, _MaxRefSpectra.GetFirstValues().Max(), ref deviceSerial);
            }
            else
            {
                _SampleSpectra.Load(SampleData, waveValues, IntegMsForSimulatedValues);
                _SampleSpectra.RecalcNormalizedToEnergy(_MaxRefSpectra.GetFirstValues(), _DarkSpectra.GetFirstValues());
            }

            // if SampleData is not valid but DarkData and MaximumReferenceData are valid then keep the simulated sample values as SampleData
            if (!NamedByteData.HasData(SampleData) && NamedByteData.HasData(DarkData) && NamedByteData.HasData(MaximumReferenceData))
            {
                // Stored under a fixed file name, so on a later initialization SampleData has data
                // and is picked first by GetWavelengthValues.
                var spectralResult = _SampleSpectra.GetAllValues();
                SampleData = spectralResult.SaveAsAspectNamedByteData("SimulatedValues.dat");
            }

            CalibrationParameter["Calib_SerialNo"].Value = GetSimulationDeviceSerial(deviceSerial);

            // If any step below throws, the flag is reset and the module stays in the Undefined
            // runtime state.
            IsInitialized = true;
            try
            {
                SetDefaultPara();
                TransmitPara();
                base.PostSubcomponentsInit();
            }
            catch (Exception)
            {
                IsInitialized = false;
                throw;
            }
            // Idle is reached only after every initialization step succeeded.
            _runtimeState = SpectralModuleRuntimeState.Idle;
            return true;
        }

        // Picks the wavelength grid from the first file with data, checked in the order sample,
        // dark, maximum reference, minimum reference, and throws MissingObjectException when none
        // has data.
        private SpectralArgument GetWavelengthValues(out double defaultDark, out double defaultMin, out double defaultMax, out string deviceSerial)
        {
            SpectralSimulData selectedSpectraValuesObject;
            NamedByteData selectedNamedByteData;
            if (NamedByteData.HasData(SampleData))
            {
                selectedSpectraValuesObject = _SampleSpectra;
                selectedNamedByteData = SampleData;
            }
            else if (NamedByteData.HasData(DarkData))
            {
                selectedSpectraValuesObject = _DarkSpectra;
                selectedNamedByteData = DarkData;
            }
            else if (NamedByteData.HasData(MaximumReferenceData))
            {
                selectedSpectraValuesObject = _MaxRefSpectra;
                selectedNamedByteData = MaximumReferenceData;
            }
            else if (NamedByteData.HasData(MinimumReferenceData))
            {
                selectedSpectraValuesObject = _MinRefSpectra;
                selectedNamedByteData = MinimumReferenceData;
            }
            else
            {
                throw new MissingObjectException(UniqueID, "No valid destination wavelengths", Name);
            }

            selectedSpectraValuesObject.Load(selectedNamedByteData);
            deviceSerial = selectedSpectraValuesObject.DeviceSerial;
            _invertedWavelengthOrder = selectedSpectraValuesObject.InvertedWavelengthOrder;

            // Example with AdcMin 0 and AdcMax 65535: dark default 100, maximum default 0.9 ×
            // 65535 = 58981.5, and the minimum default equals dark, or equals maximum in bypass.
            const double maxSampleRatio = 0.9;
            defaultDark = AdcMin + 100;
            defaultMax = (AdcMax - AdcMin) * maxSampleRatio + AdcMin;
            defaultMin = IsBypass ? defaultMax : defaultDark;

            // The dark default is changed only when the grid came from the sample file, its norm
            // is one of the four listed types, and the sample contains a negative value.
            if (ReferenceEquals(selectedSpectraValuesObject, _SampleSpectra))
            {
                if ((selectedSpectraValuesObject.Norm == SpectrumType.T) ||
                    (selectedSpectraValuesObject.Norm == SpectrumType.AbsoluteIrradiance) ||
                    (selectedSpectraValuesObject.Norm == SpectrumType.TransmissionIrradiance) ||
                    (selectedSpectraValuesObject.Norm == SpectrumType.AbsoluteTransmissionIrradiance))
                {
                    var minValue = selectedSpectraValuesObject.GetAllValues().Min;
                    if (minValue < 0)
                    {
                        if ((selectedSpectraValuesObject.Norm == SpectrumType.T) || (selectedSpectraValuesObject.Norm == SpectrumType.TransmissionIrradiance))
                        {
                            // For T and TransmissionIrradiance the minimum is scaled by 1/100; the
                            // two irradiance norms keep the value as it is.
                            minValue /= 100.0;
                        }
                        // Example with T norm, minimum −5, AdcMin 0 and AdcMax 65535: −5 becomes
                        // −0.05, and (0 − 65535) × −0.05 = 3276.75, which rounds up to a dark
                        // default of 3277.
                        defaultDark = System.Math.Ceiling((AdcMin - AdcMax) * minValue);
                        defaultMin = IsBypass ? defaultMax : defaultDark;
                    }
                }
            }

            return selectedSpectraValuesObject.GetWaves();
        }


        // Sets the integration time to IntegMsForSimulatedValues, raised to the range minimum if
        // lower, and sets averages to the range minimum.
        private void SetDefaultPara()
        {
            if (!IsInitialized) { return; }

            IntegrationTimeMsWithRange.Value = System.Math.Max(IntegrationTimeMsWithRange.Min, IntegMsForSimulatedValues);
            AverageWithRange.Value = AverageWithRange.Min;
        }


        // Copies cloned values only for names already present in MeasurementParameter; unknown
        // names are ignored, and a null collection throws.
        public override void PrepareMeasurement(Guid callerId, PropertyCollection param)
        {
            if (param == null)
            {
                throw new ArgumentNullException("param".Localize());
            }

            foreach (Property prop in param)
            {
                if (MeasurementParameter.Contains(prop.Name))
                {
                    MeasurementParameter[prop.Name].Value = param[prop.Name].Clone().Value;
                }
            }
            TransmitPara();
        }

        public override void StartMeasurement(Guid callerId)
        {
            if (!IsInitialized)
            {
                throw new NotInitializedException(UniqueID, nameof(StartMeasurement), Name);
            }

            // One millisecond is 10000 ticks, e.g. 4 averages × 20 ms = 80 ms = 800000 ticks.
            var measurementTimeInTicks = (long)(AverageWithRange.Value * IntegrationTimeMsWithRange.Value * 10000);
            _measurementEndTimeInTicks = CalrefenDateTime.UtcNow.Ticks + measurementTimeInTicks;

            // Computed on the first start only; later starts reuse the stored decision.
            if (_switchMinMaxForTb == null)
            {
                // Modules whose spectral type is not Reflection never swap the references.
                if (SpectralType != SpectralMeasurementChannelType.Reflection)
                {
                    _switchMinMaxForTb = false;
                }
                else
                {
                    var parentSpectralMeasruementUnits = new List<ISpectralMeasurementUnit>();
                    GetConnectedParentObjectsOfType<ISpectralMeasurementUnit, ISpectralMeasurementUnit>(this, parentSpectralMeasruementUnits);
                    // Swaps when any enabled parent spectral measurement unit supports reflection,
                    // transmission and bypass results at the same time.
                    _switchMinMaxForTb = parentSpectralMeasruementUnits.Any(smu => smu.IsEnabled && smu.SupportResultValuesFor(SpectralMeasurementChannelType.Reflection) > 0 && smu.SupportResultValuesFor(SpectralMeasurementChannelType.Transmission) > 0 && smu.SupportResultValuesFor(SpectralMeasurementChannelType.Bypass) > 0);
                }
            }

            _runtimeState = SpectralModuleRuntimeState.Measuring;
        }

        // Back in Idle, a following CheckMeasuringAndCreateResult throws until the next
        // StartMeasurement.
        public override void StopMeasurement(Guid callerId)
        {
            _runtimeState = SpectralModuleRuntimeState.Idle;
        }

        // Meant to be polled: it throws when no measurement was started, returns at once when
        // already finished, and returns without a result while the simulated measuring time has
        // not yet elapsed.
        public override void CheckMeasuringAndCreateResult(Guid callerId)
        {
            if ((_runtimeState == SpectralModuleRuntimeState.Undefined) || (_runtimeState == SpectralModuleRuntimeState.Idle))
            {
                throw new DataServiceException(UniqueID, "No measurement running.", Name);
            }

            if (_runtimeState == SpectralModuleRuntimeState.Finished)
            {
                return;
            }

            if (SimulatedMeasuringTime)
            {
                // The 1 ms sleep slows down tight polling loops while waiting for the end time.
                Thread.Sleep(1);
                if (CalrefenDateTime.UtcNow.Ticks < _measurementEndTimeInTicks)
                {
                    return;
                }
            }

            // Calculate spectral values
            SpectralSimulData spectraValues;

            // With the swap active, a minimum reference request returns the maximum reference set
            // and the other way round.
            if (OperationBehavior == SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour)
            {
                spectraValues = _switchMinMaxForTb.GetValueOrDefault() ? _MaxRefSpectra : _MinRefSpectra;
            }
            else if (OperationBehavior == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern)
            {
                spectraValues = _switchMinMaxForTb.GetValueOrDefault() ? _MinRefSpectra : _MaxRefSpectra;
            }
            else if (OperationBehavior == SpectralOperationBehavior.DarkMeasurementBehaviour)
            {
                spectraValues = _DarkSpectra;
            }
            else if (OperationBehavior == SpectralOperationBehavior.NativeSample && CalledByBypass(_callerIdParent))
            {
                spectraValues = _MaxRefSpectra;
            }
            else
            {
                spectraValues = _SampleSpectra;
            }

            // The start time indicates the time when the measurement was initiated.
            var start = (UseLocalTime ? CalrefenDateTime.Now : CalrefenDateTime.UtcNow).AddMilliseconds(-IntegrationTimeMsWithRange.Value * AverageWithRange.Value);
            // The start time is set back by integration time × averages, so it marks the beginning
            // of the simulated acquisition.
            _result = new Spectrum(spectraValues.GetNextValues(), WavelengthArray, start);

            // Written before the integration time scaling below, so the raw spectrum holds the
            // values as loaded from the data set.
            WriteRawSpectrum();

            // Emulate IntegrationTime and ADCMin
            var multTimeFactor = IntegrationTimeMsWithRange.Value / IntegMsForSimulatedValues;
            // The factor is the ratio of current to simulated integration time, applied above
            // AdcMin; e.g. 40 ms against 20 ms gives factor 2, and with AdcMin 0 a value of 1000
            // becomes 2000.
            var result = _result.Data[0];
            for (var i = 0; i < result.Length; ++i)
            {
                result[i] = (AdcMin + multTimeFactor * (result[i] - AdcMin));
            }

            Debug.Assert(result.All(i => i >= AdcMin && AdcMax >= i));

            // Set meta values
            StatusFlags = SpectralStatusFlags.None; // 2^16, set status to "energy ok"
            // The temperature lies in [base, base + 2) unless it is held constant.
            Temperature = (float) (TemperatureInGradForSimulatedValues + (IsConstantTemperature ? 0 : _random.NextDouble() * 2)); // Random temperature in range of 2 K
            // Truncating to int gives whole millimetres from the base up to base + 4, e.g. 143 +
            // 4.7 = 147.
            DistanceInMm = (int) (DistanceInMmForSimulatedValues + (IsConstantDistance ? 0 : _random.NextDouble() * 5)); // Random distance in range of 5 mm

            // Finished makes later polls return at once until the next StartMeasurement.
            _runtimeState = SpectralModuleRuntimeState.Finished;
        }

        // Sends nothing to hardware; it only reports whether the module is initialized.
        private bool TransmitPara()
        {
            if (!IsInitialized)
            {
                return false;
            }

            return true;
        }

        // There is no clock to synchronize in the simulation, so this reports success.
        public override bool SynchronizeTime()
        {
            return true;
        }

        // Copies the spectral type from enabled parent spectrum sources and throws
        // SharedObjectException when more than one bypass parent, or more than one non-bypass
        // parent, is connected.
        protected override void AdvertiseAndCheckInternal(IComposable composable)
        {
            // Runs for any SpectraFileModule being advertised, not only this instance.
            if (!(composable is SpectraFileModule)) { return; }

            // check if the parent objects have the same connection type and whether there is a wrong module simulation
            var parentSrcs = new List<ISpectrumSource>();
            GetConnectedParentObjectsOfType<ISpectrumSource, ISpectrumSource>(this, parentSrcs);
            // Sources whose parent device is disabled are ignored, and with none left the spectral
            // type is not changed.
            parentSrcs = parentSrcs.Where(x => x.IsParentDeviceEnabled()).ToList();
            if (parentSrcs.Count == 0) { return; }

            var parentSupportMultipleReferenceSrcs = parentSrcs.Where(x => x.SpectralType == SpectralMeasurementChannelType.Bypass).ToList();
            if (parentSupportMultipleReferenceSrcs.Count > 0)
            {
                if (parentSupportMultipleReferenceSrcs.Count > 1)
                {
                    throw new SharedObjectException(parentSupportMultipleReferenceSrcs[0].UniqueID,
                                                    parentSupportMultipleReferenceSrcs[1].UniqueID,
                                                    $"spectrometer module '{Name}', maybe a switch to non-file simulation module will fix it",
                                                    parentSupportMultipleReferenceSrcs[0].Name,
                                                    parentSupportMultipleReferenceSrcs[1].Name);
                }

                SpectralType = parentSupportMultipleReferenceSrcs[0].SpectralType;
            }

            // Evaluated after the bypass case, so a non-bypass parent sets the final spectral type
            // when both kinds are present.
            parentSupportMultipleReferenceSrcs = parentSrcs.Where(x => x.SpectralType != SpectralMeasurementChannelType.Bypass).ToList();
            if (parentSupportMultipleReferenceSrcs.Count > 0)
            {
                if (parentSupportMultipleReferenceSrcs.Count > 1)
                {
                    throw new SharedObjectException(parentSupportMultipleReferenceSrcs[0].UniqueID,
                                                    parentSupportMultipleReferenceSrcs[1].UniqueID,
                                                    $"spectrometer module '{Name}', maybe a switch to non-file simulation module will fix it",
                                                    parentSupportMultipleReferenceSrcs[0].Name,
                                                    parentSupportMultipleReferenceSrcs[1].Name);
                }

                SpectralType = parentSupportMultipleReferenceSrcs[0].SpectralType;
            }
        }
    }
}
