using System;
namespace CALREFEN.Math.Calculation
{
    /// <summary>
    /// Generic interface for Results containing different datatypes.
    /// </summary>
    /// <typeparam name="TValue">The type of measurement this Result describes.</typeparam>
    public interface IResult<TValue> : IResult
    {
        /// <summary>
        /// Gets/Sets the measured value described.
        /// </summary>
        TValue Value { get; set; }
    }
}
