using System;
using System.Linq;
using CALREFEN.Babel;

namespace CALREFEN.Math.Compensation
{
  /// <summary>
  /// Joins several wavelength ranges into one destination grid. Call PrepareWavelengths first: it
  /// builds ArrayOrder and the combined size that PrepareCriticalNettoSignalInInterpolRangeValues
  /// and CombineValues rely on.
  /// </summary>
  public class Merge
  {
    /// <summary>
    /// Every tolerance is stored as its absolute value, so the sign of an argument has no effect.
    /// </summary>
    public Merge(double maxAllowedWavelengthShift, double maxAllowedWavelengthExtrapolation, double checkWavelengthToleranceOrig)
    {
      MaxAllowedWavelengthShift          = System.Math.Abs(maxAllowedWavelengthShift);
      MaxAllowedWavelengthExtrapolation  = System.Math.Abs(maxAllowedWavelengthExtrapolation);
      CheckWavelengthToleranceOrig       = System.Math.Abs(checkWavelengthToleranceOrig);
    }

    public double[] DestCriticalNettoSignalInInterpolRange { get; private set; }

    public double MaxAllowedWavelengthShift { get; private set; }

    public double MaxAllowedWavelengthExtrapolation { get; private set; }

    public double CheckWavelengthToleranceOrig { get; private set; }

    /// <summary>
    /// Describes how one source range maps into the destination grid. An index of -1 means not set
    /// yet, or an empty destination part.
    /// </summary>
    public class PixelRange
    {
      public PixelRange()
      {
        SrcStartIndex       = SrcEndIndex   = -1;
        DestStartIndex      = DestEndIndex  = -1;
        SrcLength         = 0;
        OrderIndex          = 0;
      }

      public PixelRange(double startWave, double endWave, int srcNumb, int orderIndex, int srcStartIndex, int srcEndIndex, int destStartIndex, int destEndIndex)
      {
        StartWave           = startWave;
        EndWave             = endWave;
        SrcLength         = srcNumb;
        OrderIndex          = orderIndex;

        SrcStartIndex       = srcStartIndex;
        SrcEndIndex         = srcEndIndex ;

        DestStartIndex      = destStartIndex;
        DestEndIndex        = destEndIndex;
      }

      public static PixelRange[] InitNewArray(int nSize)
      {
        var retVal = new PixelRange[nSize];
        for (int nCnt = 0; nCnt < nSize; nCnt++)
        {
          retVal[nCnt] = new PixelRange();
        }
        return retVal;
      }

      #region Source Settings

      public int      SrcStartIndex     {get; set;}
      public int      SrcEndIndex       {get; set;}
      public int      SrcLength       {get; set;}

      #endregion

      #region Destination Settings

      public int      DestStartIndex    {get; set;}
      public int      DestEndIndex      {get; set;}

      public int      OrderIndex        {get; set;}

      #endregion

      #region for Internal use

      public double   StartWave         {get; set;}
      public double   EndWave           {get; set;}

      public double   CriticalNettoSignalInInterpolRange  {get; set;}

      public double[] SrcWaves          {get; set;}
      public double[] DestWaves         {get; set;}

      #endregion

      /// <summary>
      /// Takes the source range up to its last pixel and advances nDestStart by the number of
      /// pixels taken. With SrcStartIndex 2, 10 source waves and nDestStart 5, the range gets Dest
      /// 5..12 and nDestStart becomes 13.
      /// </summary>
      public void SetFullRange(ref int nDestStart)
      {
        if (SrcStartIndex  == -1)
        {
          SrcStartIndex = 0;
        }

        if (DestStartIndex == -1)
        {
          DestStartIndex = nDestStart;
        }

        SrcEndIndex     = SrcWaves.Length - 1;
        nDestStart      = nDestStart + (SrcEndIndex - SrcStartIndex + 1);
        DestEndIndex    = nDestStart - 1;
        if (DestEndIndex < DestStartIndex)
        {
          DestEndIndex = -1;
        }
      }
    }

    /// <summary>
    /// Looks a range up by its original input position, not by its place in the sorted ArrayOrder.
    /// Returns null if no range has that index.
    /// </summary>
    public PixelRange   GetPixelRange(int rangeIndex)
    {
      PixelRange retVal = ArrayOrder.FirstOrDefault(range => (range.OrderIndex == rangeIndex));
      return (retVal);
    }

