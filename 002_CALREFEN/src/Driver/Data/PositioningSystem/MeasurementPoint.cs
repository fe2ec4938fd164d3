/*
 * Measurement point holding a list of nominal coordinates, the measurement positions planned for
 * it and nullable per-unit override flags, along with a priority, an index and an estimated
 * position on the move. Every constructor chains to the parameterless one, which assigns a new
 * Guid and empty lists, so the coordinate overloads only append to those lists.
 */
using System;
using System.Collections.Generic;
using CALREFEN.Common;
using CALREFEN.Common.Data;

namespace CALREFEN.Driver.Data.PositioningSystem
{
	[Serializable]
	public class MeasurementPoint : IUnique
	{
		public MeasurementPoint()
		{
			UniqueID = Guid.NewGuid();
			MeasurementPositions = new List<MeasurementPosition>();
			NominalPosition = new List<double>();
			UnitMeasuresOverride = new List<bool?>();
		}

		/// <summary>
		/// Coordinates are appended in enumeration order; for example, passing {10.0, 20.0} yields
		/// NominalPosition [10, 20].
		/// </summary>
		public MeasurementPoint(IEnumerable<double> nominalPositions) : this()
		{
			NominalPosition.AddRange(nominalPositions);
		}

		public MeasurementPoint(double nominalPositionX) : this()
		{
			NominalPosition.Add(nominalPositionX);
		}

		public MeasurementPoint(double nominalPositionX, double nominalPositionY) : this()
		{
			NominalPosition.Add(nominalPositionX);
			NominalPosition.Add(nominalPositionY);
		}

		/// <summary>
		/// The order is X, Y, Z, so index 0 of NominalPosition holds X.
		/// </summary>
		public MeasurementPoint(double nominalPositionX, double nominalPositionY, double nominalPositionZ) : this()
		{
			NominalPosition.Add(nominalPositionX);
			NominalPosition.Add(nominalPositionY);
			NominalPosition.Add(nominalPositionZ);
		}

		public Guid UniqueID { get; set; }

		public List<double> NominalPosition { get; set; }
		public List<MeasurementPosition> MeasurementPositions { get; set; }
		public List<bool?> UnitMeasuresOverride { get; set; }

		public MeasurementPointPriority Priority { get; set; }

		public int Index { get; set; }

		/// <summary>
		/// Die beste bekannte Abschätzung, wo dieser Messort auf der aktuellen Bahn liegt, 
		/// wird für die Bahnkonvertierung zwischen Kante und Längslauf verwendet.
		/// </summary>
		public double PositionOnMove { get; set; }
	}
}
