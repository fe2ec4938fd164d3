using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.Math.Calculation.Formula
{
    /// <summary>
    /// The inputs or the outputs of a script calculation.
    /// </summary>
    public class ScriptInputOrOutputCollection : List<ScriptInputOrOutput>
    {
        /// <summary>
        /// A copy whose items are copies too.
        /// </summary>
        public ScriptInputOrOutputCollection Clone()
        {
            var clone = new ScriptInputOrOutputCollection();
            clone.AddRange(this.Select(x => x.Clone()));
            return clone;
        }
    }
}
