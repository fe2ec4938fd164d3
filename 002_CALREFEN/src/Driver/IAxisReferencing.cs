/*
 * Axis referencing: start it, set its timeout and ask whether the axis is referenced.
 */
namespace CALREFEN.Driver
{
    public interface IAxisReferencing
    {
        void Reference();
        int ReferencingTimeout { get; set; }
        bool IsReferenced { get; }
    }
}