    private            int _nCombinedSize;  // used by functions PrepareWavelengths, PrepareCriticalNettoSignalInInterpolRangeValues and CombineValues

    public PixelRange[] ArrayOrder  { get; private set; }

    /// <summary>
    /// refresh WaveTrace attributes
    /// </summary>
    /// <param name="maxAllowedWavelengthShift"></param>
    /// <param name="maxAllowedWavelengthExtrapolation"></param>
    /// <param name="checkWavelengthToleranceOrig"></param>
    public void RefreshWaveTraceTolerances(double maxAllowedWavelengthShift, double maxAllowedWavelengthExtrapolation, double checkWavelengthToleranceOrig)
    {
      MaxAllowedWavelengthShift          = System.Math.Abs(maxAllowedWavelengthShift);
      MaxAllowedWavelengthExtrapolation  = System.Math.Abs(maxAllowedWavelengthExtrapolation);
      CheckWavelengthToleranceOrig       = System.Math.Abs(checkWavelengthToleranceOrig);
    }

    /// <summary>
    /// Calculate wavelengths for new spectral values
    /// - If parameter destWaves is set to null
    ///   destWaves will be set to a new calculated wavelength field
    ///   and the function returns a new calculated value field.
    /// - If parameter destWaves is not null
    ///   the parameter destWaves defines the list of the calculated values
    ///   The destWaves wavelengths must contains all wavelengths
    ///   of all waves parameter. If destWaves is Null only the return
    ///   value will be calculated and beginning and ending pixel of the new data
    ///   will be set.
    /// </summary>
    /// <param name="waves"></param>
    /// <param name="mergeWave"></param>
    /// <param name="destWaves"></param>
    /// <param name="requireOverlappedWaves"></param>
    public void PrepareWavelengths(double[][] waves, double[] mergeWave, ref double[] destWaves, bool requireOverlappedWaves = false)
    {
      _nCombinedSize = 0;

      if (waves == null)
      {
        throw new Composables.ComposableException("Merge: no input wavelengths.");
      }

      if (waves.Length < 1)
      {
        throw new Composables.ComposableException("Merge: no input wavelengths.");
      }

      // Sorts mergeWave in place and rejects near-duplicate entries before any merge point is
      // looked up.
      OrderMergeWaves(mergeWave);
      // ArrayOrder is sorted by start wavelength, so ArrayOrder[i] does not in general belong to
      // waves[i].
      ArrayOrder          = OrderWavelengthRanges(waves, requireOverlappedWaves);

      // wavelength order is no calculate overlapping start and end pixels
      if (destWaves == null)
      {
        // calculate the destination wavelengths
        // to fill the array destWaves and the value of nCombinedSize
        // or only calculate the changing prediction
        int nDestStart = 0;
        {
          // nOrderCount jumps to the next range that reaches further. A range lying wholly inside
          // the current one is skipped here and keeps its -1 destination indexes.
          for (int nOrderCount = 0; nOrderCount < waves.Length; )
          {
            PixelRange LeftPixel  = ArrayOrder[nOrderCount];

            // find the next range than is not longer than this
            PixelRange RightPixel = null;
            int        nNextCount = nOrderCount + 1;
            {
              for (; nNextCount < waves.Length; nNextCount++)
              {
                RightPixel = ArrayOrder[nNextCount];
                if (RightPixel.EndWave > LeftPixel.EndWave)
                {
                  break;
                }
              }

              // No later range reaches beyond this one, so it is the last contributor and takes
              // all its remaining pixels.
              if (nNextCount >= waves.Length)
              {
                LeftPixel.SetFullRange(ref nDestStart);
                break;
              }
            }

            // order is into overlapping of two ranges
            if (RightPixel.StartWave > LeftPixel.EndWave)
            {
              LeftPixel.SetFullRange(ref nDestStart);
              RightPixel.SrcStartIndex = 0;
            }
            else
            {
              double fMerge;
              GetMergeRange(out fMerge, mergeWave, LeftPixel, RightPixel);

              // by the condition of merge and the definition of the ranges
              // the pixels inside the wavelength ranges are not longer than the merge wavelength
              // but it is possible that they are equal.
              // The merge pixel that is smaller than or equal to merge wavelength is the right pixel
              // of the left range. Succeeding pixels are dropped
              // but it is possible that the next pixel of the left range
              // has equal merge wavelength too.
              // It is handled by switching to the next pixel.
              SetPixel4CutWavelength(ref nDestStart, waves, fMerge, LeftPixel, RightPixel);
            }

            nOrderCount = nNextCount;
          }
        }

        destWaves = FillWavelengths(waves, ArrayOrder);
      }
      else
      {
        // get some wavelengths of the pre calculated array destwaves

        int     nDestStart  = 0;

        // Same walk over the ranges as above, but the cut points are found by scanning the given
        // destWaves grid and not by copying source pixels.
        for (int nOrderCount = 0; nOrderCount < waves.Length; )
        {
          PixelRange LeftPixel  = ArrayOrder[nOrderCount];

          // find the next range than is not longer than this
          PixelRange RightPixel = null;
          int        nNextCount = nOrderCount + 1;
          {
            for (; nNextCount < waves.Length; nNextCount++)
            {
              RightPixel = ArrayOrder[nNextCount];
              if (RightPixel.EndWave > LeftPixel.EndWave)
              {
                break;
              }
            }

            if (nNextCount >= waves.Length)
            {
              LeftPixel.SrcStartIndex   = 0;
              LeftPixel.SrcEndIndex     = LeftPixel.SrcWaves.Length - 1;
              LeftPixel.DestStartIndex  = nDestStart;
              LeftPixel.DestEndIndex    = destWaves.Length - 1;
              if (LeftPixel.DestEndIndex < LeftPixel.DestStartIndex)
              {
                LeftPixel.DestEndIndex = -1;
              }
              break;
            }
          }

          double fMerge;
          if (RightPixel.StartWave > LeftPixel.EndWave)
          {
            // With a gap, the cut lies midway between the two ranges, so destination pixels in the
            // gap go to the left range.
            fMerge = (RightPixel.StartWave + LeftPixel.EndWave)/2.0;
          }
          else
          {
            GetMergeRange(out fMerge, mergeWave, LeftPixel, RightPixel);
          }

          LeftPixel.SrcStartIndex = 0;
          LeftPixel.SrcEndIndex    = LeftPixel.SrcWaves.Length - 1;
          LeftPixel.DestStartIndex = nDestStart;

          // Takes every destination wavelength up to and including fMerge for the left range. A
          // pixel exactly at fMerge therefore belongs to the left range.
          for (; (nDestStart < destWaves.Length)
              && (destWaves[nDestStart] <= fMerge)
              ;nDestStart++)
          {
          }

          LeftPixel.DestEndIndex = nDestStart - 1;
          if (LeftPixel.DestEndIndex < LeftPixel.DestStartIndex)
          {
            LeftPixel.DestEndIndex = -1;
          }

          nOrderCount = nNextCount;
        }
      }

      // Sets the combined length that PrepareCriticalNettoSignalInInterpolRangeValues and
      // CombineValues allocate.
      _nCombinedSize = destWaves.Length;

      // fill the destination wavelengths to the pixel range destWaves attributes
      foreach (var Pixel in ArrayOrder)
      {
        int nSize = Pixel.DestEndIndex - Pixel.DestStartIndex + 1;
        if (nSize > 0 && Pixel.DestEndIndex >= 0)
        {
          // if only one pixel range in array order is exist
          // and source size of this pixel range is the same which the combined number
          // then compare the arrays
          if (ArrayOrder.Length == 1 && nSize == Pixel.SrcLength)
          {
            bool bToCompare = true;
            for (int nCnt = 0; nCnt < nSize; nCnt++)
            {
              if (destWaves[nCnt] != Pixel.SrcWaves[nCnt])
              {
                bToCompare = false;
                break;
              }
            }
            if (bToCompare)
            {
              Pixel.DestWaves = Pixel.SrcWaves;
              continue;
            }
          }
          Pixel.DestWaves = new double[nSize];
          Array.Copy(destWaves, Pixel.DestStartIndex, Pixel.DestWaves, 0, nSize);
        }
        else
        {
          Pixel.DestWaves = null;
        }
      }
    }

