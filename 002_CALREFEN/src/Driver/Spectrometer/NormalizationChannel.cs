/*
 * Turns raw scans of one spectral channel into normalized, corrected spectra through a chain of
 * stages. The stages are relative power, normalization against the maximum (and optionally
 * minimum) reference, certificate compensation, reflection feedback (Rfb) correction and an
 * additional multiplicative correction. Four parts (Sample, MaxRef, MinRef, Dark) hold the
 * per-measurement buffers. The certificate spectra are cubic-resampled once onto the Sample part's
 * adapted wavelengths and cached until the bypass-adaption setting changes. Each later stage reads
 * LastStep, replaces it and ORs its flag into a shared execution-step value, so CalcNormalization
 * must run before the optional stages. A transmission channel's Rfb step also needs the reflection
 * channel's Rfb-corrected values. Each public Calc method adds its result to the given ChannelScan
 * when both are non-null.
 */
using System;
using System.Collections.Generic;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Math.Compensation;
using static CALREFEN.Math.Compensation.Merge;


namespace CALREFEN.Driver.Spectrometer
{
	public class NormalizationChannel
	{
		/// <summary>
		/// The same four part objects as the public fields, in the order Sample, MaxRef, MinRef,
		/// Dark, so settings and adaption can be applied to all of them in one loop.
		/// </summary>
		private readonly NormalizationChannelPart[] _parts;
		private SpectralMeasurementChannelType _channelType;
		
		protected ReferenceMeasurementSettings _referenceVerification;
		protected Spectrum _upperReferenceStandard;
		/// <summary>
		/// The adapted arrays hold certificate values resampled onto the adapted wavelength grid;
		/// each is null when its source certificate is null, and they are only valid while
		/// _isAdaptionToWavelengthsCalculated is true.
		/// </summary>
		private double[] _upperReferenceStandardAdapted;
		protected Spectrum _lowerReferenceStandard;
		private double[] _lowerReferenceStandardAdapted;
		protected Spectrum _rfbValues;
		private double[] _rfbValuesAdapted;
		protected DistanceCompensationInfo _infoDistanceCompensation;
		protected Spectrum _additionalCorrection;
		private double[] _additionalCorrectionAdapted;
		/// <summary>
		/// Guards the resampling in AdaptCertificatesToWavelengths; it is reset by the constructor
		/// and whenever UseAdaptionToBypassWavelengths actually changes.
		/// </summary>
		private bool _isAdaptionToWavelengthsCalculated;
		/// <summary>
		/// Accumulated stage flags: CalcNormalizationInternal restarts it from the incoming info,
		/// and each later stage ORs its own flag in before writing it to the result's info.
		/// </summary>
		private ModuleCompensationFlags _lastNormalizedExecutionStep;
		/// <summary>
		/// Each range yields one pixel that is tested in the black-level check.
		/// </summary>
		private List<PixelRange> _listPixelRanges;

		public string Name;
		public bool UseAdaptionToBypassWavelengths
		{
			// Only the first part is read, which is valid because the setter always writes the
			// same value to all four parts.
			get => _parts[0].UseAdaptionToBypassWavelengths;
			set
			{
				var changed = UseAdaptionToBypassWavelengths != value;
				foreach (var channel in _parts)
				{
					channel.UseAdaptionToBypassWavelengths = value;
				}

				// Invalidation happens only on a real change, so the cached certificate arrays are
				// rebuilt on the next adaption instead of on every assignment.
				if (changed)
				{
					_isAdaptionToWavelengthsCalculated = false;
				}
			}
		}

		public bool IsRfbApplicable => _rfbValues != null && _rfbValues.Length > 0;

		public bool IsMinRefCertApplicable => _lowerReferenceStandard != null && _lowerReferenceStandard.Length > 0;

		public bool IsMaxRefCertApplicable => _upperReferenceStandard != null && _upperReferenceStandard.Length > 0;

