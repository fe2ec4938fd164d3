/*
 * Serializable check-list line with a header, a three-state Ok flag and a message, plus a
 * collection type for such lines. Clone copies all three properties into a new entry.
 */
using System.Runtime.Serialization;
using CALREFEN.Common;
using CALREFEN.Common.Data;

namespace CALREFEN.Toolkit
{
    [DataContract]
    public class CheckListEntry : ICloneable<CheckListEntry>
    {
        #region Methods

        public CheckListEntry Clone()
        {
            return new CheckListEntry
            {
                Header = Header,
                Ok = Ok,
                Message = Message
            };
        }

        /// <summary>
        /// Explicit non-generic Clone forwards to the typed one, so both give the same copy.
        /// </summary>
        object System.ICloneable.Clone()
        {
            return Clone();
        }

        #endregion

        #region Properties

        [DataMember]
        public string Header { get; set; }

        [DataMember]
        public bool? Ok { get; set; }

        [DataMember]
        public string Message { get; set; }

        #endregion
    }

    public class CheckListEntryCollection : ComponentCollection<CheckListEntry>
    {
        #region Constructors

        public CheckListEntryCollection()
        {
        }

        /// <summary>
        /// Passes the entries to the base collection; the diagnostic case Clone methods use it for
        /// cloned lists.
        /// </summary>
        public CheckListEntryCollection(System.Collections.Generic.IEnumerable<CheckListEntry> components)
            : base(components)
        {
        }

        #endregion
    }
}
