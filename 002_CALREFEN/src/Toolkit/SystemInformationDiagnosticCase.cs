/*
 * Diagnostic result holding system information as one text. Clone copies Id, Header, State and
 * TimeStamp from the base plus that text.
 */
using System.Runtime.Serialization;

namespace CALREFEN.Toolkit
{
    [DataContract]
    public class SystemInformationDiagnosticCase : DiagnosticCase
    {
        #region Methods

        public override DiagnosticCase Clone()
        {
            return new SystemInformationDiagnosticCase
            {
                Id = Id,
                Header = Header,
                State = State,
                TimeStamp = TimeStamp,
                SystemInformation = SystemInformation
            };
        }

        #endregion

        #region Properties

        /// <summary>
        /// Holds the whole report in one string.
        /// </summary>
        [DataMember]
        public string SystemInformation { get; set; }

        #endregion
    }
}
