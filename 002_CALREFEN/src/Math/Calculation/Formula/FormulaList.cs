using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.Math.Calculation.Formula
{
    /// <summary>
    /// Contains a list of formula fields.
    /// </summary>
    public class FormulaList
    {
        /// <summary>
        /// May be null; nothing here initializes it.
        /// </summary>
        public List<FormulaField> List { get; set; }
    }

    /// <summary>
    /// Contains a formula field.
    /// </summary>
    public class FormulaField
    {
        public string Formula { get; set; }

        public bool CreateOutput { get; set; }
    }

    /// <summary>
    /// Represents a variable used in a formula.
    /// </summary>
    public class FormulaVariableInfo
    {
        /// <summary>
        /// Gets/sets variable name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets/sets variable type.
        /// </summary>
        public ResultType ResultType { get; set; }

        /// <summary>
        /// Initializes a new instance with the specified data.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="resultType"></param>
        public FormulaVariableInfo(string name, ResultType resultType)
        {
            this.Name = name;
            this.ResultType = resultType;
        }
    }

    /// <summary>
    /// Provides a list of FormulaVariableInfo for your convenience.
    /// </summary>
    public class FormulaVariableInfoList : List<FormulaVariableInfo>
    {
        /// <summary>
        /// Determines whether the list contains a variable.
        /// </summary>
        /// <param name="name">The name of the variable to search for.</param>
        /// <returns>true if the variable was found; false otherwise.</returns>
        public bool Contains(string name)
        {
            // Names compare case-sensitively. An entry whose Name is null throws here.
            return this.Any(variable => variable.Name.Equals(name));
        }

        /// <summary>
        /// Get the variable by name.
        /// </summary>
        /// <param name="name">The variable name.</param>
        /// <returns>The variable or null if it did not exist.</returns>
        public FormulaVariableInfo this[string name]
        {
            get
            {
                // Returns the first entry with an equal, case-sensitive name, or null when there
                // is none.
                return this.FirstOrDefault(x => x.Name.Equals(name));
            }
        }
    }
}
