/*
 * Pairs a custom field key with its string value; the constructor sets both and either can be
 * changed afterwards.
 */
namespace EvraFen.Data
{
    public class IssueCustomField
    {
        public string Key { get; set; }
        public string Value { get; set; }
        

        public IssueCustomField(string key, string value)
        {
            this.Key = key;
            this.Value = value;
        }
    }
}
