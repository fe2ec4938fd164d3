using System;
using System.Linq;
using CALREFEN.Math.Compensation;
using CALREFEN.Math.Interpolation;
using MathNet.Numerics;

namespace CALREFEN.Math.Solar.Algorithms
{
  /// <summary>
  /// Extends a spectrum into the 300 to 380 nm and 2150 to 2500 nm areas by a line or a Bezier
  /// curve fitted to its measured edges. The targets and fit ranges are held in static fields, so
  /// concurrent calls overwrite each other's settings.
  /// </summary>
  public static class TsrExtrapolation
  {
    /// <summary>Fit range of the front target</summary>
    private static double _fitRangeFront;

    /// <summary>Upper value of the front target</summary>
    private static double _upperTargetFront;

    /// <summary>Lower value of the front target</summary>
    private static double _lowerTargetFront;

    /// <summary>Fit range of the rear target</summary>
    private static double _fitRangeRear;

    /// <summary>Upper value of the rear target</summary>
    private static double _upperTargetRear;

    /// <summary>Lower value of the rear target</summary>
    private static double _lowerTargetRear;

    /// <summary>
    /// Extrapolation of wavelengths in 'expansion area' at the beginning (front target) and the end (rear target) of the spectrum (300nm...380nm and/or 2150nm...2500nm)
    /// </summary>
    /// <param name="xValuesFull">List of wavelength</param>
    /// <param name="yValuesFull">List of intensities</param>
    /// <param name="startOfOrigIdx">Start of the "original" wavelength array in the array</param>
    /// <param name="endOfOrigIdx">End of the "original" wavelength array in the array</param>
    /// <param name="frontParameters">Array with 3 values: front target value maximum, front target value minimum, fit range</param>
    /// <param name="rearParameters">Array with 3 values: rear target value maximum, rear target value minimum, fit range</param>
    public static double[] Extrapolate(double[] xValuesFull, double[] yValuesFull, int startOfOrigIdx, int endOfOrigIdx, double[] frontParameters, double[] rearParameters)
    {
      // At least two points are needed, because the rear fit reads the last two fitted points.
      if (xValuesFull == null || xValuesFull.Length < 2)
      {
        throw new ArgumentOutOfRangeException("TSR extrapolation: Invalid source wavelength array in TSR extrapolation.");
      }

      if (yValuesFull == null || xValuesFull.Length != yValuesFull.Length)
      {
        throw new ArgumentOutOfRangeException("TSR extrapolation: Invalid source data in TSR extrapolation.");
      }

      // The data must span at least about 380 to 2150 nm; the 0.1 nm slack allows for grid
      // rounding. The order of the first and last point is not assumed.
      if (System.Math.Max(xValuesFull[0], xValuesFull[xValuesFull.Length - 1]) < 2149.9 || System.Math.Min(xValuesFull[0], xValuesFull[xValuesFull.Length - 1]) > 380.1)
      {
        throw new ArgumentOutOfRangeException("TSR extrapolation: Invalid source in TSR extrapolation - Range violation.");
      }

      // -------------------
      // Prepare target and fit parameters for front
      // -------------------
      _upperTargetFront = frontParameters[0];
      // The parameter arrays use the layout from PrepareTargetParameters: index 0 is upper, 1 is
      // lower, 2 is the fit range.
      _lowerTargetFront = frontParameters[1];
      // The fit range is used as a count of samples (cast to int), not as nm, when the fit window
      // is cut out.
      _fitRangeFront = frontParameters[2];

      // -------------------
      // Prepare target and fit parameters for rear
      // -------------------
      _upperTargetRear = rearParameters[0];
      _lowerTargetRear = rearParameters[1];
      _fitRangeRear = rearParameters[2];

      // -------------------
      // Step 1:
      // Calculate linear trend in spectra
      // -------------------
      double[] parametersFront = CalculateLinearParameters(true, xValuesFull, yValuesFull, startOfOrigIdx, endOfOrigIdx);
      // Index 5 of each result is 1 only if that side has samples outside the original data; index
      // 4 marks a target miss.
      double[] parametersRear = CalculateLinearParameters(false, xValuesFull, yValuesFull, startOfOrigIdx, endOfOrigIdx);

      // -------------------
      // Step 2:
      // Perform the actual extrapolation based on the information that could be collected/prepared in the previous step
      // -------------------
      if (parametersFront[5] > 0.5)
      {
        // The front side is extended first; the rear pass then works on the array that came back
        // from it.
        yValuesFull = PerformExtrapolation(true, parametersFront, xValuesFull, yValuesFull, startOfOrigIdx, endOfOrigIdx);
      }

      if (parametersRear[5] > 0.5)
      {
        yValuesFull = PerformExtrapolation(false, parametersRear, xValuesFull, yValuesFull, startOfOrigIdx, endOfOrigIdx);
      }

      return yValuesFull;
    }

