/*
 * Exposes the outputs of the application's first process performance monitor as this calculation's
 * own outputs. Each refresh rebuilds the output list and reports no check results, and calculating
 * produces nothing.
 */
using System.Linq;
using System.Threading;
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Process;

namespace CALREFEN.Toolkit.Calculation
{
    [Calculation("PerformanceMonitor", "Signals")]
    public class PerformanceMonitorCalculation : CalculationBase
    {

        #region Implementation of CalculationBase

        protected override bool OnInit()
        {
            return true;
        }

        protected override void OnDeInit()
        {

        }

        protected override ModelCheckResult[] OnRefresh()
        {

            // Clearing first stops repeated refreshes from stacking up copies; with no current
            // controller or no monitor, the outputs stay empty.
            Outputs.Clear();

            ApplicationControllerBase.Current?.ProcessPerformanceMonitors?.FirstOrDefault()?.AddOutputs(Outputs);

            return null;
        }

        protected override ResultCollection OnCalculate(ResultCollection inputs, CancellationToken cancellationToken)
        {
            return null;
        }

        #endregion
    }
}
