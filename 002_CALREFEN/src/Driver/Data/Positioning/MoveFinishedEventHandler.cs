/*
 * Delegate for finished moves, which receives the axis and the move-finished arguments.
 */
namespace CALREFEN.Driver.Data.Positioning
{
    using System.Security.Permissions;
    using CALREFEN.Common;

    public delegate void MoveFinishedEventHandler(IAxis axis, MoveFinishedEventArgs args);
}
