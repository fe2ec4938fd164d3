/*
 * Because T is contravariant, a handler that takes a base argument type fits where a derived one
 * is expected.
 */
namespace CALREFEN.Common.Utility
{
    public delegate void EventDataHandler<in T>(object sender, T argument);
}