    /// <summary>
    /// Prepare all critical signals in interpolation range
    /// for each pixel.
    /// </summary>
    public void PrepareCriticalNettoSignalInInterpolRangeValues()
    {
      // Destination pixels that no range covers keep the value 0.
      DestCriticalNettoSignalInInterpolRange = new double[_nCombinedSize];

      for (int nOrderCount = 0; nOrderCount < ArrayOrder.Length; nOrderCount++ )
      {
        PixelRange  pixel = GetPixelRange(nOrderCount);

        // A range only counts once its source start is set and it has a destination end.
        if (pixel.SrcStartIndex >= 0 && pixel.DestEndIndex >= 0)
        {
          for (int nCount = pixel.DestStartIndex; nCount <= pixel.DestEndIndex; nCount++)
          {
            DestCriticalNettoSignalInInterpolRange[nCount] = pixel.CriticalNettoSignalInInterpolRange;
          }
        }
      }
    }

    /// <summary>
    /// returnt the combined values
    /// </summary>
    /// <param name="values">\isnull | {matrix} </param>
    /// <param name="checkWavelengthCurrent">\isnull | {double} all WaveTrace check wavelengths calculated from the values parameter</param>
    /// <param name="checkWavelengthOrig">{double} all calibrated check wavelengths read from the devices </param>
    /// <param name="unsafeWavelengthDrift">\isnull | true: at least on wavelength shift was not possible. The combined output value contains zero.</param>
    /// <returns></returns>
    public double[][] CombineValues(CALREFEN.Common.Data.SpectralArgument[] values,
                                    double?[]                   checkWavelengthCurrent,
                                    double?[]                   checkWavelengthOrig,
                                    out bool                    unsafeWavelengthDrift,
                                    out bool                    doneWavelengthDrift)
    {
      unsafeWavelengthDrift = false;
      doneWavelengthDrift   = false;

      // The outer dimension is the module, matched to ArrayOrder. Data holds the rows or cycles,
      // and each row is combined separately.
      int         n           = (values != null)
                              ? values.Length
                              : 0;
      if (n < 1)
      {
        throw new ArgumentOutOfRangeException("Merge: no input data.");
      }

      if (n != ArrayOrder.Length)
      {
        throw new ArgumentOutOfRangeException("Merge: Data and wavelength values do not match");
      }

      // Every module is expected to have at least as many rows as module 0. Only that many rows
      // are combined.
      int     nFirstSize       = values[0].Data.Length;
      var     DestData         = new double[nFirstSize][];

      for (int nIndex = 0; nIndex < nFirstSize; nIndex++)
      {
        var SingleDestData = new double[n][];
        for (int nOrder = 0; nOrder < n; nOrder++)
        {
          SingleDestData[nOrder]     = values[nOrder].Data[nIndex];
        }

        bool bUnsafeWavelengthDrift;
        bool bDoneWavelengthDrift;

        DestData[nIndex]  = CombineValues(SingleDestData, checkWavelengthCurrent, checkWavelengthOrig, out bUnsafeWavelengthDrift, out bDoneWavelengthDrift);

        // Each flag is true if any single row set it.
        if (bUnsafeWavelengthDrift)
        {
          unsafeWavelengthDrift = true;
        }
        if (bDoneWavelengthDrift)
        {
          doneWavelengthDrift = true;
        }
      }

      return DestData;
    }

