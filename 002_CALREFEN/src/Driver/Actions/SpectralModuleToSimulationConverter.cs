/*
 * Turns a real spectral module into a simulated one. ConvertToSimulation first relaxes the
 * critical thresholds on the parent measurement unit, then lets ConvertToSimModule swap the
 * module's type through the context. ConvertToSimModule copies the cooling flag and serials, and
 * picks a wavelength source in this order: stored aspect reference data that holds a spectrum,
 * then the module's own wavelength array, then a fixed range taken from SpectralRange.
 * ConvertToFileModule is called by the spectrum source converter instead. It builds a file-backed
 * simulation module from a six-slot reference array and the sample history, and writes each part
 * as aspect byte data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.IO;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Driver.Spectrometer.Simulation;
using CALREFEN.Composables;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver.Spectrometer.Centaurus;
using CALREFEN.Driver.MeasurementUnits;
using CALREFEN.IO.Aspect;
using CALREFEN.IO.Extensions;

namespace CALREFEN.Driver.Actions
{
    /// <summary>
    /// The attribute ties this converter to ComposableKind.SpectrometerModule.
    /// </summary>
    [ComposableToSimulationConverterAttribute(ComposableKind.SpectrometerModule)]
    public class SpectralModuleToSimulationConverter : IComposableToSimulationConverter
    {
        /// <summary>
        /// This is a pure type check: any composable implementing ISimulatedModule already counts
        /// as simulated, and nothing is inspected beyond that.
        /// </summary>
        public bool IsSimulation(IComposable composable, ConvertToSimulationContext context)
        {
            return composable is ISimulatedModule;
        }

        public virtual IComposable ConvertToSimulation(IComposable composable, ConvertToSimulationContext context)
        {
            // The cast throws InvalidCastException for anything that is not an ISpectralModule, so
            // callers must only pass spectral modules.
            var module = (ISpectralModule)composable;

            // This is the nearest spectral measurement unit among the module's ancestors. When
            // there is none, no threshold changes and the device serial passed on is null.
            var parentMeasurementUnit = module.FindParentComponentsOfTypeRecursive<ISpectralMeasurementUnit>().FirstOrDefault();
            if (parentMeasurementUnit != null)
            {
                // This only raises the value, never lowers it: 40 becomes 100, while 250 stays
                // 250.
                parentMeasurementUnit.CriticalIntegrationTime = System.Math.Max(100, parentMeasurementUnit.CriticalIntegrationTime);
                if (parentMeasurementUnit.VerifyBlackLevel)
                {
                    // The black level floor of 0.2 applies only when black level verification is
                    // on; otherwise CriticalBlackLevelPercent keeps its value.
                    parentMeasurementUnit.CriticalBlackLevelPercent = System.Math.Max(0.2, parentMeasurementUnit.CriticalBlackLevelPercent);
                }
            }

            var simModule = ConvertToSimModule(module, parentMeasurementUnit?.DeviceSerial, context);
            var defaultValues = new SimSpectrometerModule(); // eep adc are readonly and therefore not updated by deserialization
            // Both ADC bounds are taken from a freshly constructed instance, so the simulated
            // module always ends up with the class defaults whatever the converted module held.
            simModule.EepAdcMax = defaultValues.EepAdcMax;
            simModule.EepAdcMin = defaultValues.EepAdcMin;
            return simModule;
        }
        
        /// <summary>
        /// Combined ranges span the union of their parts: for example, Nirs32 joins Nirs2's lower
        /// bound 350 with Nirs3's upper bound 1690. UNKNOWN and NirPo get the widest span, 150 to
        /// 1690. The method is public and also serves as the fallback at the end of
        /// ConvertToSimModule.
        /// </summary>
        public static void SpectralRangeToWavelengthRange(SimSpectrometerModule simModule)
        {
            switch (simModule.SpectralRange)
            {
                case SpectralRange.Nirs3:
                    simModule.MinWavelength = 950;
                    simModule.MaxWavelength = 1690;
                    break;
                case SpectralRange.Nirs2:
                    simModule.MinWavelength = 350;
                    simModule.MaxWavelength = 1050;
                    break;
                case SpectralRange.Nirs1:
                    simModule.MinWavelength = 150;
                    simModule.MaxWavelength = 450;
                    break;
                case SpectralRange.Nirs32:
                    simModule.MinWavelength = 350;
                    simModule.MaxWavelength = 1690;
                    break;
                case SpectralRange.Nirs12:
                    simModule.MinWavelength = 150;
                    simModule.MaxWavelength = 1050;
                    break;
                case SpectralRange.UNKNOWN:
                case SpectralRange.NirPo:
                    simModule.MinWavelength = 150;
                    simModule.MaxWavelength = 1690;
                    break;

                // Any other range leaves MinWavelength and MaxWavelength exactly as they were.
                default:
                    break;
            }
        }
        
        /// <summary>
        /// The result is the same object graph node after ChangeType, filled with serials and a
        /// wavelength source. A serial is always set on the path that reaches the final return.
        /// </summary>
        private static SimSpectrometerModule ConvertToSimModule(ISpectralModule module, string deviceSerial, ConvertToSimulationContext context)
        {
            // Spectral frames below the module are handed to the context before the module itself
            // changes type.
            context.EnsureSimulatedComposable(module.SearchChildren<SpectralFrameBase>());

            // ss is the first spectrum source parent and mu is that source's first measurement
            // unit parent; either may be null, and mu is null whenever ss is.
            var ss = module.ParentComponents.Values.OfType<ISpectrumSource>().FirstOrDefault();
            var mu = ss != null ? ss.ParentComponents.Values.OfType<IMeasurementUnit>().FirstOrDefault() : null;

            // The type name passed to ChangeType decides the simulation class, so GARMERIO modules
            // get their own simulation type.
            var isGarmerioModule = DriverComposableFactory.IsGarmerioComponent(module);
            string newTypeName = isGarmerioModule ? "GARMERIO Simulation Module" : "Simulation";

            // The cast assumes ChangeType yields a SimSpectrometerModule for both type names.
            var simModule = (SimSpectrometerModule)context.ChangeType(module, newTypeName);

            simModule.IsCooledNir = module.IsCooledNir;
            var isOfrOrBypass =
                mu is Ofr104MeasurementUnit ||
                mu is TripleBeamStandardUnit ||
                mu is GarmerioReflectionTransmissionMeasurementUnit;
            var isInternalReference = ss != null &&
                                      ss.SpectralType == SpectralMeasurementChannelType.Bypass;
            // The swap happens only for a bypass channel under one of the three listed unit
            // classes. For example, min 10 and max 90 become min 90 and max 10.
            if (isOfrOrBypass && isInternalReference)
            {
                var min = simModule.SimulatedMinLevel;
                var max = simModule.SimulatedMaxLevel;
                simModule.SimulatedMinLevel = max;
                simModule.SimulatedMaxLevel = min;
            }

            if (module is CenSpectrometerModule cenModule)
            {
                // This makes the slot 0-based: Index 1 gives slot 0 and Index 3 gives slot 2,
                // while Index 0 or below is clamped to slot 0.
                simModule.SlotIndex = System.Math.Max(cenModule.Index, 1) - 1;
            }

            simModule.ModuleSerial = module.ModuleSerial;
            simModule.DeviceSerial = deviceSerial;

            // This is the reference data of the spectrum source, or null when there is no parent
            // source.
            var aspectReferences = ss?.ReferenceData;

            if (aspectReferences != null && !aspectReferences.IsEmpty)
            {
                using (var persistence = new AspectFilePersistence())
                {
                    // The reference bytes are written to a temporary file, because
                    // AspectFilePersistence reads from Filename.
                    persistence.Filename = aspectReferences.SaveToTempDir();

                    try
                    {
                        // The finally block deletes the temporary file even when Read throws or
                        // the early return below is taken.
                        persistence.Read();

                        if (simModule.ModuleSerial == null)
                        {
                            // The module serial is filled from the file metadata only when the
                            // module had none; leading zeros are trimmed first.
                            simModule.ModuleSerial = persistence.MetaDataBase.InfoShort.TrimLeadingZeros();
                        }

                        if (persistence.Spectra.FirstOrDefault() != null)
                        {
                            // When the file holds at least one spectrum, a clone of the reference
                            // data becomes the wavelength source. The return then skips both the
                            // wavelength-array fallback and the hash-code serial below.
                            simModule.WavelengthArraySource = (NamedByteData)aspectReferences.Clone();
                            return simModule;
                        }
                    }
                    finally
                    {
                        CalrefenFile.Delete(persistence.Filename);
                    }
                }
            }

            // An empty array is treated like a missing one and falls back to the fixed range of
            // the spectral range.
            if (module.WavelengthArray != null &&
                module.WavelengthArray.Length > 0)
            {
                simModule.WavelengthArray = module.WavelengthArray;
            } else {
                SpectralRangeToWavelengthRange(simModule);
            }

            if (simModule.ModuleSerial == null)
            {
                // This is the last resort, so ModuleSerial is never left null on this path.
                simModule.ModuleSerial = simModule.GetHashCode().ToString();
            }

            return simModule;
        }

        /// <summary>
        /// references is expected to hold six slots indexed by ReferenceBufferIndex; a null array
        /// or any other length is treated as having no references. The dark, minimum and maximum
        /// external references are handled in that order. A later one overwrites the module serial
        /// and Calib_SerialNo, so the maximum reference wins whenever it carries them.
        /// </summary>
        public static IComposable ConvertToFileModule(ISpectralModule module, IList<SpectralChannelData> spectrumSourceHistory, Spectrum[] references, Spectrum[] sampleReferences, ConvertToSimulationContext context)
        {
            var simModule = (SpectraFileModule)context.ChangeType(module, "Simulation File Module");
            var hasReferences = references?.Length == 6;
            var hasSpectrumSources = spectrumSourceHistory != null && spectrumSourceHistory.Any(x => x != null);
            var isBypass = module.IsBypass;
            simModule.IsCooledNir = module.IsCooledNir;

            if (hasReferences)
            {
                Spectrum bestFitReference = null;
                var maxRefIntIndex = (int) ReferenceBufferIndex.MaxRefInt;
                var maxRefIntReference = references[maxRefIntIndex];
                // A bypass module with sample references and a non-blank internal max reference
                // makes that internal max the candidate for the external references. A reference
                // is blank when both its minimum and maximum are 0. Setting hasSpectrumSources to
                // false also drops the history, so the sample is later taken from the maximum
                // reference.
                if (isBypass &&
                    sampleReferences != null && maxRefIntReference != null &&
                    (maxRefIntReference.GetMinValue() != 0 || maxRefIntReference.GetMaxValue() != 0))
                {
                    bestFitReference = maxRefIntReference; // for bypass compare first with internal max
                    hasSpectrumSources = false;
                }

                var darkReference = references[(int) ReferenceBufferIndex.Dark];
                if (darkReference != null)
                {
                    simModule.DarkData =
                        darkReference.SaveAsAspectNamedByteData("DarkReference.dat");

                    var moduleInfoSerialNumber = darkReference.ExtendedInfo?.ListMetaInfoModule.FirstOrDefault()?.SerialNumber;
                    if (!string.IsNullOrEmpty(moduleInfoSerialNumber))
                    {
                        simModule.ModuleSerial = moduleInfoSerialNumber;
                    }
                    var deviceSerial = darkReference.ExtendedInfo?.DeviceSerial;
                    if (!string.IsNullOrEmpty(deviceSerial))
                    {
                        simModule.CalibrationParameter["Calib_SerialNo"].Value = deviceSerial;
                    }
                }

                var minRefExtIndex = (int) ReferenceBufferIndex.MinRefExt;
                var minRefExtReference = references[minRefExtIndex];
                // bestFitReference is only non-null when sampleReferences was non-null, so
                // indexing sampleReferences here is guarded by the branch above.
                if (bestFitReference != null && sampleReferences[minRefExtIndex] != null)
                {
                    // This may replace the minimum reference with the internal max when the
                    // internal max was taken closer in time to the sample reference.
                    UpdateBestFitReference(ref minRefExtReference, bestFitReference, sampleReferences[minRefExtIndex]);
                }

                if (minRefExtReference != null)
                {
                    simModule.MinimumReferenceData =
                        minRefExtReference.SaveAsAspectNamedByteData("MinimumReference.dat");

                    var moduleInfoSerialNumber = minRefExtReference.ExtendedInfo?.ListMetaInfoModule.FirstOrDefault()?.SerialNumber;
                    if (!string.IsNullOrEmpty(moduleInfoSerialNumber))
                    {
                        simModule.ModuleSerial = moduleInfoSerialNumber;
                    }
                    var deviceSerial = minRefExtReference.ExtendedInfo?.DeviceSerial;
                    if (!string.IsNullOrEmpty(deviceSerial))
                    {
                        simModule.CalibrationParameter["Calib_SerialNo"].Value = deviceSerial;
                    }
                }

                var maxRefExtIndex = (int) ReferenceBufferIndex.MaxRefExt;
                var maxRefExtReference =
                    references[maxRefExtIndex];
                if (bestFitReference != null && sampleReferences[maxRefExtIndex] != null)
                {
                    UpdateBestFitReference(ref maxRefExtReference, bestFitReference, sampleReferences[maxRefExtIndex]);
                }
                if (maxRefExtReference != null)
                {
                    simModule.MaximumReferenceData =
                        maxRefExtReference.SaveAsAspectNamedByteData("MaximumReference.dat");

                    var moduleInfoSerialNumber = maxRefExtReference.ExtendedInfo?.ListMetaInfoModule.FirstOrDefault()?.SerialNumber;
                    if (!string.IsNullOrEmpty(moduleInfoSerialNumber))
                    {
                        simModule.ModuleSerial = moduleInfoSerialNumber;
                    }
                    var deviceSerial = maxRefExtReference.ExtendedInfo?.DeviceSerial;
                    if (!string.IsNullOrEmpty(deviceSerial))
                    {
                        simModule.CalibrationParameter["Calib_SerialNo"].Value = deviceSerial;
                    }

                    // Without history, a bypass module reuses the maximum reference, possibly
                    // replaced by the internal max, as its sample data.
                    if (isBypass && !hasSpectrumSources)
                    {
                        simModule.SampleData = maxRefExtReference.SaveAsAspectNamedByteData("Sample.dat");
                    }
                }
            }

            // Entries with data are concatenated row by row: two entries with 3 and 2 rows give 5
            // rows. Wavelength, device serial, module info and type come from the first entry that
            // supplies each one, and a module info list only counts when it is non-empty.
            if (hasSpectrumSources)
            {
                var spectrumData = new List<double[]>();
                double[] wavelength = null;
                string deviceSerial = null;
                SpectrumType? type = null;
                List<ModuleInformation> moduleInfo = null;
                
                foreach (var spectrum in
                    spectrumSourceHistory.Where(x => x?.Data != null).Select(y => y.Data))
                {
                    if (wavelength == null)
                    {
                        wavelength = spectrum.WavelengthArray;
                    }

                    if (deviceSerial == null)
                    {
                        deviceSerial = spectrum.ExtendedInfo?.DeviceSerial;
                    }
                    
                    if (moduleInfo == null)
                    {
                        if (spectrum.ExtendedInfo.ListMetaInfoModule?.Count > 0)
                        {
                            moduleInfo = spectrum.ExtendedInfo.ListMetaInfoModule;
                        }
                    }
                    
                    if (!type.HasValue && spectrum.Type != SpectrumType.Unknown)
                    {
                        type = spectrum.Type;
                    }

                    spectrumData.AddRange(spectrum.Data);
                }

                // If no entry had data, SampleData is left untouched.
                if (spectrumData.Any())
                {
                    var spectrumWithMetaInfo = new Spectrum(spectrumData.ToArray(), wavelength);
                    spectrumWithMetaInfo.ExtendedInfo.DeviceSerial = deviceSerial;
                    if (moduleInfo != null)
                    {
                        spectrumWithMetaInfo.ExtendedInfo.ListMetaInfoModule = moduleInfo;
                    }

                    if (type.HasValue)
                    {
                        spectrumWithMetaInfo.Type = type.Value;
                    }

                    simModule.SampleData = spectrumWithMetaInfo.SaveAsAspectNamedByteData("Sample.dat");
                }
            }

            return simModule;
        }

        /// <summary>
        /// reference is replaced by newInternalMax unless it is non-null, non-blank and strictly
        /// closer in time to the sample reference. For example, with the sample 2000 ms from the
        /// internal max and 500 ms from the reference, the reference is kept; on a tie the
        /// reference is also kept.
        /// </summary>
        private static void UpdateBestFitReference(ref Spectrum reference, Spectrum newInternalMax, Spectrum sampleReferences)
        {
            var useNewMaxInt = true;

            if (reference != null &&
                (reference.GetMinValue() != 0 || reference.GetMaxValue() != 0))
            {
                var dTimeMaxInt = sampleReferences.TimeStamp - newInternalMax.TimeStamp;
                var dTimeMax = sampleReferences.TimeStamp - reference.TimeStamp;
                useNewMaxInt = System.Math.Abs(dTimeMaxInt.TotalMilliseconds) < System.Math.Abs(dTimeMax.TotalMilliseconds);
            }

            if (useNewMaxInt)
            {
                reference = newInternalMax;
            }
        }
    }
}
