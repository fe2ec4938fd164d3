using System.Threading;
using CALREFEN.Common.Data;

namespace CALREFEN.Math.Calculation
{
    public interface ICalculation
    {
        /// <summary>
        /// This is a string, not the CalculationType enum of this namespace. The factory takes the
        /// same kind of string.
        /// </summary>
        string CalculationType { get; }

        string Name { get; }

        CalculationOptions Options { get; }
        
        InputResultDefinitionCollection Inputs { get; }

        OutputResultDefinitionCollection Outputs { get; }

        bool MayCalculateResultFromInvalidInput { get; set; }

        bool CanCalculateResultFromInvalidInput { get; }

        /// <summary>
        /// Indiciates if Calculation supports Multiple Instance Running. 
        /// E.g. Colour Reaktion does not support it because of its reference value
        /// </summary>
        bool CanExecuteConcurrently { get; }

        /// <summary>
        /// Determines how many instances of Calculation can run in parallel. 
        /// -1 means no limit. Only mayor as 1 if CanExecuteConcurrently is set
        /// </summary>
        int MaxNumberOfInstancesCalculatingInParallel { get; }

        /// <summary>
        /// Represents an abstract cost of the calculation, useful for scheduling. Lower values indicate cheaper calculations.
        /// </summary>
        int EstimatedCost { get; }

        /// <summary>
        /// Determines whether the Calculation has already been initialized.
        /// </summary>
        bool IsInitialized { get; }

        /// <summary>
        /// Init and DeInit form a pair, and IsInitialized reports whether Init has already run.
        /// </summary>
        void Init();

        void DeInit();

        CalculationDescription GetDescription();
        
        ModelCheckResult[] SetDescription(CalculationDescription calculationDescription);

        /// <summary>
        /// Cancellation works only where the implementation checks the token. The contract does not
        /// say whether it then throws or returns.
        /// </summary>
        ResultCollection Calculate(ResultCollection inputs, CancellationToken cancellationToken);
    }
}
