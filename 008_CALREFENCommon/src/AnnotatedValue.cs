namespace CALREFEN.Common
{
    /// <summary>
    /// A value offered for choice together with the name shown for it.
    /// </summary>
    public class AnnotatedValue
    {
        /// <summary>
        /// Pairs a value with its display name.
        /// </summary>
        /// <param name="value">The value that is chosen.</param>
        /// <param name="displayName">The (localizable) name shown for the value.</param>
        public AnnotatedValue(object value, string displayName)
        {
            Value = value;
            DisplayName = displayName;
        }

        /// <summary>
        /// Gets the value that is chosen.
        /// </summary>
        public object Value { get; }

        /// <summary>
        /// Gets the name shown for the value.
        /// </summary>
        public string DisplayName { get; }

        public override string ToString() => DisplayName;
    }
}
