/*
 * Resamples every spectrum onto one equidistant wavelength grid. OnAssign builds the grid from the
 * interpolation parameter, and OnProcess interpolates each spectrum of the previous result onto
 * it. For each measurement type, OnProcess records the largest distance by which the grid reaches
 * past a spectrum's own range. Other steps, such as the maximum certificate step, read
 * DestinationWavelengths, so they depend on this step having been assigned.
 */
using System;
using System.Linq;
using CALREFEN.Math;

namespace CALREFEN.Driver.Spectrometer.Compensation.Interpolation
{
    public class InterpolationCompensationStep : CompensationStepBase
    {
        public double[] DestinationWavelengths { get; private set; }

        protected override void OnAssign()
        {
            var parameter = Cascade.Parameter.GetInterpolationParameter();

            if (parameter is null)
            {
                return;
            }

            DestinationWavelengths =
                WavelengthArrayCreator.CreateEquidistantWavelengthArray(parameter.StartWavelength, parameter.EndWavelength, parameter.WavelengthStep);
        }

        protected override void OnProcess(ICompensationCascadeHistory history)
        {
            // Without an interpolation parameter no grid exists, and the step adds nothing to the
            // history.
            if (DestinationWavelengths is null)
            {
                return;
            }

            var lastStepResults = history.Last;

            if (lastStepResults is null)
            {
                return;
            }

            var newSourceStepResults = new InterpolationCompensationStepResult(this);

            // Taking First and Last as the range limits assumes both wavelength arrays are in
            // ascending order.
            var destinationMinimumValue = DestinationWavelengths.First();
            var destinationMaximumValue = DestinationWavelengths.Last();

            foreach (var spectrum in lastStepResults.Results)
            {
                var sourceMinimumValue = spectrum.Wavelengths.First();
                var sourceMaximumValue = spectrum.Wavelengths.Last();

                // Example: a grid from 400 to 1000 and a source from 420 to 980 give 20 on each
                // side, so 20 is recorded. A source from 380 to 1020 clamps both sides to 0.
                var extrapolationFromLeft  = System.Math.Max(0, sourceMinimumValue - destinationMinimumValue);
                var extrapolationFromRight = System.Math.Max(0, destinationMaximumValue - sourceMaximumValue);

                // Casting a null MeasurementType to the non-nullable enum throws
                // InvalidOperationException.
                newSourceStepResults.SetExtrapolation((MeasurementType) spectrum.MeasurementType,
                                                      System.Math.Max(extrapolationFromLeft, extrapolationFromRight));

                newSourceStepResults.AddResult(spectrum.InterpolateTo(DestinationWavelengths));
            }

            history.Add(newSourceStepResults);
        }
    }
}
