using System;

namespace CALREFEN.Math.Calculation.Formula
{
    /// <summary>
    /// An input or output of a script calculation: its name, result type and the id of the result
    /// it gives.
    /// </summary>
    public class ScriptInputOrOutput
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public string Name { get; set; }

        public ResultType Type { get; set; }

        /// <summary>
        /// A copy with the same id, so an edited copy replaces the original.
        /// </summary>
        public ScriptInputOrOutput Clone()
        {
            return new ScriptInputOrOutput { Id = Id, Name = Name, Type = Type };
        }
    }
}
