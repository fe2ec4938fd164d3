/*
 * Serializable forms of two specialised step results, plus the per-measurement detection data the
 * waterband result holds. Each builds on CompensationStepResultData for the spectra. Each then
 * adds its own fields, so a history snapshot keeps them under the derived types that
 * CompensationCascadeHistoryData chooses.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using CALREFEN.Driver.Spectrometer.Compensation.Certificates;
using CALREFEN.Driver.Spectrometer.Compensation.WavelengthWaterband;

namespace CALREFEN.Driver.Spectrometer.Compensation.Data
{
	[DataContract]
	public class WavelengthWaterbandCompensationStepResultData : CompensationStepResultData
	{
		public WavelengthWaterbandCompensationStepResultData(IWavelengthWaterbandCompensationStepResult result) : base(result)
		{
			// Keys are converted by numeric enum value, and each detection result is wrapped in
			// its own data object. CurrentResults and UsedResults are built independently, so they
			// can hold different measurement types.
			CurrentResults = result.CurrentResults.ToDictionary(x => (MeasurementTypeData) x.Key, y => new WavelengthWaterbandDetectionResultData(y.Value));
			UsedResults    = result.UsedResults.ToDictionary(x => (MeasurementTypeData) x.Key, y => new WavelengthWaterbandDetectionResultData(y.Value));
		}

		[DataMember]
		public Dictionary<MeasurementTypeData, WavelengthWaterbandDetectionResultData> CurrentResults { get; private set; }

		[DataMember]
		public Dictionary<MeasurementTypeData, WavelengthWaterbandDetectionResultData> UsedResults { get; private set; }
	}

	/// <summary>
	/// Keeps the certificate name and values that a certificate step applied, next to its spectra.
	/// </summary>
	[DataContract]
	public class CertificateCompensationStepResultData : CompensationStepResultData
	{
		public CertificateCompensationStepResultData(ICertificateCompensationStepResult result) : base(result)
		{
			Name        = result.Name;
			// The array reference is shared with the live result, not copied.
			Certificate = result.Certificate;
		}

		[DataMember]
		public string Name { get; private set; }

		[DataMember]
		public double[] Certificate { get; private set; }
	}

	/// <summary>
	/// Per-measurement-type waterband figures: the shift value and the detection quality for the
	/// current measurement and the factory measurement.
	/// </summary>
	[DataContract]
	public class WavelengthWaterbandDetectionResultData
	{
		public WavelengthWaterbandDetectionResultData(IWavelengthWaterbandDetectionResult result)
		{
			Shift                   = result.Shift;
			CurrentDetectionQuality = result.CurrentDetectionQuality;
			FactoryDetectionQuality = result.FactoryDetectionQuality;
		}

		/// <summary>
		/// With no Order set, DataContractSerializer writes members alphabetically, so reordering
		/// these declarations does not change the output.
		/// </summary>
		[DataMember]
		public double Shift { get; private set; }

		[DataMember]
		public double FactoryDetectionQuality { get; private set; }

		[DataMember]
		public double CurrentDetectionQuality { get; private set; }
	}
}
