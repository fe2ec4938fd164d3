/*
 * Holds one channel's sample spectrum and optional bypass spectrum, each with its own wavelength
 * grid. From these it computes spectra resampled onto a common grid and their relative power. The
 * computed values are cached until Sample, Bypass or UseAdaptionToBypassWavelengths changes to a
 * different value, which clears them. Helper members merge the unsafe and invalid flags of both
 * spectra into a target or into the sample's own info.
 */
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Math.Compensation;

namespace CALREFEN.Driver.Spectrometer
{
    public class NormalizationChannelPart
    {
        private Spectrum _sample;
        private Spectrum _bypass;
        private bool _useAdaptionToBypassWavelengths;
        /// <summary>
        /// True while SampleAdapted, BypassAdapted and RelativePower are current.
        /// AdaptToWavelengthsAndCalcRelativePower sets it, and Reset clears it.
        /// </summary>
        private bool _isAdaptionToWavelengthsCalculated;

        public Spectrum Sample
        {
            get => _sample;
            set
            {
                // Assigning a different spectrum clears the cached results, so the next call to
                // AdaptToWavelengthsAndCalcRelativePower recomputes them. Assigning the same value
                // keeps the cache.
                if (_isAdaptionToWavelengthsCalculated &&
                    _sample != value)
                {
                    Reset();
                }
                _sample = value;
            }
        }

        public Spectrum Bypass
        {
            get => _bypass;
            set
            {
                if (_isAdaptionToWavelengthsCalculated &&
                    _bypass != value)
                {
                    Reset();
                }
                _bypass = value;
            }
        }
        public bool UseAdaptionToBypassWavelengths
        {
            get => _useAdaptionToBypassWavelengths;
            set
            {
                if (_isAdaptionToWavelengthsCalculated &&
                    _useAdaptionToBypassWavelengths != value)
                {
                    Reset();
                }
                _useAdaptionToBypassWavelengths = value;
            }
        }
        public SpectralArgument SampleAdapted
        {
            get;
            private set;
        }
        public SpectralArgument BypassAdapted
        {
            get;
            private set;
        }
        public SpectralArgument RelativePower
        {
            get;
            private set;
        }

        public double[] WavelengthSample
        {
            get;
            private set;
        }

        public double[] WavelengthBypass
        {
            get;
            private set;
        }

        /// <summary>
        /// Gives the grid the adapted spectra share: the bypass grid when adapting to bypass
        /// wavelengths, otherwise the sample grid.
        /// </summary>
        public double[] WavelengthsAdapted => UseAdaptionToBypassWavelengths ? WavelengthBypass : WavelengthSample;

        /// <summary>
        /// Depends only on the bypass wavelength grid, not on whether a Bypass spectrum is
        /// assigned. A null or empty grid means there is no bypass channel.
        /// </summary>
        public bool HasBypass => WavelengthBypass != null && WavelengthBypass.Length > 0;


        /// <summary>
        /// When the sample or its info is missing, the method returns early and the bypass flags
        /// are not copied either.
        /// </summary>
        public void SetUnsafeFlags(SpectrumInformation destInfo)
        {
            if (Sample == null || Sample.ExtendedInfo == null)
            {
                return;
            }
            if (Sample.ExtendedInfo.IsUnsafe)
            {
                Sample.ExtendedInfo.CopyUnsafeFlags(destInfo);
            }
            if (!HasBypass || Bypass == null || Bypass.ExtendedInfo == null)
            {
                return;
            }
            if (Bypass.ExtendedInfo.IsUnsafe)
            {
                Bypass.ExtendedInfo.CopyUnsafeFlags(destInfo);
            }
        }

