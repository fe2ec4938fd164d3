using CALREFEN.Common.Extensions;
using System;
using System.Linq;
using CALREFEN.Math.Compensation;

namespace CALREFEN.Math.Solar.Algorithms
{
  /// <summary>
  /// Can be used to calculate a solar direct value. Uses the <b>EN 410:2011</b> definition.
  /// </summary>
  public static class SolarDirectEn410Algorithm
  {
    /// <summary> Defines the minimum range of wavelength that is required, if calculation is to be done and can be 'saved' by extrapolation. Usually this is 300...2500 nm.</summary>
    private const double MinWavelength = 300;

    /// <summary> Defines the maximum range of wavelength that is required, if calculation is to be done and can be 'saved' by extrapolation. Usually this is 300...2500 nm.</summary>
    private const double MaxWavelength = 2500;

    /// <summary> Defines the minimum range of wavelength that is required, if calculation is to be done. This is the core wavelength range.</summary>
    private const double CoreMinWavelength = 380;

    /// <summary> Defines the maximum range of wavelength that is required, if calculation is to be done. This is the core wavelength range.</summary>
    private const double CoreMaxWavelength = 2150;

    /// <summary>
    ///  Calculates the solar direct value. Handling of spectrum during interpolation: Calculate in W/(m²nm).
    /// </summary>
    /// <param name="xValues">Wavelengths of sample spectrum.</param>
    /// <param name="yValues">Radiant exposure values of sample spectrum at the according wavelengths. Radiant exposure is the energy in joules per square meter (J/m²).</param>
    /// <param name="calculateFromReducedWavelengthRange">If true, extrapolation is performed in case the original spectrum does not have the necessary covering of  wavelength to compute the result.</param>
    /// <returns>The solar direct irradiance value in W/m²</returns>
    public static CalculationResult Calculate(double[] xValues, double[] yValues, bool calculateFromReducedWavelengthRange)
    {
      // Create target parameters using default values
      double[] front = new double[3];
      // Each parameter array must hold exactly three entries (upper target, lower target, fit
      // range); the helper throws on any other length.
      double[] rear = new double[3];
      // Defaults are targets 100 and 0 with fit ranges 30 at the front and 100 at the rear.
      TsrExtrapolation.UseDefaultTargetParameters(front, rear);

      // Both overloads share one path, so they differ only in how the front and rear parameters
      // were filled.
      return PerformCalculation(xValues, yValues, front, rear, calculateFromReducedWavelengthRange);
    }

    /// <summary>
    ///   Calculates the solar direct value. Handling of spectrum during interpolation: Calculate in W/(m²nm).
    /// </summary>
    /// <param name="xValues">Wavelengths of sample spectrum.</param>
    /// <param name="yValues">Radiant exposure values of sample spectrum at the according wavelengths. Radiant exposure is the energy in joules per square meter (J/m²).</param>
    /// <param name="frontTarget">Array with 2 values: front target value maximum, front target value minimum</param>
    /// <param name="frontFitRange">Front fit range</param>
    /// <param name="rearTarget">Array with 2 values: rear target value maximum, rear target value minimum</param>
    /// <param name="rearFitRange">Rear fit range</param>
    /// <param name="calculateFromReducedWavelengthRange">If true, extrapolation is performed in case the original spectrum does not have the necessary covering of  wavelength to compute the result.</param>
    /// <returns>The solar direct irradiance value in W/m²</returns>
    public static CalculationResult Calculate(double[] xValues, double[] yValues, double[] frontTarget, double frontFitRange, double[] rearTarget, double rearFitRange, bool calculateFromReducedWavelengthRange)
    {
      // Create target parameters
      double[] front = new double[3];
      // The prepared arrays order the targets max first, then min, and raise the fit ranges to at
      // least 15 (front) and 100 (rear).
      double[] rear = new double[3];
      // Note that front and rear are never passed on to the extrapolation below; only the constant
      // fill in the ISO 9050 helper extends the range.
      TsrExtrapolation.PrepareTargetParameters(frontTarget, frontFitRange, rearTarget, rearFitRange, front, rear);

      return PerformCalculation(xValues, yValues, front, rear, calculateFromReducedWavelengthRange);
    }

