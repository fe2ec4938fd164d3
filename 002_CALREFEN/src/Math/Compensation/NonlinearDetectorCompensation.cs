/*
 * Corrects detector nonlinearity per pixel in log10 space, using per-pixel cubic coefficients b, c
 * and d, a per-pixel threshold and one scalar a. Two table overloads take the four coefficient
 * rows either from the first line of four SpectralArguments or from the first four rows of one
 * SpectralArgument. They validate the sizes and then correct every data row with the array
 * overload. A third table overload builds a new argument from explicit rows without validation.
 */
using System.Collections.Generic;
using CALREFEN.Babel;
using CALREFEN.Common.Data;

namespace CALREFEN.Math.Compensation
{
  public class NonlinearDetectorCompensation
  {
    /// <summary>
    /// The first four values are the indices of the b, c, d and threshold rows in the correction
    /// parameters; maxValue equals their count, 4.
    /// </summary>
    public enum NonLinCoefficientType
    {
      bCoeff,
      cCoeff,
      dCoeff,
      wThreshold,
      maxValue
    }

    public static SpectralArgument Calculate(SpectralArgument           data2Correct,
                                 IList<SpectralArgument>   correctionParameters,
                                 double                             coeffA,
                                 bool                               overWrite)
    {
      // The clone is made before the empty check, so a copy is returned even when there are no
      // rows.
      var     retVal = (overWrite) ? data2Correct : data2Correct.Clone();

      // check if source data is empty or no correction data is exist
      if (data2Correct.Data.Length < 1)
      {
        return retVal;
      }

      // test correction data
      if (correctionParameters.Count < 4)
      {
        throw new System.ArgumentOutOfRangeException(string.Format("NonlinearDetectorCorrection: At least {0} cycles of compensation data are required.", NonLinCoefficientType.maxValue));
      }

      // Only the b, c and d rows (indices 0 to 2) are compared with the first data row's length.
      for (int nCount = (int)NonLinCoefficientType.bCoeff; nCount <= (int)NonLinCoefficientType.dCoeff; nCount++)
      {
        if (data2Correct.Data[0].Length != correctionParameters[nCount].GetLine(0).Length)
        {
          throw new System.ArgumentOutOfRangeException("NonlinearDetectorCorrection: Correction data do not have the same size as source data.");
        }
      }

      // start the calculation itself
      for (int nLine = 0; nLine < retVal.Data.Length; nLine++)
      {
        // check source data
        if (retVal.Data[nLine].Length != retVal.Data[0].Length)
        {
          // Every row must match the first row's length, because the same coefficient rows are
          // used for all rows.
          throw new System.ArgumentOutOfRangeException("NonlinearDetectorCorrection: Source data do not have the same size for all cycle.");
        }

        // The first line of each parameter argument supplies that coefficient row.
        double[]    bCorrection   = correctionParameters[(int)NonLinCoefficientType.bCoeff].GetLine(0);
        double[]    cCorrection   = correctionParameters[(int)NonLinCoefficientType.cCoeff].GetLine(0);
        double[]    dCorrection   = correctionParameters[(int)NonLinCoefficientType.dCoeff].GetLine(0);
        double[]    thresholds    = correctionParameters[(int)NonLinCoefficientType.wThreshold].GetLine(0);

        var         source        = retVal.Data[nLine];
        // false is passed because retVal is already a clone when overWrite is off, so the row is
        // corrected in place.
        retVal.Data[nLine]        = Calculate(source, bCorrection, cCorrection, dCorrection, thresholds, coeffA, false);
      }

      return retVal;
    }

