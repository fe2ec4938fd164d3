/*
 * Data-contract definition of a measurement point by longitudinal and lateral length, plus meta
 * information.
 */
using System;
using System.Runtime.Serialization;
using CALREFEN.Common;
using CALREFEN.Math;


namespace CALREFEN.Driver.Data.PositioningSystem
{
    [Serializable]
    [DataContract]
	public class MeasurementPointDefinition : ICloneable<MeasurementPointDefinition>
    {
        [DataMember]
        public Length LongitudinalPosition { get; set; }

        [DataMember]
        public Length LateralPosition { get; set; }

        [DataMember]
		public MeasurementPointMetaInformation MetaInfo { get; set; }

		public MeasurementPointDefinition()
		{
			MetaInfo = new MeasurementPointMetaInformation();
		    // Both positions start as NaN millimetres until they are assigned.
		    LongitudinalPosition = new Length(Double.NaN, LengthUnit.Millimeter);
		    LateralPosition = new Length(Double.NaN, LengthUnit.Millimeter);
        }

		/// <summary>
		/// MetaInfo is cloned, or stays null when it is null; the two Length values are assigned as
		/// they are.
		/// </summary>
		public MeasurementPointDefinition Clone()
		{
			return new MeasurementPointDefinition
				{
					LongitudinalPosition = LongitudinalPosition,
                    LateralPosition = LateralPosition,
					MetaInfo = MetaInfo?.Clone()
				};
		}

		object System.ICloneable.Clone()
		{
			return Clone();
		}
	}
}
