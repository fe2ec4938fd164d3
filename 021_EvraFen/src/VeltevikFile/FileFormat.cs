/*
 * File formats a Veltevik file can take: CSV or Excel.
 */
namespace EvraFen.VeltevikFile
{
	public enum FileFormat
	{
		Csv,
		Excel
	}
}
