namespace CALREFEN.Toolkit.OPC
{
    /// <summary>
    /// Represents a write action
    /// </summary>
    public class OPCWriteAction : OPCAction
    {
        /// <summary>
        /// Value to write
        /// </summary>
        public object TagValue { get; private set; }

        /// <inheritdoc />
        public OPCWriteAction(string tagName, object tagValue) : base(tagName)
        {
            // The value is stored as given, null included, and handed to Write when processed.
            TagValue = tagValue;
        }
    }
}