		public bool IsAdditionalCorrectionApplicable => _additionalCorrection != null && _additionalCorrection.Length > 0;

		/// <summary>
		/// Output of the most recent stage and input to the next one; it is null after a failed
		/// normalization.
		/// </summary>
		public SpectralArgument LastStep { get; private set; }
		public SpectralArgument Rfb { get; private set; }
		/// <summary>
		/// True only when sample wavelengths were given; every public Calc method returns early
		/// otherwise.
		/// </summary>
		public bool IsAvailable { get; private set; }
		public NormalizationChannelPart Sample;
		public NormalizationChannelPart MaxRef;
		public NormalizationChannelPart MinRef;
		public NormalizationChannelPart Dark;

		public NormalizationChannel(
			SpectralMeasurementChannelType channelType,
			double[] wavelengthSample,
			double[] wavelengthBypass,
			Spectrum upperReferenceStandard,
			Spectrum lowerReferenceStandard,
			Spectrum rfbValues,
			Spectrum additionalCorrection,
			string name,
			bool useAdaptionToBypassWavelengths,
			DistanceCompensationInfo infoDistanceCompensation,
			List<PixelRange> listPixelRanges,
			ReferenceMeasurementSettings verifySettings,
			bool ignoreCertificateErrors
		)
		{
			_channelType = channelType;
			Name = name;
			Sample = new NormalizationChannelPart(wavelengthSample, wavelengthBypass);
			MaxRef = new NormalizationChannelPart(wavelengthSample, wavelengthBypass);
			MinRef = new NormalizationChannelPart(wavelengthSample, wavelengthBypass);
			Dark = new NormalizationChannelPart(wavelengthSample, wavelengthBypass);
			_parts = new[] { Sample, MaxRef, MinRef, Dark };
			_listPixelRanges = listPixelRanges;
			UseAdaptionToBypassWavelengths = useAdaptionToBypassWavelengths;
			// Certificates are checked against the grid the parts will use, either bypass or
			// sample wavelengths depending on the flag.
			var wavelengths = useAdaptionToBypassWavelengths
				? wavelengthBypass
				: wavelengthSample;
			// With no wavelength grid the certificates are stored unchecked.
			if (wavelengths != null)
			{
				// A certificate must cover every target wavelength. Otherwise the constructor
				// throws a localized error with the channel name and both ranges, or, when errors
				// are ignored, drops the certificate to null, which makes its applicability
				// property false and its adapted array null.
				if (upperReferenceStandard != null && !NonlinearityInfo.DoesContainAllWavelengths(upperReferenceStandard, wavelengths, false))
				{
					if (!ignoreCertificateErrors)
					{
						var wavelenghtsCurtain = upperReferenceStandard.WavelengthArray.GetLine(0);
						// The format arguments are the name, the first and last target
						// wavelengths, and the first and last values of the certificate's first
						// wavelength row.
						throw new ArgumentException(string.Format(Babel.Babel.CurrentCulture, "WhiteRangeError".Localize(), Name, wavelengths[0], wavelengths[wavelengths.Length - 1], wavelenghtsCurtain[0], wavelenghtsCurtain[wavelenghtsCurtain.Length - 1]));
					}

					upperReferenceStandard = null;
				}

				if (lowerReferenceStandard != null && !NonlinearityInfo.DoesContainAllWavelengths(lowerReferenceStandard, wavelengths, false))
				{
					if (!ignoreCertificateErrors)
					{
						var wavelenghtsCurtain = lowerReferenceStandard.WavelengthArray.GetLine(0);
						throw new ArgumentException(string.Format(Babel.Babel.CurrentCulture, "BlackRangeError".Localize(), Name, wavelengths[0], wavelengths[wavelengths.Length - 1], wavelenghtsCurtain[0], wavelenghtsCurtain[wavelenghtsCurtain.Length - 1]));
					}
					lowerReferenceStandard = null;
				}

				if (additionalCorrection != null && !NonlinearityInfo.DoesContainAllWavelengths(additionalCorrection, wavelengths, false))
				{
					if (!ignoreCertificateErrors)
					{
						var lambdas = additionalCorrection.WavelengthArray.GetLine(0);
						throw new ArgumentException(string.Format(Babel.Babel.CurrentCulture, "AdditionalCorrectionRangeError".Localize(), Name, wavelengths[0], wavelengths[wavelengths.Length - 1], lambdas[0], lambdas[lambdas.Length - 1]));
					}

					additionalCorrection = null;
				}

				if (rfbValues != null && !NonlinearityInfo.DoesContainAllWavelengths(rfbValues, wavelengths, false))
				{
					if (!ignoreCertificateErrors)
					{
						var lambdas = rfbValues.WavelengthArray.GetLine(0);
						throw new ArgumentException(string.Format(Babel.Babel.CurrentCulture, "RfbRangeError".Localize(), Name, wavelengths[0], wavelengths[wavelengths.Length - 1], lambdas[0], lambdas[lambdas.Length - 1]));
					}

					rfbValues = null;
				}
			}

			_upperReferenceStandard = upperReferenceStandard;
			_lowerReferenceStandard = lowerReferenceStandard;
			_additionalCorrection = additionalCorrection;
			_rfbValues = rfbValues;
			_infoDistanceCompensation = infoDistanceCompensation;
			_isAdaptionToWavelengthsCalculated = false;
			// Reference standards are stored even when the channel is unavailable, but no stage
			// uses them then.
			IsAvailable = wavelengthSample != null;

			_referenceVerification = verifySettings;
		}

