/*
 * Divides sample values by reference values element by element, either table by table (row by row)
 * or for single arrays. Any element whose reference magnitude is below 0.00001 becomes NaN instead
 * of a huge or infinite quotient. For example, 3 / 1.5 gives 2, while a reference of 0.000005
 * gives NaN.
 */
using System;

namespace CALREFEN.Math.Compensation
{
  public class RelativePower
  {
    /// <summary>
    /// Absolute threshold on the denominator. It applies to negative references as well, so
    /// -0.000001 also yields NaN.
    /// </summary>
    private const double _divisionTolerance = 0.00001;

    /// <summary>
    /// calculate the relative power dataSample divided by dataReference
    /// </summary>
    /// <param name="dataSample">the numerator</param>
    /// <param name="dataReference">the denominator</param>
    /// <param name="overWrite">rewrite the dataSample values</param>
    /// <returns></returns>
    public static CALREFEN.Common.Data.SpectralArgument Calculate(CALREFEN.Common.Data.SpectralArgument dataSample,
                                                              CALREFEN.Common.Data.SpectralArgument dataReference,
                                                              bool                              overWrite)
    {
      // The clone is made before the row-count check. With overWrite the sample rows are divided
      // in place.
      CALREFEN.Common.Data.SpectralArgument retVal = (overWrite) ? dataSample : dataSample.Clone();

      if (dataSample.Data.Length != dataReference.Data.Length)
      {
        throw new ArgumentOutOfRangeException("RelativePower: Row numbers are not equal in dataSample and dataReference");
      }

      for (int nCnt = 0; nCnt < retVal.Data.Length; nCnt++)
      {
        // Rows may have different lengths, but each sample row must match the length of its
        // reference row.
        if (retVal.Data[nCnt].Length != dataReference.Data[nCnt].Length)
        {
          throw new ArgumentOutOfRangeException(string.Format("RelativePower: Column numbers are not equal in row {0} of dataSample and dataReference", nCnt));
        }

        for (int nVal = 0; nVal < retVal.Data[nCnt].Length; nVal++)
        {
          double   segment = dataReference.Data[nCnt][nVal];

          // NaN marks elements whose reference is too close to zero, and it propagates through any
          // later arithmetic on them.
          if (System.Math.Abs(segment) < _divisionTolerance)
          {
            retVal.Data[nCnt][nVal] = Double.NaN;
          }
          else
          {
            retVal.Data[nCnt][nVal] /= segment;
          }
        }
      }
      return retVal;
    }


    /// <summary>
    /// calculate the relative power dataSample divided by dataReference
    /// </summary>
    /// <param name="dataSample">the numerator</param>
    /// <param name="dataReference">the denominator</param>
    /// <param name="overWrite">rewrite the dataSample values</param>
    /// <returns></returns>
    public static double[] Calculate(double[] dataSample,
                                     double[] dataReference,
                                     bool     overWrite)
    {
      int   nSize = dataSample.Length;
      if ( nSize != dataReference.Length)
      {
        throw new ArgumentOutOfRangeException("RelativePower: Row numbers are not equal in dataSample and dataReference");
      }

      // Without overWrite a new array is allocated. Its size comes from dataReference, which
      // equals the sample length after the check.
      double[]  retVal = (overWrite) ? dataSample : new double[dataReference.Length];

      for (int nCnt = 0; nCnt < nSize; nCnt++)
      {
        double   segment = dataReference[nCnt];
        
        if (System.Math.Abs(segment) < _divisionTolerance)
        {
          retVal[nCnt] = Double.NaN;
        }
        else
        {
          retVal[nCnt] = dataSample[nCnt] / segment;
        }
      }
      return retVal;
    }
  }
}
