/*
 * Mirrors the output definitions of one named process controller as this calculation's outputs, so
 * other calculations can refer to them. On refresh it reads the controller name from the options,
 * finds that controller, renames this calculation after it and adds copies of the controller's
 * output definitions that point back at this calculation. Calculating returns an empty collection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Process;

namespace CALREFEN.Toolkit.Calculation
{
    [Calculation("Measurement", "Measurement")]
    public class ProcessControllerResultsCalculation : CalculationBase
    {
        public class PropertyNames
        {
            public const string ProcessControllerName = "ProcessControllerName";
        }

        #region Implementation of CalculationBase

        protected override bool OnInit()
        {
            return true;
        }

        protected override void OnDeInit()
        {
        }

        protected override CALREFEN.Common.Data.ModelCheckResult[] OnRefresh()
        {
            // An empty array that is returned on every path, so a refresh never reports a model
            // check problem.
            var checkResult = new List<CALREFEN.Common.Data.ModelCheckResult>().ToArray();
            
            var appController = ApplicationControllerBase.Current;
            if(appController == null)
                return checkResult;

            // Outputs are only cleared once a controller exists, so without an application
            // controller the previous outputs are kept.
            Outputs.Clear();

            // If the option is missing, the lookup uses the name "EMPTY", which only matches a
            // controller with exactly that name; no match leaves the outputs empty.
            var processControllerName = Options.Contains(PropertyNames.ProcessControllerName) ? Options[PropertyNames.ProcessControllerName].Value : "EMPTY";

            var processController = appController.ProcessControllers.FirstOrDefault(pc => pc.Name.Equals(processControllerName));
            if (processController != null)
            {
                // The name is set before the outputs are added, because each copied output records
                // Name as its calculation name.
                Name = processController.Name;
                AddOutputsForProcessController(processController);
            }

            return checkResult;
        }

        private void AddOutputsForProcessController(IProcessController processController)
        {
            if(processController == null)
                return;

            // An uninitialized controller contributes no outputs, so a later refresh is needed
            // once it has been initialized.
            if(!processController.IsInitialized)
                return;

            var outputResultDefinitions = processController.GetOutputResultDefinitions();

            foreach (OutputResultDefinition outputResultDefinition in outputResultDefinitions)
            {
                // The definition is cloned before CalculationName is changed, so the controller's
                // own definition keeps its value.
                var outpurResulDef = outputResultDefinition.Clone();
                outpurResulDef.Output.CalculationName = Name;
                Outputs.Add(outpurResulDef);
            }
        }
        
        protected override ResultCollection OnCalculate(ResultCollection inputs, CancellationToken cancellationToken)
        {
            return new ResultCollection();
        }

        #endregion
    }

}
