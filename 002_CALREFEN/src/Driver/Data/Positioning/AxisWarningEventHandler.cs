/*
 * Delegate for axis warning events, which receives the axis and its warning arguments.
 */
namespace CALREFEN.Driver.Data.Positioning
{
    using System.Security.Permissions;
    using CALREFEN.Common;

    public delegate void AxisWarningEventHandler(IAxis axis, AxisWarningEventArgs args);
}
