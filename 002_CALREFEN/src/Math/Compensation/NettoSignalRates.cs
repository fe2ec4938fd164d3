/*
 * Converts measured values into rates by dividing each value by the integration time in
 * milliseconds, and also by the per-pixel spectral sensitivity when one is given. The table
 * overload checks that all rows match the first row's length and the sensitivity length, then
 * applies the array overload row by row. Example: 1000 counts with sensitivity 2 and 50 ms gives
 * 1000 / (2 * 50) = 10.
 */
using System;

namespace CALREFEN.Math.Compensation
{
  public class NettoSignalRates
  {
    public static CALREFEN.Common.Data.SpectralArgument Calculate(CALREFEN.Common.Data.SpectralArgument  data2Correct,
                                                               double[]                           spectralSensitivity,
                                                               double                             integrationTimeMs,
                                                               bool                               preserveSource)
    {
      // The clone is made before the empty check, so with preserveSource a copy is returned even
      // when there are no rows.
      CALREFEN.Common.Data.SpectralArgument retVal = (preserveSource) ? data2Correct.Clone() : data2Correct;

      if (data2Correct.Data.Length < 1)
      {
        return retVal;
      }

      int     sizeFromX     = (spectralSensitivity != null) ? spectralSensitivity.Length : 0;

      // A null or empty sensitivity skips this check and selects the time-only division below.
      if (data2Correct.Data[0].Length != sizeFromX && sizeFromX != 0)
      {
        throw new ArgumentOutOfRangeException("NettoSignalRate: Spectral sensitivity data does not match data to correct.");
      }

      for (int nCnt = 0; nCnt < retVal.Data.Length; nCnt++)
      {
        if (retVal.Data[nCnt].Length != data2Correct.Data[0].Length)
        {
          throw new ArgumentOutOfRangeException(string.Format("NettoSignalRate: Size of measured values does not match in line {0}", nCnt));
        }

        // preserveSource is false here because retVal is already the clone when preservation was
        // requested.
        retVal.Data[nCnt] = Calculate(retVal.Data[nCnt], spectralSensitivity, integrationTimeMs, false);
      }
      return retVal;
    }

    public static double[] Calculate(double[]  source,
                                     double[]  spectralSensitivity,
                                     double    integrationTimeMs,
                                     bool      preserveSource)
    {
      double[] retVal = (preserveSource) ? (double[])source.Clone() : source;

      if (spectralSensitivity != null && spectralSensitivity.Length != 0)
      {
        for (int nCnt = 0; nCnt < retVal.Length; nCnt++)
        {
          // Neither sensitivity nor time is guarded against zero, so double division yields
          // Infinity or NaN for such inputs.
          retVal[nCnt] /= (spectralSensitivity[nCnt] * integrationTimeMs);
        }
      }
      else
      {
        // Is the spectral sensitivity calculated for the received spectrometer
        // the following performance can be acceptable.
        // Is the spectral sensitivity 'RAW' or absolute then
        // you should call this function with parameter spectralSensitivity=null

        for (int nCnt = 0; nCnt < retVal.Length; nCnt++)
        {
          // Without sensitivity each value is divided by time alone; for example, 1000 counts at
          // 50 ms gives 20.
          retVal[nCnt] /= integrationTimeMs;
        }
      }

      return retVal;
    }
  }
}
