/*
 * General diagnostic result with free-form information text and optional check-list entries.
 */
using System.Linq;
using System.Runtime.Serialization;

namespace CALREFEN.Toolkit
{
    [DataContract]
    public class SimpleDiagnosticCase : DiagnosticCase
    {
        #region Methods

        public override DiagnosticCase Clone()
        {
            // Entries are cloned one by one into a new collection, so the copy shares no entry
            // objects with the original; a null list stays null.
            return new SimpleDiagnosticCase
            {
                Id = Id,
                Header = Header,
                State = State,
                TimeStamp = TimeStamp,
                Information = Information,
                Entries = Entries != null ? new CheckListEntryCollection(Entries.Select(x => x.Clone())) : null
            };
        }

        #endregion

        #region Properties

        [DataMember]
        public string Information { get; set; }

        [DataMember]
        public CheckListEntryCollection Entries { get; set; }

        #endregion
    }
}