    /// <summary>Performs the actual calculation based on the prepared input data.</summary>
    /// <param name="xValues">X-values</param>
    /// <param name="yValues">Y-values</param>
    /// <param name="front">Array of length 3: front target max, front target min, fit range in nm</param>
    /// <param name="rear">Array of length 3: rear target max, rear target min, fit range in nm</param>
    /// <param name="calculateFromReducedWavelengthRange">If true, extrapolation is performed in case the original spectrum does not have the necessary covering of  wavelength to compute the result.</param>
    /// <returns>Calculated kappa integral value</returns>
    private static CalculationResult PerformCalculation(double[] xValues, double[] yValues, double[] front, double[] rear, bool calculateFromReducedWavelengthRange)
    {
      // Empty arrays are rejected here, because First(), Last() and the index 0 below would
      // otherwise fail.
      if (xValues == null || yValues == null || !xValues.Any() || !yValues.Any())
      {
        throw new ArgumentOutOfRangeException("No sample spectrum selected for Light value calculation.");
      }

      // The 0.5 nm grid spans only the measured range; whether it reaches 300 to 2500 nm is judged
      // by the result object.
      var xValuesDot5Nm = WavelengthArrayCreator.CreateEquidistantWavelengthArray(xValues.First(), xValues.Last(), 0.5);

      // IsSafe needs the core range 380 to 2150 nm; outside it the value rests on extrapolated
      // data.
      var result = new CalculationResult(xValuesDot5Nm, MinWavelength, MaxWavelength)
                     {
                       IsSafe = (xValuesDot5Nm.First() <= CoreMinWavelength) && (xValuesDot5Nm.Last() >= CoreMaxWavelength)
                     };

      // Return the result in case the wavelength range is (still) too small or the calculation is not wanted to be done based on extrapolated values.
      if (result.WavelengthOutOfRange || (!result.IsSafe && !calculateFromReducedWavelengthRange))
      {
        // The returned result then has no Value set, so callers must check the range flags before
        // reading it.
        return result;
      }

      // In all cases where enough wavelength range is available: Create the original input values to have them in a format aligned to our calculation algorithm.
      double[] yValuesDot5Nm = AdaptSpectrumToTargetLambdas.CalculateCubic(yValues, xValues, xValuesDot5Nm, true);

      // The constant fill runs only while IsSafe holds; with a reduced range this call leaves the
      // arrays unchanged.
      SolarDirectIso9050Algorithm.ExtrapolateToFullRangeIfRequiredAndPossible(ref xValuesDot5Nm, ref yValuesDot5Nm, result, MinWavelength, MaxWavelength);

      //----------------------------------------------------------
      // Calculation of the kappa_int value for the solar direct value
      //----------------------------------------------------------
      result.Value = LightAlgorithm.ComputeWeightedIntegrationValue(yValuesDot5Nm, xValuesDot5Nm[0], MinWavelength, En410GlobalSolarRadiationXValues, En410GlobalSolarRadiationYValues);

      // Value is integrated against the 20 to 100 nm spaced EN 410 table, starting at the first
      // wavelength of the possibly extended grid.
      return result;
    }


    /// <summary>
    /// ISO 9050 Anhang A - Table A.5
    /// </summary>
    private static readonly double[] En410GlobalSolarRadiationXValues = new double[] { 
      300, 320, 340, 360, 380, 400, 420, 440, 460, 480, 500, 520, 540, 560, 580, 600, 620, 640, 660, 680, 
      700, 720, 740, 760, 780, 800, 850, 900, 950, 1000, 1050, 1100, 1150, 1200, 1250, 1300, 1350, 1400, 
      1450, 1500, 1550, 1600, 1650, 1700, 1750, 1800, 1850, 1900, 1950, 2000, 2050, 2100, 2200, 2300, 
      2400, 2500 
    };

