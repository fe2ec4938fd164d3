using System;
using System.Collections.Generic;
using System.Linq;

namespace EvraFen.Data
{
    public class IssueCustomFieldCollection : List<IssueCustomField>
    {
        /// <summary>
        /// Method to check if a key is already inserted
        /// </summary>
        /// <param name="key"></param>
        /// <returns>True if key exists</returns>
        public bool Contains(string key)
        {
            // An entry with a null Key throws here, because Equals is called on that entry's key.
            return this.Any(customField => customField.Key.Equals(key));
            
        }

        /// <summary>
        /// Gets CustomField based on key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public IssueCustomField GetCustomField(string key)
        {
            // When keys are duplicated, only the first match is returned.
            return this.Where(field => field.Key.Equals(key)).FirstOrDefault();
        }

        /// <summary>
        /// Can be used as: var customField = Issue.CustomFields["SubTargetGroup"];
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string this[string key]
        {
            get
            {
                return this.Where(field => field.Key.Equals(key)).Select(field => field.Value).FirstOrDefault();
            }

            // Setting an absent key adds nothing and fails silently; setting a duplicated key
            // updates every entry that carries it.
            set
            {
                foreach (var customField in this)
                {
                    if (customField.Key.Equals(key))
                        customField.Value = value;
                }
            }
        }
    }
}
