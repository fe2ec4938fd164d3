namespace CALREFEN.Common
{
    /// <summary>
    /// Represents a typed clone method for <see cref="System.ICloneable"/>.
    /// </summary>
    /// <typeparam name="TType">The type of the clone.</typeparam>
    public interface ICloneable<out TType> : System.ICloneable
    {
        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>A new object that is a copy of this instance.</returns>
        TType Clone();
    }
}
