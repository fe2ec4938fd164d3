/*
 * Diagnostic result naming the configuration file in use. Clone copies Id, Header, State and
 * TimeStamp from the base plus the file name.
 */
using System.Runtime.Serialization;

namespace CALREFEN.Toolkit
{
    [DataContract]
    public class UsedConfigurationInfoDiagnosticCase : DiagnosticCase
    {
        #region Methods

        public override DiagnosticCase Clone()
        {
            return new UsedConfigurationInfoDiagnosticCase
            {
                Id = Id,
                Header = Header,
                State = State,
                TimeStamp = TimeStamp,
                FileName = FileName
            };
        }

        #endregion

        #region Properties

        /// <summary>
        /// Null until set.
        /// </summary>
        [DataMember]
        public string FileName { get; set; }

        #endregion
    }
}
