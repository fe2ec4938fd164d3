/*
 * Delegate for axis error events, which receives the axis and its error arguments.
 */
namespace CALREFEN.Driver.Data.Positioning
{
    using System.Security.Permissions;
    using CALREFEN.Common;

    public delegate void AxisErrorEventHandler(IAxis axis, AxisErrorEventArgs args);
}
