/*
 * Unit of measure for amounts counted in hours or in days.
 */
namespace EvraFen.Data
{
	public enum Unit
	{
		Hour,
		Day
	}
}
