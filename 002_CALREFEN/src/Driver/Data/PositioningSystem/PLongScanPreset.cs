namespace CALREFEN.Driver.Data.PositioningSystem
{
    using System;
    using System.Linq;
    
    using CALREFEN.Math;

    /// <summary>
    /// Beta PositioningSystem long scan preset is the preset for long scan mode.
    /// This preset is a bit differnt from the q presets as it does not depend on membrane siae,
    /// but on the actually measured membrane size.
    /// </summary>
    [Serializable]
    public class PLongScanPreset : Preset
    {
        #region Properties
        /// <summary>
        /// The conveyor speed if Adapt to conveyor speed is not selected
        /// </summary>
        public Velocity ConveyorSpeed { get; set; }

        /// <summary>
        /// The distance between two measurement point longitudinal (frequency)
        /// </summary>
        public Length Frequency { get; set; }

        #endregion

        /// <summary>
        /// Gets the conveyor speed
        /// </summary>
        /// <returns></returns>
        public override Velocity GetConveyorSpeed()
        {
            return ConveyorSpeed;
        }

        /// <summary>
        /// Gets the start side for the patterns of this preset.
        /// </summary>
        /// <returns>
        /// 0 = beam
        /// -1 = left
        /// 1 = right
        /// </returns>
        public override int GetStartSide()
        {
            return 0;
        }
        
        /// <summary>
        /// Gets the actual frequency.
        /// </summary>
        public  Length GetActualFrequency(string unitName, CompartmentReference compartment)
        {
            // A ConveyorSpeed of zero makes the result infinite or NaN.
            double v = this.ConveyorSpeed.SiValue;

            var positioningSystemCompartment = compartment;
            MeasurementUnitReference muRef = positioningSystemCompartment.MeasurementUnits.FirstOrDefault(x => x.Name == unitName);
            if (muRef == null)
            {
                // An unknown unit yields 0 in the preset's frequency unit.
                return new Length(0, Frequency.Unit);
            }

            // Example: 200 ms at 0.5 m/s is 0.1 m. That distance is converted to the Frequency
            // unit, and the larger of it and Frequency is returned.
            double vFrequency = new Length(GetActualMeasureIntervalMs(unitName, compartment) / 1000.0 * v, LengthUnit.Meter).ConvertTo(this.Frequency.Unit).Value;

            return new Length(Math.Max(vFrequency, this.Frequency.Value), Frequency.Unit);
        }

        /// <summary>
        /// Gets the actual measure interval ms.
        /// </summary>
        public double GetActualMeasureIntervalMs(string unitName, CompartmentReference compartment)
        {
            var positioningSystemCompartment = compartment;
            MeasurementUnitReference muRef = positioningSystemCompartment.MeasurementUnits.FirstOrDefault(x => x.Name == unitName);
            if (muRef == null)
            {
                return 0;
            }
            double intervalMs = muRef.MeasureDurationMs;

            // Example: Frequency 0.01 m at 0.5 m/s gives 20 ms. A unit needing 50 ms returns 50.
            double statusFrequencyIntervalMs = Frequency.SiValue / ConveyorSpeed.SiValue * 1000;
            return Math.Max(intervalMs, statusFrequencyIntervalMs);

        }
    }
}
