using System;
using CALREFEN.Driver;

namespace CALREFEN.Toolkit.Process.Referencing
{
  /// <summary>
  /// Exception thrown when an exception occurs whilst executing the reference measurement
  /// </summary>
  public class ReferenceMeasurementException : Exception
  {
    /// <summary>
    /// Gets the name of the measurement unit.
    /// </summary>
    /// <value>The name of the measurement unit.</value>
    public string MeasurementUnit
    {
      get;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ReferenceMeasurementException"/> class.
    /// </summary>
    /// <param name="measurementUnit">The measurement unit.</param>
    /// <param name="message">The message.</param>
    /// <param name="innerException">The inner exception.</param>
    public ReferenceMeasurementException( IMeasurementUnit measurementUnit, string message, Exception innerException = null ) : base( message, innerException )
    {
      // Only the unit name is kept, so the exception does not hold on to the unit itself; a null
      // unit fails here.
      MeasurementUnit = measurementUnit.Name;
    }
  }
}