    /// <summary>
    /// Prepares target parameters from the input arrays.
    /// </summary>
    /// <param name="frontTarget">Front target array</param>
    /// <param name="frontFitRange">Front fit range</param>
    /// <param name="rearTarget">Rear target value</param>
    /// <param name="rearFitRange">Rear fit range</param>
    /// <param name="front">Prepared front target parameter array</param>
    /// <param name="rear">Prepared rear target parameter array</param>
    public static void PrepareTargetParameters(double[] frontTarget, double frontFitRange, double[] rearTarget, double rearFitRange, double[] front, double[] rear)
    {
      // Each target array needs at least two entries; only the first two are used, in either
      // order.
      if (frontTarget == null || frontTarget.Length < 2)
      {
        throw new ArgumentOutOfRangeException("Invalid front target array in TSR extrapolation.");
      }

      if (rearTarget == null || rearTarget.Length < 2)
      {
        throw new ArgumentOutOfRangeException("Invalid rear target array in TSR extrapolation.");
      }

      if (front == null || rear == null)
      {
        throw new ArgumentOutOfRangeException("Target parameter array in TSR extrapolation not prepared.");
      }

      if (front.Length != 3 || rear.Length != 3)
      {
        throw new ArgumentOutOfRangeException("Target parameter array has wrong length.");
      }

      // Sorting here lets callers pass the targets in any order; later code relies on index 0 >=
      // index 1.
      front[0] = System.Math.Max(frontTarget[0], frontTarget[1]);
      front[1] = System.Math.Min(frontTarget[0], frontTarget[1]);
      // Fit ranges are raised to minimum sample counts of 15 (front) and 100 (rear) so the
      // parabola fit has enough points.
      front[2] = System.Math.Max(frontFitRange, 15);

      rear[0] = System.Math.Max(rearTarget[0], rearTarget[1]);
      rear[1] = System.Math.Min(rearTarget[0], rearTarget[1]);
      rear[2] = System.Math.Max(rearFitRange, 100);
    }

    /// <summary>
    /// Calculate target parameters using the default (fixed) parameters.
    /// </summary>
    /// <param name="front">Optimized front target parameter array</param>
    /// <param name="rear">Optimized rear target parameter array</param>
    public static void UseDefaultTargetParameters(double[] front, double[] rear)
    {
      if (front == null || rear == null)
      {
        throw new ArgumentOutOfRangeException("Target parameter array in TSR extrapolation not prepared.");
      }

      if (front.Length != 3 || rear.Length != 3)
      {
        throw new ArgumentOutOfRangeException("Target parameter array has wrong length.");
      }

      // Front target parameters
      front[0] = 100;
      front[1] = 0;
      front[2] = 30;

      // Rear target parameters
      rear[0] = 100;
      rear[1] = 0;
      rear[2] = 100;
    }

