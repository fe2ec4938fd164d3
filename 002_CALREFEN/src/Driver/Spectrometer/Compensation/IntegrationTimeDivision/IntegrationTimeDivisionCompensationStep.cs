/*
 * Divides every spectrum by its own integration time. For example, a value of 500 with integration
 * time 2 becomes 250. Spectra whose integration times differ then compare on the same scale.
 */
namespace CALREFEN.Driver.Spectrometer.Compensation.IntegrationTimeDivision
{
	public class IntegrationTimeDivisionCompensationStep : CompensationStepBase
	{
		protected override void OnProcess(ICompensationCascadeHistory history)
		{
			var lastStepResult = history.Last;

			if (lastStepResult is null)
			{
				return;
			}

			var newStepResult = new CompensationStepResult(this);

			foreach (var spectrum in lastStepResult.Results)
			{
				newStepResult.AddResult(spectrum.DivideBy(spectrum.IntegrationTime));
			}

			history.Add(newStepResult);
		}
	}
}
