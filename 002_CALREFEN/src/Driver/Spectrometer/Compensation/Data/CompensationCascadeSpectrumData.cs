/*
 * Serializable copy of one cascade spectrum: its source, its signal and measurement types, its
 * wavelength and value arrays, and its acquisition settings.
 */
using System;
using System.Runtime.Serialization;

namespace CALREFEN.Driver.Spectrometer.Compensation.Data
{
	[DataContract]
	public class CompensationCascadeSpectrumData
	{
		public CompensationCascadeSpectrumData(ICompensationCascadeSpectrum spectrum)
		{
			SourceID        = spectrum.SourceID;
			// The enum casts convert by underlying numeric value, so SignalTypeData and
			// MeasurementTypeData must keep the same numbers as the driver enums. A null stays
			// null.
			SignalType      = (SignalTypeData?) spectrum.SignalType;
			MeasurementType = (MeasurementTypeData?) spectrum.MeasurementType;
			// Both arrays are referenced, not copied, so the snapshot shares them with the live
			// spectrum until it is serialized.
			Wavelengths     = spectrum.Wavelengths;
			Values          = spectrum.Values;
			IntegrationTime = spectrum.IntegrationTime;
			Average         = spectrum.Average;
			TimeStamp       = spectrum.TimeStamp;
			ModuleTemperature  = spectrum.ModuleTemperature;
		}

		[DataMember]
		public Guid   SourceID        { get; private set; }

		[DataMember]
		public SignalTypeData? SignalType { get; private set; }

		[DataMember]
		public MeasurementTypeData? MeasurementType { get; private set; }

		[DataMember]
		public double[] Wavelengths { get; private set; }

		[DataMember]
		public double[] Values { get; private set; }

		[DataMember]
		public double IntegrationTime { get; private set; }

		[DataMember]
		public int Average { get; private set; }

		[DataMember]
		public DateTime TimeStamp { get; private set; }
		
		[DataMember]
		public double ModuleTemperature { get; private set; }
	}
}
