/*
 * Rescales sample values into a per-pixel reference interval: each value v becomes v * (max - min)
 * + min. The per-pixel max and min come from the upper and lower reference arrays, and default to
 * 1 and 0 when an array is null or empty. The SpectralArgument overload runs the array overload on
 * every row of the sample or of its clone. Example: v = 0.5 with upper 80 and lower 20 gives 0.5 *
 * 60 + 20 = 50.
 */
using System;
using CALREFEN.Babel;

namespace CALREFEN.Math.Compensation
{
  public class MinMaxCertificateCompensation
  {
    /// <summary>
    /// Min Max Zertifikatskompensation
    /// </summary>
    /// <param name="sample">Messwert (produzierte Daten)</param>
    /// <param name="upperReferenceStandard">Zertifikats Wert nach erster Kalibrierung (oberer Referenzstandard)</param>
    /// <param name="lowerReferenceStandard">Zertifikats Wert nach zweiter Kalibrierung (unterer Referenzstandard)</param>
    /// <param name="overWrite">Ersetzen die Originaldaten oder erstellen es eine Kopie</param>
    /// <returns></returns>
    public static CALREFEN.Common.Data.SpectralArgument Calculate(CALREFEN.Common.Data.SpectralArgument  sample,
                                                               double[]                           upperReferenceStandard,
                                                               double[]                           lowerReferenceStandard,
                                                               bool                               overWrite)
    {
      // A null sample, null Data or zero rows returns null instead of an empty argument, so
      // callers must handle null.
      int nSize = sample?.Data?.Length ?? 0;
      if (nSize == 0)
      {
        return null;
      }

      // Each row of retVal is then computed in place (overWrite true), so when overWrite is set
      // the caller's rows are changed.
      CALREFEN.Common.Data.SpectralArgument retVal = (overWrite) ? sample
                                                             : (sample.Clone());

      for (int nCount = 0; nCount < nSize; nCount++)
      {
        retVal.Data[nCount] = Calculate(retVal.Data[nCount], upperReferenceStandard, lowerReferenceStandard, true);
      }
      return retVal;
    }

    public static double[] Calculate(double[]  sample,
                                     double[]  upperReferenceStandard,
                                     double[]  lowerReferenceStandard,
                                     bool      overWrite)
    {
      if (sample == null)
      {
        return null;
      }

      int nSize   = sample.Length;
      int nSizeUp = (upperReferenceStandard != null) ? upperReferenceStandard.Length : 0;
      int nSizeLow= (lowerReferenceStandard != null) ? lowerReferenceStandard.Length : 0;

      // A null or empty reference array is accepted and means the default bound. Only a non-empty
      // array whose length differs from the sample throws.
      if (nSize != nSizeUp && nSizeUp != 0)
      {
        throw new ArgumentOutOfRangeException("upperReferenceStandard", "Wrong size.".Localize());
      }
      if (nSize != nSizeLow && nSizeLow != 0)
      {
        throw new ArgumentOutOfRangeException("lowerReferenceStandard", "Wrong size.".Localize());
      }

      // With overWrite true the caller's array is modified and returned. Otherwise a new array of
      // the same length is filled.
      double[] retVal = (overWrite) ? sample : new double[nSize];

      // These defaults leave a value unchanged when both references are missing (v * 1 + 0). When
      // only one array is given, the other bound keeps its default for every pixel.
      double   fMaxRef = 1.0;
      double   fMinRef = 0.0;

      for (int nCnt = 0; nCnt < nSize; nCnt++)
      {
        if (nSizeUp != 0)
        {
          fMaxRef = upperReferenceStandard[nCnt];
        }
        if (nSizeLow != 0)
        {
          fMinRef = lowerReferenceStandard[nCnt];
        }

        // der Kompensationswert ist
        // der Messwert zwischen dem Bereich min und max
        retVal[nCnt] = sample[nCnt] * (fMaxRef - fMinRef);
        retVal[nCnt] += fMinRef;
      }

      return retVal;
    }
  }
}