    /// <summary>
    /// ISO 9050 Anhang A - Table A.5
    /// </summary>
    private static readonly double[] En410GlobalSolarRadiationYValues = new double[] { 
      0.0005, 0.0069, 0.0122, 0.0145, 0.0177, 0.0235, 0.0268, 0.0294, 0.0343, 0.0339, 0.0326, 0.0318, 
      0.0321, 0.0312, 0.0294, 0.0289, 0.0289, 0.028, 0.0273, 0.0246, 0.0237, 0.022, 0.023, 0.0199, 0.0211, 
      0.033, 0.0453, 0.0381, 0.022, 0.0329, 0.0306, 0.0185, 0.0136, 0.021, 0.0211, 0.0166, 0.0042, 0.001, 
      0.0044, 0.0095, 0.0123, 0.011, 0.0106, 0.0093, 0.0068, 0.0024, 0.0005, 0.0002, 0.0012, 0.003, 0.0037, 
      0.0057, 0.0066, 0.006, 0.0041, 0.0006 
    };
  }

  /// <summary>
  /// Can be used to calculate a sun light value. Uses the ISO 9050:2004 definition.
  /// </summary>
  public static class SolarDirectIso9050Algorithm
  {
    /// <summary> Defines the minimum range of wavelength that is required, if calculation is to be done and can be 'saved' by extrapolation. Usually this is 300...2500 nm.</summary>
    private const double MinWavelength = 300;

    /// <summary> Defines the maximum range of wavelength that is required, if calculation is to be done and can be 'saved' by extrapolation. Usually this is 300...2500 nm.</summary>
    private const double MaxWavelength = 2500;

    /// <summary> Defines the minimum range of wavelength that is required, if calculation is to be done. This is the core wavelength range.</summary>
    private const double CoreMinWavelength = 380;

    /// <summary> Defines the maximum range of wavelength that is required, if calculation is to be done. This is the core wavelength range.</summary>
    private const double CoreMaxWavelength = 2150;

    /// <summary>
    /// Calculates the sun light value. Handling of spectrum during interpolation: Calculate in W/(m²nm).
    /// </summary>
    /// <param name="xValues">Wavelengths of sample spectrum.</param>
    /// <param name="yValues">Radiant exposure values of sample spectrum at the according wavelengths. Radiant exposure is the energy in joules per square meter (J/m²).</param>
    /// <param name="calculateFromReducedWavelengthRange">If true, extrapolation is performed in case the original spectrum does not have the necessary covering of  wavelength to compute the result.</param>
    /// <returns>The Sun light value</returns>
    public static CalculationResult Calculate(double[] xValues, double[] yValues, bool calculateFromReducedWavelengthRange)
    {

      // Empty arrays are rejected here, because First(), Last() and the index 0 below would
      // otherwise fail.
      if (xValues == null || yValues == null || !xValues.Any() || !yValues.Any())
      {
        throw new ArgumentOutOfRangeException("No sample spectrum selected for Light value calculation.");
      }

      // Resampling to 0.5 nm keeps the grid aligned with the index arithmetic used when extending
      // to 300 to 2500 nm.
      var xValuesDot5Nm = WavelengthArrayCreator.CreateEquidistantWavelengthArray(xValues.First(), xValues.Last(), 0.5);

      // IsSafe needs the core range 380 to 2150 nm; only then may the missing edges be filled with
      // constants.
      var result = new CalculationResult(xValuesDot5Nm, MinWavelength, MaxWavelength)
      {
        IsSafe = (xValuesDot5Nm.First() <= CoreMinWavelength) && (xValuesDot5Nm.Last() >= CoreMaxWavelength)
      };

      // Return the result in case the wavelength range is (still) too small or the calculation is not wanted to be done based on extrapolated values.
      if (result.WavelengthOutOfRange || (!result.IsSafe && !calculateFromReducedWavelengthRange))
      {
        // The returned result then has no Value set.
        return result;
      }

      // In all cases where enough wavelength range is available: Create the original input values to have them in a format aligned to our calculation algorithm.
      double[] yValuesDot5Nm = AdaptSpectrumToTargetLambdas.CalculateCubic(yValues, xValues, xValuesDot5Nm, true);
      
      // The xValuesDot5Nm array may be replaced by a 300 to 2500 nm grid, so the start wavelength
      // passed below must be read after this call.
      ExtrapolateToFullRangeIfRequiredAndPossible(ref xValuesDot5Nm, ref yValuesDot5Nm, result, MinWavelength, MaxWavelength);

      //----------------------------------------------------------
      // Calculation of the kappa_int value for the solar direct value
      //----------------------------------------------------------
      result.Value = LightAlgorithm.ComputeWeightedIntegrationValue(yValuesDot5Nm, xValuesDot5Nm[0], MinWavelength, Iso9050GlobalSolarRadiationXValues, Iso9050GlobalSolarRadiationYValues);

      // Value is integrated against the ISO 9050 table of 5 to 50 nm steps.
      return result;
    }


