/*
 * Normalizes the sample between the minimum and maximum references as (sample − minimum) /
 * (maximum − minimum). For example, a sample of 60 with maximum 100 and minimum 20 gives 40 / 80 =
 * 0.5.
 */
using System.Linq;

namespace CALREFEN.Driver.Spectrometer.Compensation.Normalization
{
	public class NormalizationCompensationStep : CompensationStepBase
	{
		protected override void OnProcess(ICompensationCascadeHistory history)
		{
			var lastStepResults = history.Last;

			if (lastStepResults is null)
			{
				return;
			}

			var newSourceStepResults = new CompensationStepResult(this);

			// Each Single throws unless the previous result holds exactly one spectrum of that
			// measurement type, so spectra from other sources must be gone by this step.
			var sample  = lastStepResults.Results.Single(x => x.MeasurementType is MeasurementType.Sample);
			var maximum = lastStepResults.Results.Single(x => x.MeasurementType is MeasurementType.Maximum);
			var minimum = lastStepResults.Results.Single(x => x.MeasurementType is MeasurementType.Minimum);

			var substractedSample  = sample.SubstractBy(minimum);
			var substractedMaximum = maximum.SubstractBy(minimum);

			var resultSpectrum = substractedSample.DivideBy(substractedMaximum);

			newSourceStepResults.AddResult(resultSpectrum);
			history.Add(newSourceStepResults);
		}
	}
}
