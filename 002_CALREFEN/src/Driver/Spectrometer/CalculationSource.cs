using System;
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
using CALREFEN.Common.IO;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;
using static CALREFEN.Common.Utility.ArrayExtensions;

namespace CALREFEN.Driver.Spectrometer
{
    /// <summary>
    /// Type that bundles the compensation data (dark, internal reference) for a spectrum source (independent from a measurement)
    /// </summary>
    public class CalculationSource
    {

        #region Fields

        /// <summary>
        /// Count of measurements with different settings written in the reference file
        /// </summary>
        private const int ReferenceCycles = 6;

        private const int ReferenceCyclesOld = 9;

        /// <summary>
        /// Tolerance for comparing integration times of references and calculation buffers (in milliseconds)
        /// </summary>
        private static double MaxAllowedIntegTimeDifference = 0.001;

        /// <summary>
        /// Count of rows of the measured spectra
        /// </summary>
        private readonly int _resultRows;


        /// <summary>
        /// Name of the spectrum source
        /// </summary>
        private readonly string _name;

        /// <summary>
        /// Optional order index in list of source constellation
        /// </summary>
        private readonly int? _orderIndex;

        private readonly ModuleCompensationInfo _compensationInfo;

        ModuleCompensationBuffer _darkRef;
        ModuleCompensationBuffer _extMaxRef;
        ModuleCompensationBuffer _extMinRef;
        ModuleCompensationBuffer _intMaxRefOrSample;

        private string _generalCompensationCertificateName;
        private string _directedStraylightCompensationCertificateName;
        private string _sensitivityCompensationCertificateName;
        private bool _ignoresMinimumReferenceForNormalization;

        #endregion

        #region Properties

        /// <summary>
        /// The unique identifier of a spectrum source type of source
        /// </summary>
        public Guid UniqueId { get; private set; }

        /// <summary>
        /// Gets the wavelengths
        /// </summary>
        /// <value>The wavelengths.</value>
        public double[] Wavelengths => this._compensationInfo?.OrigWavelengths;

        /// <summary>
        /// Gets the reference measurement verification
        /// </summary>
        /// <value>The reference verification.</value>
        public IReferenceMeasurementVerificationSettings ReferenceVerification { get; private set; }

        /// <summary>
        /// Gets the interpolation settings
        /// </summary>
        /// <value>The IIS.</value>
        public IInterpolationSettings Iis { get; private set; }

        /// <summary>
        /// The serial number of the module
        /// </summary>
        public string ModuleSerial => _compensationInfo?.ModuleSerial;

        /// <summary>
        /// Gets the type of the spectral.
        /// </summary>
        /// <value>The type of the spectral.</value>
        public SpectralMeasurementChannelType SpectralType { get; private set; }

        /// <summary>
        /// Gets the range of the spectral.
        /// </summary>
        /// <value>The range of the spectral.</value>
        public SpectralRange SpectralRange { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this source has revision pixel information.
        /// </summary>
        /// <value><c>true</c> if this instance has revision pixel information; otherwise, <c>false</c>.</value>
        public bool HasRevisionPixelInfo => _compensationInfo?.HasRevisionPixelInfo ?? false;

        /// <summary>
        /// Gets a value indicating whether this source has 3S compensaion information.
        /// </summary>
        /// <value><c>true</c> if this instance has 3S information; otherwise, <c>false</c>.</value>
        public bool Has3SCompensationInfo => _compensationInfo?.Has3SCompensationInfo ?? false;

        /// <summary>
        /// Gets a value indicating whether this source has non linearity compensation information.
        /// </summary>
        /// <value><c>true</c> if this instance has non linearity information; otherwise, <c>false</c>.</value>
        public bool HasNonLinearityInfo => _compensationInfo?.HasNonLinearityInfo ?? false;

        /// <summary>
        /// Gets a value indicating whether this source has stray and diffuse compensation information.
        /// </summary>
        /// <value><c>true</c> if this instance has stray diffuse information; otherwise, <c>false</c>.</value>
        public bool HasStraylightDiffuseInfo => _compensationInfo?.HasStraylightDiffuseInfo ?? false;

        /// <summary>
        /// Gets a value indicating whether this source has matrix compensation information.
        /// </summary>
        /// <value><c>true</c> if this instance has matrix compensation information; otherwise, <c>false</c>.</value>
        public bool HasMatrixCompensationInfo => _compensationInfo?.HasMatrixCompensationInfo ?? false;

        /// <summary>
        /// Gets a value indicating whether this source has temperature compensation information.
        /// </summary>
        /// <value><c>true</c> if this instance has temperature compensation information; otherwise, <c>false</c>.</value>
        public bool HasTemperatureCompensationInfo => _compensationInfo?.HasTemperatureCompensationInfo ?? false;

        /// <summary>
        /// Gets a value indicating whether this source has spectral sensitivity compensation information.
        /// </summary>
        /// <value><c>true</c> if this instance has spectral sensitivity  information; otherwise, <c>false</c>.</value>
        public bool HasSpectralSensitivityInfo => _compensationInfo?.HasSpectralSensitivityInfo ?? false;

        /// <summary>
        /// Gets a value indicating whether this source supports internal reference spectra
        /// </summary>
        /// <value><c>true</c> if this instance supports internal spectrum; otherwise, <c>false</c>.</value>
        public bool SupportsInternalReference { get; private set; }

        /// <summary>
        /// Minimum value of ADC
        /// </summary>
        public double AdcMin { get; private set; }

        /// <summary>
        /// Maximum value of ADC
        /// </summary>
        public double AdcMax { get; private set; }

        #endregion Properties

        #region Constructors & Destructors

        /// <summary>
        /// Creates an inctance of the source
        /// </summary>
        /// <param name="uniqueId"></param>
        /// <param name="wavelengths"></param>
        /// <param name="reversedWavelengthsOrder"></param>
        /// <param name="resultRows"></param>
        /// <param name="moduleSerial"></param>
        /// <param name="name"></param>
        /// <param name="orderIndex"></param>
        /// <param name="adcMax"></param>
        /// <param name="adcMin"></param>
        /// <param name="spectralType"></param>
        /// <param name="spectralRange"></param>
        /// <param name="supportsInternalReference"></param>
        /// <param name="ignoresMinimumReferenceForNormalization"></param>
        /// <param name="referenceVerification"></param>
        /// <param name="checkWavelengthOrig"></param>
        /// <param name="checkWavelengthCurrent"></param>
        /// <param name="iis"></param>
        public CalculationSource(Guid uniqueId, double[] wavelengths, bool reversedWavelengthsOrder, int resultRows, string moduleSerial, string name, int? orderIndex, double adcMax, double adcMin, SpectralMeasurementChannelType spectralType, SpectralRange spectralRange, bool supportsInternalReference, bool ignoresMinimumReferenceForNormalization, IReferenceMeasurementVerificationSettings referenceVerification, double? checkWavelengthOrig, double? checkWavelengthCurrent, IInterpolationSettings iis)
        {
            this._compensationInfo = new ModuleCompensationInfo(moduleSerial, wavelengths, adcMax, reversedWavelengthsOrder, checkWavelengthOrig, checkWavelengthCurrent);

            this.AdcMax = adcMax;
            this.AdcMin = adcMin;

            this._resultRows = resultRows;
            this._name = name;
            this._orderIndex = orderIndex;
            this.SpectralType = spectralType;
            this.SpectralRange = spectralRange;
            this.ReferenceVerification = referenceVerification;
            this.Iis = iis;
            this.UniqueId = uniqueId;
            this.SupportsInternalReference = supportsInternalReference;
            _ignoresMinimumReferenceForNormalization = ignoresMinimumReferenceForNormalization;

            this.ResetReferences();
        }

        #endregion Constructors & Destructors

        #region Methods(Public)

        /// <summary>
        /// Resets all references.
        /// </summary>
        public void ResetReferences()
        {
            // Each buffer gets a fresh instance, which drops loaded spectra and darks; the
            // compensation info is shared and kept.
            _darkRef = new ModuleCompensationBuffer(this._compensationInfo, this.SpectralRange, this.ReferenceVerification, this.SpectralType, this.UniqueId, this._name, SpectralOperationBehavior.DarkMeasurementBehaviour, this.Iis) { AdcMax = this.AdcMax, AdcMin = this.AdcMin };
            _extMinRef = new ModuleCompensationBuffer(this._compensationInfo, this.SpectralRange, this.ReferenceVerification, this.SpectralType, this.UniqueId, this._name, SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour, this.Iis) { AdcMax = this.AdcMax, AdcMin = this.AdcMin };
            _extMaxRef = new ModuleCompensationBuffer(this._compensationInfo, this.SpectralRange, this.ReferenceVerification, this.SpectralType, this.UniqueId, this._name, SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour, this.Iis) { AdcMax = this.AdcMax, AdcMin = this.AdcMin };
            _intMaxRefOrSample = new ModuleCompensationBuffer(this._compensationInfo, this.SpectralRange, this.ReferenceVerification, this.SpectralType, this.UniqueId, this._name, SpectralOperationBehavior.SampleMeasurementBehaviour, this.Iis) { AdcMax = this.AdcMax, AdcMin = this.AdcMin };
        }

        /// <summary>
        /// Loads references from the specified file and parses the file.
        /// Compensations are checked and could be rejected.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="hasMatchingSerial">if set to <c>true</c> [has matching serial].</param>
        /// <returns></returns>
        /// <exception cref="System.IO.FileNotFoundException"></exception>
        public bool LoadReferences(string path, out bool hasMatchingSerial)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new FileNotFoundException(path);
            }

