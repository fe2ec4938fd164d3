/*
 * Decides, for the shared calculation factory base, whether a calculation may be used, based on
 * its CalculationAttribute. Internal name constants identify the calculation kinds inside this
 * assembly. The static LicenseCheck predicate is shared by every factory instance and by every
 * thread that reads it. It is consulted first, from the CanUseCalculation override. Debug builds
 * then allow two calculation types by runtime type name, whatever the predicate says.
 */
using System;
using CALREFEN.Common.Utility;

namespace CALREFEN.Math.Calculation
{
    public class MathCalculationFactory : CalculationFactoryBase
    {
        /// <summary>
        /// The string value, not the constant's name, is what identifies a calculation. Some values
        /// differ from their constant names, for example IntegralAverageCalculationName and
        /// UnscramblerXPredictionName, so always compare against the value.
        /// </summary>
        internal const string ColorCalculationName = "Color";
        internal const string StatisticCalculationName = "Statistic";
        internal const string ScalarBasicName = "Scalar";
        internal const string FormulaCalculationName = "Formula";
        internal const string FormatTextCalculationName = "FormatText";
        internal const string ScriptCalculationName = "Script";
        internal const string AbsorbanceCalculationName = "Absorbance";
        internal const string MovingAverageName = "MovingAverage";
        internal const string AccumulatingStatisticsName = "AccumulatingStatistics";
        internal const string FftCalculationName = "FFT";
        internal const string AbsorptanceCalculationName = "Absorptance-1-R-T";
        internal const string ValueAtWavelengthCalculationName = "ValueAtWavelength";
        internal const string AbsoluteDistanceCalculationName = "AbsoluteDistance";
        internal const string ISO9050EN410CalculationName = "ISO9050EN410";
        internal const string ISO9050MultiGlassCalculationName = "ISO9050MultiGlass";
        internal const string ProcessCababilityIndexCalculationName = "ProcessCababilityIndex";
        internal const string RandomNumberCalculationName = "RandomNumber";
        internal const string RandomNumberCalculationWithTriggerInputName = "RandomNumberWithTrigger";
        internal const string RandomDelayCalculationName = "RandomDelay";
        internal const string FilmLayerThicknessCalculationName = "FilmLayerThickness";
        internal const string MinMaxCalculationName = "MinMax";
        internal const string IntegralAverageCalculationName = "MeanReflectionCoefficientCalculationName";
        internal const string SpectralSmoothingCalculationName = "SpectralSmoothing";
        internal const string UnscramblerXPredictionName = "OLUPX";
        internal const string InterpolationCalculationName = "Interpolation";
        internal const string DerivativeCalculationName = "Derivative";
        internal const string ColorDifferenceCalculationName = "ColorDifference";
        internal const string ConstantSpectrumCalculationName = "ConstantSpectrumCalculation";
        internal const string SensoLogicPredictionName = "SensoLogicPrediction";
        internal const string JohnDeereNirPredictionName = "JohnDeereNirPrediction";
        internal const string ProcessControllerResultsName = "Measurement";
        internal const string PerformanceMonitorCalculationName = "PerformanceMonitor";

        /// <summary>
        /// Must be set to a method which takes as it's input the name of calculation passed to <see cref="CreateObject" /> and
        /// returns <see langword="true" /> of the calculation could be used or <see langword="false" /> if the calculation can
        /// not be used.
        /// NOTE: Currently, this is used to ensure that we have a license for requested MonitorPackage (called calculation name
        /// here).
        /// </summary>
        public static Predicate<String> LicenseCheck { get; set; }

        /// <summary>
        /// Gives true at the first rule that allows the calculation; a calculation that no rule
        /// allows gets false.
        /// </summary>
        protected override bool CanUseCalculation(CalculationAttribute attribute)
        {
            // With no predicate assigned, every calculation is allowed. Otherwise the attribute's
            // CalculationType string is the only thing passed to the check.
            if (LicenseCheck == null || LicenseCheck(attribute.CalculationType))
                return true;

            // This fallback runs only when the license check has said no, so it never blocks
            // anything the check allows.
            if (ApplicationSettings.IsDebug())
            {
                // The comparison uses the simple type Name without its namespace, so any runtime
                // type whose short name is AccumulatingStatisticsCalculation passes here.
                if (attribute.RuntimeType.Name == typeof (Statistic.AccumulatingStatisticsCalculation).Name)
                    return true;
                if (attribute.RuntimeType.Name == typeof (Spectral.IntegralAverageCalculation).Name)
                    return true;
            }
            // Release builds, and debug builds asking for any other type, are refused here.
            return false;
        }
    }
}
