using System;
using System.Collections.Generic;
using System.Linq;

namespace CALREFEN.Math.Calculation.Formula
{
    /// <summary>
    /// The sections of a script calculation's source code, in order.
    /// </summary>
    public class ScriptPartCollection : List<ScriptPart>
    {
        /// <summary>
        /// A copy whose parts are copies too, so editing it leaves this collection unchanged.
        /// </summary>
        public ScriptPartCollection Clone()
        {
            var clone = new ScriptPartCollection();
            clone.AddRange(this.Select(x => x.Clone()));
            return clone;
        }

        /// <summary>
        /// The whole source code: the code of all parts, one after the other on separate lines.
        /// </summary>
        public string GetSourceCode()
        {
            return string.Join(Environment.NewLine, this.Select(x => x.Code));
        }
    }
}