		/// <summary>
		/// Selects the part by behaviour and reports its relative power; info stays null when the
		/// channel is unavailable or the part has no usable data.
		/// </summary>
		public void CalcRelativePower(ChannelScan res, SpectralOperationBehavior behaviour, Guid sourceId, out SpectrumInformation info)
		{
			info = null;
			if (!IsAvailable)
			{
				return;
			}

			// All four parts are adapted on every call, not just the selected one; only the
			// certificate resampling is cached.
			AdaptToWavelengthsAndCalcRelativePower();
			var relativePower =  GetRelativePowerInternal(behaviour, out info);
			if (relativePower != null && res != null)
			{
				res.Add(new SpectralChannelData(sourceId, Name, relativePower));
			}
		}

		public Spectrum CalcNormalization(ChannelScan res, Guid sourceId, bool requiresMinimumReference, SpectrumInformation info, bool squareRoot)
		{
			if (!IsAvailable)
			{
				return null;
			}

			var normalization = CalcNormalizationInternal(requiresMinimumReference, info, squareRoot);
			if (normalization != null && res != null)
			{
				res.Add(new SpectralChannelData(sourceId, Name, normalization));
			}

			return normalization;
		}

		/// <summary>
		/// Returns null without touching LastStep when neither certificate is requested.
		/// </summary>
		public Spectrum CalcMinMaxRefCert(ChannelScan res, Guid sourceId, bool calcMinCert, bool calcMaxCert, SpectrumInformation info, bool applyMaxCertSpectralType)
		{
			if (!IsAvailable || (!calcMinCert && !calcMaxCert))
			{
				return null;
			}

			var minMax = CalcMinMaxRefCertInternal(calcMinCert, calcMaxCert, info, applyMaxCertSpectralType);
			if (minMax != null && res != null)
			{
				res.Add(new SpectralChannelData(sourceId, Name, minMax));
			}

			return minMax;
		}
		
