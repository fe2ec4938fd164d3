namespace CALREFEN.Toolkit.Composables
{
    /// <summary>
    /// A value received for or sent to a tag.
    /// </summary>
    public class TagMappedCommunicationTagValue
    {
        public TagMappedCommunicationTagValue(TagMappedCommunicationTag tag, object value)
        {
            Tag = tag;
            Value = value;
        }

        public TagMappedCommunicationTag Tag { get; }

        public object Value { get; }
    }
}