    /// <summary>
    /// returnt the combined values
    /// </summary>
    /// <param name="values">\isnull | {matrix} </param>
    /// <param name="checkWavelengthCurrent">\isnull | {double} all WaveTrace check wavelengths calculated from the values parameter</param>
    /// <param name="checkWavelengthOrig">{double} all calibrated check wavelengths read from the devices </param>
    /// <param name="unsafeWavelengthDrift">\isnull | true: at least on wavelength shift was not possible. The combined output value contains zero.</param>
    /// <returns></returns>
    public double[] CombineValues(double[][]                 values,
                                  double?[]                   checkWavelengthCurrent,
                                  double?[]                   checkWavelengthOrig,
                                  out bool                    unsafeWavelengthDrift,
                                  out bool                    doneWavelengthDrift)
    {
      unsafeWavelengthDrift = false;
      doneWavelengthDrift   = false;

      // A null values array gets past this check and then fails on the length check below.
      if (values != null && values.Length < 1)
      {
        throw new ArgumentOutOfRangeException("Merge: no input data.");
      }

      if (values.Length != ArrayOrder.Length)
      {
        throw new ArgumentOutOfRangeException("Merge: Data and wavelength values do not match");
      }

      if (checkWavelengthCurrent != null && checkWavelengthCurrent.Length != values.Length)
      {
        throw new ArgumentOutOfRangeException("Merge: Data and WaveTrace values do not match");
      }

      if (checkWavelengthOrig != null && checkWavelengthOrig.Length != values.Length)
      {
        throw new ArgumentOutOfRangeException("Merge: Data and WaveTrace values do not match");
      }

      // Optimize by security return of one source only
      PixelRange  Pixel = GetPixelRange(0);

      // Shortcut for one unchanged range. With a calibrated check wavelength, the data is returned
      // without any shift. The flag is raised if the measured value is missing or differs by more
      // than 0.00001.
      if (values.Length == 1 && Pixel.SrcWaves == Pixel.DestWaves)
      {
        double?   checkWavelengthCalibratedCurrent = (checkWavelengthOrig    != null) ? checkWavelengthOrig[0]    : null;
        double?   checkWavelengthMeasured          = (checkWavelengthCurrent != null) ? checkWavelengthCurrent[0] : null;
        if (checkWavelengthCalibratedCurrent != null)
        {
          if (checkWavelengthMeasured == null ||
              System.Math.Abs((double)checkWavelengthMeasured - (double)checkWavelengthCalibratedCurrent) > 0.00001)
          {
            unsafeWavelengthDrift = true;
          }
          // The returned array is the caller's own row, not a copy.
          return values[0];
        }
      }

      // Calculation in general
      var Data = new double[_nCombinedSize];

      for (int nCount = 0; nCount < values.Length; nCount++)
      {
        PixelRange range = GetPixelRange(nCount);
        if (values[range.OrderIndex].Length != range.SrcLength)
        {
          throw new ArgumentOutOfRangeException(string.Format("Merge: Data and wavelength values do not match in cycle {0}", range.OrderIndex));
        }

        // Ranges with no destination part are skipped, so their destination pixels stay 0.
        if (range.DestEndIndex >= 0 && range.DestEndIndex >= range.DestStartIndex)
        {
          double?    checkWavelengthCalibratedCurrent = (checkWavelengthOrig    != null) ? checkWavelengthOrig[nCount]    : null;
          double?    checkWavelengthMeasured          = (checkWavelengthCurrent != null) ? checkWavelengthCurrent[nCount] : null;

          var        srcWaves                         = range.SrcWaves;

          // security choice: check if wavelength shift is possible and if it is limited
          if (checkWavelengthCalibratedCurrent != null)
          {
            double?    currentWavChange               = WaveTrace.IsWavelengthShiftPossible(range,
                                                                                            checkWavelengthCalibratedCurrent,
                                                                                            checkWavelengthMeasured,
                                                                                            MaxAllowedWavelengthShift,
                                                                                            MaxAllowedWavelengthExtrapolation,
                                                                                            CheckWavelengthToleranceOrig);
            // A null shift means it was not possible. The range is then interpolated without a
            // shift and only flagged.
            if (currentWavChange != null)
            {
              var tmpWaves = new double[srcWaves.Length];

              // only if wavelength calibration is necessary
              for (int n = 0; n < srcWaves.Length; n++)
              {
                // The measured shift is subtracted from the source wavelengths, on a copy, so the
                // stored SrcWaves stays unchanged.
                tmpWaves[n] = srcWaves[n] - (double)currentWavChange;
              }
              srcWaves              = tmpWaves;
              doneWavelengthDrift   = true;
            }
            else
            {
              unsafeWavelengthDrift = true;
            }
          }

          var tmpData = AdaptSpectrumToTargetLambdas.CalculateCubic(values[range.OrderIndex], srcWaves, range.DestWaves, false);
          // Only the destination part of this range is written. Overlap has already been resolved
          // by the cut indexes.
          Array.Copy(tmpData, 0, Data, range.DestStartIndex, range.DestEndIndex - range.DestStartIndex + 1);
        }
      }

      return Data;
    }