    /// <summary>
    /// Calculates line equation: m, b, xValue, yValue
    /// </summary>
    /// <param name="isFront">true = front target</param>
    /// <param name="xValues">X-values, wavelengths</param>
    /// <param name="yValues">Y-Values, intensity</param>
    /// <param name="startOfOrigIdx">Start of the "original" wavelength array in the array</param>
    /// <param name="endOfOrigIdx">End of the "original" wavelength array in the array</param>
    /// <returns>Line equation parameters: b, m, xValue, yValue, targetIsOutOfTargetRange, shouldCalculate. If no calculation should be done, all values stay 0.
    /// Front target: xValue, yValue is the first fitted point. Rear target: xValue, yValue is the last fitted point.</returns>
    private static double[] CalculateLinearParameters(bool isFront, double[] xValues, double[] yValues, int startOfOrigIdx, int endOfOrigIdx)
    {
      // Layout: 0 intercept b, 1 slope m, 2 and 3 the edge point x and y, 4 out-of-target flag, 5
      // should-calculate flag.
      double[] parameters = new double[6];
      parameters[4] = 0;
      parameters[5] = 0;

      int start, end;

      //----------------
      // Front parameters
      //----------------
      if (isFront)
      {
        start = startOfOrigIdx;
        // The front fit window runs from the first original sample forward over fitRange+1
        // samples; it must not pass the array end.
        end = start + (int)_fitRangeFront;

        // Only samples before the original start need extrapolating; when start is 0 there is
        // nothing to fill.
        if (start > 0)
        {
          parameters[5] = 1;
        }
      }
      //----------------
      // Rear parameters
      //----------------
      else
      {
        end = endOfOrigIdx;
        // The rear window ends at the last original sample; end - fitRange must stay >= 0.
        start = end - (int)_fitRangeRear;

        // The rear side is extrapolated only when slots remain after the original end.
        if (end < (xValues.Length - 1))
        {
          parameters[5] = 1;
        }
      }

      if (parameters[5] < 0.5)
      {
        // Returns with all fields still 0, which callers read as "do not extrapolate".
        return parameters;
      }

      //------------------------------
      // Fit 2nd order polynomial / parabola
      //------------------------------
      int len = end - start + 1;
      double[] xFit = new double[len];
      double[] yFit = new double[len];

      Array.Copy(xValues, start, xFit, 0, len);
      Array.Copy(yValues, start, yFit, 0, len);

      // A parabola smooths noise at the edge; its tangent-like chord at the edge point gives the
      // line used further on.
      double[] poly = Fit.Polynomial(xFit, yFit, 2, MathNet.Numerics.LinearRegression.DirectRegressionMethod.Svd);
      double xValue1, xValue2;
      double yValue1, yValue2;
      double yValueTarget;

      //------------------------
      // TSR: Front target transmittance
      //------------------------
      if (isFront)
      {
        xValue1 = xFit[0];
        xValue2 = xFit[1];
        yValue1 = poly[0] + (poly[1] * xValue1) + (poly[2] * xValue1 * xValue1);
        yValue2 = poly[0] + (poly[1] * xValue2) + (poly[2] * xValue2 * xValue2);

        // Slope of the chord between the first two fitted points, which at 0.5 nm spacing
        // approximates the tangent at the front edge.
        parameters[1] = (yValue2 - yValue1) / (xValue2 - xValue1);
        parameters[0] = yValue1 - (parameters[1] * xValue1);
        parameters[2] = xValue1;
        parameters[3] = yValue1;

        // The line is evaluated at the first grid wavelength to test whether it lands inside the
        // target band.
        yValueTarget = (xValues[0] * parameters[1]) + parameters[0];

        if (yValueTarget < _lowerTargetFront || yValueTarget > _upperTargetFront)
        {
          //--------------------------------
          // TSR: Front target is out of range
          //--------------------------------
          parameters[4] = 1;
        }
      }
      //------------------------
      // TSR: Rear target transmittance
      //------------------------
      else
      {
        xValue1 = xFit[xFit.Length - 1];
        xValue2 = xFit[xFit.Length - 2];
        yValue1 = poly[0] + (poly[1] * xValue1) + (poly[2] * xValue1 * xValue1);
        yValue2 = poly[0] + (poly[1] * xValue2) + (poly[2] * xValue2 * xValue2);

        // Rear chord through the last two fitted points, anchored at the last one.
        parameters[1] = (yValue1 - yValue2) / (xValue1 - xValue2);
        parameters[0] = yValue1 - (parameters[1] * xValue1);
        parameters[2] = xValue1;
        parameters[3] = yValue1;

        // Tested at the last grid wavelength; a miss switches the extrapolation to a Bezier curve.
        yValueTarget = (xValues[xValues.Length - 1] * parameters[1]) + parameters[0];

        if (yValueTarget < _lowerTargetRear || yValueTarget > _upperTargetRear)
        {
          //-------------------------------
          // TSR: Rear target is out of range
          //-------------------------------
          parameters[4] = 1;
        }
      }
      
      return parameters;
    }

