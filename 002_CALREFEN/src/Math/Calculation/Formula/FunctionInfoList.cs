using System;
using System.Collections.Generic;

namespace CALREFEN.Math.Calculation.Formula
{
    /// <summary>
    /// The functions and constants a formula may use, by name (any case), with the full name the
    /// compiled formula calls.
    /// </summary>
    public class FunctionInfoList : Dictionary<string, string>
    {
        public FunctionInfoList() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        /// <summary>
        /// The full name of the function, or null if the name is no function.
        /// </summary>
        public string GetFunctionFullName(string name)
        {
            return name != null && TryGetValue(name, out var fullName) ? fullName : null;
        }
    }
}
