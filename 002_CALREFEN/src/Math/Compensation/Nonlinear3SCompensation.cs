/*
 * Corrects each pixel with one of three polynomials chosen by two per-pixel thresholds, after
 * subtracting a per-pixel offset. Coefficient rows are laid out per pixel column: for polynomial
 * grade 2 these are row 0 offset, rows 1-3 lower polynomial, row 4 first threshold, rows 5-7
 * middle, row 8 second threshold and rows 9-11 upper, 12 rows in all.
 */
using System;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;

namespace CALREFEN.Math.Compensation
{
  /// <summary>
  /// Korrekturmatrix bestehend aus polynoms pro pixel
  /// 
  /// Anzahl der Polynomzeilen m = 3 * (n + 2), n = Polynomgrad
  /// 
  /// Zeile 0: Offset je Pixel
  /// danach je Pixel: unteres Polynom, Schwelle, mittleres Polynom, Schwelle, oberes Polynom
  /// </summary>
  public class Nonlinear3SCompensation
  {
    public static SpectralArgument Calculate(SpectralArgument  source,
                                              double[][]        coeff,
                                              int              polynomGrad,
                                              bool              preserveSource)
    {
      // Too few coefficient rows only logs a warning and returns the source reference unchanged,
      // as does an empty source below.
      if (coeff.GetLength(0) < 3 * (polynomGrad + 2))
      {
        Logger.Warning("Invalid 3S compensation (number of coefficients does not match polynom grad)");
        return source;
      }

      int nSize = source?.Data?.Length ?? 0;
      if (nSize == 0)
      {
        Logger.Warning("Invalid source for 3S compensation");
        return source;
      }

      var dataDest = new double[nSize][];
      for (int  nCount = 0; nCount < nSize; nCount++)
      {
        dataDest[nCount] = Calculate(source.Data[nCount], coeff, polynomGrad, preserveSource);
      }

      // When preserveSource is false the source rows were corrected in place and are shared with
      // this new argument. Only Data is set on it.
      return new SpectralArgument { Data = dataDest };
    }

    public static double[] Calculate(double[]  source,
                                     double[][]  coeff,
                                     int        polynomGrad,
                                     bool       preserveSource)
    {
      // Worked for grade 2: nLen 4 and nLen2 8 are the threshold rows, and nLen1 5 and nLen3 9 are
      // the first rows of the middle and upper polynomials.
      int nLen  = 1 + polynomGrad + 1;
      int nLen1 = nLen + 1;
      int nLen2 = nLen1 + polynomGrad + 1;
      int nLen3 = nLen2 + 1;

      var     retVal = (preserveSource) ? (double[])source.Clone() : source;
      for (int nPixel = 0; nPixel < retVal.Length; nPixel++)
      {
        // jetzt die polynome je Bildpunct
        double x     = retVal[nPixel] - coeff[0][nPixel];
        int coeffOffset;
        // The comparison uses the offset-corrected value. A value equal to the second threshold
        // still takes the middle polynomial.
        if (x < coeff[nLen][nPixel])
        {
          coeffOffset = 1;
        }
        else if (x <= coeff[nLen2][nPixel])
        {
          coeffOffset = nLen1;
        }
        else
        {
          coeffOffset = nLen3;
        }

        // calculate the polynom
        double y     = 0.0;
        // Horner evaluation from the highest coefficient down. The row at coeffOffset is the
        // constant term, so grade 2 gives c0 + x * (c1 + x * c2).
        for (int nPolCoeff = coeffOffset + polynomGrad; nPolCoeff >= coeffOffset; nPolCoeff--)
        {
          y    = coeff[nPolCoeff][nPixel] + (y * x);
        }
        retVal[nPixel] = y;
      }
      return retVal;
    }
  }
}
