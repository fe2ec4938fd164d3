/*
 * Distinguishes a one-way state change from a two-way one.
 */
namespace CALREFEN.Common
{
	public enum StateChange
	{
		OneWay,
		TwoWay
	}
}
