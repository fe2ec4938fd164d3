/*
 * Takes a serializable snapshot of a compensation history, holding its inputs and one data object
 * per step result. CreateData picks the data subclass from the interfaces the result implements.
 * The KnownType attributes on CompensationStepResultData let DataContractSerializer write and read
 * those subclasses while they sit in the base-typed List.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using CALREFEN.Driver.Spectrometer.Compensation.Certificates;
using CALREFEN.Driver.Spectrometer.Compensation.WavelengthWaterband;

namespace CALREFEN.Driver.Spectrometer.Compensation.Data
{
	[DataContract]
	public class CompensationCascadeHistoryData
	{
		public CompensationCascadeHistoryData(ICompensationCascadeHistory history)
		{
			List   = history.List.Select(CreateData).ToList();
			Inputs = history.Inputs.Select(x => new CompensationInputData(x)).ToList();
		}

		[DataMember]
		public List<CompensationInputData> Inputs { get; private set; }

		[DataMember]
		public List<CompensationStepResultData> List { get; private set; }

		/// <summary>
		/// Checks run in order, so a result that implements both interfaces is stored only as
		/// waterband data and loses its certificate fields.
		/// </summary>
		private static CompensationStepResultData CreateData(ICompensationStepResult result)
		{
			if (result is IWavelengthWaterbandCompensationStepResult waterband)
			{
				return new WavelengthWaterbandCompensationStepResultData(waterband);
			}

			if (result is ICertificateCompensationStepResult certificate)
			{
				return new CertificateCompensationStepResultData(certificate);
			}

			return new CompensationStepResultData(result);
		}
	}

	[DataContract]
	[KnownType(typeof(WavelengthWaterbandCompensationStepResultData))]
	[KnownType(typeof(CertificateCompensationStepResultData))]
	public class CompensationStepResultData
	{
		public CompensationStepResultData(ICompensationStepResult result)
		{
			// Only the step's type name is stored, not the step itself. It is null when the result
			// has no source step.
			SourceStep = result.SourceStep?.GetType().Name;
			// Capacity is preset to the spectrum count, and the spectra keep the order the result
			// lists them in.
			Results    = new List<CompensationCascadeSpectrumData>(result.Results.Count);

			foreach (var spectrum in result.Results)
			{
				Results.Add(new CompensationCascadeSpectrumData(spectrum));
			}
		}

		[DataMember]
		public string SourceStep { get; private set; }

		[DataMember]
		public List<CompensationCascadeSpectrumData> Results { get; private set; }
	}
}
