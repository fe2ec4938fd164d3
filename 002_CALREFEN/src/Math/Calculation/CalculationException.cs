using CALREFEN.Babel;

namespace CALREFEN.Math.Calculation
{
    /// <summary>
    /// An exception that is thrown when a <see cref="ICalculation"/> has errors or is misconfigured.
    /// </summary>
    public class CalculationException : LocalizableException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CalculationException"/> class.
        /// </summary>
        /// <param name="message">The message of the exception.</param>
        /// <param name="localizedMessageParameters">The localized message parameters. These parameters are forwarded to the localized result of the message resource.</param> 
        public CalculationException(string message, params object[] localizedMessageParameters) : base(message, localizedMessageParameters)
        {     
        }
    }
}