		/// <summary>
		/// Dispatches on channel type. Transmission needs the reflection channel's Rfb-corrected
		/// output, so the reflection channel must be processed first; missing values raise an
		/// exception.
		/// </summary>
		public Spectrum CalcRfb(ChannelScan res, Guid sourceId, bool requiresMinimumReference, bool doCalc, double[] reflectionWavelengths, double[] reflectionValuesRfbCorrected, SpectrumInformation infoT, SpectrumInformation infoR, bool doDistanceCompensation)
		{
			if (!IsAvailable || !doCalc)
			{
				return null;
			}
			Spectrum relativePower;
			if (_channelType == SpectralMeasurementChannelType.Transmission)
			{
				if (reflectionWavelengths == null || reflectionValuesRfbCorrected == null)
				{
					throw new ProgrammableChannelException(sourceId, "Missing reflection feedback values of reflection channel", Name);
				}
				relativePower = CalcRfbTransmission(sourceId, reflectionWavelengths, reflectionValuesRfbCorrected, infoT);
			}
			else
			{
				relativePower = CalcRfbReflection(sourceId, requiresMinimumReference, infoR, doDistanceCompensation);
			}

			if (relativePower != null && res != null)
			{
				res.Add(new SpectralChannelData(sourceId, Name, relativePower));
			}

			return relativePower;
		}

		public Spectrum CalcAdditionalCorrection(ChannelScan res, Guid sourceId, SpectrumInformation info)
		{
			if (!IsAvailable)
			{
				return null;
			}

			var normalization = CalcAdditionalCorrectionInternal(info);
			if (normalization != null && res != null)
			{
				res.Add(new SpectralChannelData(sourceId, Name, normalization));
			}

			return normalization;
		}

		/// <summary>
		/// The internal maximum-reference behaviour maps to the Sample part, not MaxRef; any other
		/// behaviour yields null.
		/// </summary>
		public NormalizationChannelPart GetMergedBuffer(SpectralOperationBehavior behaviour)
		{
			switch (behaviour)
			{
				case SpectralOperationBehavior.DarkMeasurementBehaviour:
					return Dark;
				case SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour:
					return MinRef;
				case SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour:
					return MaxRef;
				case SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern:
				case SpectralOperationBehavior.SampleMeasurementBehaviour:
					return Sample;
			}

			return null;
		}

		/// <summary>
		/// Uses the Sample part's adapted wavelengths as the target grid for all certificates. If
		/// that grid is still null, nothing is done and the flag stays false, so the work is
		/// retried later.
		/// </summary>
		public void AdaptCertificatesToWavelengths()
		{
			var part = GetMergedBuffer(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern);
			if (!_isAdaptionToWavelengthsCalculated && part.WavelengthsAdapted != null)
			{
				_rfbValuesAdapted = _rfbValues != null
					? AdaptSpectrumToTargetLambdas.CalculateCubic(_rfbValues.Data[0], _rfbValues.WavelengthArray.Data[0], part.WavelengthsAdapted)
					: null;
				_lowerReferenceStandardAdapted = _lowerReferenceStandard != null
					? AdaptSpectrumToTargetLambdas.CalculateCubic(_lowerReferenceStandard.Data[0], _lowerReferenceStandard.WavelengthArray.Data[0],
						part.WavelengthsAdapted)
					: null;
				_upperReferenceStandardAdapted = _upperReferenceStandard != null
					? AdaptSpectrumToTargetLambdas.CalculateCubic(_upperReferenceStandard.Data[0], _upperReferenceStandard.WavelengthArray.Data[0],
						part.WavelengthsAdapted)
					: null;
				if (_infoDistanceCompensation != null)
				{
					// Distance compensation is initialized with the already resampled Rfb values,
					// so this must follow the Rfb adaption.
					_infoDistanceCompensation.Init(part.WavelengthsAdapted, _rfbValuesAdapted);
				}
				_additionalCorrectionAdapted = _additionalCorrection != null
					? AdaptSpectrumToTargetLambdas.CalculateCubic(_additionalCorrection.Data[0], _additionalCorrection.WavelengthArray.Data[0],
						part.WavelengthsAdapted)
					: null;

				_isAdaptionToWavelengthsCalculated = true;
			}
		}

