/*
 * Serializable record of one cascade input: its ID, its module ID and its spectral type.
 */
using System;
using System.Runtime.Serialization;

namespace CALREFEN.Driver.Spectrometer.Compensation.Data
{
	[DataContract]
	public class CompensationInputData
	{
		public CompensationInputData(ICompensationCascadeInput input)
		{
			ID       = input.ID;
			ModuleID = input.ModuleID;
			// This cast goes by numeric value, so SpectralTypeData must keep the same numbers as
			// SpectralType.
			Type     = (SpectralTypeData) input.Type;
		}

		[DataMember]
		public Guid ID { get; private set; }

		[DataMember]
		public Guid ModuleID { get; private set; }

		[DataMember]
		public SpectralTypeData Type { get; private set; }
	}
}