    public static SpectralArgument Calculate(SpectralArgument data2Correct,
                                              SpectralArgument correctionParameters,
                                              double           coeffA,
                                              bool             overWrite)
    {
      var     retVal = (overWrite) ? data2Correct : data2Correct.Clone();

      // check if source data is empty or no correction data is exist
      if (data2Correct.Data.Length < 1)
      {
        return retVal;
      }

      // test correction data
      if (correctionParameters.Data.Length < 4)
      {
        throw new System.ArgumentOutOfRangeException(string.Format("NonlinearDetectorCorrection: At least {0} cycles of compensation data are required.", NonLinCoefficientType.maxValue));
      }

      for (int nCount = (int)NonLinCoefficientType.bCoeff; nCount <= (int)NonLinCoefficientType.dCoeff; nCount++)
      {
        if (data2Correct.Data[0].Length != correctionParameters.Data[nCount].Length)
        {
          throw new System.ArgumentOutOfRangeException("NonlinearDetectorCorrection: Correction data do not have the same size as source data.");
        }
      }

      // start the calculation itself
      for (int nLine = 0; nLine < retVal.Data.Length; nLine++)
      {
        // check source data
        if (retVal.Data[nLine].Length != retVal.Data[0].Length)
        {
          throw new System.ArgumentOutOfRangeException("NonlinearDetectorCorrection: Source data do not have the same size for all cycle.");
        }

        double[]    bCorrection   = correctionParameters.Data[(int)NonLinCoefficientType.bCoeff];
        double[]    cCorrection   = correctionParameters.Data[(int)NonLinCoefficientType.cCoeff];
        double[]    dCorrection   = correctionParameters.Data[(int)NonLinCoefficientType.dCoeff];
        double[]    thresholds    = correctionParameters.Data[(int)NonLinCoefficientType.wThreshold];

        var         source        = retVal.Data[nLine];
        retVal.Data[nLine]        = Calculate(source, bCorrection, cCorrection, dCorrection, thresholds, coeffA, false);
      }

      return retVal;
    }

    public static SpectralArgument Calculate(SpectralArgument  source,
                                              double[]         coeffB,
                                              double[]         coeffC,
                                              double[]         coeffD,
                                              double[]         threshold,
                                              double           coeffA,
                                              bool             preserveSource)
    {
      int     nAnz     = source.Data.Length;
      var     dataDest = new double[nAnz][];
      for (int  nCount = 0; nCount < nAnz; nCount++)
      {
        dataDest[nCount] = Calculate(source.Data[nCount],
                                     coeffB,
                                     coeffC,
                                     coeffD,
                                     threshold,
                                     coeffA,
                                     preserveSource);
      }

      // When preserveSource is false the source rows were modified in place and are shared by this
      // result.
      return new SpectralArgument { Data = dataDest};
    }

    public static double[] Calculate(double[]  source,
                                     double[]  coeffB,
                                     double[]  coeffC,
                                     double[]  coeffD,
                                     double[]  threshold,
                                     double    coeffA,
                                     bool      preserveSource)
    {
      var     retVal = (preserveSource) ? (double[])source.Clone() : source;
      for (int nCnt = 0; nCnt < retVal.Length; nCnt++)
      {
        // x is taken from the larger of the value and the threshold. Below the threshold, x
        // therefore stays fixed at log10(thr) - a, and the correction becomes a constant factor
        // per pixel.
        double  thr  = threshold[nCnt];
        double  x    = System.Math.Log10((retVal[nCnt] > thr) ? retVal[nCnt] : thr) - coeffA;
        // p(x) = b*x + c*x^2 + d*x^3 with no constant term.
        double  y    = (((coeffD[nCnt] * x + coeffC[nCnt]) * x) + coeffB[nCnt]) * x;

        if (retVal[nCnt] > thr)
        {
          y            += coeffA;
          // Above the threshold the result is 10^(p(x) + a). With b = 1, c = d = 0 and a = 0, a
          // value of 100 gives x = 2, p = 2 and a result of 100, so these coefficients leave data
          // unchanged.
          retVal[nCnt]  = System.Math.Pow(10.0, y);
        }
        else
        {
          y            -= x;
          // At or below the threshold the value is scaled by 10^(p - x), which matches the upper
          // branch exactly at v = thr, so the curve is continuous there. With the identity
          // coefficients above and thr = 10, a value of 5 gives x = 1 and p - x = 0, so 5 stays 5.
          retVal[nCnt] *= System.Math.Pow(10.0, y);
        }
      }
      return retVal;
    }
  }
}
