using CALREFEN.Composables;

namespace CALREFEN.Driver.Nagy
{
    /// <summary>
    /// Represents the type of value a nagy channel measures.
    /// </summary>
    public enum NagyResultType
    {
        /// <summary>
        /// The channel measures resistance.
        /// </summary>
        Resistance
    }
}
