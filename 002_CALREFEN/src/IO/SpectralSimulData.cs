/*
 * Holds a spectrum set, made of one wavelength array and one value row per cycle, that is read
 * from NamedByteData or generated, and hands rows out on request. Load(data) fills the fields
 * through ReadSpectrum. The overload taking reference wavelengths resamples the rows onto them and
 * rescales to the requested integration time, or uses one simulated row when data is absent. The
 * overload with a default value falls back to one flat row unless the result is Energy or Unknown.
 * GetWaves, GetFirstValues and GetNextValues return copies, put in ascending order when requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer.Simulation;
using CALREFEN.Extensions;
using CALREFEN.IO.Extensions;
using CALREFEN.Math;
using CALREFEN.Math.Compensation;

namespace CALREFEN.IO
{
    public class SpectralSimulData
    {
        /// <summary>
        /// Passed, together with _exceptionAt, into every exception thrown here.
        /// </summary>
        private readonly Guid _exceptionGuid;
        /// <summary>
        /// Index of the row that GetNextValues returns next; it wraps to 0 after the last row.
        /// </summary>
        private int _currentCycle;
        /// <summary>
        /// Indexed as [cycle][wavelength], in the stored wavelength order.
        /// </summary>
        private double[][] _values;
        private int _cycleNumb;
        private int _waveNumb;
        private double[] _waves;
        private readonly bool _ensureAscendingWavelength;
        private readonly string _exceptionAt;
        private SpectrumType _norm;
        /// <summary>
        /// These stay null when the data carries no module metadata.
        /// </summary>
        private double? _integrationTimeMs;
        private uint? _flashNumber;
        private uint? _average;
        private string _moduleSerial;
        private string _deviceSerial;

        public bool InvertedWavelengthOrder { get; private set; }

        public SpectrumType Norm => _norm;

        public string ModuleSerial => _moduleSerial;

        public string DeviceSerial => _deviceSerial;

        public SpectralSimulData(Guid exceptionGuid, bool ensureAscendingWavelength, string exceptionAt)
        {
            _exceptionGuid = exceptionGuid;
            _exceptionAt = exceptionAt;
            _waveNumb = 0;
            _cycleNumb = 0;
            _ensureAscendingWavelength = ensureAscendingWavelength;
            _norm = SpectrumType.Unknown;
        }

        public SpectrumType Load(NamedByteData data)
        {
            _waveNumb = 0;
            _cycleNumb = 0;
            _currentCycle = 0;

            if (! NamedByteData.HasData(data))
                throw new MissingObjectException(_exceptionGuid, "No file for sample spectrum specified", _exceptionAt);

            ReadSpectrum(_exceptionGuid, _exceptionAt, data, out _waves, out _values, ref _waveNumb, ref _cycleNumb, ref _norm,
                ref _integrationTimeMs, ref _average, ref _moduleSerial, ref _deviceSerial, ref _flashNumber);
            // ReadSpectrum guarantees at least one wavelength, and a single wavelength counts as
            // not inverted.
            InvertedWavelengthOrder = _waves[0] > _waves[_waveNumb - 1];
            return _norm;
        }

        public bool Load(NamedByteData data, SpectralArgument referenceWaves, double integrationTimeMs,
            double defaultValue, ref string deviceSerial)
        {
            // The first row of referenceWaves gives the target wavelengths. A null or empty row is
            // rejected before any data is read.
            double[] aWaves = referenceWaves.Data[0];
            int iWaveNumb = aWaves?.Length ?? 0;
            
            if (iWaveNumb <= 0)
                throw new MissingObjectException(_exceptionGuid, "No valid destination wavelengths");

            if (NamedByteData.HasData(data))
            {
                bool bFinish = Load(data, referenceWaves, integrationTimeMs);
                // The caller's serial is only filled in when it is empty.
                if(string.IsNullOrEmpty(deviceSerial))
                    deviceSerial = _deviceSerial;
                
                // The loaded data is kept only for type Energy or Unknown. Any other type falls
                // through and is replaced by the default row.
                if (bFinish && (_norm == SpectrumType.Energy || _norm == SpectrumType.Unknown))
                    return true;
            }
            
            // Fallback: one row of defaultValue on the target wavelengths with type Unknown, and
            // false is returned. For three targets and a default of 0, the row is {0, 0, 0}.
            _currentCycle = 0;
            _cycleNumb = 0;
            _norm = SpectrumType.Unknown;
            _waves = aWaves;
            _waveNumb = iWaveNumb;
            InvertedWavelengthOrder = _waves[0] > _waves[_waveNumb - 1];
            _cycleNumb = 1;
            _values = new double[_cycleNumb][];
            _values[0] = new double[_waveNumb];
            double[] aValues = _values[0];
            
            for (int iLambda = 0; iLambda < _waveNumb; iLambda++)
                aValues[iLambda] = defaultValue;
            
            return false;
        }

        public bool Load(NamedByteData data, SpectralArgument referenceWaves, double integrationTimeMs)
        {
            _currentCycle = 0;
            _cycleNumb = 0;
            double[] aWaves = referenceWaves.Data[0];

            if (NamedByteData.HasData(data))
            {
                Load(data);

                //Adapt to sample sepctrometer wavelengths
                SpectralArgument hVals = AdaptSpectrumToTargetLambdas.CalculateCubic(
                    new SpectralArgument(_values), new SpectralArgument(_waves), aWaves);
                // After cubic resampling every row sits on aWaves, so the wave count and order are
                // recomputed from the targets.
                _values = hVals.Data;
                _waves = aWaves;
                _waveNumb = _waves.Length;
                InvertedWavelengthOrder = _waves[0] > _waves[_waveNumb - 1];

                //Adapt Reference integration time
                if(_integrationTimeMs.HasValue 
                    && System.Math.Abs(_integrationTimeMs.Value - integrationTimeMs) > 0.001
                    && _norm != SpectrumType.KjSr
                    && _norm != SpectrumType.Absorbance
                    && _norm != SpectrumType.R
                    && _norm != SpectrumType.T
                    && _norm != SpectrumType.Absorptance
                    && _norm != SpectrumType.Log1R
                    && _integrationTimeMs.Value > 0.001)
                {
                    // Values are scaled only when the stored time is known, above 0.001 ms, more
                    // than 0.001 ms from the requested time, and the type is none of the six
                    // listed. A stored 50 ms and a requested 100 ms give a factor of 2.
                    double dRelationIntegTime = integrationTimeMs / _integrationTimeMs.Value;
                    for (int n = 0; n < hVals.GetLineNumb(); n++)
                    {
                        for (int m = 0; m < _waveNumb; m++)
                            _values[n][m] *= dRelationIntegTime;
                    }
                }
            }
            else
            {
                // Without data, one simulated row on the target wavelengths is used and marked T,
                // which RecalcNormalizedToEnergy can later convert.
                _waves = aWaves;
                _waveNumb = _waves.Length;
                _cycleNumb = 1;
                _values = new double[_cycleNumb][];
                _values[0] = SimSpectralArgument.GetSimulatedBetween0And100Spectrum((uint)_waveNumb, 90);
                
                InvertedWavelengthOrder = _waves[0] > _waves[_waveNumb - 1];
                _norm = SpectrumType.T;
            }

            return true;
        }
        
        public SpectralArgument GetWaves()
        {
            // Returns null until a load has set the wavelength count.
            if (_waveNumb <= 0)
                return null;

            return new SpectralArgument(GetCopy(_waves));
        }
        
        public double[] GetFirstValues()
        {
            // Always returns the first row and leaves the GetNextValues position unchanged.
            return _cycleNumb <= 0 || _waveNumb <= 0 ? null : GetCopy(_values[0]);
        }
        
        public double[] GetNextValues()
        {
            if (_cycleNumb <= 0 || _waveNumb <= 0)
                return null;
            
            // The post-increment returns the current row and then advances, so with three rows
            // successive calls yield rows 0, 1, 2, 0 and so on.
            double[] aValues = GetCopy(_values[_currentCycle++]);
            
            if (_currentCycle >= _cycleNumb)
                _currentCycle = 0;

            return aValues;
        }
        
        public Spectrum GetAllValues()
        {
            if (_cycleNumb <= 0 || _waveNumb <= 0)
                return null;

            // Passes the stored arrays without GetCopy, so the order is not made ascending here.
            return new Spectrum(_values, _waves)
            {
                Type = _norm,
                ExtendedInfo = { DeviceSerial = _deviceSerial }
            };
        }

        public void RecalcNormalizedToEnergy(double[] maxSampleSpectra, double[] darkSpectra)
        {
            // Only the six ratio-like types are converted. After conversion the type is Energy, so
            // a second call returns here.
            if (_norm != SpectrumType.T
                && _norm != SpectrumType.KjSr
                && _norm != SpectrumType.Absorbance
                && _norm != SpectrumType.Log1R
                && _norm != SpectrumType.R
                && _norm != SpectrumType.Absorptance)
            {
                return;
            }

            for (int w = 0; w < _waveNumb; w++)
            {
                double dMaxSample = maxSampleSpectra[w];
                double dDark = darkSpectra[w];
                
                for (int c = 0; c < _cycleNumb; c++)
                {
                    double dRatio = 0;
                    // The value becomes a fraction: 10 to the minus value for KjSr and Absorbance,
                    // the percentage divided by 100 for T and R, and unchanged for Absorptance and
                    // Log1R.
                    switch (_norm)
                    {
                        case SpectrumType.KjSr:
                        case SpectrumType.Absorbance:
                            dRatio = System.Math.Pow(10, -_values[c][w]);
                            break;
                        case SpectrumType.T:
                        case SpectrumType.R:
                            dRatio = _values[c][w] / 100;
                            break;
                        case SpectrumType.Absorptance:
                        case SpectrumType.Log1R:
                            dRatio = _values[c][w];
                            break;
                    }

                    // Places the fraction between dark and maximum. T of 50 with a maximum of 1000
                    // and a dark of 100 gives 0.5 × 900 + 100 = 550.
                    dRatio *= (dMaxSample - dDark);
                    dRatio += dDark;
                    _values[c][w] = dRatio;
                }
            }
            
            _norm = SpectrumType.Energy;
        }

        protected double[] GetCopy(double[] src)
        {
            double[] dst = new double[_waveNumb];
            // Reverses only when the stored wavelengths descend and ascending output was
            // requested, so {700, 600, 500} becomes {500, 600, 700}. Value rows are reversed the
            // same way and stay paired with their wavelengths.
            int iDst = InvertedWavelengthOrder && _ensureAscendingWavelength ? _waveNumb - 1 : 0;
            int iIncrement = InvertedWavelengthOrder && _ensureAscendingWavelength ? - 1 : 1;
            
            for (int iSrc = 0; iSrc < _waveNumb; iDst += iIncrement, iSrc++)
                dst[iDst] = src[iSrc];

            return dst;
        }
        
        /// <summary>
        /// Each spectrum in data becomes one cycle. The first spectrum supplies the wavelengths,
        /// the type and the metadata.
        /// </summary>
        protected static void ReadSpectrum(Guid uniqueId, string exceptionAt, NamedByteData data, out double[] waves,
            out double[][] values, ref int nWaves, ref int nCycl, ref SpectrumType norm, ref double? integTimeMs,
            ref uint? average, ref string moduleSerial, ref string deviceSerial, ref uint? flashNumber)
        {
            MetaDataSpectrumCollection spectra;
            try
            {
                spectra = data.ReadNbdAsMetaData();
            }
            catch (Exception ex)
            {
                // Reader errors are rethrown with the data name and the original message.
                throw new DataServiceException(uniqueId, "Error reading spectrum data from '" + data.Name + "': " + ex.Message, exceptionAt);
            }

            if (spectra == null)
                throw new MissingObjectException(uniqueId, "No data", exceptionAt);
            
            nCycl = spectra.Count;
            if (nCycl <= 0)
                throw new MissingObjectException(uniqueId, "No data", exceptionAt);

            Spectrum sp = spectra[0].Spectrum;
            waves = sp.WavelengthArray.GetLine(0);
            if(waves == null || waves.Length == 0)
                throw new MissingObjectException(uniqueId, "No valid wavelengths", exceptionAt);

            norm = sp.Type;
            ModuleInformation meta = sp.ExtendedInfo?.ListMetaInfoModule.FirstOrDefault();
            if (meta != null)
            {
                integTimeMs = meta.IntegTimeMs;
                average = meta.Average;
                moduleSerial = meta.SerialNumber;
                // The flash number is only written when positive; otherwise the caller's previous
                // value stays.
                if (meta.FlashNumber > 0)
                    flashNumber = meta.FlashNumber;
            }
            else
            {
                // Without module metadata these are cleared, so no values from an earlier load
                // remain.
                moduleSerial = null;
                integTimeMs = null;
                average = null;
                flashNumber = null;
            }

            deviceSerial = sp.ExtendedInfo?.DeviceSerial;

            nWaves = waves.Length;
            values = new double[nCycl][];
            for (int n = 0; n < nCycl; n++)
            {
                sp = spectra[n].Spectrum;
                values[n] = new double[nWaves];
                    
                // Only the wavelength count is compared between cycles, not the wavelength values.
                if (sp.WavelengthArray.GetLine(0).Length != nWaves)
                    throw new MissingObjectException(uniqueId, "Wavelengths values differs between cycles", exceptionAt);
                    
                sp.Data[0].CopyTo(values[n], 0);
            }
        }
    }
}