    /// <summary>
    /// Copies the destination layout from another Merge with the same number of ranges. Otherwise
    /// it does nothing. The DestWaves arrays are shared, not copied.
    /// </summary>
    public void GetDestinationInfoFrom(Merge srcMerge)
    {
      if (ArrayOrder == null)
      {
        return;
      }

      if (srcMerge.ArrayOrder.Length != ArrayOrder.Length)
      {
        return;
      }

      _nCombinedSize = srcMerge._nCombinedSize;

      for (int nIndex = 0; nIndex < srcMerge.ArrayOrder.Length; nIndex++)
      {
        ArrayOrder[nIndex].DestStartIndex = srcMerge.ArrayOrder[nIndex].DestStartIndex;
        ArrayOrder[nIndex].DestEndIndex   = srcMerge.ArrayOrder[nIndex].DestEndIndex;

        ArrayOrder[nIndex].DestWaves      = srcMerge.ArrayOrder[nIndex].DestWaves;
      }
    }

    public static void OrderMergeWaves(double[] mergeWave)
    {
      int   nSize = (mergeWave != null) ? mergeWave.Length : 0;
      if (nSize==0)
      {
        return;
      }

      // Sorts the caller's array in place.
      Array.Sort(mergeWave);

      for (int n = 0; n < nSize - 1; n++)
      {
        // Merge wavelengths closer than 0.001 are rejected. The sort makes it enough to check
        // neighbours.
        if (System.Math.Abs(mergeWave[n + 1] - mergeWave[n]) < 0.001)
        {
          throw new ArgumentOutOfRangeException("Merge wavelengths must differ");
        }
      }
    }

