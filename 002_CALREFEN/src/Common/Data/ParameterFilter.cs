/*
 * Bit flags selecting parameter categories; All (15) combines all four flags.
 */
using System;

namespace CALREFEN.Common.Data
{
  [Flags]
  [Serializable]
  public enum ParameterFilter : uint
  {
    Measurement = 1,
    Calibration = 2,
    Configuration = 4,
    Diagnostic = 8,
    All = 15
  }
}
