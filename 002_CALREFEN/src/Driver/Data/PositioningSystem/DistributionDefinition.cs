/*
 * Serializable list of measurement point definitions that starts out empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using CALREFEN.Common;


namespace CALREFEN.Driver.Data.PositioningSystem
{
    [Serializable]
    [DataContract]
	public class DistributionDefinition : ICloneable<DistributionDefinition>
	{
		[DataMember]
		public List<MeasurementPointDefinition> PointDefinitions { get; set; }

		public DistributionDefinition()
		{
			PointDefinitions = new List<MeasurementPointDefinition>();
		}

		/// <summary>
		/// Deep copy: each definition is cloned into a new list, and a null list stays null in the
		/// copy.
		/// </summary>
		public DistributionDefinition Clone()
		{
			return new DistributionDefinition { PointDefinitions = PointDefinitions != null ? new List<MeasurementPointDefinition>(PointDefinitions.Select(x => x.Clone())) : null };
		}

		object System.ICloneable.Clone()
		{
			return Clone();
		}
	}
}