    /// <summary>
    /// Continues the lists by constant values in left wavelengths until the defined min and max wavelength is reached (using 0.5nm intervals).
    /// </summary>
    /// <param name="xValuesDot5Nm">x values</param>
    /// <param name="yValuesDot5Nm">y values</param>
    /// <param name="result">Already available result form solar direct calculation, that is required here to determine if extrapolation is to be performed.</param>
    /// <param name="minWavelength">Minimum wavelength that is required for complete the calculation.</param>
    /// <param name="maxWavelength">Maximum wavelength that is required for complete the calculation.</param>
    public static void ExtrapolateToFullRangeIfRequiredAndPossible(ref double[] xValuesDot5Nm, ref double[] yValuesDot5Nm, CalculationResult result, double minWavelength, double maxWavelength)
    {
      // Filling runs only for spectra that cover the core range but not the whole of minWavelength
      // to maxWavelength.
      if (result.IsSafe && ((xValuesDot5Nm.First() > minWavelength) || (xValuesDot5Nm.Last() < maxWavelength)))
      {
        // ---------------------------------------------------------------
        //  Interpolation needs the range from minWavelength nm in order to calculate the correct values
        //  If the original range is incomplete, temporary arrays have to be created
        // ---------------------------------------------------------------
        double[] tempXValues = WavelengthArrayCreator.CreateEquidistantWavelengthArray(minWavelength, maxWavelength, 0.5);
        // The new y array starts zeroed; every slot is overwritten below by copied data or by a
        // constant.
        double[] tempYValues = new double[tempXValues.Length];

        // Index shift between the grids in 0.5 nm steps. For example, data from 380 nm and a
        // minimum of 300 gives round(80*2) = 160 slots to fill at the front; data from 290 nm
        // gives -20, so 20 leading samples are skipped.
        int offset = (int)System.Math.Round((xValuesDot5Nm.First() - minWavelength) * 2); // Additional space to start of minWavelength
        // A negative offset means the data starts before minWavelength, so the source copy starts
        // later.
        int leftOffset = System.Math.Max(0, -offset);
        // A positive offset means the data starts after minWavelength, so the copy lands later in
        // the target.
        int righOffset = System.Math.Max(0, offset);
        // The copy is clipped so that data beyond maxWavelength is dropped rather than overrun the
        // target.
        int copyLen = System.Math.Min(yValuesDot5Nm.Length - leftOffset, tempYValues.Length - righOffset);

        // Copies the measured samples into their aligned slots; the gaps around them are filled
        // next.
        Array.Copy(yValuesDot5Nm, leftOffset, tempYValues, righOffset, copyLen);

        // "Fill" the values in the left and right region which were not part of the original data, with constant values
        if (righOffset > 0)
        {
          // Use constant values at the beginning
          double leftConstValue = System.Math.Min(100, System.Math.Max(0, yValuesDot5Nm.Take(61).Average()));

          // The front fill is the mean of the first 61 samples (30 nm at 0.5 nm), clamped to 0 to
          // 100.
          for (int i = 0; i < righOffset; i++)
          {
            tempYValues[i] = leftConstValue;
          }
        }

        // A tail gap remains when the data ends before maxWavelength.
        if (righOffset + copyLen < tempYValues.Length)
        {
          // Use constant values at the ending
          double rightConstValue = System.Math.Min(100, System.Math.Max(0, yValuesDot5Nm.Reverse().Take(201).Average()));

          // The tail fill is the mean of the last 201 samples (100 nm), clamped to 0 to 100.
          for (int i = righOffset + copyLen; i < tempYValues.Length; i++)
          {
            tempYValues[i] = rightConstValue;
          }
        }

        // The temporary arrays can be used now to perform the interpolation on a valid wavelength range
        yValuesDot5Nm = tempYValues;
        // Both arrays are swapped together, so the x and y lengths stay equal for the integration.
        xValuesDot5Nm = tempXValues;
      }
    }

