/*
 * Pairs a property name with a value, which can be given to the constructor or set afterwards
 * through the properties.
 */
namespace EvraFen.Data
{
    public class IssueCustomFieldFilter
    {
        public string Property { get; set; }
        public string Value { get; set; }
        
        public IssueCustomFieldFilter ()
        {
             
        }

        public IssueCustomFieldFilter (string property, string value)
        {
             Property = property;
             Value = value;
        }
    }
}
