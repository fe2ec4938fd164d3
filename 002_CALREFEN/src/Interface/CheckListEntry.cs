using System.Collections.Generic;
using System.Runtime.Serialization;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;

namespace CALREFEN.Interface
{
    /// <summary>
    /// Each diagnostic check done with the check list results in such
    /// an event added to such a list
    /// </summary>
    [DataContract]
    public class CheckListEntry : ICloneable<CheckListEntry>
    {
        /// <summary>
        /// Short description of what is being tested
        /// </summary>
        [DataMember]
        public string Header { get; set; }

        /// <summary>
        /// If null, the check isn't done. True = success, False = failed
        /// </summary>
        [DataMember]
        public bool? Ok { get; set; }

        /// <summary>
        /// Could be a success message, could be a error message
        /// </summary>
        [DataMember]
        public string Message { get; set; }

        /// <summary>
        /// Creates a copy of object itself
        /// </summary>
        /// <returns></returns>
        public CheckListEntry Clone()
        {
            // All three members are copied, so the clone is a complete shallow copy.
            return new CheckListEntry { Header = Header, Ok = Ok, Message = Message };
        }

        object System.ICloneable.Clone()
        {
            return Clone();
        }
    }

    /// <summary>
    /// Collection of entries
    /// </summary>
    public class CheckListEntryCollection : ComponentCollection<CheckListEntry>
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public CheckListEntryCollection() { }

        /// <summary>
        /// Constructor that populates collection with all passed variables
        /// </summary>
        /// <param name="components"></param>
        public CheckListEntryCollection(IEnumerable<CheckListEntry> components) : base(components) { }
    }
}
