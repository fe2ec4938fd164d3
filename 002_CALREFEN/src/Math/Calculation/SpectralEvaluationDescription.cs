/*
 * Holds a spectral tolerance band around a reference spectrum and checks measured spectra against
 * it. A source spectrum, optionally limited to a wavelength range, is interpolated and passed
 * through five manipulation recipes to produce the nominal, warning and error bound spectra.
 * Evaluate and EvaluateExact then compare a measured spectrum with those bounds, starting at the
 * index where MinWaveLength sits in its wavelength line. CreateDescriptionAdaptedToSpectrum
 * resamples the bounds onto another spectrum's wavelength grid, and Save and Load persist the
 * spectra and range in a versioned binary layout. UpdateEvaluationSpectra must run after
 * SourceSpectrum, the range or a manipulation changes, because the bound properties are not
 * recomputed on their own.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Math.Interpolation;
using System.IO;
using System.Runtime.Serialization;

namespace CALREFEN.Math.Calculation
{
    /// <summary>
    /// Instances start from Reset: enabled, with no spectra or range, and with clones of the static
    /// default manipulations. The nominal recipe has no offset, the warning recipes shift the
    /// source by +20 and -20, and the error recipes shift it by +25 and -25.
    /// </summary>
    [Serializable]
    [DataContract]
    public class SpectralEvaluationDescription : EvaluationDescription
    {
        #region Public read-only fields

        // ReSharper disable once InconsistentNaming
        public static readonly SpectrumManipulationMetaInformation DefaultNominalManipulation = new SpectrumManipulationMetaInformation();
        // ReSharper disable once InconsistentNaming
        public static readonly SpectrumManipulationMetaInformation DefaultMaxWarningManipulation = new SpectrumManipulationMetaInformation()
        {
            Offset = 20
        };
        // ReSharper disable once InconsistentNaming
        public static readonly SpectrumManipulationMetaInformation DefaultMinWarningManipulation = new SpectrumManipulationMetaInformation()
        {
            Offset = -20
        };
        // ReSharper disable once InconsistentNaming
        public static readonly SpectrumManipulationMetaInformation DefaultMaxErrorManipulation = new SpectrumManipulationMetaInformation()
        {
            Offset = 25
        };
        // ReSharper disable once InconsistentNaming
        public static readonly SpectrumManipulationMetaInformation DefaultMinErrorManipulation = new SpectrumManipulationMetaInformation()
        {
            Offset = -25
        };

        #endregion

        #region Constructors

        /// <summary>
        /// Calls Reset so a new instance is enabled and owns its own copies of the default
        /// manipulations; Load and CreateDescriptionAdaptedToSpectrum rely on this for every value
        /// they do not set.
        /// </summary>
        public SpectralEvaluationDescription()
        {
            Reset();
        }

        #endregion

        /// <summary>
        /// The bound spectra below are derived by UpdateEvaluationSpectra or resampled by
        /// CreateDescriptionAdaptedToSpectrum. Evaluate and EvaluateExact skip a null bound, and a
        /// null NominalValue makes them return the caller's default instead of OK.
        /// </summary>
        [DataMember]
        [XmlElement("NominalValue")]
        public Spectrum NominalValue { get; set; }
        [DataMember]
        [XmlElement("MaxWarningValue")]
        public Spectrum MaxWarningValue { get; set; }
        [DataMember]
        [XmlElement("MinWarningValue")]
        public Spectrum MinWarningValue { get; set; }
        [DataMember]
        [XmlElement("MaxErrorValue")]
        public Spectrum MaxErrorValue { get; set; }
        [DataMember]
        [XmlElement("MinErrorValue")]
        public Spectrum MinErrorValue { get; set; }
        /// <summary>
        /// Not carried by XML, data-contract or binary serialization, and neither Clone nor Reset
        /// touches it.
        /// </summary>
        [XmlIgnore]
        public ResultTolerance? ExactTolerance { get; set; }
        /// <summary>
        /// Reference spectrum from which the bounds are derived; when it is null, Evaluate and
        /// EvaluateExact return the caller's default and CreateDescriptionAdaptedToSpectrum returns
        /// a fresh description.
        /// </summary>
        [DataMember]
        [XmlElement("SourceSpectrum")]
        public Spectrum SourceSpectrum { get; set; }
        /// <summary>
        /// InterpolateToRange falls back to the source spectrum's own limits when this is null. The
        /// evaluation methods instead look up the exact value (0 when null) in the measured
        /// wavelength line, so a value not present there makes them return the default.
        /// </summary>
        [DataMember]
        [XmlElement("MinWaveLength")]
        public double? MinWaveLength { get; set; }
        [DataMember]
        [XmlElement("MaxWaveLength")]
        public double? MaxWaveLength { get; set; }

        /// <summary>
        /// Recipes that turn the interpolated source spectrum into each bound; a disabled recipe
        /// yields a null bound in UpdateEvaluationSpectra.
        /// </summary>
        [DataMember]
        [XmlElement("NominalManipulation")]
        public SpectrumManipulationMetaInformation NominalManipulation { get; set; }
        [DataMember]
        [XmlElement("MinWarningManipulation")]
        public SpectrumManipulationMetaInformation MinWarningManipulation { get; set; }
        [DataMember]
        [XmlElement("MaxWarningManipulation")]
        public SpectrumManipulationMetaInformation MaxWarningManipulation { get; set; }
        [DataMember]
        [XmlElement("MinErrorManipulation")]
        public SpectrumManipulationMetaInformation MinErrorManipulation { get; set; }
        [DataMember]
        [XmlElement("MaxErrorManipulation")]
        public SpectrumManipulationMetaInformation MaxErrorManipulation { get; set; }

        /// <summary>
        /// True only when the instance is enabled, has no spectra or range set, and has every
        /// manipulation equal in content to its default. The == operator on
        /// SpectrumManipulationMetaInformation compares values, so the clones made by Reset count
        /// as default.
        /// </summary>
        [XmlIgnore]
        // ReSharper disable once InconsistentNaming
        // ReSharper disable once RedundantOverridenMember
        [IgnoreDataMember]
        public override bool IsDefault
        {
            get
            {
                return IsEnabled &&
                       NominalValue == null &&
                       MinWarningValue == null &&
                       MaxWarningValue == null &&
                       MinErrorValue == null &&
                       MaxErrorValue == null &&
                       SourceSpectrum == null &&
                       MinWaveLength == null &&
                       MaxWaveLength == null &&
                       NominalManipulation == DefaultNominalManipulation &&
                       MaxWarningManipulation == DefaultMaxWarningManipulation &&
                       MinWarningManipulation == DefaultMinWarningManipulation &&
                       MaxErrorManipulation == DefaultMaxErrorManipulation &&
                       MinErrorManipulation == DefaultMinErrorManipulation;
            }
        }

        /// <summary>
        /// Clones the static defaults rather than assigning them, so edits to this instance's
        /// manipulations cannot alter the shared defaults or other instances.
        /// </summary>
        public override void Reset()
        {
            IsEnabled = true;

            NominalValue = null;
            MaxWarningValue = null;
            MinWarningValue = null;
            MaxErrorValue = null;
            MinErrorValue = null;
            SourceSpectrum = null;
            MinWaveLength = null;
            MaxWaveLength = null;
            // ReSharper disable RedundantArgumentName
            NominalManipulation = DefaultNominalManipulation.Clone();
            MaxWarningManipulation = DefaultMaxWarningManipulation.Clone();
            MinWarningManipulation = DefaultMinWarningManipulation.Clone();
            MaxErrorManipulation = DefaultMaxErrorManipulation.Clone();
            MinErrorManipulation = DefaultMinErrorManipulation.Clone();
            // ReSharper restore RedundantArgumentName
       }

        /// <summary>
        /// Spectra are reference types and are shared with the copy, while the manipulations are
        /// cloned and ExactTolerance is not copied. A spectrum changed in place through one
        /// instance is therefore changed in the clone as well.
        /// </summary>
        public override EvaluationDescription Clone()
        {
            return new SpectralEvaluationDescription
            {
                IsEnabled = IsEnabled,
                NominalValue = NominalValue,
                MaxWarningValue = MaxWarningValue,
                MinWarningValue = MinWarningValue,
                MaxErrorValue = MaxErrorValue,
                MinErrorValue = MinErrorValue,
                SourceSpectrum = SourceSpectrum,
                MinWaveLength = MinWaveLength,
                MaxWaveLength = MaxWaveLength,
                NominalManipulation = NominalManipulation.Clone(),
                MaxWarningManipulation = MaxWarningManipulation.Clone(),
                MinWarningManipulation = MinWarningManipulation.Clone(),
                MaxErrorManipulation = MaxErrorManipulation.Clone(),
                MinErrorManipulation = MinErrorManipulation.Clone()
            };
        }

        /// <summary>
        /// Interpolates SourceSpectrum to the configured range and rebuilds all five bounds; if
        /// interpolation yields null (no source, or a span of 1 or less), every bound becomes null.
        /// </summary>
        public void UpdateEvaluationSpectra()
        {
            var interpolatedSourceSpectrum = InterpolateToRange(SourceSpectrum);
            UpdateEvaluationSpectra(interpolatedSourceSpectrum);
        }

        /// <summary>
        /// Each bound is computed independently from the same input, so the order of these
        /// assignments has no effect.
        /// </summary>
        public void UpdateEvaluationSpectra(Spectrum spectrum)
        {
            NominalValue = NominalManipulation.ComputeManipulatedSpectrum(spectrum);
            MinWarningValue = MinWarningManipulation.ComputeManipulatedSpectrum(spectrum);
            MaxWarningValue = MaxWarningManipulation.ComputeManipulatedSpectrum(spectrum);
            MinErrorValue = MinErrorManipulation.ComputeManipulatedSpectrum(spectrum);
            MaxErrorValue = MaxErrorManipulation.ComputeManipulatedSpectrum(spectrum);
        }

        #region Serialization
        // ReSharper disable InconsistentNaming
        public const uint BinaryFileVersion = 2;
        // ReSharper restore InconsistentNaming

        public static SpectralEvaluationDescription Load(BinaryReader reader)
        {
            // The first uint selects the layout; Save always writes BinaryFileVersion, which is 2.
            var version = reader.ReadUInt32();

            // Version 1 holds only the five presence-flagged bounds; IsEnabled, SourceSpectrum,
            // the range and the manipulations keep the constructor's defaults.
            if (version == 1)
            {
                return new SpectralEvaluationDescription
                {
                    NominalValue = reader.ReadBoolean() ? Spectrum.Load(reader) : null,
                    MaxWarningValue = reader.ReadBoolean() ? Spectrum.Load(reader) : null,
                    MinWarningValue = reader.ReadBoolean() ? Spectrum.Load(reader) : null,
                    MaxErrorValue = reader.ReadBoolean() ? Spectrum.Load(reader) : null,
                    MinErrorValue = reader.ReadBoolean() ? Spectrum.Load(reader) : null,
                };
            }
            // Fields are read in exactly the order Save writes them, each optional one behind a
            // bool presence flag.
            if (version == 2)
            {
                return new SpectralEvaluationDescription
                {
                    IsEnabled = reader.ReadBoolean(),

                    SourceSpectrum = reader.ReadBoolean() ? Spectrum.Load(reader) : null,
                    MinWaveLength = reader.ReadBoolean() ? (double?)reader.ReadDouble() : null,
                    MaxWaveLength = reader.ReadBoolean() ? (double?)reader.ReadDouble() : null,

                    NominalValue = reader.ReadBoolean() ? Spectrum.Load(reader) : null,
                    MaxWarningValue = reader.ReadBoolean() ? Spectrum.Load(reader) : null,
                    MinWarningValue = reader.ReadBoolean() ? Spectrum.Load(reader) : null,
                    MaxErrorValue = reader.ReadBoolean() ? Spectrum.Load(reader) : null,
                    MinErrorValue = reader.ReadBoolean() ? Spectrum.Load(reader) : null,
                };
            }

            // Any version other than 1 or 2 throws.
            throw new InvalidDataException("Unsupported BinaryFileVersion of SpectralEvaluationDescription.");
        }

        public override void Save(BinaryWriter writer)
        {
            // Layout is the version, IsEnabled, SourceSpectrum, MinWaveLength, MaxWaveLength and
            // then the five bounds (nominal, max and min warning, max and min error), each behind
            // a bool saying whether a value follows. The manipulations are not written, so Load
            // gives them their defaults; any reordering here must be mirrored in Load.
            writer.Write(BinaryFileVersion);

            // Version 2
            writer.Write(IsEnabled);
            if (SourceSpectrum != null)
            {
                writer.Write(true);
                SourceSpectrum.Save(writer);
            }
            else
            {
                writer.Write(false);
            }
            if (MinWaveLength != null)
            {
                writer.Write(true);
                writer.Write(MinWaveLength.Value);
            }
            else
            {
                writer.Write(false);
            }
            if (MaxWaveLength != null)
            {
                writer.Write(true);
                writer.Write(MaxWaveLength.Value);
            }
            else
            {
                writer.Write(false);
            }

            if (NominalValue != null)
            {
                writer.Write(true);
                NominalValue.Save(writer);
            }
            else
            {
                writer.Write(false);
            }

            if (MaxWarningValue != null)
            {
                writer.Write(true);
                MaxWarningValue.Save(writer);
            }
            else
            {
                writer.Write(false);
            }

            if (MinWarningValue != null)
            {
                writer.Write(true);
                MinWarningValue.Save(writer);
            }
            else
            {
                writer.Write(false);
            }

            if (MaxErrorValue != null)
            {
                writer.Write(true);
                MaxErrorValue.Save(writer);
            }
            else
            {
                writer.Write(false);
            }

            if (MinErrorValue != null)
            {
                writer.Write(true);
                MinErrorValue.Save(writer);
            }
            else
            {
                writer.Write(false);
            }
        }

        #endregion

        /// <summary>
        /// Returns NotChecked when disabled, and the caller's default when there is no source
        /// spectrum or the range cannot be located. Bounds are tested in a fixed priority (max
        /// error, min error, max warning, min warning) and the first hit decides, so a spectrum
        /// beyond both an error and a warning limit reports Error.
        /// </summary>
        public virtual ToleranceLevel Evaluate(Spectrum value, ToleranceLevel defaultToleranceLevel)
        {
            if (!IsEnabled)
            {
                return ToleranceLevel.NotChecked;
            }

            if (SourceSpectrum == null)
            {
                return defaultToleranceLevel;
            }

            // Only the first wavelength line is searched, and Array.IndexOf needs exact equality.
            // With wavelengths 400, 401, ..., 700 and a range of 450 to 650, minIndex is 50 and
            // maxIndex is 250, while a minimum of 450.5 would give -1 and the default result.
            var waveLength = value.WavelengthArray.GetLine(0);
            int minIndex = Array.IndexOf(waveLength, MinWaveLength.GetValueOrDefault());
            int maxIndex = Array.IndexOf(waveLength, MaxWaveLength.GetValueOrDefault());
            // Both ends must be found and the maximum must come after the minimum; only minIndex
            // is passed on to the comparisons.
            if (minIndex == -1 || maxIndex == -1 || (maxIndex - minIndex) < 1)
            {
                return defaultToleranceLevel;
            }

            if (MaxErrorValue != null && value.IsAnywhereGreaterThan(MaxErrorValue, minIndex))
            {
                return ToleranceLevel.Error;
            }

            if (MinErrorValue != null && value.IsAnywhereLessThan(MinErrorValue, minIndex))
            {
                return ToleranceLevel.Error;
            }

            if (MaxWarningValue != null && value.IsAnywhereGreaterThan(MaxWarningValue, minIndex))
            {
                return ToleranceLevel.Warning;
            }

            if (MinWarningValue != null && value.IsAnywhereLessThan(MinWarningValue, minIndex))
            {
                return ToleranceLevel.Warning;
            }

            // No bound was crossed: the result is OK only if a nominal spectrum exists, otherwise
            // the caller's default.
            return NominalValue != null ? ToleranceLevel.OK : defaultToleranceLevel;
        }

        /// <summary>
        /// Unlike Evaluate, this judges the upper and lower sides separately and combines them as
        /// flags, and on each side an error hides the warning. For example, a spectrum above
        /// MaxErrorValue and below MinWarningValue gives UpperError | LowerWarning.
        /// </summary>
        public virtual ResultTolerance EvaluateExact(Spectrum value, ResultTolerance defaultTolerance = ResultTolerance.None)
        {
            if (!IsEnabled)
            {
                return ResultTolerance.None;
            }

            if (SourceSpectrum == null)
            {
                return defaultTolerance;
            }

            // Uses the same exact-match range lookup as Evaluate.
            var waveLength = value.WavelengthArray.GetLine(0);
            int minIndex = Array.IndexOf(waveLength, MinWaveLength.GetValueOrDefault());
            int maxIndex = Array.IndexOf(waveLength, MaxWaveLength.GetValueOrDefault());
            if (minIndex == -1 || maxIndex == -1 || (maxIndex - minIndex) < 1)
            {
                return defaultTolerance;
            }

            var result = ResultTolerance.None;
            if (MaxErrorValue != null && value.IsAnywhereGreaterThan(MaxErrorValue, minIndex))
            {
                result |= ResultTolerance.UpperError;
            }
            else if (MaxWarningValue != null && value.IsAnywhereGreaterThan(MaxWarningValue, minIndex))
            {
                result |= ResultTolerance.UpperWarning;
            }

            if (MinErrorValue != null && value.IsAnywhereLessThan(MinErrorValue, minIndex))
            {
                result |= ResultTolerance.LowerError;
            }
            else if (MinWarningValue != null && value.IsAnywhereLessThan(MinWarningValue, minIndex))
            {
                result |= ResultTolerance.LowerWarning;
            }

            // An empty flag set means no bound was crossed; it becomes OK when NominalValue exists
            // and the caller's default otherwise.
            return result == ResultTolerance.None ? NominalValue != null ? ResultTolerance.OK : defaultTolerance : result;
        }

        /// <summary>
        /// Returns null without a nominal spectrum, or when the range cannot be located in value's
        /// first wavelength line. Otherwise it calls SubtractRange on a clone of NominalValue with
        /// value and the found indices, so NominalValue itself stays untouched. IsEnabled and
        /// SourceSpectrum are not consulted.
        /// </summary>
        public Spectrum DeltaNominal(Spectrum value)
        {
            if (NominalValue == null)
            {
                return null;
            }

            var waveLength = value.WavelengthArray.GetLine(0);
            int minIndex = Array.IndexOf(waveLength, MinWaveLength.GetValueOrDefault());
            int maxIndex = Array.IndexOf(waveLength, MaxWaveLength.GetValueOrDefault());

            if (minIndex == -1 || maxIndex == -1 || (maxIndex - minIndex) < 1)
            {
                return null;
            }

            var dataArray = NominalValue.Clone();
            dataArray.SubtractRange(value, minIndex, maxIndex);
            return dataArray;
        }
        
        /// <summary>
        /// Resamples spectrum with cubic interpolation over MinWaveLength to MaxWaveLength, falling
        /// back to SourceSpectrum's own limits for either unset end. Returns null if spectrum or
        /// SourceSpectrum is null, or if the span is not greater than 1; for example, 400 to 400.5
        /// yields null.
        /// </summary>
        public Spectrum InterpolateToRange(Spectrum spectrum)
        {
            Spectrum resultSpectrum = null;
            if (spectrum != null && SourceSpectrum != null)
            {
                double minWaveLength = MinWaveLength.HasValue ? MinWaveLength.GetValueOrDefault() : SourceSpectrum.MinWavelength;
                double maxWaveLength = MaxWaveLength.HasValue ? MaxWaveLength.GetValueOrDefault() : SourceSpectrum.MaxWavelength;

                if ((maxWaveLength - minWaveLength) > 1)
                {
                    var algorithm = new PrepareSpectrumAlgorithm(spectrum, minWaveLength, maxWaveLength, 1,
                        InterpolationType.Cubic);
                    algorithm.Calculate();

                    resultSpectrum = new Spectrum(algorithm.OutputSpectrum, algorithm.OutputWavelengthArray);
                }
            }

            return resultSpectrum;
        }

        /// <summary>
        /// Builds a description whose bounds lie on spectrum's own wavelength grid, limited to
        /// where that grid overlaps this description's range. The result keeps SourceSpectrum and
        /// IsEnabled and takes the trimmed ends as its range, but it receives default manipulations
        /// from its constructor rather than this instance's. A grid with no usable overlap yields a
        /// disabled description.
        /// </summary>
        public SpectralEvaluationDescription CreateDescriptionAdaptedToSpectrum(Spectrum spectrum)
        {
            if (spectrum == null)
            {
                throw new NullReferenceException("spectrum");
            }

            if (SourceSpectrum == null)
            {
                return new SpectralEvaluationDescription();
            }

            var waveLengthArray = spectrum.WavelengthArray.GetLine(0);
            // The trimming below needs at least two points in ascending order.
            if (waveLengthArray.Length < 2)
            {
                throw new InvalidOperationException("spectrum has invalid wavelength array");
            }
            if (waveLengthArray.First() > waveLengthArray.Last())
            {
                throw new NotSupportedException("spectrum has flipped wavelength array");
            }

            var geSourceSpectrum = InterpolateToRange(SourceSpectrum);

            // Unset range ends fall back to the limits of the interpolated source spectrum.
            var geMinWaveLength = MinWaveLength ?? geSourceSpectrum.MinWavelength;
            var geMaxWaveLength = MaxWaveLength ?? geSourceSpectrum.MaxWavelength;

            var minWaveLength = spectrum.MinWavelength;
            var maxWaveLength = spectrum.MaxWavelength;

            // These two values are the overlap of the description range and the target spectrum.
            var startWavelength = System.Math.Max(geMinWaveLength, minWaveLength);
            var endWaveLength = System.Math.Min(geMaxWaveLength, maxWaveLength);

            // Drops leading points below startWavelength; the scan starts at index 1 because index
            // 0 is known not to equal it. For example, a grid of 400, 401, ..., 700 with a start
            // of 450 gives lowerIndex 50 and keeps 450 to 700.
            if (waveLengthArray.First() != startWavelength)
            {
                int lowerIndex = 1;
                for (; lowerIndex < waveLengthArray.Length; lowerIndex++)
                {
                    if (waveLengthArray[lowerIndex] >= startWavelength)
                    {
                        break;
                    }
                }

                // No point reaches startWavelength, so the grids do not overlap.
                if (lowerIndex >= waveLengthArray.Length)
                {
                    return new SpectralEvaluationDescription { IsEnabled = false };
                }

                var temp = new double[waveLengthArray.Length - lowerIndex];
                System.Array.Copy(waveLengthArray, lowerIndex, temp, 0, temp.Length);
                waveLengthArray = temp;
            }

            // Drops trailing points above endWaveLength, scanning down from the second-to-last
            // point. Continuing the example with an end of 650, upperIndex stops at 200, leaving
            // 201 points from 450 to 650.
            if (waveLengthArray.Last() != endWaveLength)
            {
                int upperIndex = waveLengthArray.Length - 2;
                for (; upperIndex >= 0; upperIndex--)
                {
                    if (waveLengthArray[upperIndex] <= endWaveLength)
                    {
                        break;
                    }
                }

                // Either no point lies at or below the end, or only one point would remain, so the
                // result is disabled.
                if (upperIndex <= 0)
                {
                    return new SpectralEvaluationDescription { IsEnabled = false };
                }

                var temp = new double[upperIndex + 1];
                System.Array.Copy(waveLengthArray, 0, temp, 0, temp.Length);
                waveLengthArray = temp;
            }

            if (waveLengthArray.Length == 0)
            {
                return new SpectralEvaluationDescription { IsEnabled = false };
            }

            // The range is set to the trimmed grid's ends, so the evaluation methods will find
            // both values exactly in a spectrum on this grid.
            var result = new SpectralEvaluationDescription
            {
                SourceSpectrum = SourceSpectrum,
                MinWaveLength = waveLengthArray.First(),
                MaxWaveLength = waveLengthArray.Last(),
                IsEnabled = IsEnabled
            };

            // Each existing bound is resampled by cubic interpolation onto the trimmed grid; null
            // bounds stay null.
            if (NominalValue != null)
            {
                var algorithm = new PrepareSpectrumAlgorithm(NominalValue, new SpectralArgument(waveLengthArray), InterpolationType.Cubic);
                algorithm.Calculate();

                result.NominalValue = new Spectrum(algorithm.OutputSpectrum, algorithm.OutputWavelengthArray);
            }

            if (MinWarningValue != null)
            {
                var algorithm = new PrepareSpectrumAlgorithm(MinWarningValue, new SpectralArgument(waveLengthArray), InterpolationType.Cubic);
                algorithm.Calculate();

                result.MinWarningValue = new Spectrum(algorithm.OutputSpectrum, algorithm.OutputWavelengthArray);
            }

            if (MaxWarningValue != null)
            {
                var algorithm = new PrepareSpectrumAlgorithm(MaxWarningValue, new SpectralArgument(waveLengthArray), InterpolationType.Cubic);
                algorithm.Calculate();

                result.MaxWarningValue = new Spectrum(algorithm.OutputSpectrum, algorithm.OutputWavelengthArray);
            }

            if (MinErrorValue != null)
            {
                var algorithm = new PrepareSpectrumAlgorithm(MinErrorValue, new SpectralArgument(waveLengthArray), InterpolationType.Cubic);
                algorithm.Calculate();

                result.MinErrorValue = new Spectrum(algorithm.OutputSpectrum, algorithm.OutputWavelengthArray);
            }

            if (MaxErrorValue != null)
            {
                var algorithm = new PrepareSpectrumAlgorithm(MaxErrorValue, new SpectralArgument(waveLengthArray), InterpolationType.Cubic);
                algorithm.Calculate();

                result.MaxErrorValue = new Spectrum(algorithm.OutputSpectrum, algorithm.OutputWavelengthArray);
            }

            return result;
        }

    } // SpectralEvaluationDescription
} // CALREFEN.Math.Calculation
