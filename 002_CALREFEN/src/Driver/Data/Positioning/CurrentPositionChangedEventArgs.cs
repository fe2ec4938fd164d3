/*
 * Delegate for position changes, which receives the axis and its new position as a double.
 */
namespace CALREFEN.Driver.Data.Positioning
{
    using System.Security.Permissions;
    using CALREFEN.Common;

    public delegate void CurrentPositionChangedEventHandler(IAxis axis, double position);
}
