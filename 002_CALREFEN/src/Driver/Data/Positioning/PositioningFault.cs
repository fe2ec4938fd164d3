/*
 * Plain fault record holding a code, a text and an entity Guid. It is built either directly or
 * from a PositioningException, whose ErrorCode, Message and FaultEntityID it copies.
 */
using System;

namespace CALREFEN.Driver.Data.Positioning
{
    public class PositioningFault
    {
        public int FaultCode { get; set; }

        public string FaultInfo { get; set; }

        public Guid FaultEntityID { get; set; }

        public PositioningFault() : this(0, string.Empty, Guid.Empty)
        {
        }

        public PositioningFault(int faultCode) : this(faultCode, string.Empty, Guid.Empty)
        {
        }

        /// <summary>
        /// exception must not be null, because its members are read in the chained constructor
        /// call.
        /// </summary>
        public PositioningFault(PositioningException exception) :
            this(exception.ErrorCode, exception.Message, exception.FaultEntityID)
        {
        }

        public PositioningFault(int faultCode, string info, Guid targetID)
        {
            FaultCode = faultCode;
            FaultInfo = info;
            FaultEntityID = targetID;
        }

        /// <summary>
        /// Example: code 5 with info "x" gives "PositioningFault 5: x".
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(PositioningFault)} {FaultCode}: {FaultInfo}";
        }
    }
}
