namespace Tool.TestCenter.Core.ConfigData
{
    /// <summary>
    /// Represents a minimum/maximum parameter range from the test spec
    /// </summary>
    public class TestBlockParameterRange
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TestBlockParameterRange"/> class.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="valParamMin">The minimum.</param>
        /// <param name="valParamMax">The maximum.</param>
        public TestBlockParameterRange(string parameterName, string valParamMin, string valParamMax)
        {
            // Min and max are kept as the raw cell text; no numeric parsing or ordering check is
            // done, so either may be empty.
            this.ParameterName = parameterName;
            this.ValParamMin = valParamMin;
            this.ValParamMax = valParamMax;
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns> A string that represents the current object.</returns>
        public override string ToString()
        {
            // Two spaces separate Min and Max in the output text, e.g. "Voltage Min=1  Max=5".
            return $"{this.ParameterName} Min={this.ValParamMin}  Max={this.ValParamMax}";
        }

        /// <summary>
        /// Gets the name of the parameter.
        /// </summary>
        /// <value>
        /// The name of the parameter.
        /// </value>
        public string ParameterName { get; }

        /// <summary>
        /// Gets the minimum.
        /// </summary>
        /// <value>
        /// The minimum.
        /// </value>
        public string ValParamMin { get; }

        /// <summary>
        /// Gets the maximum.
        /// </summary>
        /// <value>
        /// The maximum.
        /// </value>
        public string ValParamMax { get; }
    }
}