        public void SetInvalidFlags(SpectrumInformation destInfo)
        {
            if (Sample == null || Sample.ExtendedInfo == null)
            {
                return;
            }
            if (Sample.ExtendedInfo.IsInvalid)
            {
                Sample.ExtendedInfo.CopyInvalidFlags(destInfo);
            }
            if (!HasBypass || Bypass == null || Bypass.ExtendedInfo == null)
            {
                return;
            }
            if (Bypass.ExtendedInfo.IsInvalid)
            {
                Bypass.ExtendedInfo.CopyInvalidFlags(destInfo);
            }
        }
        /// <summary>
        /// Reading this property has side effects. The bypass invalid and unsafe flags are merged
        /// into the sample's info, and CheckCorrectness runs on both before the sample's flags are
        /// returned. The result therefore covers both spectra.
        /// </summary>
        public CALREFEN.Common.Constants.SpectralStatusFlags StatusFlags
        {
            get
            {
                var result = CALREFEN.Common.Constants.SpectralStatusFlags.None;
                if (Sample != null && Sample.ExtendedInfo != null)
                {
                    if (HasBypass && Bypass != null && Bypass.ExtendedInfo != null)
                    {
                        Bypass.ExtendedInfo.CheckCorrectness();
                        Bypass.ExtendedInfo.CopyInvalidFlags(Sample.ExtendedInfo);
                        Bypass.ExtendedInfo.CopyUnsafeFlags(Sample.ExtendedInfo);
                    }
                    Sample.ExtendedInfo.CheckCorrectness();
                    result = Sample.ExtendedInfo.StatusFlags;
                }
                return result;
            }
        }

        public NormalizationChannelPart(double[] wavelengthSample, double[] wavelengthBypass)
        {
            WavelengthBypass = wavelengthBypass;
            WavelengthSample = wavelengthSample;
            UseAdaptionToBypassWavelengths = false;
            // Reset leaves the adapted results null and marks the cache as not yet calculated.
            Reset();
        }

        /// <summary>
        /// Returns at once when the results are cached. Otherwise one spectrum is resampled onto
        /// the other's grid by cubic interpolation. For example, with
        /// UseAdaptionToBypassWavelengths false, a sample grid of 1024 points and a bypass grid of
        /// 512 points, the bypass spectrum is interpolated onto the 1024 sample wavelengths.
        /// Interpolation is skipped when both grids are the same array instance.
        /// </summary>
        public void AdaptToWavelengthsAndCalcRelativePower()
        {
            if (_isAdaptionToWavelengthsCalculated)
            {
                return;
            }
            if (HasBypass)
            {
                if (null == Sample || null == Bypass)
                {
                    // A missing spectrum still marks the result as calculated, so the nulls
                    // persist until a setter triggers Reset.
                    SampleAdapted = BypassAdapted = RelativePower = null;
                }
                else
                {
                    if (UseAdaptionToBypassWavelengths)
                    {
                        SampleAdapted = WavelengthSample == WavelengthBypass
                            ? Sample
                            : AdaptSpectrumToTargetLambdas.CalculateCubic(Sample, new SpectralArgument(WavelengthSample), WavelengthBypass);

                        BypassAdapted = Bypass;
                    }
                    else
                    {
                        SampleAdapted = Sample;
                        BypassAdapted = WavelengthSample == WavelengthBypass
                            ? Bypass
                            : AdaptSpectrumToTargetLambdas.CalculateCubic(Bypass, new SpectralArgument(WavelengthBypass), WavelengthSample);
                    }
                    RelativePower = CALREFEN.Math.Compensation.RelativePower.Calculate(SampleAdapted, BypassAdapted, false);
                }
            }
            else
            {
                if (null != Sample)
                {
                    SampleAdapted = Sample;
                    // Without a bypass channel, the relative power is the sample spectrum itself.
                    RelativePower = SampleAdapted;
                }
                else
                {
                    SampleAdapted = null;
                    RelativePower = null;
                }
            }
            _isAdaptionToWavelengthsCalculated = true;
        }

        private void Reset()
        {
            _isAdaptionToWavelengthsCalculated = false;
            SampleAdapted = null;
            BypassAdapted = null;
            RelativePower = null;
        }
    }
}
