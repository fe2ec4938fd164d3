using CALREFEN.Common.Data;
using CALREFEN.Babel;

namespace CALREFEN.Math.Compensation
{
    public class TransmissionOrReflection
    {

		/// <summary>
		/// Divisors whose absolute value is below 1e-5 give NaN for that point instead of a huge or
		/// infinite ratio.
		/// </summary>
		private const double _divisionTolerance = 0.00001;

		public static SpectralArgument CalculateTransmission
		(
			SpectralArgument sample,
			double[] upperReference,
			bool overWrite
		)
		{
			// The three single-beam variants all pass no lower reference, so each returns the
			// plain ratio.
			return Calculate(sample, upperReference, null, overWrite);
		}
        
        public static SpectralArgument CalculateReflectionSingleBeamWithBlackStandard
		(
			SpectralArgument sample,
			double[] upperReference,
			bool overWrite
		)
		{
			return Calculate(sample, upperReference, null, overWrite);
		}
        
        public static SpectralArgument CalculateReflectionSingleBeamWithoutBlackStandard
		(
			SpectralArgument sample,
			double[] upperReference,
			bool overWrite
		)
		{
			return Calculate(sample, upperReference, null, overWrite);
		}

        public static SpectralArgument CalculateReflectionDoubleBeam
		(
			SpectralArgument sample,
			double[] upperReference,
			double[] lowerReference,
			bool overWrite
		)
		{
			return Calculate(sample, upperReference, lowerReference, overWrite);
		}

        public static SpectralArgument Calculate
		(
			SpectralArgument sample,
			double[] upperReference,
			double[] lowerReference,
			bool overWrite
		)
		{
			var sCorrected = overWrite ? sample : sample.Clone();
			// Empty data is returned unchanged, as the same object or a clone depending on
			// overWrite.
			if(sample.Data.Length < 1)
			{
				return sCorrected;
			}
			for(int n = 0; n < sCorrected.Data.Length; n++)
			{
				// The result is not reassigned: with overWrite true, each row is corrected in
				// place. The one lowerReference is subtracted from both the data and the upper
				// reference.
				Calculate(sCorrected.Data[n], upperReference, lowerReference, lowerReference, true);
			}
			return sCorrected;
		}

        public static SpectralArgument Calculate
		(
			SpectralArgument sample,
			SpectralArgument upperReference,
			SpectralArgument lowerReference,
			bool overWrite
		)
		{
			// A null sample, or one without data, gives null rather than an empty copy, unlike the
			// double[] overload.
			int sLength = sample?.Data?.Length ?? 0;
			if(sLength == 0)
			{
				return null;
			}
			if(upperReference?.Data == null)
			{
				throw new System.ArgumentException("Upper reference not available.".Localize(), "upperReference");
			}
			var sCorrected = overWrite ? sample : sample.Clone();
			if(upperReference.Data.Length != sLength)
			{
				throw new System.ArgumentOutOfRangeException("upperReference", "Wrong size.".Localize());
			}
			int lLength = lowerReference?.Data?.Length ?? 0;
			if(lLength > 0 && lLength != sLength)
			{
				throw new System.ArgumentOutOfRangeException("lowerReference", "Wrong size.".Localize());
			}
			for(int n = 0; n < sLength; n++)
			{
				// Row n of the sample is paired with row n of each reference. With no lower
				// reference, the indexed value is null and the row is simply divided by the upper
				// reference.
				sCorrected.Data[n] = Calculate(sCorrected.Data[n], upperReference?.Data?[n], lowerReference?.Data?[n], lowerReference?.Data?[n], true);
			}
			return sCorrected;
		}

		/// <summary>
		/// Performs the reflectance compensation (to reflectance) or transmittance compensation (when reflectance is 1) on the given data.<br/>
		/// It corrects a measured set of data to the measured set of data of a reference.<br/>
		/// For instance, <paramref name="data2Correct"/> may be a sample measured in a transmission configuration, and this function is 
		/// able to calculate the corrected transmission. Or it may be a sample measured in reflection configuration, or sample
		/// and both references.
		/// Calculation: result = data / upperReference (if lowerReference is null)
		/// Calculation: result = (data - lowerReference) / (upperReference - lowerReference4UpperReference) 
		/// </summary>
		/// <param name="data2Correct">The data set to correct.</param>
		/// <param name="upperReference">The reference data set to which the input data set will be corrected.</param>
		public static double[] Calculate
		(
			double[] data2Correct, 
			double[] upperReference, 
			double[] lowerReference, 
			double[] lowerReference4UpperReference,
			bool overWrite
		)
		{
			if(data2Correct == null)
			{
				return null;
			}
			int dLength = data2Correct.Length;
			int uLength = upperReference != null ? upperReference.Length : 0;
			int llLength = lowerReference != null ? lowerReference.Length : 0;
			int luLength = lowerReference4UpperReference != null ? lowerReference4UpperReference.Length : 0;

			// The upper reference is mandatory and must match the data length. A missing upper
			// reference gets its own message.
			if(dLength != uLength)
			{
				if(uLength != 0)
				{
					throw new System.ArgumentOutOfRangeException("upperReference", "Wrong size.".Localize());
				}
				else
				{
					throw new System.ArgumentOutOfRangeException("upperReference", "Missing maximum reference values.".Localize());
				}
			}
			if(dLength != llLength && llLength != 0)
			{
				throw new System.ArgumentOutOfRangeException("lowerReference", "Wrong size.".Localize());
			}
			if(dLength != luLength && luLength != 0)
			{
				throw new System.ArgumentOutOfRangeException("lowerReference4UpperReference", "Wrong size.".Localize());
			}

			// These stay 0 when a lower array is absent, reducing the formula to data / upper.
			double llRef = 0.0;
			double luRef = 0.0;
			// With overWrite, the input array itself is modified and returned.
			double[] corrected = overWrite ? data2Correct : new double[dLength];
			for(int i = 0; i < dLength; i++)
			{
				if(llLength != 0)
				{
					llRef = lowerReference[i];
				}
				if(luLength != 0)
				{
					luRef = lowerReference4UpperReference[i];
				}

				// Example: data 0.6, lower 0.1, upper 1.1 and lower-for-upper 0.1 give (0.6 - 0.1)
				// / (1.1 - 0.1) = 0.5. Each point reads data2Correct[i] before writing index i, so
				// in-place use is consistent.
				corrected[i] = data2Correct[i] - llRef;
				double div = upperReference[i] - luRef;
				if(System.Math.Abs(div) < _divisionTolerance)
				{
					corrected[i] = double.NaN;
				}
				else
				{
					corrected[i] /= div;
				}
			}

			return corrected;
		}
    }
}
