namespace CALREFEN.Composables.StatusValues
{
    /// <summary>
    /// Pair of a status value with it's corresponding description. Used to propagate status values up the
    /// stack of an existing setup.
    /// </summary>
    public class StatusValue
    {
        /// <summary>
        /// Details to a specific status value
        /// </summary>
        public StatusValueDescription Description { get; }

        /// <summary>
        /// Value of the status value
        /// </summary>
        public object Value { get; }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="description">Details to the value</param>
        /// <param name="value">Value of the status value</param>
        public StatusValue(StatusValueDescription description, object value)
        {
            // The value may be null; a registered but never set status value holds null.
            Description = description;
            Value = value;
        }
    }
}