    /// <summary>
    /// Extrapolation of former determined.
    /// </summary>
    /// <param name="isFront">true = front target</param>
    /// <param name="linearParameters">linear parameters</param>
    /// <param name="xValues">x-values</param>
    /// <param name="yValues">y-Values, intensity</param>
    /// <param name="startOfOrigIdx">Start of the "original" wavelength array in the array</param>
    /// <param name="endOfOrigIdx">End of the "original" wavelength array in the array</param>
    /// <returns>Extrapolated intensity curve</returns>
    private static double[] PerformExtrapolation(bool isFront, double[] linearParameters, double[] xValues, double[] yValues, int startOfOrigIdx, int endOfOrigIdx)
    {
      double[] extrapolData;
      // Flag values are compared against 0.5 because they are stored as 0 or 1 in a double array.
      bool isLinear = (linearParameters[4] < 0.5);

      // if TSR is in target range: Just apply calculated linear TSR data
      if (isLinear)
      {
        extrapolData = CalcLinearExtrapolation(isFront, linearParameters, xValues, yValues, startOfOrigIdx, endOfOrigIdx);
      }
      // if TSR is out of target range: Perform Bezier interpolation between current start or end of spectrum up to target
      else
      {
        extrapolData = CalcBezierSpline(isFront, linearParameters, xValues, yValues);
      }

      return extrapolData;
    }

    /// <summary>
    /// Performs linear extrapolation.
    /// </summary>
    /// <param name="isFront">true = front target</param>
    /// <param name="linearParameters">Linear parameters: Line equation gradient, line equation v intercept, x value, y value</param>
    /// <param name="xValues">X-values</param>
    /// <param name="yValues">Y-Values, intensity</param>
    /// <param name="startOfOrigIdx">Start of the "original" wavelength array in the array</param>
    /// <param name="endOfOrigIdx">End of the "original" wavelength array in the array</param>
    /// <returns>Extrapolated intensity curve</returns>
    private static double[] CalcLinearExtrapolation(bool isFront, double[] linearParameters, double[] xValues, double[] yValues, int startOfOrigIdx, int endOfOrigIdx)
    {
      if (isFront)
      {
        for (int i = 0; i < startOfOrigIdx; i++)
        {
          // Only indices before the original start are overwritten; the measured data stays
          // untouched.
          yValues[i] = (linearParameters[1] * xValues[i]) + linearParameters[0];
        }
      }
      else
      {
        for (int i = endOfOrigIdx + 1; i < xValues.Length; i++)
        {
          yValues[i] = (linearParameters[1] * xValues[i]) + linearParameters[0];
        }
      }

      return yValues;
    }