            if (!CalrefenFile.Exists(path))
            {
                throw new FileNotFoundException(path);
            }

            NamedByteData reference = NamedByteData.Load(path, false);

            // passes data to the overloaded method
            return LoadReferences(reference, out hasMatchingSerial);
        }

        /// <summary>
        /// Loads and parses specified reference data.
        /// Compensations are checked and could be rejected.
        /// </summary>
        /// <param name="reference">Reference data to use.</param>
        /// <param name="hasMatchingSerial">True if serial number matches.</param>
        /// <returns></returns>
        public bool LoadReferences(NamedByteData reference, out bool hasMatchingSerial)
        {
            hasMatchingSerial = false;

            if (!NamedByteData.HasData(reference))
            {
                return false;
            }

            // parses reference data
            AspectMetaData md = new AspectMetaData();
            AspectParser ap = new AspectParser(new MemoryStream(reference.Data), md);
            ap.Parse();

            // A serial mismatch returns false before anything is parsed into the buffers, so
            // references already loaded stay as they were.
            hasMatchingSerial = HasMatchingSerial(md.InfoShort, ModuleSerial);
            if (!hasMatchingSerial)
            {
                return false;
            }

            // The reference file stores every cycle's rows stacked, so dividing the total scan
            // count by the rows of one spectrum gives the number of cycles;
            // IsPossibleReferenceSpectrum accepts only 6 or 9. Example: 18 scans with 3 result
            // rows gives 6 cycles. A _resultRows of zero throws DivideByZeroException here.
            int refHeights = ap.ScanCount / _resultRows;
            bool isSpectrum = IsPossibleReferenceSpectrum(ap.ScanLength, refHeights, Wavelengths);

            if (isSpectrum)
            {
                GetAdditionalReferenceInfos(md.InfoLong, out double[] integrationTimes, out var averages, out DateTime[] dateTimes, out SpectralMeasurementChannelType spectralType, out double[] temperaturesInGrad, out bool[] isUnsafe, out bool[] isInvalid, out double[] checkWavelength, out uint[] flashNumbers, out uint[] unsafeFlags, out uint[] invalidFlags);

                // Every per-cycle metadata array must have one entry per cycle, otherwise indexing
                // by cycle below would fail. flashNumbers is not part of this check.
                if (integrationTimes.Length != refHeights || averages.Length != refHeights || dateTimes.Length != refHeights || temperaturesInGrad.Length != refHeights || isUnsafe.Length != refHeights || isInvalid.Length != refHeights || checkWavelength.Length != refHeights || unsafeFlags.Length != refHeights || invalidFlags.Length != refHeights)
                {
                    isSpectrum = false;
                }
                else
                {
                    ap.AspectRead(true, out double[] wavelengths, true, out double[][] values, false, out double[] wavelengthOrigs);

                    Spectrum allReferenceValues = new Spectrum(values, wavelengths);
                    isSpectrum = AssignValuesToBuffers(md.InfoShort, spectralType, allReferenceValues, integrationTimes, averages, dateTimes, temperaturesInGrad, isUnsafe, isInvalid, checkWavelength, flashNumbers, unsafeFlags, invalidFlags);
                }
            }

            return isSpectrum;
        }

        /// <summary>
        /// Saves the references.
        /// </summary>
        /// <returns></returns>
        public NamedByteData SaveReferences()
        {
            // The output name depends on the serial and the bypass/sample type. A GUID prefix
            // keeps temp files from colliding when several sources save at the same time.
            string outputFileName = ModuleSerial + ((SpectralType == SpectralMeasurementChannelType.Bypass) ? @"_bypass" : @"_sample") + @".dat";
            string appData = Guid.NewGuid() + outputFileName;
            appData = Path.Combine(Path.GetTempPath(), appData);

            NamedByteData result = null;
            bool fileFilled = false;
            try
            {
                fileFilled = SaveReferences(appData);

                if (fileFilled)
                {
                    result = NamedByteData.Load(appData, false);
                    result.Name = outputFileName;
                }
            }
            catch (Exception ex)
            {
                // Failing to save is logged and turned into a null result so the caller can keep
                // saving the other references.
                Logger.Warning(ex.Message); // Don't tell the outer world. This exception can bee seen as accepted. So save the rest
                result = null;
            }
            finally
            {
                // The temp file is deleted only when it was written. If saving throws after
                // writing began, the file may stay.
                if (fileFilled)
                {
                    CalrefenFile.Delete(appData);
                }
            }

            return result;
        }

