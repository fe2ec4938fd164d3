/*
 * A single settable comment text attached to a test record.
 */
namespace EvraFen.QualityData
{
	public interface ITestComment
	{
		string Comment { get; set; }
	}
}