    /// <summary>
    /// Performs extrapolation using a Bezier curve.
    ///
    /// We use quadratic or cubic Bezier curves for the curve extrapolation.
    /// The control points in the Bezier curve are prepared differently dependent on the location of the transmittance curve related to the target range.
    /// </summary>
    /// <param name="isFront">true = front target</param>
    /// <param name="linearParameters">Linear parameters: Line equation gradient, line equation v intercept, x value, y value</param>
    /// <param name="xValues">X-values</param>
    /// <param name="yValues">Y-Values, intensity</param>
    /// <returns>Extrapolated intensity curve</returns>
    private static double[] CalcBezierSpline(bool isFront, double[] linearParameters, double[] xValues, double[] yValues)
    {
      // A quadratic curve is the default; a cubic one is used only when the edge point already
      // lies beyond a target and the slope points further away from the band.
      bool useCubicBezier = false;
      int controlPointCount = 3;

      // Calculation of the number of control points.
      // In case control points are outside of the allowed area, an additional control point is created to be able to handle deflection in the Bezier curve.
      if (isFront)
      {
        if (linearParameters[3] > _upperTargetFront && linearParameters[1] > 0)
        {
          //---------------------
          // the case where a value has to be added as additional control point if:
          // slope > 0, acc. slope (y) of curve crosses upper target (UCT), adjust control points so target matches with middle of curve between user control points
          // slope < 0, acc. slope (y) of curve crosses lower target (LCT), adjust control points so target matches with middle of curve between user control points
          //---------------------
          // Common for Front case and regular case: acc.slope is above the target range --> Cubic Bezier curve
          //---------------------
          useCubicBezier = true;
          controlPointCount = 4;
        }
        else if (linearParameters[3] < _lowerTargetFront && linearParameters[1] < 0)
        {
          //---------------------
          // the case where a value has to be added as additional control point if:
          // slope > 0, acc. slope (y) of curve crosses lower target (LCT), adjust control points so target matches with middle of curve between user control points
          // slope < 0, acc. slope (y) of curve crosses upper target (UCT), adjust control points so target matches with middle of curve between user control points
          //---------------------
          // Common for Front case and regular case: acc.slope is above the target range --> Cubic Bezier curve
          //---------------------
          useCubicBezier = true;
          controlPointCount = 4;
        }
      }
      else if (!isFront)
      {
        if (linearParameters[3] > _upperTargetRear && linearParameters[1] > 0)
        {
          //---------------------
          // the case where a value has to be added as additional control point if:
          // slope > 0, acc. slope (y) of curve crosses upper target (UCT), adjust control points so target matches with middle of curve between user control points
          // slope < 0, acc. slope (y) of curve crosses lower target (LCT), adjust control points so target matches with middle of curve between user control points
          //---------------------
          // Common for Front case and regular case: acc.slope is above the target range --> Cubic Bezier curve
          //---------------------
          useCubicBezier = true;
          controlPointCount = 4;
        }
        else if (linearParameters[3] < _lowerTargetRear && linearParameters[1] < 0)
        {
          //---------------------
          // the case where a value has to be added as additional control point if:
          // slope > 0, acc. slope (y) of curve crosses lower target (LCT), adjust control points so target matches with middle of curve between user control points
          // slope < 0, acc. slope (y) of curve crosses upper target (UCT), adjust control points so target matches with middle of curve between user control points
          //---------------------
          // Common for Front case and regular case: acc.slope is above the target range --> Cubic Bezier curve
          //---------------------
          useCubicBezier = true;
          controlPointCount = 4;
        }
      }

      // The cubic case needs a fourth point; the quadratic filler writes only indices 0 to 2.
      double[] pX = new double[controlPointCount];
      double[] pY = new double[controlPointCount];

      // Use the right Bezier curve wizard depending on what is required
      if (useCubicBezier)
      {
        BezierPointsForCubicBezier(isFront, linearParameters, xValues, ref pX, ref pY);
      }
      else
      {
        BezierPointsForQuadraticBezier(isFront, linearParameters, xValues, ref pX, ref pY);
      }

      // The curve samples are merged into yValues over the grid wavelengths.
      return BezierCurve.Calculate(pX, pY, xValues, yValues);
    }

