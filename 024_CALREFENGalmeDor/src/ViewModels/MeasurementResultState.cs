using System.Diagnostics.CodeAnalysis;

namespace CALREFEN.GalmeDor.ViewModels;

/// <summary>
/// Determines if the result was a created result or where written to a file.
/// </summary>
public enum MeasurementResultState
{
    /// <summary>
    /// State is unknown.
    /// </summary>
    Unknown,
    /// <summary>
    /// Measurement created and displayed.
    /// </summary>
    Read,
    /// <summary>
    /// Measurement written to the file system.
    /// </summary>
    Written
}
