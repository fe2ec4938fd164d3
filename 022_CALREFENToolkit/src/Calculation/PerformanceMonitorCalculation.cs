/*
 * Publishes the outputs of the first process performance monitor found on the current application
 * controller as this calculation's outputs. It computes nothing itself, and OnCalculate returns
 * null.
 */
using System.Linq;
using System.Threading;
using CALREFEN.Common.Data;
using CALREFEN.Math.Calculation;
using CALREFEN.Composables;
using CALREFEN.Toolkit.Process;

namespace CALREFEN.Toolkit.Calculation
{
   [Calculation( "PerformanceMonitor", "Other" )]
	public class PerformanceMonitorCalculation : CalculationBase
	{
		protected override bool OnInit() => true;

		protected override void OnDeInit()
		{
		}

		protected override ModelCheckResult[] OnRefresh()
		{
			// Outputs are cleared first, so a refresh that finds no monitor leaves the calculation
			// with no outputs at all.
			Outputs.Clear();
         
			var pmm = ApplicationControllerBase.Current?.ProcessPerformanceMonitors?.FirstOrDefault();
			if (pmm == null)
			{
				return null;
			}

			pmm.AddOutputs(Outputs);
		   
		   return null;
		}

		protected override ResultCollection OnCalculate( ResultCollection inputs, CancellationToken cancellationToken ) => null;
	}
}