    /// <summary>
    /// Prepare the control points in case the quadratic Bezier curve is to be used.
    /// </summary>
    /// <param name="isFront">Defines if the control point preparation is performed for the front target transparency curve or the rear curve.</param>
    /// <param name="linearParameters">Paramaters of the linear section of the transmittance TSR curve</param>
    /// <param name="xValuesSpectrum">Could be front-only or extended wavelength list (up until 2500 nm)</param>
    /// <param name="pX">x-values for the Bezier control points</param>
    /// <param name="pY">y-values for the Bezier control points</param>
    private static void BezierPointsForQuadraticBezier(bool isFront, double[] linearParameters, double[] xValuesSpectrum, ref double[] pX, ref double[] pY)
    {
      //-----------------------
      // Quadratic Bezier curve: 3 points in total
      //-----------------------

      // Control point 1 is always the cross section between line equation and the wavelength axis (x value = 2 of line equation result).
      pX[0] = linearParameters[2];
      pY[0] = linearParameters[3];

      // The 2nd and 3rd control points do not lie on the Bezier curve itself, but act like a "pull". They can be outside of the curve. Therefore they can be located on the front target line.
      pY[1] =  _upperTargetFront;
      pY[2] =  _upperTargetFront;
      // The end point defaults to the first grid wavelength; the rear case moves it to the last.
      pX[2] = xValuesSpectrum[0];

      if (isFront)
      {
        //---------------------------
        // Change the control points for the "front" quadratic Bezier curve (positioned at the beginning of the spectrum)
        //---------------------------
        if (linearParameters[1] > 0)
        {
          pY[1] = _lowerTargetFront;
          pY[2] = _lowerTargetFront;
        }
      }
      else
      {
        //---------------------------
        // Change the control points for the "rear" quadratic Bezier curve (positioned at the end of the spectrum)
        //---------------------------
        pX[2] = xValuesSpectrum[xValuesSpectrum.Length - 1];

        if (linearParameters[1] > 0)
        {
          pY[1] = _upperTargetRear;
          pY[2] = _upperTargetRear;
        }
        else
        {
          pY[1] = _lowerTargetRear;
          pY[2] = _lowerTargetRear;
        }
      }

      // The middle x is where the line reaches y = 0; a slope of 0 gives an infinite or NaN value
      // here.
      pX[1] = -linearParameters[0] / linearParameters[1];
    }

    /// <summary>
    /// Prepare the control points in case the cubic Bezier curve is to be used.
    /// </summary>
    /// <param name="isFront">Defines if the control point preparation is performed for the front target transparency curve or the rear curve.</param>
    /// <param name="linearParameters">Paramaters of the linear section of the transmittance TSR curve</param>
    /// <param name="xValuesSpectrum">Could be front-only or extended wavelength list (up until 2500 nm)</param>
    /// <param name="pX">x-values for the Bezier control points</param>
    /// <param name="pY">y-values for the Bezier control points</param>
    private static void BezierPointsForCubicBezier(bool isFront, double[] linearParameters, double[] xValuesSpectrum, ref double[] pX, ref double[] pY)
    {
      //-----------------------
      // Cubic Bezier curve: 4 points in total
      //-----------------------

      // Control point 1 is always the cross section between line equation and the wavelength axis (x value = 2 of line equation result).
      pX[0] = linearParameters[2];
      pY[0] = linearParameters[3];

      // The 3rd and 4th control points do not lie on the Bezier curve itself, but act like a "pull". They can be outside of the curve. Therefore they can be located on the front target line.
      pY[2] = _upperTargetFront;
      pY[3] = _upperTargetFront;
      pX[3] = xValuesSpectrum[0];

      // The 2nd control point is in the middle between the first and forth, with value from the linear line function.
      pX[1] = pX[0] + ((pX[3] - pX[0]) / 2.0);
      pY[1] = (linearParameters[1] * pX[1]) + linearParameters[0];
      pX[2] = pX[1];

      if (isFront)
      {
        //---------------------------
        // Change the control points for the "front" cubic Bezier curve (positioned at the beginning of the spectrum)
        //---------------------------
        if (linearParameters[2] > 0)
        {
          pY[2] = _upperTargetFront;
          pY[3] = _upperTargetFront;
        }
      }
      else
      {
        //---------------------------
        // Change the control points for the "rear" cubic Bezier curve (positioned at the end of the spectrum)
        //---------------------------
        pX[3] = xValuesSpectrum[xValuesSpectrum.Length - 1];

        // The midpoint is recomputed because pX[3] has moved to the rear end.
        pX[1] = pX[0] + ((pX[3] - pX[0]) / 2.0);
        pY[1] = (linearParameters[1] * pX[1]) + linearParameters[0];
        pX[2] = pX[1];

        if (linearParameters[1] > 0)
        {
          pY[2] = _upperTargetRear;
          pY[3] = _upperTargetRear;
        }
        else
        {
          pY[2] = _lowerTargetRear;
          pY[3] = _lowerTargetRear;
        }
      }
    }
  }