		public void AdaptToWavelengthsAndCalcRelativePower()
		{
			AdaptCertificatesToWavelengths();
			foreach (var part in _parts)
			{
				part.AdaptToWavelengthsAndCalcRelativePower();
			}
		}

		/// <summary>
		/// Returns null when the part has no sample, or when it expects a bypass that is missing.
		/// Otherwise it starts from a clone of the sample's info and merges the bypass's unsafe and
		/// invalid flags and its module, lamp and head meta infos into it.
		/// </summary>
		private Spectrum GetRelativePowerInternal(SpectralOperationBehavior behaviour, out SpectrumInformation info)
		{
			var part = GetMergedBuffer(behaviour);
			info = null;
			if (part.Sample == null)
			{
				return null;
			}
			if (part.HasBypass && part.Bypass == null)
			{
				return null;
			}

			info = part.Sample.ExtendedInfo.Clone();
			if (part.HasBypass && part.Bypass.ExtendedInfo != null)
			{
				if (part.Bypass.ExtendedInfo.IsUnsafe)
				{
					part.Bypass.ExtendedInfo.CopyUnsafeFlags(info);
				}

				if (part.Bypass.ExtendedInfo.IsInvalid)
				{
					part.Bypass.ExtendedInfo.CopyInvalidFlags(info);
				}

				info.AddModuleMetaInfos(part.Bypass.ExtendedInfo);
				info.AddLampMetaInfos(part.Bypass.ExtendedInfo);
				info.AddHeadMetaInfos(part.Bypass.ExtendedInfo);
			}
			info.SourceType = _channelType;
			// The RelativePower flag is added to whatever steps the sample's info already carried.
			info.ExecutionStep |= ModuleCompensationFlags.RelativePower;
			info.OperationBehaviour = behaviour;
			return new Spectrum(part.RelativePower, part.WavelengthsAdapted)
			{
				ExtendedInfo = info,
				Type = SpectrumType.RelativePower
			};
		}

		/// <summary>
		/// LastStep and Rfb are cleared first, so results from a previous scan cannot feed the
		/// later stages when this returns null.
		/// </summary>
		private Spectrum CalcNormalizationInternal(bool requiresMinimumReference, SpectrumInformation info, bool squareRoot)
		{
			LastStep = null;
			Rfb = null;
			if (Sample.RelativePower == null)
			{
				return null;
			}

			var isReflection = _channelType == SpectralMeasurementChannelType.Reflection;

			// The minimum reference is passed only for reflection channels that require it;
			// transmission always normalizes against MaxRef alone.
			var normalization = TransmissionOrReflection.Calculate(
				Sample.RelativePower,
				MaxRef.RelativePower,
				isReflection && requiresMinimumReference ? MinRef.RelativePower : null,
				false);

			if (normalization == null)
			{
				return null;
			}

			// Each value is replaced by its square root, for example 0.81 becomes 0.9; negative
			// values cannot be rooted and are set to -0.0001 instead.
			if (squareRoot)
			{
				for (int i = 0; i < normalization.Data.Length; i++)
				{
					for (int p = 0; p < normalization.Data[i].Length; ++p)
					{
						if (normalization.Data[i][p] >= 0)
						{
							normalization.Data[i][p] = System.Math.Sqrt(normalization.Data[i][p]);
						}
						else
						{
							//Set it to value that should be recognizable as black
							normalization.Data[i][p] = -0.0001;
						}
					}
				}
			}

			LastStep = normalization;
			// The accumulated steps restart here from the caller's info, which discards flags from
			// a previous scan.
			_lastNormalizedExecutionStep = info.ExecutionStep;

			var infoClone = info.Clone();

			infoClone.TimeStamp = Sample.Sample.TimeStamp;
			infoClone.SourceType = _channelType;
			_lastNormalizedExecutionStep |= ModuleCompensationFlags.Normalized;
			_lastNormalizedExecutionStep |= ModuleCompensationFlags.White;
			infoClone.ExecutionStep = _lastNormalizedExecutionStep;

			// The Sample part's status flags are recorded under the internal maximum-reference
			// behaviour, followed by the MaxRef part's own flags.
			infoClone.SetUnsafeFlag(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern, Sample.StatusFlags);
			infoClone.SetInvalidFlag(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern, Sample.StatusFlags);
			MaxRef.SetUnsafeFlags(infoClone);
			MaxRef.SetInvalidFlags(infoClone);
			if (requiresMinimumReference)
			{
				// The return value is unused. The call runs before MinRef's flags are applied, so
				// the black-level flag it sets or clears on MinRef's sample info is current.
				IsBlackLevelSafe();
				MinRef.SetUnsafeFlags(infoClone);
				MinRef.SetInvalidFlags(infoClone);
			}

			return new Spectrum(LastStep, Sample.WavelengthsAdapted)
			{
				ExtendedInfo = infoClone,
				Type = isReflection ? SpectrumType.R : SpectrumType.T
			};
		}

