/*
 * Event data for a positioning error: the axis position comes through the base class, plus an
 * error code, error text and a service number.
 */
namespace CALREFEN.Driver.Data.Positioning
{
    public class ErrorEventArgs : AxisPositionReachedEventArguments
    {
        public ErrorEventArgs(int errorCode, string errorInfo, AxisPosition axisPos)
            : this(errorCode, errorInfo, axisPos, -1)
        {
        }

        public ErrorEventArgs(int errorCode, string errorInfo, AxisPosition axisPos, int posSvc)
            : base(axisPos)
        {
            ErrorCode = errorCode;
            ErrorInfo = errorInfo;
            PosService = posSvc;
            // Abort defaults to true, and the shorter constructor passes -1 as PosService.
            Abort = true;
        }

        public int PosService { get; set; }

        public int ErrorCode { get; set; }

        public string ErrorInfo { get; set; }

        public bool Abort { get; set; }
    }
}
