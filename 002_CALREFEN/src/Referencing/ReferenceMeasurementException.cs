/*
 * Wraps a reference-measurement failure and keeps only the unit's name, so a null unit throws when
 * it is read in the constructor.
 */
using System;
using CALREFEN.Driver;

namespace CALREFEN.Referencing
{
    public class ReferenceMeasurementException : Exception
    {
        public string MeasurementUnit { get; }

        public ReferenceMeasurementException(IMeasurementUnit measurementUnit, string message, Exception innerException = null)
            : base(message, innerException)
        {
            this.MeasurementUnit = measurementUnit.Name;
        }
    }
}