        /// <summary>
        /// Saves the references in a file.
        /// </summary>
        /// <param name="path">The target file path to write the reference spectra.</param>
        public bool SaveReferences(string path)
        {
            int scanLength = Wavelengths.Length;

            // create 6 spectra, ready to archive
            double[][] dummyValues = new double[_resultRows][];
            for (int i = 0; i < _resultRows; i++)
            {
                dummyValues[i] = new double[scanLength];
            }

            Spectrum dummyOrientationReference = new Spectrum(dummyValues, Wavelengths);

            bool dataAvailable = false;
            List<Spectrum> refSpectra = new List<Spectrum>();
            // Always writes all 6 cycles in ReferenceBufferIndex order, with zero placeholders in
            // the gaps. The loader relies on position to map each cycle. The file is written only
            // when at least one real reference exists.
            for (int i = 0; i < ReferenceCycles; i++)
            {
                var spec = GetSpectrumCopyToSave4Cycle((ReferenceBufferIndex)i, dummyOrientationReference, out bool available); // either the copy or the notAvailableReference
                if (available)
                {
                    dataAvailable = true;
                }

                refSpectra.Add(spec);
            }



            if (dataAvailable)
            {
                SaveReferencesInternal(path, ModuleSerial, refSpectra);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets all references
        /// </summary>
        /// <returns>spectra</returns>
        public SpectrumCollection GetReferences()
        {
            int scanLength = Wavelengths.Length;

            // create 6 spectra, ready to archive
            double[][] dummyValues = new double[_resultRows][];
            for (int i = 0; i < _resultRows; i++)
            {
                dummyValues[i] = new double[scanLength];
            }

            Spectrum dummyOrientationReference = new Spectrum(dummyValues, Wavelengths);
            SpectrumCollection result = new SpectrumCollection();

            for (int i = 0; i < ReferenceCycles; i++)
            {
                var spec = GetSpectrumCopyToSave4Cycle((ReferenceBufferIndex)i, dummyOrientationReference, out _); // either the copy or the notAvailableReference
                result.Add(spec);
            }

            return result;
        }

        /// <summary>
        /// Applies availalbe general compensation values.
        /// </summary>
        /// <param name="compensationData">The compensation data.</param>
        /// <param name="fromHw">if set to <c>true</c> [from hw].</param>
        public void LoadGeneralCompensation(NamedByteData compensationData, bool fromHw)
        {
            if (!NamedByteData.HasData(compensationData))
            {
                return;
            }

            _generalCompensationCertificateName = compensationData.Name;
            this._compensationInfo.CheckGeneralCompensation(compensationData, fromHw, true);
        }

        /// <summary>
        /// Applies availalbe spectral sensitivity compensation values.
        /// </summary>
        /// <param name="compensationData">The compensation data.</param>
        /// <param name="fromHw">if set to <c>true</c> [from hw].</param>
        public void LoadSpectralSensitivityCompensation(NamedByteData compensationData, bool fromHw)
        {
            if (!NamedByteData.HasData(compensationData))
            {
                return;
            }

            _sensitivityCompensationCertificateName = compensationData.Name;
            this._compensationInfo.CheckSpectralSensitivityCompensation(compensationData, fromHw);
        }

        /// <summary>
        /// Applies availalbe matrix compensation values.
        /// </summary>
        /// <param name="compensationData">The compensation data.</param>
        /// <param name="fromHw">if set to <c>true</c> [from hw].</param>
        public void LoadMatrixCompensation(NamedByteData compensationData, bool fromHw)
        {
            if (!NamedByteData.HasData(compensationData))
            {
                return;
            }

            _directedStraylightCompensationCertificateName = compensationData.Name;
            this._compensationInfo.CheckMatrixCompensation(compensationData, fromHw);
        }

        /// <summary>
        /// Sets the spectrum depending on the operation behaviour.
        /// </summary>
        /// <param name="opBeh">The op beh.</param>
        /// <param name="values">The values.</param>
        /// <param name="timestamp">The timestamp.</param>
        /// <param name="info">The information.</param>
        /// <exception cref="CALREFEN.Driver.Exceptions.ProgrammableChannelException">Wrong number of values</exception>
        public void SetSpectrum(SpectralOperationBehavior opBeh, SpectralArgument values, DateTime timestamp, SpectrumInformation info)
        {
            if (values?.Data == null)
            {
                throw new ProgrammableChannelException(UniqueId, "Wrong number of values", _name);
            }

            // Only the first row's length is checked against the wavelength count.
            if (values.Data[0].Length != Wavelengths.Length)
            {
                throw new ProgrammableChannelException(UniqueId, "Wrong number of values", _name);
            }

            this.GetBuffer(opBeh).SetSpectrum(values, timestamp, info);
        }

        /// <summary>
        /// Applies the compensation and retrieves the complete computation.
        /// </summary>
        /// <param name="opBeh">The op beh.</param>
        /// <param name="requestedCompensations">Compensation to apply for display</param>
        /// <param name="requestedCompensationsSample">Compensation to apply for sample</param>
        /// <param name="checkTimeAsUtc">The check time as UTC.</param>
        /// <param name="correspondingSampleSource">The corresponding sample source.</param>
        /// <returns>computation</returns>
        public Spectrum ApplyCompensation(SpectralOperationBehavior opBeh, ModuleCompensationFlags requestedCompensations, ModuleCompensationFlags requestedCompensationsSample, DateTime checkTimeAsUtc, CalculationSource correspondingSampleSource = null)
        {
            ModuleCompensationBuffer dataBuffer = GetBuffer(opBeh);

            // figure out what to do
            bool useNettoSignal = (requestedCompensationsSample.HasFlag(ModuleCompensationFlags.NettoSignal));
            bool useNettoSignalrate = (requestedCompensationsSample.HasFlag(ModuleCompensationFlags.NettoSignalRate));

            bool isDark = opBeh == SpectralOperationBehavior.DarkMeasurementBehaviour;
            bool isMaxRef = opBeh == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern;

            if (!isDark)
            {
                if (opBeh == SpectralOperationBehavior.SampleMeasurementBehaviour || isMaxRef)
                {
                    // in case the processed spectrum is required:
                    // processed spectrum on min/max reference spectra only required for normalization to make it conformable to measured spectrum     
                    EvaluateBestDark(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour, useNettoSignal, useNettoSignalrate, false);
                    if (!this._ignoresMinimumReferenceForNormalization)
                    {
                        EvaluateBestDark(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour, useNettoSignal, useNettoSignalrate, false);
                    }
                }

                EvaluateBestDark(opBeh, useNettoSignal, useNettoSignalrate, false);
            }

            // Darks are matched before compensating; for a bypass source the internal maximum is
            // then pushed to the external references.
            dataBuffer.Apply(requestedCompensations, opBeh, checkTimeAsUtc);
            // try to update internal reference for max_ext and min_ext, if not actual Bypass type is requested or pretending Bypass type is requested
            if (SupportsInternalReference && dataBuffer.IsBypass)
            {
                EvaluateBestInternalMax(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour, correspondingSampleSource);
                if (!this._ignoresMinimumReferenceForNormalization)
                {
                    EvaluateBestInternalMax(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour, correspondingSampleSource);
                }
            }

            // After a new dark is measured it is offered to every reference buffer so that later
            // normalisation uses the latest dark.
            if (isDark)
            {
                // update reference after each dark measurement inside darkRef only for darkRef or VELTEVIK raw main and sampleRateCorrection main
                EvaluateBestDark(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour, useNettoSignal, useNettoSignalrate, true);
                if (!this._ignoresMinimumReferenceForNormalization)
                {
                    EvaluateBestDark(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour, useNettoSignal, useNettoSignalrate, true);
                }

                if (SupportsInternalReference)
                {
                    EvaluateBestDark(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern, useNettoSignal, useNettoSignalrate, true);
                }
            }

            // set all of available steps into the result spectrum for the operation behavior
            return dataBuffer.CompensationStepSpectrum(
                ModuleCompensationFlags.Final | ModuleCompensationFlags.None |
                ModuleCompensationFlags.CompensatingGeneral |
                ModuleCompensationFlags.CompensatingResponsiveness |
                ModuleCompensationFlags.CompensatingStraylightDiffuse);
        }

        /// <summary>
        /// Gets an already computed spectrum of the source buffer
        /// </summary>
        /// <param name="opBeh">requested compensation</param>
        /// <param name="step">step of computation</param>
        /// <returns>computed Spectrum</returns>
        public Spectrum GetCompensatedSpectrum(SpectralOperationBehavior opBeh, ModuleCompensationFlags step = ModuleCompensationFlags.Final | ModuleCompensationFlags.None | ModuleCompensationFlags.CompensatingGeneral | ModuleCompensationFlags.CompensatingResponsiveness | ModuleCompensationFlags.CompensatingStraylightDiffuse)
        {
            return GetBuffer(opBeh).CompensationStepSpectrum(step);
        }

        /// <summary>
        /// True if spectrum data is present, even if not evaluated and computed since last measurement
        /// </summary>
        /// <param name="opBeh"></param>
        /// <returns></returns>
        public bool IsAvailable(SpectralOperationBehavior opBeh)
        {
            var buff = GetBuffer(opBeh);
            return buff != null && !buff.IsEmpty;
        }

        /// <summary>
        /// True if measurement data is present, matching integration time to given. No matter if evaluated and computed since last measurement
        /// </summary>
        /// <param name="opBeh"></param>
        /// <param name="integrationTimeMs"></param>
        /// <returns></returns>
        public bool HasMatchingIntegrationTime(SpectralOperationBehavior opBeh, double integrationTimeMs)
        {
            var buff = GetBuffer(opBeh);
            if (buff == null || buff.IsEmpty)
            {
                return false;
            }

            // An integration time of zero or below never matches, even if both values are zero.
            return System.Math.Abs(buff.LastIntegrationTimeMs - integrationTimeMs) <= MaxAllowedIntegTimeDifference &&
                   buff.LastIntegrationTimeMs > 0;
        }

        /// <summary>
        /// True if matching Dark measurement is available, no matter if evaluated and computed since last measurement and no matter if from independent Dark buffer or extracted from source buffer
        /// </summary>
        /// <param name="opBeh"></param>
        /// <returns></returns>
        public bool HasDark(SpectralOperationBehavior opBeh)
        {
            var buff = GetBuffer(opBeh);
            return buff != null && buff.Dark != null;
        }
        #endregion Methods(Public)

        #region Methods(Private, Static)

        /// <summary>
        /// Assigns loaded reference measurements from <see cref="LoadReferences(string path, out bool hasMatchingSerial)"/>
        /// Parameter consuming is heavy, but avoids exposure of many internals everywhere.
        /// Integration, Averages, Timestamps will be deteminedanyway, but overriden by extracted additional infos.
        /// </summary>
        /// <param name="moduleSerial"></param>
        /// <param name="spectralType">spectral type</param>
        /// <param name="allReferenceValues">reference measurements</param>
        /// <param name="integrationTimes">exposure times of reference measurements</param>
        /// <param name="averages">averages of reference measurements</param>
        /// <param name="dateTimes">timestamps of reference measurements</param>
        /// <param name="temperaturesInGrad">temerature states of reference measurements</param>
        /// <param name="isUnsafe"></param>
        /// <param name="isInvalid"></param>
        /// <param name="checkWavelength"></param>
        /// <param name="flashNumbers"></param>
        /// <param name="invalidFlags"></param>
        /// <param name="unsafeFlags"></param>
        /// <returns></returns>
        private bool AssignValuesToBuffers(string moduleSerial, SpectralMeasurementChannelType spectralType, Spectrum allReferenceValues, double[] integrationTimes, uint[] averages, DateTime[] dateTimes, double[] temperaturesInGrad, bool[] isUnsafe, bool[] isInvalid, double[] checkWavelength, uint[] flashNumbers, uint[] unsafeFlags, uint[] invalidFlags)
        {
            // figure out correct count of references used
            int allRefRows = allReferenceValues?.Data?.GetLength(0) ?? 0;
            // Only the two known layouts are accepted: 6 cycles is the current format, 9 the older
            // one. Any other count of averages is treated as a wrong format and nothing is
            // assigned.
            if (averages == null || (averages.Length != ReferenceCyclesOld && averages.Length != ReferenceCycles))
            {
                return false; // wrong format
            }

            // Rows per cycle: for 18 rows and 6 cycles this is 3. Fewer rows than cycles gives 0,
            // and the check below rejects it.
            int refHeight = allRefRows / averages.Length;

            // zero means no spectrum data, but timestamp and information
            if (refHeight < 1)
            {
                return false;
            }

            //integer division
            if ((allRefRows % averages.Length) != 0)
            {
                return false; // wrong format
            }



            bool hasSpectra = false;
            int valueIndex = 0;

            // Mask with every defined SpectralStatusFlags bit. Flags read from the file are cut to
            // this mask, so bits unknown to this enum cannot reach a spectrum.
            var bits = Enum.GetValues(typeof(SpectralStatusFlags)).OfType<SpectralStatusFlags>().Aggregate(SpectralStatusFlags.None, (current, value) => current | value);
            // loop number of references used and create spectrum instances per used reference
            for (int i = 0; i < averages.Length; i++)
            {
                SpectralStatusFlags flagsOfRefSpec = SpectralStatusFlags.None;
                double[][] values = new double[refHeight][];
                for (int j = 0; j < refHeight; j++)
                {
                    values[j] = allReferenceValues.Data[valueIndex++];
                }

                Spectrum uncompensated = new Spectrum(values, allReferenceValues.WavelengthArray.Data);

                // A cycle whose values are all zero is the placeholder written for a missing
                // reference (see SaveReferences). It becomes null so the matching buffer is
                // cleared rather than filled with a black spectrum.
                if (uncompensated.GetMinValue() == 0 && uncompensated.GetMaxValue() == 0)
                {
                    uncompensated = null;
                } // check magic black value (may include regular black values, but that shouldn't be a problem in this case)
                else
                {
                    uncompensated.ExtendedInfo.SourceType = spectralType;

                    var mm = new ModuleInformation(this._name, _orderIndex, SpectralRange, SpectralType)
                    {
                        SerialNumber = moduleSerial,
                        GeneralCompensationCertificateName = this._generalCompensationCertificateName,
                        DirectedStraylightCompensationCertificateName =
                                                 this._directedStraylightCompensationCertificateName,
                        SensitivityCompensationCertificateName =
                                                 this._sensitivityCompensationCertificateName,
                        IntegTimeMs = IntegrationTime.EnsureStepWidth(integrationTimes[i], 0.01),
                        FlashNumber = flashNumbers[i],
                        Average = averages[i],
                        TemperatureInC =
                                                 RoundValue(temperaturesInGrad[i], 100),
                        TimeStamp = dateTimes[i],
                        IsInvalid = isInvalid[i],
                        IsUnsafe = isUnsafe[i],
                        CheckWavelengthCurrent = checkWavelength[i]
                    };

                    uncompensated.ExtendedInfo.ListMetaInfoModule.Add(mm);
                    uncompensated.ExtendedInfo.DeviceTemperature = (float)temperaturesInGrad[i];
                    uncompensated.TimeStamp = dateTimes[i];

                    var unsafeFlagsAffecting = unsafeFlags[i] & (uint)bits;
                    var invalidFlagsAffecting = invalidFlags[i] & (uint)bits;
                    flagsOfRefSpec |= (SpectralStatusFlags)unsafeFlagsAffecting;
                    flagsOfRefSpec |= (SpectralStatusFlags)invalidFlagsAffecting;
                    // If the file marks a cycle invalid but its flag word is zero (e.g. no flags
                    // lines) or some of its flag bits fall outside the known mask, the generic
                    // raw-input invalid flag is added so the state is not lost.
                    if (isInvalid[i] && (invalidFlagsAffecting == 0 || invalidFlagsAffecting != invalidFlags[i]))
                    {
                        flagsOfRefSpec |= SpectralStatusFlags.Invalid_General;
                    }

                    // Same rule for unsafe: a zero word or unknown bits give the generic
                    // raw-input unsafe flag.
                    if (isUnsafe[i] && (unsafeFlagsAffecting == 0 || unsafeFlagsAffecting != unsafeFlags[i]))
                    {
                        flagsOfRefSpec |= SpectralStatusFlags.Unsafe_General;
                    }

                    hasSpectra = true;
                }

                ReferenceBufferIndex cycleNumb = (ReferenceBufferIndex)i;

                // Nine cycles are mapped by plain index in the old layout; six are mapped through
                // ReferenceBufferIndex in the new one. The old layout has no status flags.
                if (averages.Length == ReferenceCyclesOld)
                {
                    AssignValuesToBuffersOld(uncompensated, i);
                }
                else
                {
                    AssignValuesToBuffersNew(uncompensated, cycleNumb, flagsOfRefSpec);
                }
            }

            if (!hasSpectra)
            {
                return false;
            }

            // multiple dark since dark may be re-measured with different settings for multiple references
            if (!_darkRef.IsEmpty)
            {
                var allWithoutDark = new List<ModuleCompensationBuffer>()
                {
                    _extMaxRef,
                    _extMinRef,
                    _intMaxRefOrSample
                };
                foreach (var buffer in allWithoutDark)
                {
                    if (!buffer.IsEmpty && buffer.Dark == null && System.Math.Abs(_darkRef.LastIntegrationTimeMs - buffer.LastIntegrationTimeMs) <= 0.001)
                    {
                        // dark is for sure
                        buffer.Dark = this._darkRef.RawSpectrum;
                    }
                }
            }

            return true;
        }

        private void AssignValuesToBuffersNew(Spectrum values, ReferenceBufferIndex cycleNumb, SpectralStatusFlags flags)
        {
            // A spectrum with both min and max at zero is treated as absent here as well, so
            // callers may pass placeholders directly.
            if (values != null && values.GetMaxValue() == 0 && values.GetMinValue() == 0)
            {
                values = null;
            }

            switch (cycleNumb)
            {
                case ReferenceBufferIndex.Dark:
                    if (null != values)
                    {
                        values.ExtendedInfo.OperationBehaviour = SpectralOperationBehavior.DarkMeasurementBehaviour;
                        values.ExtendedInfo.SetUnsafeFlag(values.ExtendedInfo.OperationBehaviour, flags);
                        values.ExtendedInfo.SetInvalidFlag(values.ExtendedInfo.OperationBehaviour, flags);
                    }

                    this._darkRef.SetSpectrum(values);
                    // The dark cycle is also stored as the dark of the sample/internal buffer, so
                    // a raw internal maximum can still be shown dark-corrected.
                    this._intMaxRefOrSample.Dark = values; // if displaying raw om intmax, we still can use the dark
                    break;

                case ReferenceBufferIndex.MaxRefExt:
                    if (null != values)
                    {
                        values.ExtendedInfo.OperationBehaviour = SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour;
                        values.ExtendedInfo.SetUnsafeFlag(values.ExtendedInfo.OperationBehaviour, flags);
                        values.ExtendedInfo.SetInvalidFlag(values.ExtendedInfo.OperationBehaviour, flags);
                    }

                    this._extMaxRef.SetSpectrum(values);
                    break;

                case ReferenceBufferIndex.MaxRefExtDark:
                    if (null != values)
                    {
                        values.ExtendedInfo.OperationBehaviour = SpectralOperationBehavior.DarkMeasurementBehaviour;
                        values.ExtendedInfo.SetUnsafeFlag(values.ExtendedInfo.OperationBehaviour, flags);
                        values.ExtendedInfo.SetInvalidFlag(values.ExtendedInfo.OperationBehaviour, flags);
                    }

                    this._extMaxRef.Dark = values;
                    break;

                case ReferenceBufferIndex.MinRefExt:
                    if (null != values)
                    {
                        values.ExtendedInfo.OperationBehaviour = SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour;
                        values.ExtendedInfo.SetUnsafeFlag(values.ExtendedInfo.OperationBehaviour, flags);
                        values.ExtendedInfo.SetInvalidFlag(values.ExtendedInfo.OperationBehaviour, flags);
                    }

                    this._extMinRef.SetSpectrum(values);
                    break;

                case ReferenceBufferIndex.MinRefExtDark:
                    if (null != values)
                    {
                        values.ExtendedInfo.OperationBehaviour = SpectralOperationBehavior.DarkMeasurementBehaviour;
                        values.ExtendedInfo.SetUnsafeFlag(values.ExtendedInfo.OperationBehaviour, flags);
                        values.ExtendedInfo.SetInvalidFlag(values.ExtendedInfo.OperationBehaviour, flags);
                    }

                    this._extMinRef.Dark = values;
                    break;

                case ReferenceBufferIndex.MaxRefInt:
                    if (null != values)
                    {
                        values.ExtendedInfo.OperationBehaviour = SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern;
                        values.ExtendedInfo.SetUnsafeFlag(values.ExtendedInfo.OperationBehaviour, flags);
                        values.ExtendedInfo.SetInvalidFlag(values.ExtendedInfo.OperationBehaviour, flags);
                    }

                    this._intMaxRefOrSample.SetSpectrum(values);
                    break;

                default:
                    break;
            }
        }

        private void AssignValuesToBuffersOld(Spectrum values, int cycleNumb)
        {
            switch (cycleNumb)
            {
                case 0:
                    if (null != values)
                    {
                        values.ExtendedInfo.OperationBehaviour = SpectralOperationBehavior.DarkMeasurementBehaviour;

                    }

                    this._darkRef.SetSpectrum(values);
                    this._intMaxRefOrSample.Dark = values; // if displaying raw om intmax, we still can use the dark
                    break;

                case 1:
                    if (null != values)
                    {
                        values.ExtendedInfo.OperationBehaviour = SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour;
                    }

                    this._extMaxRef.SetSpectrum(values);
                    break;

                case 2:
                    if (null != values)
                    {
                        values.ExtendedInfo.OperationBehaviour = SpectralOperationBehavior.DarkMeasurementBehaviour;
                    }

                    this._extMaxRef.Dark = values;
                    break;

                case 3:
                    if (null != values)
                    {
                        values.ExtendedInfo.OperationBehaviour = SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour;
                    }

                    this._extMinRef.SetSpectrum(values);
                    break;

                case 4:
                    if (null != values)
                    {
                        values.ExtendedInfo.OperationBehaviour = SpectralOperationBehavior.DarkMeasurementBehaviour;
                    }

                    this._extMinRef.Dark = values;
                    break;

                // Old layout cycles 5, 6 and 8 only get their behaviour set and are not stored in
                // any buffer.
                case 5:
                    if (null != values)
                    {
                        values.ExtendedInfo.OperationBehaviour = SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour;
                    }

                    break;

                case 6:
                    if (null != values)
                    {
                        values.ExtendedInfo.OperationBehaviour = SpectralOperationBehavior.DarkMeasurementBehaviour;
                    }

                    break;

                case 7:
                    if (null != values)
                    {
                        values.ExtendedInfo.OperationBehaviour = SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern;
                    }

                    this._intMaxRefOrSample.SetSpectrum(values);
                    break;

                case 8:
                    if (null != values)
                    {
                        values.ExtendedInfo.OperationBehaviour = SpectralOperationBehavior.DarkMeasurementBehaviour;
                    }

                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Gets copy of spectrum of reference list for saving, or notAvailable in given case.
        /// </summary>
        /// <param name="cycleNumb"></param>
        /// <param name="notAvailable"></param>
        /// <param name="available"></param>
        /// <returns></returns>
        private Spectrum GetSpectrumCopyToSave4Cycle(ReferenceBufferIndex cycleNumb, Spectrum notAvailable, out bool available)
        {
            available = false;

            Spectrum unchecked3; // potentially corrupted data, maybe from outside the class

            bool isBypass = this.SpectralType == SpectralMeasurementChannelType.Bypass;

            switch (cycleNumb)
            {
                case ReferenceBufferIndex.Dark:
                    // Each case returns the stored spectrum or the notAvailable placeholder;
                    // callers find out which through the available flag, which compares
                    // references.
                    unchecked3 = this._darkRef.IsEmpty
                                                 ? notAvailable
                                                 : this._darkRef.RawSpectrum;
                    break;

                case ReferenceBufferIndex.MaxRefExt:
                    unchecked3 = this._extMaxRef.IsEmpty
                                                 ? notAvailable
                                                 : this._extMaxRef.RawSpectrum;
                    break;

                case ReferenceBufferIndex.MaxRefExtDark:
                    if (this._extMaxRef.Dark == null)
                    {
                        unchecked3 = notAvailable;
                    }
                    else
                    {
                        var integTime = this._extMaxRef.Dark.ExtendedInfo.ListMetaInfoModule.First().IntegTimeMs;
                        // A per-reference dark is saved only if its integration time matches the
                        // reference it belongs to. When the reference buffer is empty, the dark is
                        // saved without this check.
                        if (!this._extMaxRef.IsEmpty && System.Math.Abs(integTime - this._extMaxRef.LastIntegrationTimeMs) >= SpectralMeasurementUnitBase.MaxAllowedIntegTimeDifference)
                        {
                            unchecked3 = notAvailable;
                        }
                        else
                        {
                            unchecked3 = this._extMaxRef.Dark;
                        }
                    }

                    break;

                case ReferenceBufferIndex.MinRefExt:
                    // Unlike the other cases, this tests RawSpectrum for null instead of IsEmpty.
                    unchecked3 = this._extMinRef.RawSpectrum ?? notAvailable;
                    break;

                case ReferenceBufferIndex.MinRefExtDark:
                    if (this._extMinRef.Dark == null)
                    {
                        unchecked3 = notAvailable;
                    }
                    else
                    {
                        var integTime = this._extMinRef.Dark.ExtendedInfo.ListMetaInfoModule.First().IntegTimeMs;
                        if (!this._extMinRef.IsEmpty && System.Math.Abs(integTime - this._extMinRef.LastIntegrationTimeMs) >= SpectralMeasurementUnitBase.MaxAllowedIntegTimeDifference)
                        {
                            unchecked3 = notAvailable;
                        }
                        else
                        {
                            unchecked3 = this._extMinRef.Dark;
                        }
                    }

                    break;

                case ReferenceBufferIndex.MaxRefInt:
                    // The internal maximum is saved only for a bypass source. For a sample source
                    // this buffer holds sample data, not a reference.
                    unchecked3 = this._intMaxRefOrSample.IsEmpty || !isBypass ? notAvailable
                                                 : this._intMaxRefOrSample.RawSpectrum;
                    break;

                default:
                    unchecked3 = notAvailable;
                    break;
            }

            if (unchecked3 == null)
            {
                return null;
            }

            // Reference inequality: only the shared placeholder instance counts as not available,
            // even if a real spectrum is all zero.
            available = unchecked3 != notAvailable;

            // A clone is returned so that later changes to the saved or listed spectrum cannot
            // alter the live buffers.
            Spectrum result = unchecked3.Clone();
            if (isBypass)
            {
                result.ExtendedInfo.SourceType = SpectralMeasurementChannelType.Bypass;
            }

            return result;
        }

        /// <summary>
        /// Saves the references according to the CALREFEN.Driver file format.
        /// </summary>
        /// <param name="path">The target file path to write the reference spectra.</param>
        /// <param name="moduleSerial">The module serial.</param>
        /// <param name="refSpectra">The reference spectra.</param>
        private static void SaveReferencesInternal(string path, string moduleSerial, List<Spectrum> refSpectra)
        {
            int scanLength = refSpectra.FirstOrDefault()?.Data.Length ?? 0;

            // get generic information to save within the metainfo
            FileVersionInfo asmInfo =
                FileVersionInfo.GetVersionInfo((Assembly.GetEntryAssembly() ?? Assembly.GetAssembly(typeof(SpectrumSourceCompensation))).Location);

            #region data conversion into 2D array

            double[] wavelengths = null;

            // Rows are sized from the row count of the first spectrum; every saved spectrum is
            // assumed to have the same count, which holds for the placeholders built with
            // _resultRows.
            double[][] values = new double[refSpectra.Count * scanLength][];

            StringBuilder info = new StringBuilder(MyExtension.REF_HEADER);
            StringBuilder sLongInfo = new StringBuilder(MyExtension.SOURCETYPE);
            StringBuilder integrationTimes = new StringBuilder(MyExtension.INTEGRATIONTIMES);
            StringBuilder flashNumbers = new StringBuilder(MyExtension.FLASHNUMBERS);
            StringBuilder averages = new StringBuilder(MyExtension.AVERAGES);
            StringBuilder temperature = new StringBuilder(MyExtension.TEMPERATUREINGRAD);
            StringBuilder dateTimes = new StringBuilder(MyExtension.TIMESTAMPS);
            StringBuilder dateTimesIso8601 = new StringBuilder(MyExtension.TIMESTAMPSIso8601);
            SpectralMeasurementChannelType spectralType = SpectralMeasurementChannelType.Unspecified;
            StringBuilder unsafe3 = new StringBuilder(MyExtension.UNSAFE);
            StringBuilder invalid = new StringBuilder(MyExtension.INVALID);
            StringBuilder checkWaveLength = new StringBuilder(MyExtension.CHECKWAVELENGTH);

            bool utc = false;
            bool isInvalidSpectrum = false;
            bool isUnsafeSpectrum = false;
            KeyedSpectralStatusFlagCollection invalidFlags = new KeyedSpectralStatusFlagCollection();
            KeyedSpectralStatusFlagCollection unsafeFlags = new KeyedSpectralStatusFlagCollection();

            int idx = 0;
            bool existingCheckWavelength = false;
            double? checkWavelengthOrig = null;
            for (int refIndex = 0; refIndex < refSpectra.Count; refIndex++)
            {
                Spectrum reference = refSpectra[refIndex];
                foreach (double[] value in reference.Data)
                {
                    values[idx++] = value;
                }

                // The source type of the first spectrum that has a defined type applies to the
                // whole file.
                if (spectralType == SpectralMeasurementChannelType.Unspecified)
                {
                    spectralType = reference.ExtendedInfo.SourceType;
                }

                // add semicolons before next values
                if (refIndex > 0)
                {
                    info.Append(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR);
                    integrationTimes.Append(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR);
                    flashNumbers.Append(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR);
                    averages.Append(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR);
                    dateTimes.Append(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR);
                    dateTimesIso8601.Append(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR);
                    temperature.Append(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR);
                    unsafe3.Append(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR);
                    invalid.Append(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR);
                    checkWaveLength.Append(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR);
                }
                else
                {
                    // assume all spectra utc compatible
                    utc = reference.TimeStamp.Kind == DateTimeKind.Utc;

                    // write wavelengths
                    wavelengths = (double[])reference.WavelengthArray;
                }

                // uniformously set values (for writing them as information)
                ModuleInformation mm = reference.ExtendedInfo?.ListMetaInfoModule?.FirstOrDefault();
                if (mm != null)
                {
                    // Numbers are written with the invariant culture so that files can be parsed
                    // on any locale; the fixed decimal places are part of the file format.
                    integrationTimes.Append(string.Format(CultureInfo.InvariantCulture, "{0:F2}", mm.IntegTimeMs));
                    flashNumbers.Append(mm.FlashNumber);
                    averages.Append(mm.Average);
                    checkWaveLength.Append(string.Format(CultureInfo.InvariantCulture, "{0:F3}", mm.CheckWavelengthCurrent));
                    existingCheckWavelength = true;
                    if (!checkWavelengthOrig.HasValue)
                    {
                        checkWavelengthOrig = mm.CheckWavelengthOrig; // its common knowledge here, set it on first known occurance
                    }
                }

                // device temperature as module temperature is not yet set
                temperature.Append(string.Format(CultureInfo.InvariantCulture, "{0:F2}", reference.ExtendedInfo.DeviceTemperature));
                invalid.Append(reference.ExtendedInfo.IsInvalid);
                unsafe3.Append(reference.ExtendedInfo.IsUnsafe);

                info.Append((ReferenceBufferIndex)refIndex);
                dateTimes.Append((!utc ? reference.TimeStamp.ToLocalTime() : reference.TimeStamp.ToUniversalTime()).ToString("dd.MM.yyyy'/'HH:mm:ss"));
                dateTimesIso8601.Append(reference.TimeStamp.ToLocalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.fffK"));

                if (reference.ExtendedInfo.IsUnsafe)
                {
                    unsafeFlags.Add(reference.ExtendedInfo.UnsafeFlags);
                    isUnsafeSpectrum = true;
                }

                if (reference.ExtendedInfo.IsInvalid)
                {
                    invalidFlags.Add(reference.ExtendedInfo.InvalidFlags);
                    isInvalidSpectrum = true;
                }
            }

            sLongInfo.Append(spectralType);
            sLongInfo.Append(MyExtension.NOTES_LINE_SEPERATOR);
            sLongInfo.Append(info);
            sLongInfo.Append(MyExtension.NOTES_LINE_SEPERATOR);
            sLongInfo.Append(integrationTimes);
            sLongInfo.Append(MyExtension.NOTES_LINE_SEPERATOR);
            sLongInfo.Append(flashNumbers);
            sLongInfo.Append(MyExtension.NOTES_LINE_SEPERATOR);
            sLongInfo.Append(averages);
            sLongInfo.Append(MyExtension.NOTES_LINE_SEPERATOR);
            sLongInfo.Append(dateTimes);
            sLongInfo.Append(MyExtension.NOTES_LINE_SEPERATOR);
            sLongInfo.Append(dateTimesIso8601);
            sLongInfo.Append(MyExtension.NOTES_LINE_SEPERATOR);
            sLongInfo.Append(temperature);
            sLongInfo.Append(MyExtension.NOTES_LINE_SEPERATOR);
            // The separator appears twice here, which leaves an empty line in the info; the loader
            // matches lines by key prefix, so the empty line is skipped.
            sLongInfo.Append(MyExtension.NOTES_LINE_SEPERATOR);
            sLongInfo.Append(unsafe3);
            sLongInfo.Append(MyExtension.NOTES_LINE_SEPERATOR);
            sLongInfo.Append(invalid);
            sLongInfo.Append(MyExtension.NOTES_LINE_SEPERATOR);
            sLongInfo.Append($"UTC={utc}");
            if (existingCheckWavelength)
            {
                sLongInfo.Append(MyExtension.NOTES_LINE_SEPERATOR);
                sLongInfo.Append(checkWaveLength);
                if (checkWavelengthOrig.HasValue)
                {
                    sLongInfo.Append(MyExtension.NOTES_LINE_SEPERATOR);
                    sLongInfo.Append(string.Format(CultureInfo.InvariantCulture, "CheckWavelengthOrig={0:F3}", checkWavelengthOrig.Value));
                }
            }

            AspectMetaData amd = new AspectMetaData
            {
                Origin = asmInfo.ProductName + @" " + asmInfo.FileVersion,
                InfoShort = moduleSerial,
                InfoLong = sLongInfo.ToString(),
                ModuleNumber = moduleSerial,
                TimeStamp = CalrefenDateTime.Now,
                XType = "nm",
                Normalization = SpectrumType.Normalized,

                ValidityInfoShort = CALREFEN.Common.Data.SpectralMetaDataBase.BuildValidityInfoShort(isInvalidSpectrum, isUnsafeSpectrum),
                // utc and not utc are same, already converted above, just remember the flags
                ValidityInfoLong = (isInvalidSpectrum ? invalidFlags : unsafeFlags).BuildValidityInfoLong(),
            };

            #endregion

            AspectParser ap = new AspectParser(path, amd);
            ap.AspectWrite(wavelengths, values, null);
        }

        private static bool IsPossibleReferenceSpectrum(int scanLength, int scanCount, double[] wavelengths)
        {
            return scanLength == wavelengths.Length && ((scanCount == ReferenceCycles) || (scanCount == ReferenceCyclesOld));
        }

        private static void GetAdditionalReferenceInfos(string infoLong, out double[] integrationTimes, out uint[] averages, out DateTime[] dateTimes, out SpectralMeasurementChannelType spectralType, out double[] temperaturesInGrad, out bool[] isUnsafe, out bool[] isInvalid, out double[] checkWavelength, out uint[] flashNumbers, out uint[] unsafeFlags, out uint[] invalidFlags)
        {
            string[] refInfoElements = infoLong.Split(new[] { MyExtension.NOTES_LINE_SEPERATOR }, StringSplitOptions.None);

            spectralType = default(SpectralMeasurementChannelType);
            try
            {
                string key = MyExtension.SOURCETYPE;
                // Source type, averages, integration times and timestamps are required: First
                // throws when one is missing, and that becomes a DataServiceException. The other
                // keys are optional and default to zero- or false-filled arrays the length of
                // integrationTimes.
                string val = refInfoElements.First(ll => ll.StartsWith(key, true, null)).Substring(key.Length);
                // An unparsable source type keeps the default enum value and does not throw.
                Enum.TryParse(val, true, out spectralType);

                key = MyExtension.AVERAGES;
                val = refInfoElements.First(ll => ll.StartsWith(key, true, null)).Substring(key.Length);
                string[] items = val.Split(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR, StringSplitOptions.RemoveEmptyEntries);
                averages = MyExtension.ToUInt(items);

                key = MyExtension.INTEGRATIONTIMES;
                val = refInfoElements.First(ll => ll.StartsWith(key, true, null)).Substring(key.Length);
                items = val.Split(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR, StringSplitOptions.RemoveEmptyEntries);
                integrationTimes = MyExtension.ToDouble(items);

                key = MyExtension.FLASHNUMBERS;
                string flashnumbersString = refInfoElements.FirstOrDefault(ll => ll.StartsWith(key, true, null));
                flashNumbers = flashnumbersString == null ? new uint[integrationTimes.Length]
                                                 : MyExtension.ToUInt(flashnumbersString.Substring(key.Length).Split(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR, StringSplitOptions.RemoveEmptyEntries));

                key = MyExtension.TEMPERATUREINGRAD;
                string temperatureInGradString = refInfoElements.FirstOrDefault(ll => ll.StartsWith(key, true, null));
                temperaturesInGrad = temperatureInGradString == null ? new double[integrationTimes.Length]
                                                 : MyExtension.ToDouble(temperatureInGradString.Substring(key.Length).Split(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR, StringSplitOptions.RemoveEmptyEntries));

                key = MyExtension.CHECKWAVELENGTH;
                string checkWavelengthString = refInfoElements.FirstOrDefault(ll => ll.StartsWith(key, true, null));
                checkWavelength = checkWavelengthString == null ? new double[integrationTimes.Length]
                                                    : MyExtension.ToDouble(checkWavelengthString.Substring(key.Length).Split(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR, StringSplitOptions.RemoveEmptyEntries));

                key = MyExtension.UNSAFE;
                string unsafeString = refInfoElements.FirstOrDefault(ll => ll.StartsWith(key, true, null));
                isUnsafe = unsafeString == null ? new bool[integrationTimes.Length]
                                                    : MyExtension.ToBool(unsafeString.Substring(key.Length).Split(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR, StringSplitOptions.RemoveEmptyEntries));

                key = MyExtension.INVALID;
                string invalidString = refInfoElements.FirstOrDefault(ll => ll.StartsWith(key, true, null));
                isInvalid = invalidString == null ? new bool[integrationTimes.Length]
                                             : MyExtension.ToBool(invalidString.Substring(key.Length).Split(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR, StringSplitOptions.RemoveEmptyEntries));

                key = MyExtension.UNSAFE_FLAGS;
                unsafeString = refInfoElements.FirstOrDefault(ll => ll.StartsWith(key, true, null));
                unsafeFlags = unsafeString == null ? new uint[integrationTimes.Length]
                              : MyExtension.HexToUInt(unsafeString.Substring(key.Length).Split(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR, StringSplitOptions.RemoveEmptyEntries));

                key = MyExtension.INVALID_FLAGS;
                invalidString = refInfoElements.FirstOrDefault(ll => ll.StartsWith(key, true, null));
                invalidFlags = invalidString == null ? new uint[integrationTimes.Length]
                             : MyExtension.HexToUInt(invalidString.Substring(key.Length).Split(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR, StringSplitOptions.RemoveEmptyEntries));

                bool utc;
                key = MyExtension.UTC;
                try
                {
                    // A missing or unparsable UTC line means the timestamps are read as local
                    // time.
                    val = refInfoElements.FirstOrDefault(ll => ll.StartsWith(key, true, null))?.Substring(key.Length);
                    if (string.IsNullOrEmpty(val))
                    {
                        utc = false;
                    }
                    else
                    {
                        Boolean.TryParse(val, out utc);
                    }
                }
                catch (Exception)
                {
                    utc = false;
                }

                key = MyExtension.TIMESTAMPS;
                val = refInfoElements.First(ll => ll.StartsWith(key, true, null)).Substring(key.Length);
                items = val.Split(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR, StringSplitOptions.RemoveEmptyEntries);
                dateTimes = items.FromAspectFormatToDateTime(utc, CalrefenDateTime.UtcNow);
            }
            catch (Exception ex)
            {
                throw new DataServiceException(string.Format("Error reading additional information of reference file. {0}".Localize(), ex.Message));
            }
        }

        #endregion

        #region Methods (Private, Non-Static)

        /// <summary>
        /// Evaluates whether a dark measurement can be applied to the given operation active (but not active now) and update references, if given.
        /// </summary>
        /// <param name="opBeh"></param>
        /// <param name="useNettoSignal"></param>
        /// <param name="useNettoSignalrate">conversion required from sample rate to standard rate</param>
        /// <param name="darkMeasured">if not measured during this time, only infos are taken, no checks progressed</param>
        /// <returns>true if dark matches operation active, and has been updated</returns>
        private bool EvaluateBestDark(SpectralOperationBehavior opBeh, bool useNettoSignal, bool useNettoSignalrate, bool darkMeasured)
        {
            var bufferToEvaluate = this.GetBuffer(opBeh);
            // Nothing is evaluated without both a stored dark and data in the target buffer.
            if (bufferToEvaluate == null || this._darkRef.IsEmpty || bufferToEvaluate.IsEmpty)
            {
                return false;
            }

            Spectrum refDark = this._darkRef.RawSpectrum;
            double timeToCompareMs = this._darkRef.LastIntegrationTimeMs;
            bool hasDark = bufferToEvaluate.Dark != null;
            bool hasRawSpectrum = bufferToEvaluate.Raw.Buffer != null;

            // Sample and MaximumReferenceMeasurementBehaviourIntern share one buffer, the one that is actually measured; ExtMax/ExtMin
            // are inactive references.
            bool isActiveBuffer = opBeh == SpectralOperationBehavior.SampleMeasurementBehaviour || opBeh == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern; // sample or bypass

            bool doReset = false;
            bool updateDark = false;
            bool backupAtBypass = false;
            if (hasDark)
            {
                if (hasRawSpectrum)
                {
                    // A dark has just been measured. The active buffer is reset and takes the new
                    // dark; an inactive reference takes it when the times match (decided by
                    // timestamp below), or takes it anyway when no rate conversion is needed.
                    if (darkMeasured)
                    {
                        // can be updated, 1. If matching dark exists, so dark is updated this time 2. dark measured matches in other cases
                        if (isActiveBuffer)
                        {
                            doReset = true; // active itself measured, set dark, evaluate after display ready
                            updateDark = true;
                        }
                        else if (System.Math.Abs(timeToCompareMs - bufferToEvaluate.LastIntegrationTimeMs) <=
                                 MaxAllowedIntegTimeDifference)
                        {
                            backupAtBypass = true;
                        }
                        else if (!useNettoSignalrate)
                        {
                            updateDark = true; // there's no matching dark but current mues dark, apply it
                        }
                    }
                    else
                    {
                        // not measured this time:, update nonactive buffer if existing, we can assume matching integration times

                        // set alaways, regardless VELTEVIK or non, if active buffer has no dark, also take the older measured. even if not VELTEVIK, since stray light and NL can be applied even to raw data.
                        // this is much better than black values, as it was in pre 2.7 times
                        if (isActiveBuffer)
                        {
                            if (System.Math.Abs(timeToCompareMs - bufferToEvaluate.LastIntegrationTimeMs) <= MaxAllowedIntegTimeDifference)
                            {
                                // Reference inequality avoids reassigning the same dark instance,
                                // so a matching dark counts as updated only once.
                                updateDark = bufferToEvaluate.Dark != refDark;
                            }
                        }
                        else if (System.Math.Abs(timeToCompareMs - bufferToEvaluate.LastIntegrationTimeMs) <=
                                 MaxAllowedIntegTimeDifference)
                        {
                            // current not measured, copy dark only if live algorhytm for sample
                            backupAtBypass = true;
                        }
                    }
                }
                else
                {
                    // active buffer without raw spectrum: Set dark anyway, different integration time leads to distorted result(but only shown until next acquisition has been finished)
                    updateDark = true;
                }
            }
            else
            {
                if (hasRawSpectrum)
                {
                    if (System.Math.Abs(timeToCompareMs - bufferToEvaluate.LastIntegrationTimeMs) <=
                        MaxAllowedIntegTimeDifference)
                    {
                        // correct integration timee
                        updateDark = true;
                    }
                    else if (useNettoSignal)
                    {
                        // no dark, but sample and raw (new dark measurement may exist, use always)
                        updateDark = darkMeasured;
                    }
                }
                else
                {
                    // no raw spectrum existing, update
                    updateDark = true;
                }
            }

            if (doReset)
            {
                bufferToEvaluate.ResetResults();
                updateDark = true;
            }
            else if (backupAtBypass)
            {
                // backup function only
                TimeSpan backupTime = bufferToEvaluate.StampOfRaw - refDark.TimeStamp;
                TimeSpan withoutTime = bufferToEvaluate.StampOfRaw - bufferToEvaluate.Dark.TimeStamp;

                // backup only, if time distance is less to the new dark spectrum
                updateDark = System.Math.Abs(backupTime.TotalMilliseconds) < System.Math.Abs(withoutTime.TotalMilliseconds);
            }

            if (updateDark)
            {
                bufferToEvaluate.Dark = refDark;
            }

            return updateDark;
        }

        /// <summary>
        /// Evaluates whether a Max_Ref_Int measurement can be applied to Max_Ref_Ext during sample measurement.
        /// </summary>
        /// <param name="behaviourOfBuffer2Check"></param>
        /// <param name="correspondingSampleSource"></param>
        /// <returns>true if ExtMax matches Max_Ref_Int, and has been updated</returns>
        private bool EvaluateBestInternalMax(SpectralOperationBehavior behaviourOfBuffer2Check, CalculationSource correspondingSampleSource)
        {
            // Only a bypass source holds an internal maximum, which can stand in for the external
            // min/max references.
            if (this.SpectralType != SpectralMeasurementChannelType.Bypass || this._intMaxRefOrSample.IsEmpty)
            {
                return false;
            }

            if (behaviourOfBuffer2Check != SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour && behaviourOfBuffer2Check != SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour)
            {
                return false;
            }

            Spectrum refMaxInt = this._intMaxRefOrSample.RawSpectrum;
            ModuleCompensationBuffer bufferToCheck = GetBuffer(behaviourOfBuffer2Check);

            bool useIntMax;
            if (bufferToCheck.IsEmpty)
            {
                useIntMax = true;
            }
            else
            {
                ModuleCompensationBuffer bufferSample = correspondingSampleSource?.GetBuffer(behaviourOfBuffer2Check);
                // A non-empty external reference is replaced only when the matching buffer of the
                // sample source exists and has data, and only if the internal maximum is closer in
                // time to the sample's raw spectrum than the current reference is.
                if (!bufferSample?.IsEmpty ?? false)
                {
                    // optimistic approach: we can compare wether sample has updated refs before intMax does. we use the same ExtMaxRef, no matter if sample or bypass active. if we have no sample raw spectrum, we can't update though.
                    TimeSpan backupTimeA = bufferSample.StampOfRaw - refMaxInt.TimeStamp;
                    TimeSpan backupTimeB = bufferSample.StampOfRaw - bufferToCheck.StampOfRaw;

                    // backup only, if time distance is less to the new dark spectrum
                    useIntMax = System.Math.Abs(backupTimeA.TotalMilliseconds) < System.Math.Abs(backupTimeB.TotalMilliseconds);
                }
                else
                {
                    useIntMax = false; // no reference ok, as sample has none
                }
            }

            if (useIntMax)
            {
                bufferToCheck.SetSpectrum(refMaxInt);
            }

            return useIntMax;
        }

        /// <summary>
        /// Determines whether COM server serial matches module serial.
        /// </summary>
        /// <param name="infoShort">server configuration.</param>
        /// <param name="moduleSerial">The module serial.</param>
        /// <returns></returns>
        private static bool HasMatchingSerial(string infoShort, string moduleSerial)
        {
            // InfoShort may list several serials. An empty list matches only a source without a
            // serial. Leading zeros are ignored and case does not matter.
            string[] servers = infoShort.Split(MyExtension.SERIAL_SEPERATOR, StringSplitOptions.RemoveEmptyEntries);

            // no data present, use src
            if (servers.Length == 0)
            {
                return string.IsNullOrEmpty(moduleSerial);
            }

            return servers.Any(item => string.Compare(moduleSerial, MyExtension.TrimLeadingZeros(item), true) == 0);
        }

        public static double RoundValue(double src, double stepWidth)
        {
            // stepWidth is the number of steps per unit, not their size: 100 rounds to hundredths,
            // so 21.456 becomes 2146 / 100 = 21.46. Convert.ToInt32 rounds half to even and throws
            // OverflowException beyond the Int32 range.
            return Convert.ToInt32(src * stepWidth) / stepWidth;
        }

        public static float RoundValue(float src, float stepWidth)
        {
            return Convert.ToInt32(src * stepWidth) / stepWidth;
        }

        private ModuleCompensationBuffer GetBuffer(SpectralOperationBehavior opBeh)
        {
            switch (opBeh)
            {
                case SpectralOperationBehavior.DarkMeasurementBehaviour:
                    return this._darkRef;

                case SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour:
                    return this._extMinRef;

                case SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour:
                    return this._extMaxRef;

                // Sample and MaximumReferenceMeasurementBehaviourIntern both map to the one shared buffer, so setting either replaces
                // the other.
                case SpectralOperationBehavior.SampleMeasurementBehaviour:
                case SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern:
                    return this._intMaxRefOrSample;

                default:
                    // Any other behaviour yields null; the public callers check for null or throw
                    // on use.
                    return null;
            }

        }
        #endregion Methods (Private, Non-Static)

    }
}