		public bool IsBlackLevelSafe()
		{
			// The flag is cleared first so a verdict from an earlier scan does not persist; when
			// verification is off, the method reports safe without checking.
			MinRef.Sample.ExtendedInfo.ClearUnsafeFlag(MinRef.Sample.ExtendedInfo.OperationBehaviour, SpectralStatusFlags.Unsafe_BlackLevel);
			if (!_referenceVerification.VerifyBlackLevel)
			{
				return true;
			}
			var isSafe = IsBlackLevelSafe(MaxRef.SampleAdapted, MaxRef.RelativePower, MinRef.RelativePower);

			if (!isSafe)
			{
				MinRef.Sample.ExtendedInfo.SetUnsafeFlag(MinRef.Sample.ExtendedInfo.OperationBehaviour, SpectralStatusFlags.Unsafe_BlackLevel);
			}

			return isSafe;
		}

		/// <summary>
		/// In each pixel range it finds the brightest pixel of the maximum-reference sample, then
		/// scales the minimum reference into certificate units: x = min*(refMax-refMin)/(max-min) -
		/// refMin. With min 0.05, max 1.0, refMin 0.02 and refMax 0.98, x = 0.05*0.96/0.95 - 0.02 ≈
		/// 0.0305. Without certificates refMin is 0 and refMax is 1.
		/// </summary>
		public bool IsBlackLevelSafe(double[] maxRefSample, double[] maxRefRelativePower, double[] minRefRelativePower)
		{
			AdaptCertificatesToWavelengths();
			var listCurtainPixel = new List<int>();
			foreach (var pixelRange in _listPixelRanges)
			{
				int maxSampleIndex = 0;
				// The range indices are inclusive. If a range is empty (start greater than end),
				// index 0 stays selected.
				double maxSampleValue = double.MinValue;
				var buffer = maxRefSample;
				for (int i = pixelRange.DestStartIndex; i <= pixelRange.DestEndIndex; ++i)
				{
					if (buffer[i] > maxSampleValue)
					{
						maxSampleValue = buffer[i];
						maxSampleIndex = i;
					}
				}
				listCurtainPixel.Add(maxSampleIndex);
			}
			foreach (var p in listCurtainPixel)
			{
				var minRefValue = minRefRelativePower[p];
				var maxRefValue = maxRefRelativePower[p];
				var refMinValue = IsMinRefCertApplicable ? _lowerReferenceStandardAdapted[p] : 0;
				var refMaxValue = IsMaxRefCertApplicable ? _upperReferenceStandardAdapted[p] : 1;
				var denominator = maxRefValue - minRefValue;
				// A span below 0.00001 means the maximum is not clearly above the minimum; it
				// counts as unsafe and also avoids dividing by almost zero.
				if (denominator < 0.00001)
				{
					return false;
				}
				var x = minRefValue * (refMaxValue - refMinValue) / denominator - refMinValue;
				// Any single pixel at or above the critical level makes the whole check fail.
				if (x >= _referenceVerification.CriticalBlackLevelPercent)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Certificates are passed only for the requested sides. The Black or White flag is added
		/// only when the requested certificate actually exists. The type defaults to R, or takes
		/// the maximum certificate's type when requested, with Unknown mapped to DiffuseNormalized.
		/// </summary>
		private Spectrum CalcMinMaxRefCertInternal(bool calcMinCert, bool calcMaxCert, SpectrumInformation info, bool applyMaxCertSpectralType)
		{
			var spectrumType = SpectrumType.R;

			var minMax = MinMaxCertificateCompensation.Calculate(
				LastStep,
				calcMaxCert ? _upperReferenceStandardAdapted : null,
				calcMinCert ? _lowerReferenceStandardAdapted : null,
				false);

			if (minMax == null)
			{
				return null;
			}

			LastStep = minMax;
			var infoClone = info.Clone();
			infoClone.TimeStamp = Sample.Sample.TimeStamp;
			infoClone.SourceType = _channelType;
			if (calcMinCert && _lowerReferenceStandardAdapted != null)
			{
				_lastNormalizedExecutionStep |= ModuleCompensationFlags.Black;
			}
			if (calcMaxCert && _upperReferenceStandardAdapted != null)
			{
				_lastNormalizedExecutionStep |= ModuleCompensationFlags.White;
				if (applyMaxCertSpectralType)
				{
					spectrumType = _upperReferenceStandard.Type == SpectrumType.Unknown
						? SpectrumType.DiffuseNormalized
						: _upperReferenceStandard.Type;
				}
			}
			infoClone.ExecutionStep = _lastNormalizedExecutionStep;
			return new Spectrum(LastStep, Sample.WavelengthsAdapted)
			{
				ExtendedInfo = infoClone,
				Type = spectrumType
			};
		}

		private Spectrum CalcRfbReflection(Guid sourceId, bool requiresMinimumReference, SpectrumInformation info, bool doDistanceCompensation)
		{
			if (_channelType != SpectralMeasurementChannelType.Reflection)
			{
				throw new ProgrammableChannelException(sourceId, "Rfb compensation not applicable".Localize(), Name);
			}
			// Distance compensation applies only when requested and the info carries a positive
			// distance; the pattern also guarantees the later Value access is not null.
			doDistanceCompensation = doDistanceCompensation && info != null && info.DistanceInMm is int d && d > 0; 
			if (doDistanceCompensation)
			{
				if (_infoDistanceCompensation == null || !_infoDistanceCompensation.IsAvailable)
				{
					throw new ProgrammableChannelException(sourceId, "Distance information for Rfb compensation not available".Localize(), Name);
				}
				// Computes RfbZ and F for this distance, which the correction call right after it
				// consumes.
				_infoDistanceCompensation.CalcRfbAndF(info.DistanceInMm.Value);
				Rfb = RfbCorrection.Calculate4ReflectionDistanceCompensated(
					LastStep,
					_rfbValuesAdapted,
					_upperReferenceStandardAdapted,
					requiresMinimumReference ? _lowerReferenceStandardAdapted : null,
					false,
					_infoDistanceCompensation.RfbZ,
					_infoDistanceCompensation.F
				);
			}
			else
			{
				Rfb = RfbCorrection.Calculate4Reflection(LastStep, _rfbValuesAdapted, _upperReferenceStandardAdapted, requiresMinimumReference ? _lowerReferenceStandardAdapted : null, false);
			}

			if (Rfb == null)
			{
				return null;
			}
			LastStep = Rfb;

			var infoClone = info.Clone();

			infoClone.TimeStamp = Sample.Sample.TimeStamp;
			_lastNormalizedExecutionStep |= ModuleCompensationFlags.RfbCorrected;
			if (doDistanceCompensation)
			{
				_lastNormalizedExecutionStep |= ModuleCompensationFlags.Distance;
				// An out-of-range distance only marks the result invalid; the compensated spectrum
				// is still returned.
				if ((_referenceVerification.VerifyDistanceRange && (infoClone.DistanceInMm < _referenceVerification.AllowedMinDistanceMm || infoClone.DistanceInMm > _referenceVerification.AllowedMaxDistanceMm)))
				{
					infoClone.SetInvalidFlag(infoClone.OperationBehaviour, SpectralStatusFlags.Invalid_DistanceOutOfRange);
				}

				// Records version 2 when V2Loaded is set, otherwise version 1, under the
				// DistanceCompensation category.
				var version = _infoDistanceCompensation.V2Loaded ? 2 : 1;
				var propVersion = "DistanceCompensationVersion";
				infoClone.AdditionalProperties.Add(new Property(propVersion, version){Category = "DistanceCompensation"});
			}
			infoClone.ExecutionStep = _lastNormalizedExecutionStep;
			infoClone.SourceType = _channelType;
			return new Spectrum(LastStep, Sample.WavelengthsAdapted)
			{
				ExtendedInfo = infoClone,
				Type = SpectrumType.R
			};
		}

		private Spectrum CalcRfbTransmission(Guid sourceId, double[] reflectionWavelengths, double[] reflectionValuesRfbCorrected, SpectrumInformation info)
		{
			if (_channelType != SpectralMeasurementChannelType.Transmission)
			{
				throw new ProgrammableChannelException(sourceId, "Rfb compensation not applicable".Localize(), Name);
			}
			// The reflection channel's values are cubic-resampled onto this channel's adapted grid
			// so that they line up pixel by pixel with LastStep.
			var reflectionAdapted = AdaptSpectrumToTargetLambdas.CalculateCubic(reflectionValuesRfbCorrected, reflectionWavelengths, Sample.WavelengthsAdapted);
			Rfb = RfbCorrection.Calculate4Transmission(LastStep, _rfbValuesAdapted, reflectionAdapted);

			if (Rfb == null)
			{
				return null;
			}
			LastStep = Rfb;

			var infoClone = info.Clone();
			infoClone.TimeStamp = Sample.Sample.TimeStamp;
			_lastNormalizedExecutionStep |= ModuleCompensationFlags.RfbCorrected;
			infoClone.ExecutionStep = _lastNormalizedExecutionStep;
			infoClone.SourceType = _channelType;
			return new Spectrum(LastStep, Sample.WavelengthsAdapted)
			{
				ExtendedInfo = infoClone,
				Type = SpectrumType.T
			};
		}

		/// <summary>
		/// Multiplies every row of LastStep element-wise by the adapted correction, so row length
		/// must not exceed the correction array. Unlike the other stages, it leaves the spectrum
		/// Type unset.
		/// </summary>
		private Spectrum CalcAdditionalCorrectionInternal(SpectrumInformation info)
		{
			var correctedValues = LastStep.Clone();
			for (int i = 0; i < correctedValues.Data.Length; i++)
			{
				for (int p = 0; p < correctedValues.Data[i].Length; ++p)
				{
					correctedValues.Data[i][p] *= _additionalCorrectionAdapted[p];
				}
			}

			LastStep = correctedValues;
			var infoClone = info.Clone();
			infoClone.TimeStamp = Sample.Sample.TimeStamp;
			infoClone.SourceType = _channelType;
			_lastNormalizedExecutionStep |= ModuleCompensationFlags.AdditionalCorrection;
			infoClone.ExecutionStep = _lastNormalizedExecutionStep;
			return new Spectrum(LastStep, Sample.WavelengthsAdapted)
			{
				ExtendedInfo = infoClone
			};
		}
	}
}
