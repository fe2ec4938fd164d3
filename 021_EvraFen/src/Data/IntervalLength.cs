/*
 * Interval lengths: week, month, quarter or year, or a specific length.
 */
namespace EvraFen.Data
{
	public enum IntervalLength
	{
		Week,
		Month,
		Quarter,
		Year,
		Specific
	}
}
