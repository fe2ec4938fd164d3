/*
 * One planned measurement by a unit, with its duration, nominal time and nominal, trigger and end
 * coordinates. Each instance gets a new Guid and empty coordinate lists.
 */
using System;
using System.Collections.Generic;
using CALREFEN.Common.Data;

namespace CALREFEN.Driver.Data.PositioningSystem
{
	[Serializable]
	public class MeasurementPosition
	{
		public MeasurementPosition()
		{
			UniqueId = Guid.NewGuid();
			NominalPosition = new List<double>();
			TriggerPosition = new List<double>();
			EndPosition = new List<double>();
		}

		public Guid UniqueId { get; set; }

		public MeasurementUnitReference MeasurementUnit { get; set; }

		public int DurationMs { get; set; }

		public List<double> NominalPosition { get; set; }

		public double NominalTimeMs { get; set; }

		public List<double> TriggerPosition { get; set; }

		public List<double> EndPosition { get; set; }
	}
}
