/*
 * Keeps four compensation buffers (dark, minimum reference, maximum reference, sample) for one
 * spectrum source and moves their reference spectra to and from a serialized spectral file,
 * streams, byte blobs and spectrum collections. Saving takes one clone per reference cycle from
 * the buffers, stacks all their rows into one matrix and encodes per-cycle metadata as
 * separator-joined lines in the file's long info text. Loading parses that text and matrix back
 * and checks module serial, scan shape and wavelengths. It then cuts the rows into cycles and
 * writes each into the buffer or Dark slot that its cycle index names. Files with six cycles and
 * an older nine-cycle layout are both read, while the public save methods write six. Buffers,
 * wavelengths and row count come from the source given to the constructor or Reset, and every load
 * checks incoming data against them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.Driver.Spectrometer
{
    /// <summary>
    /// An instance is bound to one ISpectrumSource at a time; Reset rebuilds all buffers, so
    /// references loaded before it are dropped and have to be loaded again.
    /// </summary>
    public class SpectrumSourceCompensation
    {
        #region Members

        /// <summary>
        /// Cycle count of the older file layout; files with this many cycles are routed through
        /// AssignValuesToBuffersOld, which stores cycles 0 to 4 and 7.
        /// </summary>
        private const int ReferenceCyclesOld = 9;
        /// <summary>
        /// Cycle count of the current layout: the count written on save, the count GetReferences
        /// returns and the exact count the SpectrumSourceCompensationData loader requires. Cycle i
        /// is cast to ReferenceBufferIndex, so file order follows that enum's numbering.
        /// </summary>
        private const int ReferenceCycles = 6;
        /// <summary>
        /// Taken from the compensation info; compared against the file's short info on load and
        /// written as short info and module number on save.
        /// </summary>
        private string _moduleSerial;
        /// <summary>
        /// Written as the serial number of saved reference files; loads do not compare it.
        /// </summary>
        private string _deviceSerial;

        /// <summary>
        /// Serves the dark behaviour; when a dark cycle is loaded, its spectrum also becomes the
        /// sample buffer's Dark.
        /// </summary>
        public ModuleCompensationBuffer BufferDarkTimeLast;
        public ModuleCompensationBuffer BufferMinRef;
        /// <summary>
        /// Holds the external maximum reference together with its own Dark; on a Transmission
        /// channel with SwitchExternalMinAndMaxRefForTransmission set, current-layout loads store
        /// null in both.
        /// </summary>
        public ModuleCompensationBuffer BufferMaxRef;
        /// <summary>
        /// Serves the unknown and sample behaviours; on a bypass channel it also carries the
        /// internal maximum reference cycle (MaxRefInt).
        /// </summary>
        public ModuleCompensationBuffer BufferSample;

        /// <summary>
        /// Wavelength axis of the source; its length is the scan length a loaded file must have,
        /// and each loaded wavelength must lie within 0.01 of the matching entry.
        /// </summary>
        private double[] _wavelengths;
        /// <summary>
        /// Rows per spectrum; a file's scan count divided by this gives its cycle count, e.g. 12
        /// scans with 2 rows give 6 cycles.
        /// </summary>
        private int _resultRows;

        #endregion

        #region Properties

        public ISpectrumSource SpectrumSource { get; private set; }

        /// <summary>
        /// Set only in the constructor, so it survives Reset. On a Transmission channel it removes
        /// the maximum reference from the choice in GetBuffer4ReferenceParameter and makes
        /// current-layout loads store null for it and its dark.
        /// </summary>
        public bool SwitchExternalMinAndMaxRefForTransmission { get; private set; }

        /// <summary>
        /// Decides whether the internal maximum reference cycle is saved with data and which source
        /// type a loaded file must carry.
        /// </summary>
        public bool IsBypass { get; private set; }

        /// <summary>
        /// Set by LoadReferences(NamedByteData) when data was present but could not be assigned;
        /// cleared by Reset and at the start of each such load.
        /// </summary>
        public bool NonMatchingReferenceDuringLastLoad { get; private set; }

        public string ModuleSerial => _moduleSerial;

        public double[] Wavelengths => _wavelengths;

        #endregion

        #region öffentliche Methoden

        /// <summary>
        /// Initializer
        /// </summary>
        public SpectrumSourceCompensation(ISpectrumSource ss, IReferenceMeasurementVerificationSettings referenceVerification, bool switchExternalMinAndMaxRefForTransmission, IInterpolationSettings iis)
        {
            // The switch is stored once here; Reset then builds the buffers and caches source
            // data, and can run again later without touching the switch.
            SwitchExternalMinAndMaxRefForTransmission = switchExternalMinAndMaxRefForTransmission;
            Reset(ss, referenceVerification, iis);
        }

        /// <summary>
        /// Rebinds to a source: new, empty buffers replace the old ones, so loaded references are
        /// lost, and wavelengths, row count and the last-load flag are refreshed.
        /// </summary>
        public void Reset(ISpectrumSource ss, IReferenceMeasurementVerificationSettings referenceVerification, IInterpolationSettings iis)
        {
            IsBypass = ss.SpectralType == SpectralMeasurementChannelType.Bypass;
            InitBuffers(ss, referenceVerification, iis);
            // The cast needs WavelengthArray to be a double[] at runtime.
            _wavelengths = (double[])ss.WavelengthArray;
            _resultRows = ss.ResultRows;
            SpectrumSource = ss;
            NonMatchingReferenceDuringLastLoad = false;
        }

        /// <summary>
        /// Pushes new verification and interpolation settings into the existing buffers instead of
        /// rebuilding them, so loaded references stay in place; null buffers are skipped.
        /// </summary>
        public void UpdateReferenceVerification(ISpectrumSource ss, IReferenceMeasurementVerificationSettings referenceVerification, IInterpolationSettings iis)
        {
            BufferDarkTimeLast?.UpdateReferenceVerification(referenceVerification, ss.CompensationInfo, iis);
            BufferMinRef?.UpdateReferenceVerification(referenceVerification, ss.CompensationInfo, iis);
            BufferMaxRef?.UpdateReferenceVerification(referenceVerification, ss.CompensationInfo, iis);
            BufferSample?.UpdateReferenceVerification(referenceVerification, ss.CompensationInfo, iis);
        }

        /// <summary>
        /// Two maximum-reference behaviours share BufferMaxRef, and unknown and sample share
        /// BufferSample; any other behaviour yields null, which callers have to check.
        /// </summary>
        public ModuleCompensationBuffer GetCompensationBuffer(SpectralOperationBehavior behaviour)
        {
            switch (behaviour)
            {
                case SpectralOperationBehavior.DarkMeasurementBehaviour:
                    return BufferDarkTimeLast;
                case SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour:
                    return BufferMinRef;
                case SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern:
                case SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour:
                    return BufferMaxRef;
                case SpectralOperationBehavior.UnknownBehaviour:
                case SpectralOperationBehavior.SampleMeasurementBehaviour:
                    return BufferSample;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Creates one buffer per role, each tagged with its own behaviour and sharing the source's
        /// compensation info, range, type, id, name and settings. The maximum buffer gets the
        /// internal maximum behaviour and the sample buffer the unknown behaviour.
        /// </summary>
        private void InitBuffers(ISpectrumSource ss, IReferenceMeasurementVerificationSettings referenceVerification, IInterpolationSettings iis)
        {
            var ci = ss.CompensationInfo;
            BufferDarkTimeLast = new ModuleCompensationBuffer(ci, ss.SpectralRange, referenceVerification, ss.SpectralType, ss.UniqueID, ss.Name, SpectralOperationBehavior.DarkMeasurementBehaviour, iis);
            BufferMinRef = new ModuleCompensationBuffer(ci, ss.SpectralRange, referenceVerification, ss.SpectralType, ss.UniqueID, ss.Name, SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour, iis);
            BufferMaxRef = new ModuleCompensationBuffer(ci, ss.SpectralRange, referenceVerification, ss.SpectralType, ss.UniqueID, ss.Name, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern, iis);
            BufferSample = new ModuleCompensationBuffer(ci, ss.SpectralRange, referenceVerification, ss.SpectralType, ss.UniqueID, ss.Name, SpectralOperationBehavior.UnknownBehaviour, iis);
            this._moduleSerial = ci.ModuleSerial;
            this._deviceSerial = ss.DeviceSerial;

            // ADC limits come from the module, so they are copied only once the source reports it
            // is initialized; otherwise the new buffers keep their own defaults.
            if (!ss.IsInitialized)
            {
                return;
            }
            // Walking every enum value reaches each buffer through GetCompensationBuffer; a buffer
            // mapped by several behaviours just gets the same limits again, and values that map to
            // null are skipped.
            foreach (SpectralOperationBehavior behaviour in Enum.GetValues(typeof(SpectralOperationBehavior)))
            {
                var b = GetCompensationBuffer(behaviour);
                if (b != null)
                {
                    b.AdcMax = ss.Module.AdcMax;
                    b.AdcMin = ss.Module.AdcMin;
                }
            }
        }

        public void ResetReferences()
        {
            AssignValuesToBuffers(this, null, SpectralMeasurementChannelType.Unspecified, null, null, null, null, null, null, null, null, null, null, null);
        }

        /// <summary>
        /// Checks in order: module serial, scan shape (scan length equals wavelength count, cycle
        /// count 6 or 9), one metadata entry per cycle, wavelengths within 0.01, then assignment.
        /// Returns false at the first failed check; parser and metadata exceptions are not caught
        /// here.
        /// </summary>
        public static bool LoadReferences(SpectrumSourceCompensation ssCompensation, NamedByteData reference, out bool hasMatchingSerial)
        {
            AspectMetaData amd = new AspectMetaData();
            AspectParser ap = new AspectParser(new MemoryStream(reference.Data), amd, null);
            ap.Parse();

            // The out flag is set before any other check, so it stays meaningful when a later
            // check fails.
            hasMatchingSerial = HasMatchingSerial(amd.InfoShort, ssCompensation._moduleSerial);
            if (!hasMatchingSerial)
            {
                Logger.Warning("Serial module number of reference does not match (expected: " + ssCompensation._moduleSerial + ", available: " + amd.InfoShort + ")");
                return false;
            }
            // Integer division: 18 scans with 3 rows give 6 cycles. A remainder is not rejected
            // here; AssignValuesToBuffers checks that the matrix rows divide evenly by the cycle
            // count.
            var n = ap.ScanCount / ssCompensation._resultRows;

            bool refFileContainsScans = IsPossibleReferenceSpectrum(ap.ScanLength, n, ssCompensation._wavelengths);
            if (refFileContainsScans)
            {
                GetAdditionalReferenceInfos(amd.InfoLong, out var itms, out var avgs, out var times, out var spt, out var temperaturesInGrad, out var isUnsafe, out var isInvalid, out var checkWavelength, out var flashes, out var unsafeFlags,
                    out var invalidFlags);

                // checkWavelength is left out of this length check because it is null when the
                // file has no check wavelength line.
                if (itms.Length != n || avgs.Length != n || times.Length != n || temperaturesInGrad.Length != n || isUnsafe.Length != n || isInvalid.Length != n || flashes.Length != n || unsafeFlags.Length != n || invalidFlags.Length != n)
                {
                    refFileContainsScans = false;
                }
                else
                {
                    // Reads the wavelength axis and the intensity values of all scans.
                    ap.AspectRead(true, out var wavelengths, true, out var allReferenceValues, false, out _, -1);

                    // different cal-files?
                    var ssWavelengths = ssCompensation.Wavelengths;
                    // The file axis is as long as the source axis because the scan length was
                    // checked against it above.
                    for (int i = 0; i < ssWavelengths.Length; i++)
                    {
                        // A single point off by more than 0.01 rejects the file before any buffer
                        // is touched.
                        if (System.Math.Abs(ssWavelengths[i] - wavelengths[i]) > 0.01)
                        {
                            Logger.Warning("Reference wavelengths of module with serial number " + ssCompensation._moduleSerial + " does not match");
                            refFileContainsScans = false;
                            break;
                        }
                    }
                    if (refFileContainsScans)
                    {
                        // All cycles stay stacked in one Spectrum; AssignValuesToBuffers cuts it
                        // into equal row blocks.
                        var refValues = new Spectrum(allReferenceValues, wavelengths);
                        refFileContainsScans = AssignValuesToBuffers(ssCompensation, amd.InfoShort, spt, refValues, itms, avgs, times, temperaturesInGrad, isUnsafe, isInvalid, checkWavelength, flashes, unsafeFlags, invalidFlags);
                    }
                }
            }
            return refFileContainsScans;
        }
        
        /// <summary>
        /// Returns one clone per current-layout cycle in ReferenceBufferIndex order; cycles without
        /// data come back as all-zero spectra of the source's shape, which loading treats as empty.
        /// </summary>
        public SpectrumCollection GetReferences()
        {
            var references = new SpectrumCollection();

            // A zero matrix, one row per result row and one column per wavelength, is the fallback
            // for cycles without data.
            int wCount = _wavelengths.Length;
            var values = new double[_resultRows][];
            for (int i = 0; i < _resultRows; i++)
            {
                values[i] = new double[wCount];
            }
            var refSpectrum = new Spectrum(values, _wavelengths);

            for (int cycle = 0; cycle < ReferenceCycles; cycle++)
            {
                var specCopy = GetSpectrumCopyToSave4Cycle((ReferenceBufferIndex)cycle, refSpectrum, out var _);
                references.Add(specCopy);
            }
            return references;
        }

        /// <summary>
        /// Wraps the collection with the module serial and assigns it through the internal loader;
        /// its boolean result is dropped, and a collection of any size other than six leaves the
        /// buffers as they were.
        /// </summary>
        public void SetReferences(SpectrumCollection references)
        {
            var compensationData = new SpectrumSourceCompensationData(_moduleSerial, references);
            LoadReferences(this, compensationData);
        }

        /// <summary>
        /// Writes the prepared matrix and metadata to a file path; the stream overload below does
        /// the same on a stream.
        /// </summary>
        internal static void SaveReferencesInternal(string path, string moduleSerial, string deviceSerial, List<Spectrum> refSpectra)
        {
            PrepareReferencesToSave(moduleSerial, deviceSerial, refSpectra, out AspectMetaData amd, out double[] valuesX, out double[][] valuesY);
            AspectParser ap = new AspectParser(path, amd, null);
            ap.AspectWrite(valuesX, valuesY, null, null);
        }

        internal static void SaveReferencesInternal(Stream stream, string moduleSerial, string deviceSerial, List<Spectrum> refSpectra)
        {
            PrepareReferencesToSave(moduleSerial, deviceSerial, refSpectra, out AspectMetaData amd, out double[] valuesX, out double[][] valuesY);
            AspectParser ap = new AspectParser(stream, amd, null);
            ap.AspectWrite(valuesX, valuesY, null, null);
        }

        /// <summary>
        /// Builds file content from the cycle spectra: the first spectrum's wavelength axis, all
        /// rows of every spectrum stacked in list order, and a long info text with one
        /// separator-joined line per metadata field. The matrix is sized from the first spectrum's
        /// row count, so later spectra need the same row count.
        /// </summary>
        private static void PrepareReferencesToSave(string moduleSerial, string deviceSerial, List<Spectrum> refSpectra, out AspectMetaData spectralMetaDataBase, out double[] valuesX, out double[][] valuesY)
        {
            // Zero for an empty list, which leaves the matrix empty and the wavelength axis null.
            int wFrame = refSpectra.FirstOrDefault()?.Data.Length ?? 0;
            // Origin text is product name and file version of the entry assembly, or of this
            // assembly when there is no entry assembly.
            FileVersionInfo info = FileVersionInfo.GetVersionInfo((Assembly.GetEntryAssembly() ?? Assembly.GetAssembly(typeof(SpectrumSourceCompensation))).Location);

            int allRef = refSpectra.Count;
            valuesX = null;
            // Example: 6 spectra with 2 rows each give 12 matrix rows; spectrum i fills rows 2i
            // and 2i+1.
            valuesY = new double[allRef * wFrame][];

            // Each builder starts with its key so the loader can find the line by prefix; the
            // SOURCETYPE builder later collects all lines into the whole text.
            var refCycles = new StringBuilder(MyExtension.REF_HEADER);
            var st = new StringBuilder(MyExtension.SOURCETYPE);
            var intTimes = new StringBuilder(MyExtension.INTEGRATIONTIMES);
            var flashes = new StringBuilder(MyExtension.FLASHNUMBERS);
            var averages = new StringBuilder(MyExtension.AVERAGES);
            var temperaturesInGrad = new StringBuilder(MyExtension.TEMPERATUREINGRAD);
            var timeStamps = new StringBuilder(MyExtension.TIMESTAMPS);
            var timeStampsIso8601 = new StringBuilder(MyExtension.TIMESTAMPSIso8601);
            var isUnsafe = new StringBuilder(MyExtension.UNSAFE);
            var isInvalid = new StringBuilder(MyExtension.INVALID);
            var unsafeFlags = new StringBuilder(MyExtension.UNSAFE_FLAGS);
            var invalidFlags = new StringBuilder(MyExtension.INVALID_FLAGS);
            var checkWavelength = new StringBuilder(MyExtension.CHECKWAVELENGTH);

            bool utc = false;
            bool foundInvalid = false;
            bool foundUnsafe = false;
            var invalidFlagsCollection = new KeyedSpectralStatusFlagCollection();
            var unsafeFlagsCollection = new KeyedSpectralStatusFlagCollection();
            int readIndex = 0;
            // Original check wavelength, taken from the first spectrum whose first module info
            // provides one.
            double? wsOrg = null;

            bool haveCheckWavelength = false;
            bool currentWavelengthsMissing = false;
            // Source type comes from the first spectrum that carries one other than Unspecified.
            SpectralMeasurementChannelType src = SpectralMeasurementChannelType.Unspecified;
            for (int i = 0; i < allRef; i++)
            {
                var spec = refSpectra[i];
                foreach (var intensities in spec.Data)
                {
                    valuesY[readIndex++] = intensities;
                }
                if (src == SpectralMeasurementChannelType.Unspecified)
                {
                    src = spec.ExtendedInfo.SourceType;
                }

                // Separators go before every value except the first, so each line ends up as its
                // key followed by separator-joined values.
                if (i > 0)
                {
                    refCycles.Append(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR);
                    intTimes.Append(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR);
                    flashes.Append(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR);
                    averages.Append(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR);
                    timeStamps.Append(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR);
                    timeStampsIso8601.Append(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR);
                    temperaturesInGrad.Append(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR);
                    isUnsafe.Append(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR);
                    isInvalid.Append(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR);
                    unsafeFlags.Append(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR);
                    invalidFlags.Append(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR);
                    checkWavelength.Append(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR);
                }
                else
                {
                    // UTC mode and wavelength axis are fixed by the first spectrum; later
                    // timestamps are written in that same zone.
                    utc = spec.TimeStamp.Kind == DateTimeKind.Utc;
                    valuesX = (double[])spec.WavelengthArray;
                }

                // handle references created with not matching count of modules 
                var spectrumInformationModule = spec.ExtendedInfo.ListMetaInfoModule.FirstOrDefault();
                if (wsOrg == null)
                {
                    wsOrg = spectrumInformationModule?.CheckWavelengthOrig;
                }
                // Only the first module info of each spectrum is written, and missing info writes
                // zeros. Invariant culture keeps the decimal separator independent of the
                // machine's culture.
                intTimes.Append(string.Format(CultureInfo.InvariantCulture, "{0:F2}", spectrumInformationModule?.IntegTimeMs ?? 0));
                flashes.Append(spectrumInformationModule?.FlashNumber ?? 0);
                averages.Append(spectrumInformationModule?.Average ?? 0);
                temperaturesInGrad.Append(string.Format(CultureInfo.InvariantCulture, "{0:F2}", spec.ExtendedInfo.DeviceTemperature ?? 0d));

                var refCycle = (ReferenceBufferIndex)i;
                // A nonzero current check wavelength in any cycle enables the check wavelength
                // line. A zero counts as missing only on a bypass channel or for cycles other than
                // MaxRefInt.
                var currentWavelength = spectrumInformationModule?.CheckWavelengthCurrent ?? 0;
                if (currentWavelength != 0)
                {
                    haveCheckWavelength = true;
                }
                else if (src == SpectralMeasurementChannelType.Bypass || refCycle != ReferenceBufferIndex.MaxRefInt)
                {
                    currentWavelengthsMissing = true;
                }
                checkWavelength.Append(string.Format(CultureInfo.InvariantCulture, "{0:F3}", currentWavelength));
                
                isInvalid.Append(spec.ExtendedInfo.IsInvalid);
                isUnsafe.Append(spec.ExtendedInfo.IsUnsafe);
                // The overall state is split with the mask of all invalid flags: bits outside it
                // go to the unsafe line, bits inside to the invalid line, both as hex. Example:
                // with a mask of 0xF0 and a state of 0x13, unsafe is 0x03 and invalid 0x10.
                var flags = spec.ExtendedInfo.GetOverallState(out _, out _);
                unsafeFlags.Append($"{flags & ~FlagsExtension.AllPossibleInvalidFlags:X}");
                invalidFlags.Append($"{flags & FlagsExtension.AllPossibleInvalidFlags:X}");
                refCycles.Append(refCycle);
                // The short format has no zone marker, so the UTC line written below tells the
                // loader how to read it; the ISO line always stores local time with its offset.
                timeStamps.Append(utc ? spec.TimeStamp.ToUniversalTime().ToString("dd.MM.yyyy'/'HH:mm:ss") : spec.TimeStamp.ToLocalTime().ToString("dd.MM.yyyy'/'HH:mm:ss"));
                timeStampsIso8601.Append(spec.TimeStamp.ToLocalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.fffK"));
                // Flags of unsafe and invalid cycles are gathered for the file's validity text.
                if (spec.ExtendedInfo.IsUnsafe)
                {
                    unsafeFlagsCollection.Add(spec.ExtendedInfo.UnsafeFlags);
                    foundUnsafe = true;
                }
                if (spec.ExtendedInfo.IsInvalid)
                {
                    invalidFlagsCollection.Add(spec.ExtendedInfo.InvalidFlags);
                    foundInvalid = true;
                }
            }
            // Line order is fixed here, but the loader finds lines by key prefix rather than by
            // position.
            st.Append(src);
            st.Append(MyExtension.NOTES_LINE_SEPERATOR);
            st.Append(refCycles);
            st.Append(MyExtension.NOTES_LINE_SEPERATOR);
            st.Append(intTimes);
            st.Append(MyExtension.NOTES_LINE_SEPERATOR);
            st.Append(flashes);
            st.Append(MyExtension.NOTES_LINE_SEPERATOR);
            st.Append(averages);
            st.Append(MyExtension.NOTES_LINE_SEPERATOR);
            st.Append(timeStamps);
            st.Append(MyExtension.NOTES_LINE_SEPERATOR);
            st.Append(timeStampsIso8601);
            st.Append(MyExtension.NOTES_LINE_SEPERATOR);
            st.Append(temperaturesInGrad);
            st.Append(MyExtension.NOTES_LINE_SEPERATOR);
            st.Append(isUnsafe);
            st.Append(MyExtension.NOTES_LINE_SEPERATOR);
            st.Append(isInvalid);
            st.Append(MyExtension.NOTES_LINE_SEPERATOR);
            st.Append(unsafeFlags);
            st.Append(MyExtension.NOTES_LINE_SEPERATOR);
            st.Append(invalidFlags);
            st.Append(MyExtension.NOTES_LINE_SEPERATOR);
            st.Append($"UTC={utc}");
            // Written only when some cycle had a nonzero value, so files without it load with
            // checkWavelength null.
            if (haveCheckWavelength)
            {
                st.Append(MyExtension.NOTES_LINE_SEPERATOR);
                st.Append(checkWavelength);
                if (currentWavelengthsMissing)
                {
                    Logger.Information($"CheckWavelengthCurrent values not fully available during saving of references for {src} channel ({checkWavelength}).");
                }
            }

            if (wsOrg != null)
            {
                st.Append(MyExtension.NOTES_LINE_SEPERATOR);
                st.Append(string.Format(CultureInfo.InvariantCulture, "CheckWavelengthOrig={0:F3}", wsOrg.Value));
            }

            // Supplies device serial and source type for the JSON metadata; its timestamp becomes
            // the file timestamp.
            var spectrumInformation = new SpectrumInformation
            {
                DeviceSerial = deviceSerial,
                SourceType = src,
            };
            // Normalization is fixed to T and the x unit to nm. The long validity text lists
            // invalid flags when any cycle was invalid, otherwise unsafe flags.
            spectralMetaDataBase = new AspectMetaData
            {
                Origin = $"{info.ProductName} {info.FileVersion}",
                InfoShort = moduleSerial,
                InfoLong = st.ToString(),
                ModuleNumber = moduleSerial,
                SerialNumber = spectrumInformation.DeviceSerial,
                TimeStamp = spectrumInformation.TimeStamp.ToLocalTime(),
                XType = "nm",
                Normalization = SpectrumType.T,
                ValidityInfoShort = SpectralMetaDataBase.BuildValidityInfoShort(foundInvalid, foundUnsafe),
                ValidityInfoLong = (foundInvalid ? invalidFlagsCollection : unsafeFlagsCollection).BuildValidityInfoLong(),
                MetaDataJson = spectrumInformation.ToJson()
            };
        }

        /// <summary>
        /// Save the current reference spectra to the defined file
        /// </summary>
        /// <param name="path">Target file name</param>
        /// <returns>At least one reference spectrum was available and the file was written</returns>
        public bool SaveReferences(string path)
        {
            // False when no cycle had data; nothing is written in that case.
            bool all = PrepareReferenceSpectraToSave(out List<Spectrum> refSpectra);
            if (!all)
            {
                return false;
            }
            SaveReferencesInternal(path, _moduleSerial, _deviceSerial, refSpectra);
            return true;
        }

        /// <summary>
        /// Save the current reference spectra to the defined stream
        /// </summary>
        /// <param name="stream">Target stream</param>
        /// <returns>At least one reference spectrum was available and the stream was written</returns>
        public bool SaveReferences(Stream stream)
        {
            bool all = PrepareReferenceSpectraToSave(out List<Spectrum> refSpectra);
            if (!all)
            {
                return false;
            }
            SaveReferencesInternal(stream, _moduleSerial, _deviceSerial, refSpectra);
            return true;
        }

        /// <summary>
        /// Adds one clone per cycle, using zero spectra for missing cycles so the file always holds
        /// six; the result tells whether any real data was found.
        /// </summary>
        private bool PrepareReferenceSpectraToSave(out List<Spectrum> refSpectra)
        {
            int wCount = _wavelengths.Length;
            var values = new double[_resultRows][];
            for (int i = 0; i < _resultRows; i++)
            {
                values[i] = new double[wCount];
            }
            var refSpectrum = new Spectrum(values, _wavelengths);

            bool haveReference = false;
            refSpectra = new List<Spectrum>();
            for (int cycle = 0; cycle < ReferenceCycles; cycle++)
            {
                var specCopy = GetSpectrumCopyToSave4Cycle((ReferenceBufferIndex)cycle, refSpectrum, out var available);
                if (available)
                {
                    haveReference = true;
                }
                refSpectra.Add(specCopy);
            }
            return haveReference;
        }
        
        /// <summary>
        /// Load the reference spectra from the given data
        /// </summary>
        /// <param name="data">Source file name and/or binary data</param>
        /// <returns>Data contains matching reference spectra which were assigned</returns>
        public bool LoadReferences(NamedByteData data)
        {
            // Cleared first so the flag describes only this load; null or empty data returns
            // before it can be set.
            NonMatchingReferenceDuringLastLoad = false;
            if (!NamedByteData.HasData(data))
            {
                return false;
            }
            bool success = false;
            // Exceptions from parsing, from a missing required metadata line or from assignment
            // end here and count as a failed load.
            try
            {
                success = LoadReferences(this, data, out var _);
            }
            catch (Exception)
            {
                success = false;
            }
            finally
            {
                // Serial mismatch, wrong shape, wrong wavelengths, a source type that disagrees
                // with IsBypass, and exceptions all leave the flag set.
                if (!success)
                {
                    NonMatchingReferenceDuringLastLoad = true;
                }
            }

            return success;
        }

        /// <summary>
        /// gibt die Referenzspektren in binärer Form zurück
        /// </summary>
        /// <returns>Serialisierungsbuffer</returns>
        public NamedByteData SaveReferences()
        {
            // Example: serial 123 on a bypass channel gives 123_bypass.dat.
            var newReferenceDataName = _moduleSerial + (IsBypass ? "_bypass" : "_sample") + ".dat";
            NamedByteData data = null;
            try
            {
                var ms = new MemoryStream();
                // Null comes back both when no cycle has data and when writing throws; the
                // exception message is only logged.
                if (SaveReferences(ms))
                {
                    data = new NamedByteData(newReferenceDataName, ms, false);
                }
            }
            catch (Exception ex)
            {
                Logger.Warning(ex.Message);
            }
            return data;
        }

        /// <summary>
        /// Reads the integration time from the first module info of the chosen buffer spectrum; 0
        /// when no buffer has data.
        /// </summary>
        public double GetIntegrationTimeMs(bool forReference, bool requiresInternalMaximumReference)
        {
            Spectrum referenceSpectrum = forReference ? GetBuffer4ReferenceParameter(requiresInternalMaximumReference) : GetBuffer4MeasurementParameter();
            if (referenceSpectrum == null)
            {
                return 0;
            }
            
            return referenceSpectrum.ExtendedInfo.ListMetaInfoModule.First()?.IntegTimeMs ?? 0;
        }

        /// <summary>
        /// Same buffer choice as GetIntegrationTimeMs, returning the average count instead.
        /// </summary>
        public uint GetAverage(bool forReference, bool requiresInternalMaximumReference)
        {
            Spectrum referenceSpectrum = forReference ? GetBuffer4ReferenceParameter(requiresInternalMaximumReference) : GetBuffer4MeasurementParameter();
            if (referenceSpectrum == null)
            {
                return 0;
            }

            return referenceSpectrum.ExtendedInfo?.ListMetaInfoModule.First()?.Average ?? 0;
        }

        /// <summary>
        /// Fixed priority for measurement parameters: dark, then sample, then maximum, then minimum
        /// reference; the first non-empty buffer wins regardless of age.
        /// </summary>
        private Spectrum GetBuffer4MeasurementParameter()
        {
            if (!BufferDarkTimeLast.IsEmpty)
            {
                return BufferDarkTimeLast.RawSpectrum;
            }
            if (!BufferSample.IsEmpty)
            {
                return BufferSample.RawSpectrum;
            }
            if (!BufferMaxRef.IsEmpty)
            {
                return BufferMaxRef.RawSpectrum;
            }
            if (!BufferMinRef.IsEmpty)
            {
                return BufferMinRef.RawSpectrum;
            }
            return null;
        }

        /// <summary>
        /// Picks the newest suitable raw spectrum by StampOfRaw. With the internal maximum
        /// reference required on a bypass channel, dark and sample compete and sample wins a tie.
        /// Otherwise maximum and minimum references compete and minimum wins a tie; e.g. maximum at
        /// 10:00 and minimum at 10:05 give the minimum.
        /// </summary>
        private Spectrum GetBuffer4ReferenceParameter(bool requiresInternalMaximumReference)
        {
            var best = DateTime.MinValue;
            Spectrum referenceSpectrum = null;

            if (requiresInternalMaximumReference && SpectrumSource.SpectralType == SpectralMeasurementChannelType.Bypass)
            {
                if (!BufferDarkTimeLast.IsEmpty)
                {
                    best = BufferDarkTimeLast.StampOfRaw;
                    referenceSpectrum = BufferDarkTimeLast.RawSpectrum;
                }
                if (!BufferSample.IsEmpty && BufferSample.StampOfRaw >= best)
                {
                    best = BufferSample.StampOfRaw;
                    referenceSpectrum = BufferSample.RawSpectrum;
                }
            }
            else
            {
                // On a Transmission channel with the switch set, the maximum reference is left out
                // of the choice.
                if (!BufferMaxRef.IsEmpty && BufferMaxRef.StampOfRaw >= best && (SpectrumSource.SpectralType != SpectralMeasurementChannelType.Transmission || !SwitchExternalMinAndMaxRefForTransmission))
                {
                    best = BufferMaxRef.StampOfRaw;
                    referenceSpectrum = BufferMaxRef.RawSpectrum;
                }
                if (!BufferMinRef.IsEmpty && BufferMinRef.StampOfRaw >= best)
                {
                    best = BufferMinRef.StampOfRaw;
                    referenceSpectrum = BufferMinRef.RawSpectrum;
                }
                // Dark is only a fallback here, so its stamp is not compared with those of the
                // references.
                if (referenceSpectrum == null && !BufferDarkTimeLast.IsEmpty)
                {
                    best = BufferDarkTimeLast.StampOfRaw;
                    referenceSpectrum = BufferDarkTimeLast.RawSpectrum;
                }
            }
            return referenceSpectrum;
        }
        
        /// <summary>
        /// Splits the long info text into lines at the line separator and hands them to the parser
        /// below.
        /// </summary>
        internal static void GetAdditionalReferenceInfos(string infoLong, out double[] integrationTimes, out uint[] averages, out DateTime[] dateTimes, out SpectralMeasurementChannelType spectralType, out double[] temperaturesInGrad, out bool[] isUnsafe,
            out bool[] isInvalid, out double[] checkWavelength, out uint[] flashNumbers, out uint[] unsafeFlags, out uint[] invalidFlags)
        {
            GetAdditionalReferenceInfos(infoLong.Split(new[] {MyExtension.NOTES_LINE_SEPERATOR}, StringSplitOptions.None), out integrationTimes, out averages, out dateTimes, out spectralType, out temperaturesInGrad, out isUnsafe, out isInvalid,
                out checkWavelength, out flashNumbers, out unsafeFlags, out invalidFlags);
        }

        /// <summary>
        /// Finds each line by its key prefix, ignoring case. Source type, averages, integration
        /// times and timestamps are required; a missing one makes First throw, and the error is
        /// rethrown as a DataServiceException carrying the original message.
        /// </summary>
        private static void GetAdditionalReferenceInfos(string[] lines, out double[] integrationTimes, out uint[] averages, out DateTime[] dateTimes, out SpectralMeasurementChannelType spectralType, out double[] temperaturesInGrad, out bool[] isUnsafe,
            out bool[] isInvalid, out double[] checkWavelength, out uint[] flashNumbers, out uint[] unsafeFlags, out uint[] invalidFlags)
        {
            spectralType = SpectralMeasurementChannelType.Transmission;
            try
            {
                var key = MyExtension.SOURCETYPE;
                var value = lines.First(ll => ll.StartsWith(key, true, null)).Substring(key.Length);
                Enum.TryParse(value, true, out spectralType);

                key = MyExtension.AVERAGES;
                value = lines.First(ll => ll.StartsWith(key, true, null)).Substring(key.Length);
                var content = value.Split(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR, StringSplitOptions.RemoveEmptyEntries);
                averages = content.ToUInt();

                key = MyExtension.INTEGRATIONTIMES;
                value = lines.First(ll => ll.StartsWith(key, true, null)).Substring(key.Length);
                content = value.Split(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR, StringSplitOptions.RemoveEmptyEntries);
                integrationTimes = content.ToDouble();

                key = MyExtension.FLASHNUMBERS;
                // Lines that may be absent default to arrays of zeros or false sized like the
                // integration times, so the per-cycle length check in LoadReferences still passes;
                // check wavelengths stay null instead.
                value = lines.FirstOrDefault(ll => ll.StartsWith(key, true, null));

                flashNumbers = value == null ? new uint[integrationTimes.Length] : value.Substring(key.Length).Split(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR, StringSplitOptions.RemoveEmptyEntries).ToUInt();

                key = MyExtension.TEMPERATUREINGRAD;
                value = lines.FirstOrDefault(ll => ll.StartsWith(key, true, null));
                temperaturesInGrad = value == null ? new double[integrationTimes.Length] : value.Substring(key.Length).Split(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR, StringSplitOptions.RemoveEmptyEntries).ToDouble();
                
                key = MyExtension.CHECKWAVELENGTH;
                value = lines.FirstOrDefault(ll => ll.StartsWith(key, true, null));
                checkWavelength = value == null ? null : value.Substring(key.Length).Split(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR, StringSplitOptions.RemoveEmptyEntries).ToDouble();

                key = MyExtension.UNSAFE;
                value = lines.FirstOrDefault(ll => ll.StartsWith(key, true, null));
                isUnsafe = value == null ? new bool[integrationTimes.Length] : value.Substring(key.Length).Split(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR, StringSplitOptions.RemoveEmptyEntries).ToBool();

                key = MyExtension.INVALID;
                value = lines.FirstOrDefault(ll => ll.StartsWith(key, true, null));
                isInvalid = value == null ? new bool[integrationTimes.Length] : value.Substring(key.Length).Split(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR, StringSplitOptions.RemoveEmptyEntries).ToBool();

                key = MyExtension.UNSAFE_FLAGS;
                value = lines.FirstOrDefault(ll => ll.StartsWith(key, true, null));
                unsafeFlags = value == null ? new uint[integrationTimes.Length] : value.Substring(key.Length).Split(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR, StringSplitOptions.RemoveEmptyEntries).HexToUInt();

                key = MyExtension.INVALID_FLAGS;
                value = lines.FirstOrDefault(ll => ll.StartsWith(key, true, null));
                invalidFlags = value == null ? new uint[integrationTimes.Length] : value.Substring(key.Length).Split(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR, StringSplitOptions.RemoveEmptyEntries).HexToUInt();

                // A missing, empty or unparsable UTC value leaves utc false for the timestamp
                // conversion.
                key = MyExtension.UTC;
                bool utc;
                try
                {
                    var lineUtc = lines.FirstOrDefault(ll => ll.StartsWith(key, true, null));
                    value = lineUtc?.Substring(key.Length);
                    if (string.IsNullOrEmpty(value))
                    {
                        utc = false;
                    }
                    else
                    {
                        bool.TryParse(value, out utc);
                    }
                }
                catch (Exception)
                {
                    utc = false;
                }

                key = MyExtension.TIMESTAMPS;
                value = lines.First(ll => ll.StartsWith(key, true, null)).Substring(key.Length);
                content = value.Split(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR, StringSplitOptions.RemoveEmptyEntries);
                dateTimes = content.FromAspectFormatToDateTime(utc, CalrefenDateTime.UtcNow);
            }
            catch (Exception ex)
            {
                throw new DataServiceException(string.Format("Error reading additional information of reference file. {0}".Localize(), ex.Message));
            }
        }

        /// <summary>
        /// set method an get the buffer of the reference spectra
        /// </summary>
        /// <param name="cycleNumb">reference cycle</param>
        /// <param name="notAvailable">fallback Spectrum to be returned</param>
        /// <param name="available">the buffer is not empty and is saved</param>
        /// <returns>return the spectrum of the buffer value</returns>
        public Spectrum GetSpectrumCopyToSave4Cycle(ReferenceBufferIndex cycleNumb, Spectrum notAvailable, out bool available)
        {
            // Picks the buffer spectrum for a cycle, falls back to notAvailable when there is
            // none, and returns a clone so callers cannot change buffer contents. available is
            // found by reference comparison with notAvailable.
            available = false;
            Spectrum b;

            // NOTE: in sholche cases, where no reference was measured for a buffer, the buffer will be empty an the given default will be used,
            // => double references  are possible (but will not be assigned)

            switch (cycleNumb)
            {
                case ReferenceBufferIndex.Dark:
                    b = BufferDarkTimeLast.IsEmpty ? notAvailable : BufferDarkTimeLast.RawSpectrum;
                    break;

                case ReferenceBufferIndex.MaxRefExt:
                    b = BufferMaxRef.IsEmpty ? notAvailable : BufferMaxRef.RawSpectrum;
                    break;

                // A stored dark is used only while its integration time is within
                // MaxAllowedIntegTimeDifference of the buffer's last integration time; with an
                // empty buffer any stored dark is used.
                case ReferenceBufferIndex.MaxRefExtDark:
                    if (BufferMaxRef.Dark == null)
                    {
                        b = notAvailable;
                    }
                    else
                    {
                        var minfo = BufferMaxRef.Dark.ExtendedInfo.ListMetaInfoModule.First();
                        if (!BufferMaxRef.IsEmpty && System.Math.Abs(minfo.IntegTimeMs - BufferMaxRef.LastIntegrationTimeMs) >= SpectralMeasurementUnitBase.MaxAllowedIntegTimeDifference)
                        {
                            b = notAvailable;
                        }
                        else
                        {
                            b = BufferMaxRef.Dark;
                        }
                    }
                    break;

                case ReferenceBufferIndex.MinRefExt:
                    b = BufferMinRef.RawSpectrum ?? notAvailable;
                    break;

                case ReferenceBufferIndex.MinRefExtDark:
                    if (BufferMinRef.Dark == null)
                    {
                        b = notAvailable;
                    }
                    else
                    {
                        var minfo = BufferMinRef.Dark.ExtendedInfo.ListMetaInfoModule.First();
                        if (!BufferMinRef.IsEmpty && System.Math.Abs(minfo.IntegTimeMs - BufferMinRef.LastIntegrationTimeMs) >= SpectralMeasurementUnitBase.MaxAllowedIntegTimeDifference)
                        {
                            b = notAvailable;
                        }
                        else
                        {
                            b = BufferMinRef.Dark;
                        }
                    }
                    break;

                case ReferenceBufferIndex.MaxRefInt:
                    // The internal maximum reference exists only on bypass channels; otherwise the
                    // fallback is returned even when the sample buffer holds data.
                    b = BufferSample.IsEmpty || !IsBypass ? notAvailable : BufferSample.RawSpectrum;
                    break;

                default:
                    b = notAvailable;
                    break;
            }

            // Reached only when no data was found and notAvailable itself is null.
            if (b == null)
            {
                return null;
            }

            available = b != notAvailable;

            var result = b.Clone();

            // Copies from a bypass channel are tagged as bypass so the source type line written on
            // save matches the IsBypass check applied on load.
            if (IsBypass)
            {
                result.ExtendedInfo.SourceType = SpectralMeasurementChannelType.Bypass;
            }
            return result;
        }

        /// <summary>
        /// For dark cycles the owning reference buffer is returned, and available tells whether its
        /// Dark is set. MaxRefInt gives null unless the channel is bypass, and unlisted indexes
        /// give null.
        /// </summary>
        public ModuleCompensationBuffer GetBuffer(ReferenceBufferIndex index, out bool available)
        {
            available = false;
            ModuleCompensationBuffer retval = null;
            switch (index)
            {
                case ReferenceBufferIndex.Dark:
                    retval = BufferDarkTimeLast;
                    available = !retval.IsEmpty;
                    break;
                case ReferenceBufferIndex.MaxRefExt:
                    retval = BufferMaxRef;
                    available = !retval.IsEmpty;
                    break;
                case ReferenceBufferIndex.MaxRefExtDark:
                    retval = BufferMaxRef;
                    available = retval.Dark != null;
                    break;
                case ReferenceBufferIndex.MinRefExt:
                    retval = BufferMinRef;
                    available = !retval.IsEmpty;
                    break;
                case ReferenceBufferIndex.MinRefExtDark:
                    retval = BufferMinRef;
                    available = retval.Dark != null;
                    break;
                case ReferenceBufferIndex.MaxRefInt:
                    if (IsBypass)
                    {
                        retval = BufferSample;
                        available = !retval.IsEmpty;
                    }
                    break;
            }

            return retval;
        }

        #endregion

        #region private Methoden

        /// <summary>
        /// The cycle count is the length of averages and must be 6 or 9; the other arrays must be
        /// at least that long. Each equal row block gets module info, metadata and status flags and
        /// is handed to the old or current slot mapping; all-zero blocks are handed on as null.
        /// </summary>
        private static bool AssignValuesToBuffers(SpectrumSourceCompensation ssCompensation, string moduleSerial, SpectralMeasurementChannelType spectralType, Spectrum allReferenceValues, double[] integrationTimes, uint[] averages, DateTime[] dateTimes, double[] temperaturesInGrad, bool[] isUnsafe, bool[] isInvalid, double[] checkWavelength,
            uint[] flashNumbers, uint[] unsafeFlags, uint[] invalidFlags)
        {
            if (averages == null || (averages.Length != ReferenceCyclesOld && averages.Length != ReferenceCycles))
            {
                return false;
            }
            // Example: 12 matrix rows and 6 cycles give blocks of 2 rows; a missing matrix gives 0
            // and fails.
            var rows = allReferenceValues?.Data?.GetLength(0) / averages.Length ?? 0;
            if (rows < 1)
            {
                return false;
            }
            // Rejects matrices whose rows do not split evenly, e.g. 13 rows over 6 cycles.
            if (allReferenceValues.Data.GetLength(0) % averages.Length != 0)
            {
                return false;
            }

            bool haveReference = false;
            int readIndex = 0;
            // Mask of every defined status flag bit; flag words from the file are cut to it so
            // undefined bits are dropped.
            var allFlags = Enum.GetValues(typeof(SpectralStatusFlags)).OfType<SpectralStatusFlags>().Aggregate((SpectralStatusFlags)0, (current, value) => current | value);

            for (int cycle = 0; cycle < averages.Length; cycle++)
            {
                var flags = SpectralStatusFlags.None;

                var values = new double[rows][];
                for (int row = 0; row < rows; row++)
                {
                    values[row] = allReferenceValues.Data[readIndex++];
                }
                var spectrum = new Spectrum(values, allReferenceValues.WavelengthArray.Data);
                // A block of only zeros is how save writes a missing cycle, so it is treated as no
                // data.
                if (spectrum.GetMinValue() == 0 && spectrum.GetMaxValue() == 0)
                {
                    spectrum = null;
                }
                else
                {
                    // Returning here leaves buffers already filled by earlier cycles with their
                    // newly assigned values.
                    if (ssCompensation.IsBypass != (spectralType == SpectralMeasurementChannelType.Bypass))
                    {
                        return false;
                    }

                    spectrum.ExtendedInfo.SourceType = spectralType;
                    // Files without module info get one built from the current source, preferring
                    // the names of loaded certificate data over on-device ones.
                    if (spectrum.ExtendedInfo.ListMetaInfoModule.Count == 0)
                    {
                        var ss = ssCompensation.SpectrumSource;
                        spectrum.ExtendedInfo.ListMetaInfoModule.Add(new ModuleInformation(ss.Name, ss.OrderIndex, ss.SpectralRange, ss.SpectralType)
                        {
                            SerialNumber = moduleSerial,
                            GeneralCompensationCertificateName = NamedByteData.HasData(ss.Module.CompensationInfoData) ? ss.Module.CompensationInfoData.Name : ss.Module.CompensationInfoDataOnDevice?.Name,
                            DirectedStraylightCompensationCertificateName = NamedByteData.HasData(ss.Module.CompensationMatrixData) ? ss.Module.CompensationMatrixData.Name : ss.Module.CompensationMatrixOnDevice?.Name,
                            SensitivityCompensationCertificateName = NamedByteData.HasData(ss.Module.SpectralSensitivityInfoData) ? ss.Module.SpectralSensitivityInfoData.Name : ss.Module.SpectralSensitivityInfoOnDevice?.Name
                        });
                    }

                    var info = spectrum.ExtendedInfo.ListMetaInfoModule.First();
                    // Integration times pass through EnsureStepWidth with step 0.01 before they
                    // are stored.
                    info.IntegTimeMs = IntegrationTime.EnsureStepWidth(integrationTimes[cycle], 0.01);
                    info.FlashNumber = flashNumbers[cycle];
                    info.Average = averages[cycle];
                    info.TimeStamp = dateTimes[cycle];
                    info.CheckWavelengthCurrent = checkWavelength?[cycle];

                    spectrum.ExtendedInfo.TimeStamp = dateTimes[cycle];
                    spectrum.ExtendedInfo.DeviceTemperature = (float)temperaturesInGrad[cycle];

                    var uFlags = unsafeFlags[cycle] & (uint)allFlags;
                    var iFlags = invalidFlags[cycle] & (uint)allFlags;

                    flags |= (SpectralStatusFlags)uFlags;
                    flags |= (SpectralStatusFlags)iFlags;

                    // If a cycle is marked invalid in the file but its flag word is zero (e.g. no
                    // flags lines) or had bits that were masked off, Invalid_General records that
                    // the state came from the file. The unsafe branch below does the same with
                    // Unsafe_General.
                    if (isInvalid[cycle] && (iFlags == 0 || iFlags != invalidFlags[cycle]))
                    {
                        flags |= SpectralStatusFlags.Invalid_General;
                    }
                    if (isUnsafe[cycle] && (uFlags == 0 || uFlags != unsafeFlags[cycle]))
                    {
                        flags |= SpectralStatusFlags.Unsafe_General;
                    }
                    haveReference = true;
                }

                // Nine-cycle files use the old slot mapping without flags; six-cycle files map
                // cycle i straight to ReferenceBufferIndex i with the combined flags.
                if (averages.Length == ReferenceCyclesOld)
                {
                    AssignValuesToBuffersOld(ssCompensation, spectrum, cycle);
                }
                else
                {
                    AssignValuesToBuffersNew(ssCompensation, spectrum, (ReferenceBufferIndex)cycle, flags);
                }
            }

            // False when every cycle was empty, even though the null cycles have already been
            // handed to the buffers.
            if (!haveReference)
            {
                return false;
            }

            // A loaded dark is attached to the minimum reference, maximum reference and sample
            // buffers that hold data, have no Dark yet, and whose integration time is within 0.001
            // ms of the dark's.
            var darkBuffer = ssCompensation.GetCompensationBuffer(SpectralOperationBehavior.DarkMeasurementBehaviour);
            if (!darkBuffer.IsEmpty)
            {
                var buffers = new List<SpectralOperationBehavior>
                {
                    SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour,
                    SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern,
                    SpectralOperationBehavior.SampleMeasurementBehaviour
                };
                foreach (var buffer in buffers)
                {
                    var b = ssCompensation.GetCompensationBuffer(buffer);
                    if (b.IsEmpty || b.Dark != null || System.Math.Abs(darkBuffer.LastIntegrationTimeMs - b.LastIntegrationTimeMs) > 0.001)
                    {
                        continue;
                    }
                    b.Dark = darkBuffer.RawSpectrum;
                }
            }
            return true;
        }

        /// <summary>
        /// A file counts as a reference file when each scan has one value per wavelength and the
        /// derived cycle count is 6 or 9.
        /// </summary>
        private static bool IsPossibleReferenceSpectrum(int scanLength, int scanCount, double[] wavelengths)
        {
            return scanLength == wavelengths.Length && (scanCount == ReferenceCycles || scanCount == ReferenceCyclesOld);
        }

        /// <summary>
        /// An empty item list matches only a null or empty module serial; otherwise any item that
        /// equals the module serial, ignoring case, after its own leading zeros are trimmed is a
        /// match.
        /// </summary>
        private static bool HasMatchingSerial(string infoShort, string moduleSerial)
        {
            var list = infoShort.Split(MyExtension.SERIAL_SEPERATOR, StringSplitOptions.RemoveEmptyEntries);
            if (list.Length == 0)
            {
                return string.IsNullOrEmpty(moduleSerial);
            }
            return list.Any(item => string.Compare(moduleSerial, item.TrimLeadingZeros(), true) == 0);
        }

        /// <summary>
        /// Assigns a six-spectrum collection through the current-layout mapping using each
        /// spectrum's own status flags; any other count is refused before any buffer is touched.
        /// </summary>
        internal static bool LoadReferences(SpectrumSourceCompensation ssCompensation, SpectrumSourceCompensationData compensationData)
        {
            var refValues = compensationData?.ToArray();
            if (refValues == null || refValues.Length != ReferenceCycles)
            {
                return false;
            }
            for (int i = 0; i < refValues.Length; i++)
            {
                if (!AssignValuesToBuffersNew(ssCompensation, refValues[i], (ReferenceBufferIndex)i, refValues[i].ExtendedInfo.StatusFlags))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Tags the cycle with the operation behaviour of its slot, records the flags as unsafe and
        /// invalid flags for that behaviour, and stores it in the slot's buffer or Dark property.
        /// All-zero spectra are stored as null, and the method always returns true.
        /// </summary>
        private static bool AssignValuesToBuffersNew(SpectrumSourceCompensation ssCompensation, Spectrum values, ReferenceBufferIndex cycleNumb, SpectralStatusFlags flags)
        {
            if (values != null && values.GetMaxValue() == 0 && values.GetMinValue() == 0)
            {
                values = null;
            }

            // This local bypass is true on a Transmission channel with the switch set, not on a
            // bypass channel; it makes the external maximum reference and its dark be stored as
            // null.
            var bypass = ssCompensation.SpectrumSource.SpectralType == SpectralMeasurementChannelType.Transmission && ssCompensation.SwitchExternalMinAndMaxRefForTransmission;

            switch (cycleNumb)
            {
                case ReferenceBufferIndex.Dark:
                {
                    if (values != null)
                    {
                        values.ExtendedInfo.OperationBehaviour = SpectralOperationBehavior.DarkMeasurementBehaviour;
                        values.ExtendedInfo.SetUnsafeFlag(values.ExtendedInfo.OperationBehaviour, flags);
                        values.ExtendedInfo.SetInvalidFlag(values.ExtendedInfo.OperationBehaviour, flags);
                    }
                    // A dark cycle fills the dark buffer and is also set as the sample buffer's
                    // Dark.
                    ssCompensation.BufferDarkTimeLast.SetSpectrum(values);
                    ssCompensation.BufferSample.Dark = values;
                    break;
                }
                case ReferenceBufferIndex.MaxRefExt:
                    if (values != null)
                    {
                        // Tagged with the internal maximum behaviour, the same behaviour
                        // BufferMaxRef was created with.
                        values.ExtendedInfo.OperationBehaviour = SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern;
                        values.ExtendedInfo.SetUnsafeFlag(values.ExtendedInfo.OperationBehaviour, flags);
                        values.ExtendedInfo.SetInvalidFlag(values.ExtendedInfo.OperationBehaviour, flags);
                    }
                    ssCompensation.BufferMaxRef.SetSpectrum(bypass ? null : values);
                    break;
                case ReferenceBufferIndex.MaxRefExtDark:
                {
                    if (values != null)
                    {
                        values.ExtendedInfo.OperationBehaviour = SpectralOperationBehavior.DarkMeasurementBehaviour;
                        values.ExtendedInfo.SetUnsafeFlag(values.ExtendedInfo.OperationBehaviour, flags);
                        values.ExtendedInfo.SetInvalidFlag(values.ExtendedInfo.OperationBehaviour, flags);
                    }
                    ssCompensation.BufferMaxRef.Dark = bypass ? null : values;
                    break;
                }
                case ReferenceBufferIndex.MinRefExt:
                {
                    if (values != null)
                    {
                        values.ExtendedInfo.OperationBehaviour = SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour;
                        values.ExtendedInfo.SetUnsafeFlag(values.ExtendedInfo.OperationBehaviour, flags);
                        values.ExtendedInfo.SetInvalidFlag(values.ExtendedInfo.OperationBehaviour, flags);
                    }
                    ssCompensation.BufferMinRef.SetSpectrum(values);
                    break;
                }
                case ReferenceBufferIndex.MinRefExtDark:
                {
                    if (values != null)
                    {
                        values.ExtendedInfo.OperationBehaviour = SpectralOperationBehavior.DarkMeasurementBehaviour;
                        values.ExtendedInfo.SetUnsafeFlag(values.ExtendedInfo.OperationBehaviour, flags);
                        values.ExtendedInfo.SetInvalidFlag(values.ExtendedInfo.OperationBehaviour, flags);
                    }
                    ssCompensation.BufferMinRef.Dark = values;
                    break;
                }
                // MaxRefInt goes into the sample buffer, tagged as a sample measurement.
                case ReferenceBufferIndex.MaxRefInt:
                    if (values != null)
                    {
                        values.ExtendedInfo.OperationBehaviour = SpectralOperationBehavior.SampleMeasurementBehaviour;
                        values.ExtendedInfo.SetUnsafeFlag(values.ExtendedInfo.OperationBehaviour, flags);
                        values.ExtendedInfo.SetInvalidFlag(values.ExtendedInfo.OperationBehaviour, flags);
                    }
                    ssCompensation.BufferSample.SetSpectrum(values);
                    break;
            }
            return true;
        }
        
        /// <summary>
        /// Stores the nine-cycle layout: 0 dark (also the sample Dark), 1 maximum, 2 maximum dark,
        /// 3 minimum, 4 minimum dark, 7 sample. Unlike the current mapping it records no status
        /// flags and does not check SwitchExternalMinAndMaxRefForTransmission.
        /// </summary>
        private static bool AssignValuesToBuffersOld(SpectrumSourceCompensation ssCompensation, Spectrum values, int cycleNumb)
        {
            switch (cycleNumb)
            {
                case 0:
                {
                    if (values != null)
                    {
                        values.ExtendedInfo.OperationBehaviour = SpectralOperationBehavior.DarkMeasurementBehaviour;
                    }
                    ssCompensation.BufferDarkTimeLast.SetSpectrum(values);
                    ssCompensation.BufferSample.Dark = values;
                    break;
                }
                case 1:
                    if (values != null)
                    {
                        values.ExtendedInfo.OperationBehaviour = SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern;
                    }
                    ssCompensation.BufferMaxRef.SetSpectrum(values);
                    break;
                case 2:
                    if (values != null)
                    {
                        values.ExtendedInfo.OperationBehaviour = SpectralOperationBehavior.DarkMeasurementBehaviour;
                    }
                    ssCompensation.BufferMaxRef.Dark = values;
                    break;
                case 3:
                    if (values != null)
                    {
                        values.ExtendedInfo.OperationBehaviour = SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour;
                    }
                    ssCompensation.BufferMinRef.SetSpectrum(values);
                    break;
                case 4:
                    if (values != null)
                    {
                        values.ExtendedInfo.OperationBehaviour = SpectralOperationBehavior.DarkMeasurementBehaviour;
                    }
                    ssCompensation.BufferMinRef.Dark = values;
                    break;
                case 5:
                {
                    if (values != null)
                    {
                        values.ExtendedInfo.OperationBehaviour = SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour;
                    }
                    break;
                }
                case 6:
                    if (values != null)
                    {
                        values.ExtendedInfo.OperationBehaviour = SpectralOperationBehavior.DarkMeasurementBehaviour;
                    }
                    break;
                case 7:
                    if (values != null)
                    {
                        values.ExtendedInfo.OperationBehaviour = SpectralOperationBehavior.SampleMeasurementBehaviour;
                    }
                    ssCompensation.BufferSample.SetSpectrum(values);
                    break;
                case 8:
                    if (values != null)
                    {
                        values.ExtendedInfo.OperationBehaviour = SpectralOperationBehavior.DarkMeasurementBehaviour;
                    }
                    break;
            }
            return true;
        }

        #endregion
    }
}