    public static PixelRange[] OrderWavelengthRanges(double[][] waves, bool requireOverlappedWaves)
    {
      int nNumb = waves.GetLength(0);

      var Order              = PixelRange.InitNewArray(nNumb);
      var leftWaveOrderArray = new double[waves.Length];

      // first calculate the range boundaries
      for (int nCount = 0; nCount < nNumb; nCount++)
      {
        PixelRange LeftPixel  = Order[nCount];

        var fCurrentRange     = waves[nCount];
        // An empty range gets start and end 0.0 and sorts to the front.
        bool bIsValid         = fCurrentRange.Length != 0;
        LeftPixel.OrderIndex  = nCount;
        LeftPixel.StartWave   = (bIsValid) ? fCurrentRange[0]  : 0.0;
        LeftPixel.EndWave     = (bIsValid) ? fCurrentRange[fCurrentRange.Length - 1] : 0.0;
        LeftPixel.SrcLength = fCurrentRange.Length;
        LeftPixel.SrcWaves  = fCurrentRange;

        // Only the first and last values are compared. The wavelengths in between are not checked
        // for ascending order.
        if (LeftPixel.StartWave > LeftPixel.EndWave)
        {
          throw new ArgumentOutOfRangeException(string.Format("Merge: {0}. wavelength array is not ascending.", nCount));
        }

        leftWaveOrderArray[nCount] = LeftPixel.StartWave;
      }

      // Sorts the ranges by start wavelength. The two arrays are reordered together.
      Array.Sort<double, PixelRange>(leftWaveOrderArray, Order);

      if (requireOverlappedWaves && Order.Length > 1)
      {
        for (int n = 0; n < Order.Length - 1; n++)
        {
          // Only neighbours in start order are compared. A touching end and start still counts as
          // overlapping.
          if (Order[n].EndWave < Order[n + 1].StartWave)
          {
            throw new CALREFEN.Composables.ComposableException("The wavelength ranges of the spectrometer modules do not overlap".Localize());
          }
        }
      }

      return Order;
    }

