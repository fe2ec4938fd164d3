using CALREFEN.Math.Calculation;

namespace CALREFEN.Driver
{
    /// <summary>
    /// Represents a generic result channel. Supports different operation types like 'CanRead' and 'CanWrite'.
    /// </summary>
    /// <typeparam name="T">
    /// Type of a value which will be stored or received by this channel. 
    /// Note: Only values without any reference to NativeValues are allowed (e.g.: DoubleWithTolerance or Voltage are allowed, Double allowed, DoubleWithTolerance with Kelvin not allowed.)
    /// </typeparam>
    public interface IResultChannel<T> where T : IResult
    {
        /// <summary>
        /// Returns true if this channel is readable. False if this channel is not readable.
        /// </summary>
        bool CanRead { get; }

        /// <summary>
        /// Returns true if this channel is writable. False if this channel is not writable.
        /// </summary>
        bool CanWrite { get; }

        /// <summary>
        /// Returns true if this channel supports a ClearResult method to reset this channel manually. False if this channel is readonly and it has no ClearResult method.
        /// </summary>
        bool CanClear { get; }

        /// <summary>
        /// Reads the result which is stored in this instance/channel. Exception is thrown if data cannnot by read.
        /// </summary>
        /// <returns>Result data which is stored in this channel. </returns>
        T ReadResult();

        /// <summary>
        /// Writes the defined result in this instance/channel. Exception is thrown if no write access.
        /// </summary>
        /// <param name="value">Value which will be stored in this channel</param>
        void WriteResult(T value);

        /// <summary>
        /// Clears the result stored in this channel. If the channel does not support this method (CanClear == false) than an expection is thrown.
        /// </summary>
        void ClearResult();
    }
}
