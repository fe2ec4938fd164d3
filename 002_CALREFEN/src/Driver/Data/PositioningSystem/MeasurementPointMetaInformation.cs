/*
 * Data-contract meta information holding a tags string; cloning copies that string into a new
 * instance.
 */
using System;
using System.Runtime.Serialization;
using CALREFEN.Common;


namespace CALREFEN.Driver.Data.PositioningSystem
{
	[Serializable]
	[DataContract]
	public class MeasurementPointMetaInformation : ICloneable<MeasurementPointMetaInformation>
	{
		[DataMember]
		public string Tags { get; set; }

		public MeasurementPointMetaInformation Clone()
		{
			return new MeasurementPointMetaInformation { Tags = Tags };
		}

		object System.ICloneable.Clone()
		{
			return Clone();
		}
	}
}