    /// <summary>
    /// ISO 9050 Anhang A - Table A.5
    /// </summary>
    private static readonly double[] Iso9050GlobalSolarRadiationXValues = new double[] { 
            300, 305, 310, 315, 320, 325, 330, 335, 340, 345, 350, 355, 360, 365, 370, 375,
            380, 385, 390, 395, 400, 410, 420, 430, 440, 450, 460, 470, 480, 490, 500, 510, 
            520, 530, 540, 550, 560, 570, 580, 590, 600, 610, 620, 630, 640, 650, 660, 670, 
            680, 690, 700, 710, 720, 730, 740, 750, 760, 770, 780, 790, 800, 850, 900, 950, 
            1000, 1050, 1100, 1150, 1200, 1250, 1300, 1350, 1400, 1450, 1500, 1550, 1600, 
            1650, 1700, 1750, 1800, 1850, 1900, 1950, 2000, 2050, 2100, 2150, 2200, 2250, 
            2300, 2350, 2400, 2450, 2500 
      };

    /// <summary>
    /// ISO 9050 Anhang A - Table A.5
    /// </summary>
    private static readonly double[] Iso9050GlobalSolarRadiationYValues = new double[] { 
            0, 0.000057, 0.000236, 0.000554, 0.000916, 0.001309, 0.001914, 0.002018, 0.002189, 0.00226, 
            0.002445, 0.002555, 0.002683, 0.00302, 0.003359, 0.003509, 0.0036, 0.003529, 0.003551, 
            0.004294, 0.007812, 0.011638, 0.011877, 0.011347, 0.013246, 0.015343, 0.016166, 0.016178, 
            0.016402, 0.015794, 0.015801, 0.015973, 0.015357, 0.015867, 0.015827, 0.015844, 0.01559, 
            0.015256, 0.014745, 0.01433, 0.014663, 0.01503, 0.014859, 0.014622, 0.014526, 0.014445, 
            0.014313, 0.014023, 0.012838, 0.011788, 0.012453, 0.012798, 0.010589, 0.011233, 0.012175, 
            0.012181, 0.009515, 0.010479, 0.011381, 0.011262, 0.028718, 0.04824, 0.040297, 0.021384, 
            0.036097, 0.03411, 0.018861, 0.013228, 0.022551, 0.023376, 0.017756, 0.003743, 0.000741, 
            0.003792, 0.009693, 0.013693, 0.012203, 0.010615, 0.007256, 0.007183, 0.002157, 0.000398, 
            0.000082, 0.001087, 0.003024, 0.003988, 0.004229, 0.004142, 0.00369, 0.003592, 0.003436, 
            0.003163, 0.002233, 0.001202, 0.000475 
      };
  }
}