  /// <summary>
  /// Can be used to calculate a solar uv value. Uses the EN 410:2011 definition.
  /// </summary>
  public static class UvTransmittanceEn410Algorithm
  {
    /// <summary> Defines the minimum range of wavelength that is required, if calculation is to be done. Usually this is 300...380 nm.</summary>
    private const double MinWavelength = 300;

    /// <summary> Defines the maximum range of wavelength that is required, if calculation is to be done. Usually this is 300...380 nm.</summary>
    private const double MaxWavelength = 380;

    /// <summary>
    /// Calculates the solar uv value. Handling of spectrum during interpolation: Calculate in W/(m²nm).
    /// </summary>
    /// <param name="xValues">Wavelengths of sample spectrum.</param>
    /// <param name="yValues">Radiant exposure values of sample spectrum at the according wavelengths. Radiant exposure is the energy in joules per square meter (J/m²).</param>
    /// <param name="calculateFromReducedWavelengthRange">If true, the result is also computed in case the original spectrum does not have the necessary covering of wavelength.</param>
    /// <returns>The solar uv value</returns>
    public static CalculationResult Calculate(double[] xValues, double[] yValues, bool calculateFromReducedWavelengthRange)
    {
      // Empty arrays are rejected here, because First(), Last() and the index 0 below would
      // otherwise fail.
      if (xValues == null || yValues == null || !xValues.Any() || !yValues.Any())
      {
        throw new ArgumentOutOfRangeException("No sample spectrum selected for Light value calculation.");
      }

      var xValuesDot5Nm = WavelengthArrayCreator.CreateEquidistantWavelengthArray(xValues.First(), xValues.Last(), 0.5);

      // The range check covers 300 to 380 nm only; there is no extrapolation for UV, so with a
      // reduced range the integral starts at the first measured wavelength.
      var result = new CalculationResult(xValuesDot5Nm, MinWavelength, MaxWavelength);

      // Return the result in case the wavelength range is (still) too small or the calculation is not wanted to be done based on extrapolated values.
      if (result.WavelengthOutOfRange || (!result.IsSafe && !calculateFromReducedWavelengthRange))
      {
        return result;
      }

      // In all cases where enough wavelength range is available: Create the original input values to have them in a format aligned to our calculation algorithm.
      double[] yValuesDot5Nm = AdaptSpectrumToTargetLambdas.CalculateCubic(yValues, xValues, xValuesDot5Nm, true);
      
      // The weights come from the 5 nm EN 410 UV table; the last entry at 380 nm is about half of
      // its neighbour.
      result.Value = LightAlgorithm.ComputeWeightedIntegrationValue(yValuesDot5Nm, xValuesDot5Nm[0], MinWavelength, GlobalSolarUvEn410XValues, GlobalSolarUvEn410YValues);

      return result;
    }
    #region EN410- Tabelle
    // Koeffizienten der Gewichtung der Globale solare Strahlung
    // (Global Solar Radiation) Anhang 3 aus der EN 410:1998
    private static readonly double[] GlobalSolarUvEn410XValues = new double[] { 
      300, 305, 310, 315, 320, 325, 330, 335, 340, 345, 350, 355, 360, 365, 370, 375, 380 
    };
    /// <summary>
    /// Both arrays must stay the same length, 17 entries, with the wavelengths in ascending order.
    /// </summary>
    private static readonly double[] GlobalSolarUvEn410YValues = new double[] {
      0.00063, 0.00554, 0.01471, 0.0275, 0.03975, 0.05125, 0.06757, 0.06822, 
      0.07183, 0.07242, 0.07681, 0.07886, 0.08142, 0.09022, 0.09911, 0.10223, 0.05193 
    };
    #endregion
  }