    static double[] FillWavelengths(double[][] waves, PixelRange[] arrayOrder)
    {
      // calculate fild size
      int nSize = -1;
      // The grid size is the highest destination end plus one. If every range has -1, the result
      // is empty.
      for ( int nCount = 0; nCount < arrayOrder.Length; nCount++ )
      {
        if (arrayOrder[nCount].DestEndIndex > nSize)
        {
          nSize = arrayOrder[nCount].DestEndIndex;
        }
      }
      nSize++;

      // calculate pixel content
      var retVal = new double[nSize];

      for (int nCount = 0; nCount < waves.Length; nCount++)
      {
        var pixel = arrayOrder[nCount];
        if (pixel.DestEndIndex >= 0 && pixel.DestEndIndex >= pixel.DestStartIndex)
        {
          // Copies the source wavelengths themselves, so the merged grid is made only of real
          // pixel wavelengths.
          Array.Copy(pixel.SrcWaves, pixel.SrcStartIndex, retVal, pixel.DestStartIndex, pixel.SrcEndIndex - pixel.SrcStartIndex + 1);
        }
      }

      return retVal;
    }

    /// <summary>
    /// Picks the first, lowest, configured merge wavelength inside the overlap [right start, left
    /// end]. If none lies there, the midpoint is used: with left end 500 and right start 480,
    /// fMergeWave is 490.
    /// </summary>
    public static void GetMergeRange(out double     fMergeWave,
                                              double  [] mergeWave,
                                              PixelRange leftPixel,
                                              PixelRange rightPixel)
    {
      int nMergeSize = (mergeWave != null) 
                     ? mergeWave.Length
                     : 0;
      int nMerge;
      for (nMerge=0; nMerge < nMergeSize; nMerge++)
      {
        if (rightPixel.StartWave <= mergeWave[nMerge] && mergeWave[nMerge] <= leftPixel.EndWave)
        {
          break;
        }
      }

      if (nMerge >= nMergeSize)
      {
        fMergeWave = (leftPixel.EndWave + rightPixel.StartWave) / 2.0;
      }
      else
      {
        fMergeWave = System.Math.Max(System.Math.Min(mergeWave[nMerge], leftPixel.EndWave), rightPixel.StartWave);
      }
    }

    public static void SetPixel4CutWavelength(ref int          nDestStart,
                                              double[][]       waves,
                                              double           fMerge,
                                              PixelRange       leftPixel,
                                              PixelRange       rightPixel)
    {
      double[] leftWave  = waves[leftPixel.OrderIndex];
      double[] rightWave = waves[rightPixel.OrderIndex];

      // left set the cut wavelength
      if (leftPixel.SrcStartIndex == -1)
      {
        leftPixel.SrcStartIndex = 0;
      }
      else
      {
        // For a range that was already cut on its left, the cut is moved just past its first kept
        // pixel so at least that pixel stays.
        if (fMerge <= waves[leftPixel.OrderIndex][leftPixel.SrcStartIndex])
        {
          fMerge = waves[leftPixel.OrderIndex][leftPixel.SrcStartIndex] + 0.00001;
        }
      }

      // find max wave of this interval that is not longer than fMerge
      int nCount = leftWave.Length - 1;
      // The left range keeps pixels up to and including fMerge. If none qualify, SrcEndIndex
      // becomes -1 and the destination end is reset to -1.
      for (; nCount >= 0; nCount--)
      {
        if (leftWave[nCount] <= fMerge)
        {
          break;
        }
      }
      leftPixel.SrcEndIndex = nCount;

      leftPixel.DestStartIndex = nDestStart;
      nDestStart = nDestStart + (leftPixel.SrcEndIndex - leftPixel.SrcStartIndex + 1);
      leftPixel.DestEndIndex = nDestStart - 1;
      if (leftPixel.DestEndIndex < leftPixel.DestStartIndex)
      {
        leftPixel.DestEndIndex = -1;
      }

      // right set the cut wavelength
      nCount = 0;
      // The right range starts at its first pixel at or above fMerge.
      for (; nCount < rightWave.Length; nCount++)
      {
        if (rightWave[nCount] >= fMerge)
        {
          break;
        }
      }

      // only one equal wavelength is allowed
      // in array WaveOrder
      if (rightWave[nCount] == fMerge
          && leftWave[leftPixel.SrcEndIndex] == fMerge)
      {
        nCount++;
      }

      rightPixel.SrcStartIndex  = nCount;
      rightPixel.DestStartIndex = nDestStart;
    }
  }
}
