using CALREFEN.Common.Extensions;
using CALREFEN.Math.Compensation;
using CALREFEN.Math.Interpolation;
using CALREFEN.Properties;
using System;

namespace CALREFEN.Math.Solar.Algorithms
{
  /// <summary>
  /// Can be used to calculate a skin damage value.<br/>
  /// Uses CIE Report 187:2010-0 (10. step in Appendix A)
  /// (based on ISO 9050 definition: UV index)
  /// </summary>
  public static class SkinDamageFactorAlgorithm
  {
    /// <summary>Coefficients of the strength function for the source function</summary>
    private static readonly double[] Factors = StringConversionExtensions.ToDoubleArray(SpectralResources.SkinDamage_ISO9050);

    /// <summary>
    /// Calculates the skin damage factor (integral value). Handling of spectrum during interpolation: Calculate in W/(m²nm).
    /// </summary>
    /// <param name="xValues">Wavelengths of sample spectrum.</param>
    /// <param name="yValues">Radiant exposure values of sample spectrum at the according wavelengths. Radiant exposure is the energy in joules per square meter (J/m²).</param>
    /// <param name="skinDamage">(The skin damage factor value)</param>
    public static void Calculate(double[] xValues, double[] yValues, out double skinDamage)
    {
      // Both arrays must be non-null; the checks below also index xValues[0], so an empty
      // wavelength array fails there instead.
      if (xValues == null || yValues == null)
      {
        throw new ArgumentOutOfRangeException("No sample spectrum selected for Skin Damage value calculation.");
      }

      // The spectrum must cover at least 300 to 400 nm, because the 5 nm grid below spans exactly
      // that range and cannot be filled from narrower data.
      if (xValues[0] > 300.0 || xValues[xValues.Length - 1] < 400.0)
      {
        throw new ArgumentOutOfRangeException("Invalid source in Skin Damage - Range violation.");
      }

      // Builds the 21 weighting wavelengths 300, 305, ..., 400 nm, so index i maps to 300 + 5*i;
      // Factors must hold at least 21 entries in the same order.
      double[] wavelengths5N = new double[21];
      for (int i = 0; i < 21; i++)
      {
        wavelengths5N[i] = 5 * i + 300;
      }

      // ----- Create 1 nm values -----
      double[] wavelengths1 = WavelengthArrayCreator.CreateEquidistantWavelengthArray(xValues[0], xValues[xValues.Length - 1], 1);
      // The spectrum is first resampled to a 1 nm grid so that thinning out to 5 nm picks values
      // at exact grid wavelengths, whatever spacing the input had.
      double[] yValues1 = AdaptSpectrumToTargetLambdas.CalculateCubic(yValues, xValues, wavelengths1, true);

      //----- Thin out 1 nm values to 5 nm -----
      double[] yValues5 = AdaptSpectrumToTargetLambdas.ThinOutCurve(wavelengths1, yValues1, wavelengths5N);

      //----- Calculate skin damage factor value (Appendix A – Calculation procedures) -----
      skinDamage = 0;
      // The result is a plain weighted sum over the 5 nm samples, with no step-width factor;
      // scaling therefore has to live in Factors.
      for (int i = 0; i < 21; i++)
      {
        skinDamage += yValues5[i] * Factors[i];
      }
    }
  }
}