  /// <summary>
  /// Can be used to calculate a solar UV value. Uses the ISO 9050:2004 definition.
  /// </summary>
  public static class UvTransmittanceIso9050Algorithm
  {
    /// <summary>Defines the minimum range of wavelength that is required, if calculation is to be done. Usually this is 300...380 nm.</summary>
    private const double MinWavelength = 300;
    
    /// <summary>Defines the maximum range of wavelength that is required, if calculation is to be done. Usually this is 300...380 nm.</summary>
    private const double MaxWavelength = 380;
    

    /// <summary>
    /// Calculates the UV transittance value
    /// </summary>
    /// <param name="xValues">Wavelengths of sample spectrum.</param>
    /// <param name="yValues">Radiant exposure values of sample spectrum at the according wavelengths. Radiant exposure is the energy in joules per square meter (J/m²).</param>
    /// <param name="calculateFromReducedWavelengthRange">If true, the result is also computed in case the original spectrum does not have the necessary covering of wavelength.</param>
    /// <returns>The UV transittance value</returns>
    public static CalculationResult Calculate(double[] xValues, double[] yValues, bool calculateFromReducedWavelengthRange)
    {
      // Empty arrays are rejected here, because First(), Last() and the index 0 below would
      // otherwise fail.
      if (xValues == null || yValues == null || !xValues.Any() || !yValues.Any())
      {
        throw new ArgumentOutOfRangeException("No sample spectrum selected for Light value calculation.");
      }

      var xValuesDot5Nm = WavelengthArrayCreator.CreateEquidistantWavelengthArray(xValues.First(), xValues.Last(), 0.5);

      // Only 300 to 380 nm is required; no extrapolation is applied afterwards.
      var result = new CalculationResult(xValuesDot5Nm, MinWavelength, MaxWavelength);

      // Return the result in case the wavelength range is (still) too small or the calculation is not wanted to be done based on extrapolated values.
      if (result.WavelengthOutOfRange || (!result.IsSafe && !calculateFromReducedWavelengthRange))
      {
        return result;
      }

      // In all cases where enough wavelength range is available: Create the original input values to have them in a format aligned to our calculation algorithm.
      double[] yValuesDot5Nm = AdaptSpectrumToTargetLambdas.CalculateCubic(yValues, xValues, xValuesDot5Nm, true);

      // The weights come from the ISO 9050 UV table; both arrays must stay 17 entries long.
      result.Value = LightAlgorithm.ComputeWeightedIntegrationValue(yValuesDot5Nm, xValuesDot5Nm[0], MinWavelength, UvTransmittanceIso9050XValues, UvTransmittanceIso9050YValues);

      return result;
    }
    
    /// <summary>
    /// ISO 9050 Anhang A - Table A.5
    /// </summary>
    private static readonly double[] UvTransmittanceIso9050XValues = { 
      300, 305, 310, 315, 320, 325, 330, 335, 340, 345, 350, 355, 360, 365, 370, 375, 380 
    };

    /// <summary>
    /// ISO 9050 Anhang A - Table A.5
    /// </summary>
    private static readonly double[] UvTransmittanceIso9050YValues = { 
      0, 0.001859, 0.007665, 0.017961, 0.029732, 0.042466, 0.062108, 0.065462, 0.07102, 0.073326, 
      0.07933, 0.082894, 0.087039, 0.097963, 0.108987, 0.113837, 0.058351 
    };
  }
}
